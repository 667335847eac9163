/*
 * Runs the shared static-data fetch through webService.getStatic.
 */
using webServices;

namespace UseROSS
{
    public class UseROSS
    {
        public void getStatic()
        {
            webService.getStatic();
        }
    }
}

/*
 * Runs the shared static-data fetch through webService.getStatic.
 */
using webServices;

namespace Update247
{
    public class Update247
    {
        public void getStatic()
        {
            webService.getStatic();
        }
    }
}

/*
 * Runs the shared static-data fetch through webService.getStatic.
 */
using webServices;

namespace ResOnLine
{
    public class ResOnline
    {
        public void GetStatic()
        {
            webService.getStatic();
        }
    }
}

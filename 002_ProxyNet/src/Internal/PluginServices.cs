/*
 * Hands out sequential integer IDs under a lock, so concurrent callers get distinct values; the
 * first call returns 1, the next 2.
 */
namespace Proxy.Net.Internal
{
    public static class PluginServices
    {
        private static int fNextID;

        public static int GetNextID()
        {
            lock (typeof(PluginServices))
            {
                fNextID++;
                return fNextID;
            }
        }
    }
}

/*
 * Named lock objects shared by the whole process: the same name always gives the same object.
 */
using System.Collections.Concurrent;

namespace MELDADEX.Central.Tool.InitialSync.Client.Helpers
{
    public static class LockHelper
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();

        public static object Lock(string name)
        {
            return Locks.GetOrAdd(name, _ => new object());
        }
    }
}

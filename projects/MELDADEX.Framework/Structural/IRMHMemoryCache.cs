/*
 * Named in-memory cache of string entries. Entries are appended as strings or objects and read all
 * at once, by index, or through ReadNew. The cache reports limits on entry count and entry length,
 * plus a file version.
 */
using System.Collections.Generic;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHMemoryCache : IRMHInitializableComponent
    {
        string Name { get; }
        bool IsReadOnly { get; }
        long Capacity { get; }
        int MaxCount { get; }
        int MaxEntryLength { get; }
        long FileVersion { get; }
        int Count { get; }
        List<string> Contents { get; }

        IEnumerable<string> ReadAll();
        string ReadAt(int index);
        void Append(object entry);
        void Append(string content);
        IEnumerable<string> ReadNew();
    }
}

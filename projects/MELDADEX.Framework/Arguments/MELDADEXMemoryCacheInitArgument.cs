/*
 * Settings for opening a named cache. By default the cache is created if absent, MaxCount is 1000
 * and MaxEntryLength is 3096.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXMemoryCacheInitArgument : MELDADEXInitArgument
    {
        public string Name { get; set; }
        public bool IsReadOnly { get; set; }
        public bool CreateIfNotExists { get; set; } = true;
        public int MaxCount { get; set; } = 1000;
        public int MaxEntryLength { get; set; } = 3096;
    }
}

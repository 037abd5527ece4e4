/*
 * Kind or severity of a log entry; Error is the default value.
 */
namespace MELDADEX.Framework.Logger.Models
{
    public enum LogEntryType
    {
        Error,
        Debug,
        Info,
        Warning,
        Event,
        None,
        All
    }
}

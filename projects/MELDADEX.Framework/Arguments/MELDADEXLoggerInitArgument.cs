/*
 * Logger start settings: source, file and folder. Rolling trace output is on by default and online
 * error reporting is off.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXLoggerInitArgument : MELDADEXInitArgument
    {
        public string SourceName { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public bool IsRollingTraceListener { get; set; } = true;
        public bool OnlineErrorReporting { get; set; } = false;
    }
}

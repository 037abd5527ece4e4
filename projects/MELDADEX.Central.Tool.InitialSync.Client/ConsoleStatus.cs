/*
 * The state a console status line shows, as its colour: Normal (default colour), Success (green),
 * Warning (yellow) and Error (red).
 */
namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public enum ConsoleStatus
    {
        Normal,
        Success,
        Warning,
        Error
    }
}

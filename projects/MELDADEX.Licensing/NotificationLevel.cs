/*
 * How serious a message the licence engine shows to the user is.
 */
namespace MELDADEX.Licensing
{
    public enum NotificationLevel
    {
        Information,
        Warning,
        Error
    }
}

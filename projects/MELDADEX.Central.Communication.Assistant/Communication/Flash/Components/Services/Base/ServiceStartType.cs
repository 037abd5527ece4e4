namespace MELDADEX.Communication.Flash.Components.Services.Base
{
    /// <summary>
    /// How the diagnostic view starts the hub executable. The value is passed as the first
    /// command-line argument, which the service reads as its service type, so Normal (0) starts
    /// the hub itself.
    /// </summary>
    public enum ServiceStartType
    {
        Normal = 0
    }
}

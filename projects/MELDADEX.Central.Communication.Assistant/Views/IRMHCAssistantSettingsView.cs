using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The settings view of the assistant.
    /// </summary>
    public interface IRMHCAssistantSettingsView : IView
    {
    }
}

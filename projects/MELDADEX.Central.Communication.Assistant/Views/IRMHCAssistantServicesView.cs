using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The services view of the assistant.
    /// </summary>
    public interface IRMHCAssistantServicesView : IView
    {
    }
}

using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The extensions view of the assistant.
    /// </summary>
    public interface IRMHCAssistantExtensionsView : IView
    {
    }
}

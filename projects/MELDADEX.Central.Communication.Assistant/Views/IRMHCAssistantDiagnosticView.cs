using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The diagnostic view of the assistant.
    /// </summary>
    public interface IRMHCAssistantDiagnosticView : IView
    {
    }
}

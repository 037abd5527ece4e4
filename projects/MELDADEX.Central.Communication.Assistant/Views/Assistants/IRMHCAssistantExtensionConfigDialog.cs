using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Assistants
{
    /// <summary>
    /// The dialog that shows the config view of an extension.
    /// </summary>
    public interface IRMHCAssistantExtensionConfigDialog : IDialogView
    {
    }
}

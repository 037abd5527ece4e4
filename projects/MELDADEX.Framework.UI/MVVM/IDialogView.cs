/*
 * A view that can be shown modally with an owner window and return a nullable dialog result.
 */
using System.Windows;

namespace MELDADEX.Framework.UI.MVVM
{
    public interface IDialogView : IView
    {
        Window Owner { get; set; }
        bool? DialogResult { get; set; }

        bool? ShowDialog();
        void Close();
    }
}

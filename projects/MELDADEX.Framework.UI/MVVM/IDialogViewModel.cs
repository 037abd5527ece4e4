/*
 * A view model for dialogs that receives its arguments as an untyped array.
 */
using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Framework.MVVM
{
    public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
    {
        void AssignDialogParameters(params object[] parameters);
    }
}

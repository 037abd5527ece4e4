/*
 * Base of the view models of modal dialogs. ViewManager hands the dialog's parameters to
 * AssignDialogParameters before the dialog is shown. SaveCommand runs OnExecuteSaveCommand, which
 * closes the dialog with the result true; Deactive closes it with false, and when it is called
 * before the dialog is shown, the dialog is not shown at all.
 */
using System.Windows;
using MELDADEX.Framework.MVVM;

namespace MELDADEX.Framework.UI.MVVM
{
    public abstract class DialogViewModelBase : ViewModelBase, IDialogViewModel
    {
        private UICommand saveCommand;

        public UICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new UICommand(ExecuteSaveCommand, CanExecuteSaveCommand);
                }

                return saveCommand;
            }
        }

        internal bool IsDeactivated { get; private set; }

        internal bool IsShownAsDialog { get; set; }

        public void AssignDialogParameters(params object[] parameters)
        {
            IsDeactivated = false;
            OnAssignDialogParameters(parameters ?? new object[0]);
        }

        protected virtual void OnAssignDialogParameters(params object[] parameters)
        {
        }

        protected virtual void OnExecuteSaveCommand(object parameter)
        {
            Close(true);
        }

        protected virtual bool OnCanExecuteSaveCommand(object parameter)
        {
            return true;
        }

        protected void Deactive()
        {
            Close(false);
        }

        private void Close(bool result)
        {
            IsDeactivated = true;
            if (!(View is Window window) || !window.IsVisible)
            {
                return;
            }

            if (IsShownAsDialog)
            {
                window.DialogResult = result;
            }
            else
            {
                window.Close();
            }
        }

        private void ExecuteSaveCommand(object parameter)
        {
            OnExecuteSaveCommand(parameter);
        }

        private bool CanExecuteSaveCommand(object parameter)
        {
            return OnCanExecuteSaveCommand(parameter);
        }
    }
}

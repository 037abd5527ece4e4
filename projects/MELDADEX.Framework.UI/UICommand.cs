/*
 * An ICommand that hands Execute and CanExecute to delegates. CanExecuteChanged is raised only
 * when the owner calls NotifyCanExecuteChanged. The optional name is text a view can show for it.
 */
using System;
using System.Windows.Input;

namespace MELDADEX.Framework.UI
{
    public class UICommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public UICommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public UICommand(string name, Action<object> execute)
            : this(execute, null)
        {
            Name = name;
        }

        public UICommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

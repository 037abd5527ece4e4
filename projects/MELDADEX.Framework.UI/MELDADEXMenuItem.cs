/*
 * One entry of a navigation menu: the text shown, the command it runs with its parameter, and
 * whether it is the selected entry. A change of IsSelected is announced, so the owner can keep a
 * single entry selected.
 */
using System.ComponentModel;

namespace MELDADEX.Framework.UI
{
    public class MELDADEXMenuItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public MELDADEXMenuItem(string header, UICommand command, object commandParameter)
        {
            Header = header;
            Command = command;
            CommandParameter = commandParameter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Header { get; }

        public UICommand Command { get; }

        public object CommandParameter { get; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}

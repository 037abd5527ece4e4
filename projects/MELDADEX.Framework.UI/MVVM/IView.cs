/*
 * A view with a DataContext and a Loaded event.
 */
using System.Windows;

namespace MELDADEX.Framework.UI.MVVM
{
    public interface IView
    {
        object DataContext { get; set; }
        event RoutedEventHandler Loaded;
    }
}

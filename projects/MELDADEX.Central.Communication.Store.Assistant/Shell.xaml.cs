/*
 * Window code-behind whose constructor only loads its XAML layout. It holds no state or logic of
 * its own.
 */
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : System.Windows.Window
    {
        public Shell()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a settings tab page: a TabItem that implements IView and only loads its XAML
 * layout, which holds all its content.
 */
using MELDADEX.Framework.UI.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant.Views.Settings
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantCentralServiceSettings.xaml
    /// </summary>
    public partial class MELDEZOAssistantCentralServiceSettings : TabItem, IView
    {
        public MELDEZOAssistantCentralServiceSettings()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a settings tab: a TabItem implementing IView whose constructor just loads the
 * XAML-defined layout.
 */
using MELDADEX.Framework.UI.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant.Views.Settings
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantSCCSettings.xaml
    /// </summary>
    public partial class MELDEZOAssistantSCCSettings : TabItem, IView
    {
        public MELDEZOAssistantSCCSettings()
        {
            InitializeComponent();
        }
    }
}

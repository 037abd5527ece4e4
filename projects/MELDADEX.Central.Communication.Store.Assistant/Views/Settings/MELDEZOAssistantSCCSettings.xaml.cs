/*
 * Settings tab page whose constructor only loads its XAML. As a TabItem implementing IView, it can
 * be served as a view.
 */
using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Framework.UI.MVVM;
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

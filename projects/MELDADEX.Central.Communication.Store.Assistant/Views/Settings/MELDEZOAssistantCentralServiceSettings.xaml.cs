/*
 * Settings tab page whose constructor only loads its XAML. As a TabItem implementing IView, it can
 * be shown among the assistant's views.
 */
using MELDADEX.Central.Communication.Assistant.Views.Settings;
using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Framework.UI.MVVM;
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

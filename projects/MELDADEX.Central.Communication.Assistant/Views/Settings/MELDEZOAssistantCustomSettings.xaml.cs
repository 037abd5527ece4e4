using MELDADEX.Framework.UI.MVVM;

using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Settings
{
    /// <summary>Represents the view with which a user can configure the MELDADEX Communication Assistant.</summary>
    public partial class MELDEZOAssistantCustomSettings : TabItem, IView
    {
        #region Constructor

        /// <summary>Initialise a new <see cref="MELDEZOAssistantCustomSettings"/>.</summary>
        public MELDEZOAssistantCustomSettings()
        {
            InitializeComponent();
        }

        #endregion

        #region Interface members

        object IView.DataContext
        {
            get { return base.DataContext; }
            set { base.DataContext = value; }
        }

        event RoutedEventHandler IView.Loaded
        {
            add { base.Loaded += value; }
            remove { base.Loaded -= value; }
        }

        #endregion
    }
}

/*
 * Lets the user pick a file. Its BrowseCommand opens an open-file dialog seeded with the current
 * Filter and FileName, then writes the chosen path back to FileName. FileName binds two-way by
 * default, so a bound source receives the new path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace MELDADEX.Framework.UI.Controls
{
    public class FileBrowser : Control
    {
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(FileBrowser), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null));
        /// <summary>
        /// The default filter shows every file; the value uses the dialog's description|pattern
        /// format.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FileBrowser), new PropertyMetadata("All types |*.*"));
        public static readonly DependencyProperty BrowseCommandProperty = DependencyProperty.Register("BrowseCommand", typeof(ICommand), typeof(FileBrowser));

        public string FileName { get => (string)GetValue(FileNameProperty); set => SetValue(FileNameProperty, value); }
        public string Filter { get => (string)GetValue(FilterProperty); set => SetValue(FilterProperty, value); }
        public ICommand BrowseCommand { get => (ICommand)GetValue(BrowseCommandProperty); set => SetValue(BrowseCommandProperty, value); }

        static FileBrowser()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FileBrowser), new FrameworkPropertyMetadata(typeof(FileBrowser)));
        }

        public FileBrowser()
        {
            // Each instance gets its own command, so the control's template can bind a button to
            // it.
            BrowseCommand = new UICommand(ExecuteBrowseCommand);
        }

        private void ExecuteBrowseCommand(object obj)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = Filter,
                FileName = FileName
            };

            // Cancelling or closing the dialog leaves FileName unchanged.
            if (openFileDialog.ShowDialog() != true) return;
            FileName = openFileDialog.FileName;
        }
    }
}

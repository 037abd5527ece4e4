/*
 * Loads the window's layout from its XAML and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant
{
	/// <summary>
	/// Interaction logic for Shell.xaml
	/// </summary>
	public partial class Shell : Window
	{
		public Shell()
		{
			InitializeComponent();
        }

	}
}

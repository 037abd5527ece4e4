/*
 * Validates the configuration file at start-up and, only if it passes, hooks the
 * unhandled-exception handler and initializes the assistant controller. If "-c" was passed, a
 * configuration name is applied first. If validation returns any text, that text is shown with a
 * rerun-setup message and the app shuts down.
 */
using MELDADEX.Central.Communication.Central.Assistant.ViewModels;
using MELDADEX.Central.Communication.Store.Assistant.Controllers;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Communication.Store.Assistant.ViewModels;
using MELDADEX.Central.Communication.Store.Assistant.Views;
using MELDADEX.Framework.UI.Helpers;
using System.Linq;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Assistant
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			// The name is the argument after "-c"; for example, "-c Store2" sets Store2.
			var configIndex = System.Array.IndexOf(e.Args, "-c");
			if (configIndex >= 0 && configIndex + 1 < e.Args.Length)
			{
				Constants.SetAppName(e.Args[configIndex + 1]);
			}

			string result = MELDEZOStoreConfigManager.Instance.ValidateConfigFile(Constants.ConfigFile, false);
			// Blank or null means the file passed; any other text is the error message.
			if (!string.IsNullOrWhiteSpace(result))
			{
				MessageBox.Show(result + ". " + MELDADEX.Central.Communication.Resources.Strings.Message_ReRunWizard, MELDADEX.Central.Communication.Resources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
				Shutdown();
				return;
			}

			// Added only after validation passes, so exceptions thrown earlier in start-up never
			// reach this handler.
			this.DispatcherUnhandledException += App_DispatcherUnhandledException;

			MELDEZOStoreAssistantController.Instance.Initialize();
		}

		private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled keeps the app running. Only exceptions whose text
			// contains the marker below close it.
			e.Handled = true;
			if (e.Exception.ToString().Contains("MELDADEX Store Flash Context Error"))
			{
				MessageBox.Show("Error occurs:" + e.Exception.ToString(), MELDADEX.Central.Communication.Resources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
				Shutdown();
				return;
			}

			MessageBox.Show("Error occurs:" + e.Exception.ToString(), "MELDADEX.Central.Communication.Store.Assistant");
		}
	}
}

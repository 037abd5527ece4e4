using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	public abstract class MELDADEXFlashAssistantExtensionBase : MELDADEXFlashExtensionBase, IRMHFlashAssistantExtension
	{
		/// <summary>
		/// Gets the display name that is shown on the downloaded application, should not be null or empty.
		/// </summary>
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets the UI content that will be shown while on flash management, when user choose this extension as current managing extension. must not be null.
		/// </summary>
		public IView GetView()
		{
			return OnGetView();
		}

		/// <summary>
		/// Saves the changes made in the extension.
		/// </summary>
		public void Save()
		{
			OnSave();
		}

		protected virtual void OnSave()
		{
		}

		/// <summary>
		/// Called To GetViewModel of <see cref="GetView"/>
		/// </summary>
		protected abstract IView OnGetView();

		/// <summary>
		/// Gets the description of the downloaded extension, can be null or empty.
		/// </summary>
		public virtual string Description { get; }

		/// <summary>
		/// Gets the database connection string for the extension.
		/// </summary>
		public new string ConnectionString => InitArgument.Config.MainDatabaseConnectionString;

		/// <summary>
		/// Gets the vault connection string for the extension.
		/// </summary>
		public new string VaultConnectionString => InitArgument.Config.MainVaultConnectionString;

		public bool EnableWhileServiceRunning => false;
	}
}

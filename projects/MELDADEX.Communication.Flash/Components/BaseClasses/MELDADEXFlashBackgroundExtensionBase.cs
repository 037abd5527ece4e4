using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// Abstract class for developing Flash Background extensions.
	/// </summary>
	
	public abstract class MELDADEXFlashBackgroundExtensionBase : MELDADEXFlashExtensionBase, IRMHFlashBackgroundExtension
	{
		/// <summary>
		/// Gets a value indicating whether custom MELDADEX configuration is used instead of the one in the context.
		/// </summary>

		public virtual bool UseCustomConfig { get; }

		/// <summary>
		/// Gets a value indicating whether processing is in progress.
		/// </summary>
		public bool IsProcessing { get; protected set; } = false;

		/// <summary>
		/// Gets the database connection string for the extension.
		/// </summary>
		public new string ConnectionString => InitArgument.Config.MainDatabaseConnectionString;

		/// <summary>
		/// Gets the vault connection string for the extension.
		/// </summary>
		public new string VaultConnectionString => InitArgument.Config.MainVaultConnectionString;

		/// <summary>
		/// Gets the hub proxy for communication with the Flash service hub.
		/// </summary>
		public IRMHFlashHubProxy HubProxy => InitArgument.HubProxy;

		/// <summary>
		/// Exct and start the background routine.
		/// </summary>
		public async void Execute()
		{
			if (IsProcessing || IsInitialized == false)
			{
				return;
			}

			IsProcessing = true;
			try
			{
				await OnExecuteAsync();
			}
			catch (Exception e)
			{
				// The cycle failed; the next cycle runs as scheduled.
				Logger.Error(e);
			}
			finally
			{
				IsProcessing = false;
			}
		}

		/// <summary>
		/// Feedback the BO Group status.
		/// </summary>
		/// <param name="package">The package representing the BO group status.</param>
		public void FeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
		{
			OnFeedbackBoGroupStatus(package);
		}

		/// <summary>
		/// Feedback the BO status.
		/// </summary>
		/// <param name="package">The package representing the BO status.</param>
		public void FeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package)
		{
			OnFeedbackBoStatus(package);
		}

		/// <summary>
		/// Handles the logic for processing the BO status feedback.
		/// </summary>
		/// <param name="package">The package representing the BO status.</param>
		protected virtual void OnFeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package)
		{
		}

		/// <summary>
		/// Handles the logic for processing the BO group status feedback.
		/// </summary>
		/// <param name="package">The package representing the BO group status.</param>
		protected virtual void OnFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
		{
		}

		/// <summary>
		/// Defines the job for background extension.
		/// </summary>
		protected abstract Task OnExecuteAsync();

		/// <summary>
		/// Gets the interval between each processing cycle.
		/// </summary>
		public virtual int ProcessInterval { get; } = 1000;
	}
}

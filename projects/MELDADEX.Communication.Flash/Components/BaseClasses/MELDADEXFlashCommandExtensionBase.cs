using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// Abstract class for developing Flash Command extensions.
	/// </summary>
	public abstract class MELDADEXFlashCommandExtensionBase : MELDADEXFlashExtensionBase, IRMHFlashCommandExtension
	{
		/// <summary>
		/// Gets the supported command names.
		/// </summary>
		public IEnumerable<string> CommandNames => Processors.Keys;

		/// <summary>
		/// Gets the command processors.
		/// </summary>
		protected Dictionary<string, IRMHFlashCommandProcessor> Processors { get; } = new();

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
		/// Gets a value indicating whether processing is in progress.
		/// </summary>
		public bool IsProcessing { get; protected set; }

		/// <summary>
		/// Executes the specified command.
		/// </summary>
		/// <param name="command">The command to execute.</param>
		public void Execute(BusinessCommand command)
		{
			OnExecute(command);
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
		/// Registers a command processor with the extension.
		/// </summary>
		/// <param name="processor">The command processor to be registered.</param>
		public void RegisterCommand(IRMHFlashCommandProcessor processor)
		{
			OnRegisterCommand(processor);
		}

		/// <summary>
		/// Registers a command processor with the extension.
		/// </summary>
		/// <param name="processor">The command processor to be registered.</param>
		protected virtual void OnRegisterCommand(IRMHFlashCommandProcessor processor)
		{
			if (Processors.ContainsKey(processor.CommandName))
			{
				Processors[processor.CommandName] = processor;
				return;
			}

			Processors.Add(processor.CommandName, processor);
		}

		/// <summary>
		/// Executes the specified command based on the provided parameters.
		/// </summary>
		/// <param name="command">The command parameter.</param>
		protected virtual void OnExecute(BusinessCommand command)
		{
			try
			{
				Task.Run(async () =>
					{
						await Processors[command.CommandName].Process(command.CommandParameter);
					})
					.GetAwaiter()
					.GetResult();
			}
			catch (System.Exception e)
			{
				Logger.Error(e);
			}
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
	}
}

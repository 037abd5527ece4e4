using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// Represents the context for MELDADEX Flash.
	/// </summary>
	public abstract class MELDADEXFlashContext : MELDADEXFlashComponent<MELDADEXFlashContextInitArgument>, IRMHFlashContext
	{
		/// <summary>
		/// Gets the time interval for updating the last pending jobs count.
		/// </summary>
		public static TimeSpan LastPendingJobsCountUpdateInterval = TimeSpan.FromSeconds(2);

		/// <summary>
		/// Gets or sets the dictionary of vaults indexed by unique identifier.
		/// </summary>
		public Dictionary<Guid, IRMHFlashVault> Vaults { get; private set; }

		/// <summary>
		/// Gets the Flash vault manager instance.
		/// </summary>
		public IRMHFlashVaultManager VaultManager => InitArgument.VaultManager;

		/// <summary>
		/// Gets the Flash memory cache manager instance.
		/// </summary>
		public IRMHFlashMemoryCacheManager CacheManager => InitArgument.CacheManager;

		/// <summary>
		/// Gets the Flash service hub configuration instance.
		/// </summary>
		public MELDADEXFlashHubConfig Config => InitArgument.HubConfig;

		/// <summary>
		/// Gets the current destination of the Flash service hub.
		/// </summary>
		public Destination CurrentDestination => InitArgument.HubConfig.CurrentDestination;

		/// <summary>
		/// Gets the list of related Flash service configurations.
		/// </summary>
		public List<MELDADEXFlashServiceConfig> RelatedServices { get; }

		/// <summary>
		/// Gets the read-only dictionary of subservice statuses indexed by component ID.
		/// </summary>
		public ReadOnlyDictionary<Guid, MELDADEXFlashSubServiceStatus> SubServiceStatuses { get; }

		/// <summary>
		/// Gets the dictionary of oversea hub statuses indexed by destination.
		/// </summary>
		public ReadOnlyDictionary<Destination, MELDADEXFlashOverseaHubStatus> OverseaHubStatuses { get; }

		/// <summary>
		/// Gets the dictionary of pending business object counts for related Flash services by destination.
		/// </summary>
		public virtual Dictionary<Destination, int> PendingJobsCount => pendingJobsCount.GetModel();

		/// <summary>
		/// Gets the desictionary of failed business object counts for related Flash services by destination.
		/// </summary>
		public virtual Dictionary<Destination, int> FailedJobsCount => failedJobsCount.GetModel();

		private LazyUpdateModel<Dictionary<Destination, int>> pendingJobsCount;
		private LazyUpdateModel<Dictionary<Destination, int>> failedJobsCount;

		private Dictionary<Guid, MELDADEXFlashSubServiceStatus> subServiceStatuses = new();
		private Dictionary<Destination, MELDADEXFlashOverseaHubStatus> overseaHubStatuses = new();

		public MELDADEXFlashContext()
		{
			SubServiceStatuses =
				new ReadOnlyDictionary<Guid, MELDADEXFlashSubServiceStatus>(subServiceStatuses);

			OverseaHubStatuses =
				new ReadOnlyDictionary<Destination, MELDADEXFlashOverseaHubStatus>(overseaHubStatuses);

			RelatedServices = new List<MELDADEXFlashServiceConfig>();

			pendingJobsCount = new LazyUpdateModel<Dictionary<Destination, int>>(
				new Dictionary<Destination, int>(),
				LastPendingJobsCountUpdateInterval,
				UpdatePendingJobsCount);

			failedJobsCount = new LazyUpdateModel<Dictionary<Destination, int>>(
				new Dictionary<Destination, int>(),
				LastPendingJobsCountUpdateInterval,
				UpdateFailedJobsCount);
		}

		protected DictionaryList<Destination, Guid> VaultsMapper { get; set; }

		/// <summary>
		/// Breaks down a complex destination into its individual destinations. Should be overridden in derived classes for custom implementation.
		/// </summary>
		/// <param name="destination">The destination to be broken down.</param>
		/// <returns>List of MELDADEXFlashDestinations</returns>
		public IEnumerable<Destination> BreakdownDestination(Destination destination)
		{
			return OnBreakdownDestination(destination);
		}

		/// <summary>
		/// Gets a list of related vaults based on the provided destination.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <returns>A list of related vaults.</returns>
		public IEnumerable<IRMHFlashVault> GetRelatedVaults(Destination destination)
		{
			return OnGetRelatedVaults(destination);
		}

		/// <summary>
		/// Stops all related services.
		/// </summary>
		public void StopAllServices()
		{
			try

			{
				if (string.IsNullOrEmpty(Config.ServiceName))
				{
					return;
				}

				if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
				{

					List<Task> stopTasks = new List<Task>();

					stopTasks.Add(OnStopService(Config.ServiceName));
					foreach (var outputGateway in Config.OutputGateways)
					{
						stopTasks.Add(OnStopService(outputGateway.ServiceName));
					}

					foreach (var boProcessor in Config.BoProcessors)
					{
						stopTasks.Add(OnStopService(boProcessor.ServiceName));
					}

					stopTasks.Add(OnStopService(Config.CustomService.ServiceName));
					foreach (var inputGateway in Config.InputGateways)
					{
						stopTasks.Add(OnStopService(inputGateway.ServiceName));

					}
					Task.WaitAll(stopTasks.ToArray());
				}
			}
			catch (Exception e)
			{
				Logger.Error($"Failed to Stop the service: {e}\nPlease check the services log or system event viewer for more details.");
			}
		}
		
		/// <summary>
		/// Handles the signal received indicating that synchronization with an oversea hub is successful.
		/// </summary>
		/// <param name="destination">The destination representing the oversea hub.</param>
		public void GotSyncSignal(Destination destination)
		{
			if (overseaHubStatuses.ContainsKey(destination) == false)
			{
				overseaHubStatuses.Add(destination, new MELDADEXFlashOverseaHubStatus
				{
					Destination = (int)destination
				});
			}

			overseaHubStatuses[destination].CurrentState = MELDADEXFlashNodeStatusEnum.Connected;
			overseaHubStatuses[destination].LastSync = DateTime.Now;
		}

		/// <summary>
		/// Handles the signal received indicating that connection with an oversea hub is not successful.
		/// </summary>
		/// <param name="destination">The destination representing the oversea hub.</param>
		public void GotDisconnectedSignal(Destination destination)
		{
			if (overseaHubStatuses.ContainsKey(destination) == false)
			{
				overseaHubStatuses.Add(destination, new MELDADEXFlashOverseaHubStatus
				{
					Destination = (int)destination
				});
			}

			overseaHubStatuses[destination].CurrentState = MELDADEXFlashNodeStatusEnum.Disconnected;
		}

		/// <summary>
		/// Updates the status of an oversea hub.
		/// </summary>
		/// <param name="overseaHubStatus">The status object representing the oversea hub.</param>
		public void UpdateOverseaHubStatus(MELDADEXFlashOverseaHubStatus overseaHubStatus)
		{

			var destination = new Destination(overseaHubStatus.Destination);
			if (overseaHubStatuses.ContainsKey(destination) == false)
			{
				overseaHubStatuses.Add(destination, overseaHubStatus);

			}
			else
			{
				overseaHubStatuses[destination] = overseaHubStatus;
			}

		}

		/// <summary>
		/// Requests the hosting status of all subservices.
		/// </summary>
		public void RequestSubServiceHostingStatus()
		{
			foreach (var subServiceStatus in SubServiceStatuses.Values)
			{
				subServiceStatus.GetHostingStatus(true);
			}
		}

		/// <summary>
		/// Handles the handshake signal received from another service or hub.
		/// </summary>
		/// <param name="package">The handshake data transfer object containing the package.</param>
		public void GotHandshakeSignal(IRMHHandshakeDataTransferObject package)
		{
			var destination = new Destination(package.FromDestination);
			if (overseaHubStatuses.ContainsKey(destination) == false)
			{
				overseaHubStatuses.Add(destination, new MELDADEXFlashOverseaHubStatus
				{
					Destination = (int)destination
				});
			}

			overseaHubStatuses[destination].CurrentState = MELDADEXFlashNodeStatusEnum.Connected;
			overseaHubStatuses[destination].LastHandshake = DateTime.Now;
			overseaHubStatuses[destination].Version = package.Version;
		}

		protected override void OnInitialize(MELDADEXFlashContextInitArgument argument)
		{
			base.OnInitialize(argument);

			Vaults = new Dictionary<Guid, IRMHFlashVault>();
			VaultsMapper = new DictionaryList<Destination, Guid>();
			foreach (var vault in argument.HubConfig.Vaults)
			{
				VaultsMapper.Add(vault.Destination, vault.ComponentID);
				IRMHFlashVault v = argument.VaultManager.Get(vault.ConnectionString);
				Vaults.Add(vault.ComponentID, v);

				if (vault.Destination != (int)CurrentDestination)
				{
					overseaHubStatuses.Add(vault.Destination, new MELDADEXFlashOverseaHubStatus
					{
						Destination = (int)vault.Destination
					});
				}
			}

			subServiceStatuses.Add(argument.HubConfig.ComponentID, new MELDADEXFlashSubServiceStatus(argument.HubConfig.ComponentID, argument.HubConfig.ServiceName, MELDADEXFlashServiceType.Hub));
			foreach (var inputGateway in argument.HubConfig.InputGateways)
			{
				subServiceStatuses.Add(inputGateway.ComponentID, new MELDADEXFlashSubServiceStatus(inputGateway.ComponentID, inputGateway.ServiceName, MELDADEXFlashServiceType.InputGateway));
			}

			foreach (var outputGateway in argument.HubConfig.OutputGateways)
			{
				subServiceStatuses.Add(outputGateway.ComponentID, new MELDADEXFlashSubServiceStatus(outputGateway.ComponentID, outputGateway.ServiceName, MELDADEXFlashServiceType.OutputGateway));
			}

			foreach (var boProc in argument.HubConfig.BoProcessors)
			{
				subServiceStatuses.Add(boProc.ComponentID, new MELDADEXFlashSubServiceStatus(boProc.ComponentID, boProc.ServiceName, MELDADEXFlashServiceType.BoProcessor));
			}

			subServiceStatuses.Add(argument.HubConfig.CustomService.ComponentID, new MELDADEXFlashSubServiceStatus(argument.HubConfig.CustomService.ComponentID, argument.HubConfig.CustomService.ServiceName, MELDADEXFlashServiceType.CustomService));
		}

		/// <summary>
		/// Breaks down a complex destination into its individual destinations. Should be overridden in derived classes for custom implementation.
		/// </summary>
		/// <param name="destination">The destination to be broken down.</param>
		/// <returns>List of MELDADEXFlashDestinations</returns>
		protected virtual IEnumerable<Destination> OnBreakdownDestination(Destination destination)
		{
			yield return destination;
		}

		/// <summary>
		/// Gets a list of related vaults based on the provided destination.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <returns>A list of related vaults.</returns>
		protected virtual IEnumerable<IRMHFlashVault> OnGetRelatedVaults(Destination destination)
		{
			if (VaultsMapper.ContainsKey(destination) == false)
			{
				yield break;
			}

			foreach (var id in VaultsMapper[destination])
			{
				if (Vaults.ContainsKey(id))
				{
					yield return Vaults[id];
				}
			}
		}

		protected virtual Task OnStopService(string serviceName)
		{
			if (string.IsNullOrWhiteSpace(serviceName))
			{
				return Task.FromResult(0);
			}
			return Task.Run(() =>
				   { ServiceHelper.StopService(serviceName, 30); });
		}

		/// <summary>
		/// Updates the count of pending jobs for each single destination.
		/// </summary>
		/// <param name="pendingCounts">The dictionary to store the pending job counts.</param>
		protected virtual void UpdatePendingJobsCount(Dictionary<Destination, int> pendingCounts)
		{
			var destinations = VaultsMapper.Keys.Where(o => o.IsSingleDestination);

			foreach (var destination in destinations)
			{
				if (pendingCounts.ContainsKey(destination) == false)
				{
					pendingCounts.Add(destination, 0);
				}

				var v = GetRelatedVaults(destination).FirstOrDefault();
				if (v != null)
				{
					pendingCounts[destination] = (int)v.Count<BusinessObjectHolder>();
				}
			}
		}

		/// <summary>
		/// Updates the count of failed jobs for each single destination.
		/// </summary>
		/// <param name="failedJobCounts">The dictionary to store the failed job counts.</param>
		protected virtual void UpdateFailedJobsCount(Dictionary<Destination, int> failedJobCounts)
		{
			var destinations = VaultsMapper.Keys.Where(o => o.IsSingleDestination);

			foreach (var destination in destinations)
			{
				if (failedJobCounts.ContainsKey(destination) == false)
				{
					failedJobCounts.Add(destination, 0);
				}

				var v = GetRelatedVaults(destination).FirstOrDefault();
				if (v != null)
				{
					failedJobCounts[destination] = (int)v.Count<BusinessObjectFailedHolder>();
				}
			}
		}
	}
}

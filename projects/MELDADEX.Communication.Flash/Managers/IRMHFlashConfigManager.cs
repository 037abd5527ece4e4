/*
 * Sets the contract for reloading, saving, creating and editing the hub configuration, and for
 * repairing a config file asynchronously. It inherits IRMHManager with Guid and
 * MELDADEXComponentConfig as type arguments.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Managers
{
	public interface IRMHFlashConfigManager : IRMHManager<Guid, MELDADEXComponentConfig, MELDADEXFlashConfigManagerInitArgument>
	{
		string DefaultConfigFile { get; }
		string ConfigFile { get; }

		void Reload();
		void Reload(string configFile);
		void Save(MELDADEXFlashHubConfig hubConfig);
		void SaveAs(MELDADEXFlashHubConfig hubConfig, string fileName);
		MELDADEXFlashHubConfig HubConfig { get; }
		MELDADEXFlashRuntimeConfig RuntimeConfig { get; }
		void BuildAdditionalServiceConfig(MELDADEXFlashHubConfig hubConfig, int currentStoreID, IEnumerable<int> storeIDS);
		MELDADEXFlashHubConfig CreateHubConfig();
		void UpdateHubName(int currentStoreID);
		bool UpdateOutputDestination(MELDADEXFlashHubConfig hubConfig, Destination destination, string destinationUrl);
		Task ValidateAndRepairConfigFile(string fileName);
	}

	/// <summary>
	/// The generic version of IRMHFlashConfigManager, allowing to specific a concrete MELDADEXFlashHubConfig entity.
	/// </summary>
	public interface IRMHFlashConfigManager<T> : IRMHFlashConfigManager where T : MELDADEXFlashHubConfig
	{
		/// <summary>
		/// Gives the same configuration typed as T, alongside the base HubConfig property.
		/// </summary>
		T SpecificHubConfig { get; }
		/// <summary>
		/// Because T derives from MELDADEXFlashHubConfig, a call through this generic interface
		/// with a T argument binds to this overload rather than the base Save. Implementers must
		/// therefore supply both the base and T-typed versions of Save, SaveAs,
		/// BuildAdditionalServiceConfig and UpdateOutputDestination.
		/// </summary>
		void Save(T hubConfig);

		void SaveAs(T hubConfig, string fileName);


		void BuildAdditionalServiceConfig(T hubConfig, int currentStoreID, IEnumerable<int> storeIDS);

		T CreateSpecificHubConfig();

		bool UpdateOutputDestination(T hubConfig, Destination destination, string destinationUrl);
	}
}

/*
 * Resolves a flash vault for each destination. Initialization records each configured
 * destination's connection string, and Get(destination) turns a destination into that string. The
 * string-keyed lookup creates, initializes and registers a vault the first time a connection
 * string is requested. One manager is shared through Instance, and every vault it builds gets the
 * manager's runtime config, folder and logger.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Managers;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;

namespace MELDADEX.Communication.Flash.Managers
{
    public class MELDADEXFlashVaultManager : MELDADEXVaultManager<IRMHFlashVault, MELDADEXFlashVaultManagerInitArgument>, IRMHFlashVaultManager
    {
        #region Properties

        private static MELDADEXFlashVaultManager instance;

        /// <summary>
        /// Maps a destination to its connection string, and the connection string is also the vault
        /// registry key.
        /// </summary>
        private Dictionary<Destination, string> vaultMapper = new Dictionary<Destination, string>();

        public static MELDADEXFlashVaultManager Instance
        {
            get
            {
                // Created on first access; later reads return the same manager.
                if (instance is null)
                    instance = new MELDADEXFlashVaultManager();

                return instance;
            }
        }

        public MELDADEXFlashRuntimeConfig RuntimeConfig => InitArgument.RuntimeConfig;
		#endregion

		#region Methods
		public IRMHFlashVault Get(Destination destination)
        {
            if (vaultMapper.ContainsKey(destination))
                return Get(vaultMapper[destination]);

            // An unmapped destination throws instead of getting a vault.
            throw new Exception($"MELDADEX Vault for destination {destination} has not been configed.");
        }

        #region Overrides

        protected override void OnInitialize(MELDADEXFlashVaultManagerInitArgument argument)
        {
            base.OnInitialize(argument);

            foreach (MELDADEXFlashVaultConfig config in argument.VaultConfigs)
            {
                Map(config.Destination, config.ConnectionString);
            }
        }

        protected override IRMHFlashVault OnGet(string key)
        {
            // An already registered vault is reused, so each connection string gets one vault.
            if (Contains(key))
                return base.OnGet(key);

            var vault = new MELDADEXFlashVault();
            vault.Initialize(new MELDADEXFlashVaultInitArgument()
            {
                Config = new MELDADEXVaultConfig { ConnectionString = key, ComponentID = Guid.NewGuid() },
                RuntimeConfig = RuntimeConfig,
                Location = InitArgument.Folder,
                Logger = Logger
            });

            Register(key, vault);

            return base.OnGet(key);
        }
        #endregion

        /// <summary>
        /// A later config for the same destination replaces the earlier one, so the last matching
        /// VaultConfigs entry wins.
        /// </summary>
        protected void Map(Destination destination, string connectionString)
        {
            if (!vaultMapper.ContainsKey(destination))
                vaultMapper.Add(destination, connectionString);
            else
                vaultMapper[destination] = connectionString;
        }

        #endregion
    }
}

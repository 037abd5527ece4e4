/*
 * Base for named command handlers: Process forwards the raw parameter string to the subclass's
 * OnProcess and returns its success flag. The connection strings, hub proxy, flash context and
 * config are read from InitArgument on every access, so they can be used only after initialization
 * has set that argument.
 */
using MELDADEX.Communication.Flash.Arguments;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components
{
    public abstract class MELDADEXFlashCommandProcessor<TArgs> : MELDADEXFlashComponent<TArgs>, IRMHFlashCommandProcessor where TArgs: MELDADEXFlashCommandProcessorInitArgument
    {
        public abstract string CommandName { get; }
        public string ConnectionString => InitArgument.Config.MainDatabaseConnectionString;
        public string VaultConnectionString => InitArgument.Config.MainVaultConnectionString;
        public IRMHFlashHubProxy HubProxy => InitArgument.HubProxy;

        public IRMHFlashContext FlashContext => InitArgument.FlashContext;
        public Framework.Structural.Models.MELDADEXServiceConfig Config => InitArgument.Config;

        public async Task<bool> Process(string parameter)
        {
            return await OnProcess(parameter);
        }
        protected abstract Task<bool> OnProcess(string parameter);
    }
}

/*
 * Command extension exported through MEF. On initialization it creates one
 * UpdateTransferOrderCommand, passes it the config, flash and service contexts, hub proxy and
 * logger from the base class's InitArgument, and registers it with the host.
 */
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Arguments;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System;
using System.Composition;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper
{
    [Export(typeof(IRMHFlashCommandExtension))]
    public class MELDEZOStoreSyncHelperCommandExtension : MELDADEXFlashCommandExtensionBase
    {
        public const string ModuleName = "MELDADEX SyncHelper Command Extension - Store Side";

        public override string Name => ModuleName;
        /// <summary>
        /// A new Guid is built from the same literal on every read, so the value never changes.
        /// </summary>
        public override Guid ExtensionGuid => new Guid("{611099dc-d48a-4297-89c7-4ea1d1d47dc4}");

        protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
        {
            // Runs first, because the command's init values are read from InitArgument, not from
            // the argument parameter.
            base.OnInitialize(argument);
            var updateTransferOrderCommand = new UpdateTransferOrderCommand();
            updateTransferOrderCommand.Initialize(new UpdateTransferOrderCommandInitArgument
            {
                Config = InitArgument.Config,
                FlashContext = InitArgument.FlashContext,
                ServiceContext = InitArgument.ServiceContext,
                HubProxy = InitArgument.HubProxy,
                Logger = InitArgument.Logger,
            });
            RegisterCommand(updateTransferOrderCommand);
        }
    }
}

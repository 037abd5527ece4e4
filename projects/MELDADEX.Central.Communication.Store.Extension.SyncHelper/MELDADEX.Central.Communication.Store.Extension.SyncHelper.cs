/*
 * Plugs a store-side sync helper into the flash command host. The Export attribute lets
 * System.Composition discover the class as an IRMHFlashCommandExtension. Initialization builds a
 * single UpdateTransferOrderCommand, hands it the extension's own services, and registers it.
 */
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System;
using System.Composition;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Central.Communication.Helpers;
using System.Data.SqlClient;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Framework.CommonUtilities;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Arguments;
using MELDADEX.SyncClientHelper.Models.Parameters;
using Newtonsoft.Json;
using System.Data.Common;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper
{
    [Export(typeof(IRMHFlashCommandExtension))]
    public class MELDEZOStoreSyncHelperExtension : MELDADEXFlashCommandExtensionBase
    {
        public const string ModuleName = "MELDADEX SyncHelper Extension - Store Side";

        public override string Name => ModuleName;

        /// <summary>
        /// A new Guid is parsed from the constant string on every access, so each call returns an
        /// equal value; changing the string gives the extension a different identity.
        /// </summary>
        public override Guid ExtensionGuid => new Guid("{611099dc-d48a-4297-89c7-4ea1d1d47dc4}");

        protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
        {
            // The base call runs before the command is built, and the command setup then reads
            // Config, FlashContext, Logger, ServiceContext and HubProxy from this.InitArgument.
            base.OnInitialize(argument);

            UpdateTransferOrderCommand updateTransferOrderCommand = new UpdateTransferOrderCommand();
            updateTransferOrderCommand.Initialize(new UpdateTransferOrderCommandInitArgument()
            {
                Config = this.InitArgument.Config,
                FlashContext = this.InitArgument.FlashContext,
                Logger = this.InitArgument.Logger,
                ServiceContext = this.InitArgument.ServiceContext,
                HubProxy = this.InitArgument.HubProxy
            });
            // Registration comes after Initialize, so the command is already holding its
            // configuration and services when it is registered.
            RegisterCommand(updateTransferOrderCommand);
        }
    }
}

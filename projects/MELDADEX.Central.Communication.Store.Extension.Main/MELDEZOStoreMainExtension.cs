/*
 * A store-side flash extension, exported through System.Composition. On initialization it creates
 * the RandomWeightEAN13 command and initializes it with an argument built from this extension's
 * own config, contexts, hub proxy and logger. It then registers the command, so initialization
 * comes before registration.
 */
using System;
using MELDADEX.Central.Communication.Store.Extension.Main.Commands;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System.Composition;
using MELDADEX.Central.Communication.Store.Extension.Main.Arguments;

namespace MELDADEX.Central.Communication.Store.Extension.Main
{
    /// <summary>
    /// Makes this class discoverable as an IRMHFlashCommandExtension by the composition container.
    /// </summary>
    [Export(typeof(IRMHFlashCommandExtension))]
    public class MELDEZOStoreMainExtension : MELDADEXFlashCommandExtensionBase
    {
        public const string ModuleName = "MELDEZO Main Extension - Store Side";
        public override string Name => ModuleName;
        
        /// <summary>
        /// A new Guid is built on each read, always with the same fixed value.
        /// </summary>
        public override System.Guid ExtensionGuid => new Guid("{061DAC7D-1D60-4E8B-B9FB-2278A42EB5DF}");

        protected override void OnInitialize(MELDADEX.Communication.Flash.Arguments.MELDADEXFlashExtensionInitArgument argument)
        {
            // The base class initializes first, and the values below are read from InitArgument
            // only after that.
            base.OnInitialize(argument);

            // The command receives the same values this extension holds.
            var randomWeightEAN13CommandArgument = new RandomWeightEAN13CommandInitArgument()
            {
                Config = InitArgument.Config,
                FlashContext = InitArgument.FlashContext,
                ServiceContext = InitArgument.ServiceContext,
                HubProxy = InitArgument.HubProxy,
                Logger = InitArgument.Logger
            };

            var randomWeightEAN13Command = new RandomWeightEAN13Command();

            randomWeightEAN13Command.Initialize(randomWeightEAN13CommandArgument);

            RegisterCommand(randomWeightEAN13Command);
        }
    }
}

/*
 * Drives a flash service without a hub through its Received entry point. Each test builds
 * packages, serializes them the way they travel, sends them in, and works the queue in the test
 * thread. Processors that record into the static Reached list stand in for the real ones, so the
 * tests can check which packages reached a processor and in what order. Other tests check that
 * packages are refused before Ready, that a package with an unknown type is queued only once, and
 * that command packages are routed to the command extension mapped to their name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural.Models;
using Newtonsoft.Json;
using Xunit;

namespace MELDADEX.Tests.Flash
{
    public class FlashPackageProcessorTests : IDisposable
    {
        /// <summary>
        /// A per-instance log folder, removed in Dispose.
        /// </summary>
        private readonly string logFolder = Path.Combine(Path.GetTempPath(), "meldadex-flash-" + Guid.NewGuid().ToString("N"));
        private readonly TestService service;
        /// <summary>
        /// Static because the nested recorder classes hold no reference to the test instance. The
        /// constructor clears it, and xUnit runs the tests of one class one after another.
        /// </summary>
        private static readonly List<(MELDADEXDataTransferObjectPackageType Type, Guid PackageId)> Reached = new();

        public FlashPackageProcessorTests()
        {
            Reached.Clear();
            var logger = new MELDADEXLogger();
            logger.Initialize(new MELDADEXLoggerInitArgument { SourceName = "Test", Folder = logFolder + "/", FileName = "Test" });
            service = new TestService();
            // A minimal config with destination 5 and no hub proxy. Send addresses every package
            // to this destination.
            service.Initialize(new MELDADEXFlashCustomServiceInitArgument
            {
                Config = new MELDADEXFlashCustomServiceConfig { ComponentID = Guid.NewGuid(), ServiceName = "Test", CurrentDestination = new Destination(5), RuntimeConfig = new MELDADEXFlashRuntimeConfig() },
                Logger = logger,
                FlashContext = new TestFlashContext()
            });
        }

        public void Dispose()
        {
            if (Directory.Exists(logFolder)) Directory.Delete(logFolder, true);
        }

        /// <summary>
        /// One package of each type the service handles. TotalNotifications is set to 1 on the
        /// notify package, and both feedback packages name this service as ToService.
        /// </summary>
        private MELDADEXFlashDTOPackageBase[] OnePackageOfEachType() => new MELDADEXFlashDTOPackageBase[]
        {
            new RMHDTONotifyBOPackage(service) { TotalNotifications = 1 },
            new RMHDTORequestNewBOPackage(service),
            new RMHDTOReceiveNewBOPackage(service),
            new RMHDTOFeedbackBoStatusPackage(service) { ToService = service.ServiceID },
            new RMHDTOFeedbackBoGroupStatusPackage(service) { ToService = service.ServiceID },
            new RMHDTOUpdateConfigPackage(service),
            new RMHDTOUpdateStatusPackage(service) { State = MELDADEXFlashServiceState.Ready },
        };

        /// <summary>
        /// A fresh PackageId per send lets Reached tell packages apart. The result is the
        /// serialized service result returned by Received.
        /// </summary>
        private string Send(MELDADEXFlashDTOPackageBase package, int? packageType = null)
        {
            package.PackageId = Guid.NewGuid();
            package.ToDestination = service.CurrentDestination;
            // SerializePackage is generic, so it is closed over the package's runtime type by
            // reflection. The package is then serialized as its own type rather than the base
            // type.
            var dto = (IRMHDataTransferObject)typeof(MELDADEX.Communication.Flash.Extensions.MELDADEXDataTransferObjectExtensions).GetMethod("SerializePackage")
                .MakeGenericMethod(package.GetType()).Invoke(null, new object[] { package });
            dto.Multiple = 1;
            // Overriding PackageType lets a test send a type number that no processor is
            // registered for.
            if (packageType != null) dto.PackageType = packageType.Value;
            return service.Received(dto.SerializeDTOParam()).GetAwaiter().GetResult();
        }

        [Fact]
        public void A_package_of_each_type_reaches_its_package_processor()
        {
            // The recorders are registered on top of those from RegisterPackageProcessors, so each
            // package type is caught before real work happens.
            service.UseRecordingProcessors();
            service.UpdateState(MELDADEXFlashServiceState.Ready);
            var expected = new List<(MELDADEXDataTransferObjectPackageType, Guid)>();

            foreach (var package in OnePackageOfEachType())
            {
                Assert.True(ServiceResults.IsOk(Send(package).DeserializeDTOParam<MELDADEXServiceResult>()));
                expected.Add((package.PackageType, package.PackageId));
            }
            service.ProcessQueue();

            // Config and status updates are handled on receipt, the rest when the queue is worked.
            Assert.Equal(expected, Reached.OrderBy(o => expected.IndexOf(o)));
        }

        [Fact]
        public void Business_object_packages_are_refused_until_the_service_is_ready()
        {
            service.UseRecordingProcessors();
            // WaitingForSubServices stands for any state other than Ready.
            service.UpdateState(MELDADEXFlashServiceState.WaitingForSubServices);

            var refused = Send(new RMHDTOReceiveNewBOPackage(service)).DeserializeDTOParam<MELDADEXServiceResult>();
            // The status update is sent in the same not-ready state. Its appearance as the only
            // entry in Reached shows that the refused package never reached the queue.
            Send(new RMHDTOUpdateStatusPackage(service));
            service.ProcessQueue();

            Assert.False(ServiceResults.IsOk(refused));
            Assert.Equal(new[] { MELDADEXFlashDTOPackageType.UpdateStatus }, Reached.Select(o => o.Type));
        }

        [Fact]
        public void A_package_that_only_the_default_processor_takes_is_queued_once()
        {
            service.UpdateState(MELDADEXFlashServiceState.Ready);

            // Type 99 matches no registered processor. The recorders are not registered in this
            // test.
            Assert.True(ServiceResults.IsOk(Send(new RMHDTONotifyBOPackage(service), packageType: 99).DeserializeDTOParam<MELDADEXServiceResult>()));

            // The queue holds exactly one entry for the one package sent.
            Assert.Single(service.Context.PackageQueue);
        }

        [Fact]
        public void A_command_package_reaches_the_command_extension_that_owns_the_command()
        {
            var extension = new TestCommandExtension();
            // The extension is stored under its name, and the mapper sends the command name DoIt
            // to that name.
            service.Context.CommandExtensions[extension.Name] = extension;
            service.Context.CommandExtensionMapper["DoIt"] = extension.Name;
            service.UpdateState(MELDADEXFlashServiceState.Ready);

            // Built as the hub proxy's AddCommandToHolder builds it.
            Send(new RMHDTOReceiveNewBOPackage(service) { DataRootType = DataRootType.Command, BusinessObjectData = DataStringHelper.Compress("DoIt", new DataStringHelperTests.NamedParameter { Name = "x" }) });
            // The second send has the same payload with DataRootType BusinessObject. The assertion
            // on Single shows it is not run as a command.
            Send(new RMHDTOReceiveNewBOPackage(service) { DataRootType = DataRootType.BusinessObject, BusinessObjectData = DataStringHelper.Compress("DoIt", new DataStringHelperTests.NamedParameter { Name = "y" }) });
            service.ProcessQueue();

            var command = Assert.Single(extension.Executed);
            Assert.Equal(("DoIt", "x"), (command.CommandName, JsonConvert.DeserializeObject<DataStringHelperTests.NamedParameter>(command.CommandParameter).Name));
        }

        private class TestService : MELDADEXFlashService<MELDADEXFlashCustomServiceConfig, MELDADEXFlashCustomServiceContext, MELDADEXFlashCustomServiceInitArgument>
        {
            public MELDADEXFlashCustomServiceContext Context => ServiceContext;

            protected override void RegisterPackageProcessors()
            {
                base.RegisterPackageProcessors();
                // Adds the custom service's receive processor, which passes command packages on to
                // command extensions.
                PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomReceiveNewBoProcessor());
            }

            public void UseRecordingProcessors()
            {
                PackageProcessors.RegisterProcessor(new NotifyRecorder());
                PackageProcessors.RegisterProcessor(new RequestRecorder());
                PackageProcessors.RegisterProcessor(new ReceiveRecorder());
                PackageProcessors.RegisterProcessor(new FeedbackRecorder());
                PackageProcessors.RegisterProcessor(new GroupFeedbackRecorder());
                PackageProcessors.RegisterProcessor(new ConfigRecorder());
                PackageProcessors.RegisterProcessor(new StatusRecorder());
            }

            public void ProcessQueue()
            {
                while (OnProcessPackage())
                {
                }
            }
        }

        private class TestFlashContext : MELDADEXFlashContext
        {
        }

        private class TestCommandExtension : MELDADEXFlashCommandExtensionBase
        {
            public List<BusinessCommand> Executed { get; } = new();
            public override string Name => "Test commands";
            public override Guid ExtensionGuid { get; } = Guid.NewGuid();
            /// <summary>
            /// Records each command instead of running it, for the assertions.
            /// </summary>
            protected override void OnExecute(BusinessCommand command) => Executed.Add(command);
        }

        private static void Record(MELDADEXFlashDTOPackageBase package) => Reached.Add((package.PackageType, package.PackageId));

        private class NotifyRecorder : MELDADEXFlashPackageNotifyNewBoProcessor
        {
            protected override void OnProcessNotifyNewBO(RMHDTONotifyBOPackage package) => Record(package);
        }

        private class RequestRecorder : MELDADEXFlashPackageRequestNewBoProcessor
        {
            protected override void OnProcessRequestNewBO(RMHDTORequestNewBOPackage package) => Record(package);
        }

        private class ReceiveRecorder : MELDADEXFlashPackageReceiveNewBoProcessor
        {
            protected override void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package) => Record(package);
        }

        private class FeedbackRecorder : MELDADEXFlashPackageFeedbackBoStatusProcessor
        {
            protected override void OnProcessFeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package) => Record(package);
        }

        private class GroupFeedbackRecorder : MELDADEXFlashPackageFeedbackBoGroupStatusProcessor
        {
            protected override void OnProcessFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package) => Record(package);
        }

        private class ConfigRecorder : MELDADEXFlashPackageConfigUpdatedProcessor
        {
            /// <summary>
            /// Returning true reports the config update as handled.
            /// </summary>
            protected override bool ConfigUpdate(RMHDTOUpdateConfigPackage package)
            {
                Record(package);
                return true;
            }
        }

        private class StatusRecorder : MELDADEXFlashPackageUpdateStatusProcessor
        {
            protected override void GotUpdateStatus(RMHDTOUpdateStatusPackage package) => Record(package);
        }
    }
}

/*
 * Sends commands from central to the store's custom service through StoreHost and checks what the
 * command extensions write or send. UpdateTransferOrder reads a purchase order and returns it as a
 * one-package group whose feedback path leads back to the central service named in the parameter.
 * RandomWeightEAN13 edits the XML in ConfigurationExt. Worksheet501 pages the items by BachSize
 * and sends their quantity snapshot as one group keyed by the worksheet's SyncGuid. Unknown
 * command names and missing parameters must send nothing.
 */
using System;
using System.Linq;
using MELDADEX.Central.Communication.Models.Parameters;
using MELDADEX.Communication.Core.Models;
using Xunit;

namespace MELDADEX.Tests.Extensions
{
    // Commands from central reach the command extensions the custom service composes from Extensions/.
    [Collection("StoreExtensions")]
    public class CommandExtensionTests : IDisposable
    {
        /// <summary>
        /// The module the SyncHelper extension reports as the source, also used to build the group
        /// feedback path.
        /// </summary>
        private const string SyncHelperModule = "MELDADEX SyncHelper Extension - Store Side";
        private readonly StoreHost store = new StoreHost();

        // Central's copy of the SyncHelper extension's UpdateTransferOrderParameter (the same JSON).
        public class UpdateTransferOrderParameter : BusinessCommandParameter
        {
            public string OrderNumber { get; set; }
            public int POType { get; set; }
            public int StoreID { get; set; }
            /// <summary>
            /// The central service that group feedback is routed back to, as the feedback-path
            /// assertion shows.
            /// </summary>
            public Guid CentralServiceID { get; set; }
        }

        public void Dispose() => store.Dispose();

        [Fact]
        public void UpdateTransferOrder_sends_the_purchase_order_from_the_store_database_to_central_in_a_group()
        {
            var order = Guid.NewGuid();
            var centralService = Guid.NewGuid();
            store.Execute("INSERT INTO [PurchaseOrder] ([PONumber], [POType], [Status], [StoreID], [POTitle], [SyncGuid]) VALUES ('TO-7', 3, 2, 1, 'To store 2', @SyncGuid)", ("@SyncGuid", order));

            store.SendCommand("UpdateTransferOrder", new UpdateTransferOrderParameter { OrderNumber = "TO-7", POType = 3, StoreID = 1, CentralServiceID = centralService });

            var sent = Assert.Single(store.SentToCentral());
            // One package in a group named after the command, sourced from the SyncHelper module.
            Assert.Equal(("UpdateTransferOrder", 1, SyncHelperModule), (sent.GroupName, sent.TotalGroupPackage, sent.SourceModuleName));
            Assert.Equal(BusinessObjectGroup.BuildFeedbackPath(Destination.Central, centralService, SyncHelperModule), sent.GroupFeedbackPath);
            var job = Assert.Single(BusinessObject.ParseDataString(sent.Data).Jobs);
            Assert.Equal(("PurchaseOrder", order), (job.Table, Guid.Parse(job.Fields.Single(o => o.Name == "SyncGuid").Value)));
            // Field values are strings, so POType and Status come back as "3" and "2".
            Assert.Equal(new[] { "TO-7", "3", "2" }, new[] { "PONumber", "POType", "Status" }.Select(name => job.Fields.Single(o => o.Name == name).Value));
        }

        [Fact]
        public void RandomWeightEAN13_writes_the_code_into_the_store_configuration()
        {
            // The XML already holds TaxRounding, so the command must add its element beside it
            // rather than replace the document.
            store.Execute("INSERT INTO [ConfigurationExt] ([XmlData]) VALUES ('<Configuration><TaxRounding>1</TaxRounding></Configuration>')");

            store.SendCommand("RandomWeightEAN13", new RandomWeightEAN13Parameter { CodeRandomWeightEAN13 = "21" });
            Assert.Contains("<CodeRandomWeightEAN13>21</CodeRandomWeightEAN13>", store.Scalar("SELECT [XmlData] FROM [ConfigurationExt]").ToString());
            store.SendCommand("RandomWeightEAN13", new RandomWeightEAN13Parameter { CodeRandomWeightEAN13 = "29" });

            var xml = store.Scalar("SELECT [XmlData] FROM [ConfigurationExt]").ToString();
            Assert.Contains("<TaxRounding>1</TaxRounding>", xml);
            // Splitting on the opening tag leaves one piece per element; exactly one must hold 29,
            // and TaxRounding must survive both writes.
            Assert.Single(xml.Split("<CodeRandomWeightEAN13>").Skip(1), o => o.StartsWith("29</CodeRandomWeightEAN13>"));
        }

        [Fact]
        public void Worksheet501_pages_the_items_and_sends_their_snapshot_to_central_as_one_group()
        {
            // Quantities 10, 20 and 30 let the snapshot rows be sorted back to their items.
            var items = Enumerable.Range(1, 3).Select(i => (SyncGuid: Guid.NewGuid(), Quantity: i * 10.0)).ToList();
            foreach (var item in items)
            {
                store.Execute("INSERT INTO [Item] ([ItemLookupCode], [Quantity], [QuantityCommitted], [SyncGuid]) VALUES (@Code, @Quantity, 1, @SyncGuid)",
                    ("@Code", "I" + item.Quantity), ("@Quantity", item.Quantity), ("@SyncGuid", item.SyncGuid));
            }
            var worksheet = Guid.NewGuid();

            // BachSize 2 over 3 items gives two pages, so the group has two packages.
            store.SendCommand("Worksheet501", new Worksheet501Parameter { BachSize = 2, WorksheetSyncGuid = worksheet, WorksheetID = 5, WorksheetName = "Count", CentralServiceID = Guid.NewGuid() });

            var sent = store.SentToCentral();
            Assert.Equal(2, sent.Count);
            // Every package carries the worksheet SyncGuid as GroupId, a total of 2, and a name
            // built from the worksheet ID and name.
            Assert.All(sent, o => Assert.Equal((worksheet, 2, "Worksheet 501 (ID: 5) - Count"), (o.GroupId, o.TotalGroupPackage, o.GroupName)));
            // Each job links its item through the ItemID foreign field, which holds the item's
            // SyncGuid. The quantity string is parsed with invariant culture so the comparison
            // does not depend on the machine's number format.
            var snapshot = sent.SelectMany(o => BusinessObject.ParseDataString(o.Data).Jobs)
                .Select(o => (Item: Guid.Parse(o.ForeignFields.Single(f => f.Name == "ItemID").Value), Store: o.Fields.Single(f => f.Name == "StoreID").Value,
                              Quantity: double.Parse(o.Fields.Single(f => f.Name == "SnapShotQuantity").Value, System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(items.Select(o => (o.SyncGuid, "1", o.Quantity)), snapshot.OrderBy(o => o.Quantity));
        }

        [Fact]
        public void A_command_no_extension_registers_is_dropped()
        {
            // UpdateTransferOrders, with a trailing s, matches no registered command.
            store.SendCommand("UpdateTransferOrders", new UpdateTransferOrderParameter { OrderNumber = "TO-7", POType = 3 });

            Assert.Empty(store.SentToCentral());
            // Exactly these four command names are registered.
            Assert.Equal(new[] { "RandomWeightEAN13", "UpdateBOGroupStatus", "UpdateTransferOrder", "Worksheet501" }, store.Custom.Context.CommandExtensionMapper.Keys.OrderBy(o => o));
        }

        [Fact]
        public void A_command_without_its_parameter_changes_and_sends_nothing()
        {
            // Rows exist for each command to act on, so an empty result comes from the missing
            // parameter, not from missing data.
            store.Execute("INSERT INTO [PurchaseOrder] ([PONumber], [POType], [SyncGuid]) VALUES ('', 0, @SyncGuid)", ("@SyncGuid", Guid.NewGuid()));
            store.Execute("INSERT INTO [Item] ([ItemLookupCode], [SyncGuid]) VALUES ('I1', @SyncGuid)", ("@SyncGuid", Guid.NewGuid()));
            store.Execute("INSERT INTO [ConfigurationExt] ([XmlData]) VALUES ('<Configuration />')");

            foreach (var command in new[] { "UpdateTransferOrder", "RandomWeightEAN13", "Worksheet501" })
            {
                store.SendCommand(command, null);
            }

            Assert.Empty(store.SentToCentral());
            Assert.DoesNotContain("CodeRandomWeightEAN13", store.Scalar("SELECT [XmlData] FROM [ConfigurationExt]").ToString());
            // The three commands are registered, so they were dispatched and did nothing, rather
            // than being dropped as unknown.
            Assert.Superset(new[] { "UpdateTransferOrder", "RandomWeightEAN13", "Worksheet501" }.ToHashSet(), store.Custom.Context.CommandExtensionMapper.Keys.ToHashSet());
        }
    }
}

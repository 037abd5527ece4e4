/*
 * Checks how the central SQL generator turns one store's insert of an item into commands. The
 * business object's OriginalSource of 5 is the store, and the generated command texts are matched
 * by their INSERT target. The item's own insert must leave out the per-store Quantity field and
 * register the row in GlobalCatalog under store 5. A separate ItemDynamic insert must carry the
 * quantity columns with StoreId and ItemID and must not touch the catalog.
 */
using System.Data;
using System.Linq;
using MELDADEX.Central.Communication.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using Xunit;

namespace MELDADEX.Tests.Central
{
    public class MELDEZOServerSqlGeneratorTests
    {
        [Fact]
        public void Item_from_a_store_splits_per_store_fields_into_ItemDynamic_and_enters_the_global_catalog()
        {
            var item = new Job { Name = "Item", Table = "Item", Operation = JobOperation.Insert, SyncKey = "item-1", Fields = new FieldCollection() };
            item.Fields.Add(new Field { Name = "SyncGuid", Value = "00500000-0000-0000-0000-000000000001", Type = SqlDbType.UniqueIdentifier, IsSyncKey = true });
            item.Fields.Add(new Field { Name = "Description", Value = "Apple", Type = SqlDbType.NVarChar });
            item.Fields.Add(new Field { Name = "Quantity", Value = "7", Type = SqlDbType.Float });
            // OriginalSource 5 is the value expected as the literal StoreId in the GlobalCatalog
            // VALUES list.
            var bo = new BusinessObject { Name = "Item", OriginalSource = 5, Jobs = new JobCollection { item } };

            var commands = new MELDEZOServerSqlGenerator().GenerateBoCommand(bo).Select(o => o.Command.CommandText).ToList();

            var itemSql = Assert.Single(commands, c => c.Contains("INSERT INTO [Item]"));
            Assert.DoesNotContain("[Quantity]", itemSql);
            Assert.Contains("INSERT INTO [GlobalCatalog] ([SyncGuid] ,[StoreId] ,[TableName] ,[CreatedOn] ,[UpdatedOn] ,[IsActive]) VALUES (@SyncGuid, 5, 'Item'", itemSql);

            var dynamicSql = Assert.Single(commands, c => c.Contains("INSERT INTO [ItemDynamic]"));
            // Only Quantity is given, yet the dynamic insert must also name the snapshot and
            // committed quantity columns and link the row by StoreId and ItemID.
            Assert.Contains("[Quantity], [SnapShotQuantity], [QuantityCommitted], [StoreId], [ItemID]", dynamicSql);
            Assert.DoesNotContain("GlobalCatalog", dynamicSql);
        }
    }
}

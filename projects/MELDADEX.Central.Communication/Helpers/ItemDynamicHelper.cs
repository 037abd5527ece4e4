/*
 * The item fields that central keeps per store in [ItemDynamic]. ItemDynamicMapping maps an Item
 * field name to its ItemDynamic column; ItemDynamicSnapShotColMappings maps an ItemDynamic column
 * to the snapshot column written with it; FieldsInBothItemTables stay on the Item job as well.
 */
using System.Collections.Generic;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class ItemDynamicHelper
    {
        public static readonly IReadOnlyDictionary<string, string> ItemDynamicMapping = new Dictionary<string, string>
        {
            { "Quantity", "Quantity" },
            { "QuantityCommitted", "QuantityCommitted" },
            { "TaxID", "TaxID" },
            { "SaleStartDate", "SaleStartDate" },
            { "SaleEndDate", "SaleEndDate" }
        };

        public static readonly IReadOnlyDictionary<string, string> ItemDynamicSnapShotColMappings = new Dictionary<string, string>
        {
            { "Quantity", "SnapShotQuantity" },
            { "QuantityCommitted", "SnapShotQuantityCommitted" }
        };

        /// <summary>
        /// Relation fields that Item keeps too (Item.TaxID references ItemTax).
        /// </summary>
        public static readonly IReadOnlySet<string> FieldsInBothItemTables = new HashSet<string> { "TaxID" };
    }
}

/*
 * Names the tables whose rows the central server tracks per store in [GlobalCatalog]: the global
 * item and customer records that stores create and that are later sent only to the stores holding
 * them.
 */
using System;
using System.Collections.Generic;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class GlobalCatalogHelpers
    {
        private static readonly HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Item", "Alias", "ItemExt", "Customer", "CustomerAlias", "CustomerExt", "ShipTo"
        };

        public static bool Contains(string tableName)
        {
            return tableName != null && Tables.Contains(tableName);
        }
    }
}

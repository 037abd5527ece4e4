/*
 * Gives the store table a model maps to: a DataRow names its table, and a row model class is named
 * after its table with an optional "Model" suffix (StoreModel is the Store table).
 */
using System.Data;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class MELDEZOClientDataHelper
    {
        public static string GetTableName(object model)
        {
            if (model is DataRow row)
            {
                return row.Table.TableName;
            }

            var name = model.GetType().Name;
            return name.Length > "Model".Length && name.EndsWith("Model") ? name.Substring(0, name.Length - "Model".Length) : name;
        }
    }
}

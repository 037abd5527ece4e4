/*
 * Builds a sync key by appending to the template's table name, in Fields order and with no
 * separator, the string value of each sync-key field, read from a reader column or a model
 * property of that name; table Item with values rendering as 12 and A gives Item12A.
 */
using System.Linq;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using System.Data.SqlClient;

namespace MELDADEX.Communication.Core.Helpers
{
    public static class JobHelper
    {
        public static string BuildSyncKey(this JobTemplate template, SqlDataReader reader)
        {
            var syncKey = template.Table;
            foreach (var syncField in template.Fields.Where(o => o.IsSyncKey))
            {
                syncKey += SqlValueHelper.GetStringValue(reader[syncField.Name]);
            }

            return syncKey;
        }

        public static string BuildSyncKey(this JobTemplate template, object model)
        {
            var syncKey = template.Table;
            foreach (var syncField in template.Fields.Where(o => o.IsSyncKey))
            {
                syncKey += SqlValueHelper.GetStringValue(SqlValueHelper.GetStringValue(model.GetPropertyValue(syncField.Name)));
            }

            return syncKey;
        }
    }
}

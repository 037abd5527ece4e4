/*
 * Builds a business object for one purchase order in the local database. It opens a SQL
 * connection, selects the first PurchaseOrder row that matches the order number and type, and
 * hands that query to SqlBOGenerator as an insert-or-update job. The generator also gets a rule
 * file found next to the running assembly. The result is tagged with the background extension's
 * module name and the given destination.
 */
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.SyncClientHelper.Models.Parameters;
using System;
using System.IO;
using System.Reflection;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper.Helpers
{
    public static class BusinessObjectHelper
    {
        public static readonly string RuleFile = Path.Combine("RuleFiles", "UpdateTransferOrder.xml");
        public static BusinessObject BuildJobs(UpdateTransferOrderParameter parameter, string ConnectionString, Destination destination)
        {
            using var conn = RHSqlConnectionHelper.CreateSqlConnection(ConnectionString);
            conn.Open();
            Guid storeSyncId = SyncGuidHelpers.GenerateSyncGuidFromCurrentSettings();
            // Doubling single quotes keeps the order number inside the SQL string literal. POType
            // is an int, so it needs no quoting.
            string orderNumber = parameter.OrderNumber?.Replace("'", "''");
            string query = $"SELECT TOP(1) * FROM [PurchaseOrder] WHERE [PONumber] = '{orderNumber}' AND POType = '{parameter.POType}'";
            // If the assembly directory is null, the rule file path stays relative to the current
            // working directory.
            string ruleFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", RuleFile);
            using var jobGenerator = new SqlBOGenerator(conn);
            var bo = jobGenerator.GenerateJob(ruleFileName, JobOperation.InsertOrUpdate, destination, query);
            bo.ModuleName = MELDEZOStoreSyncHelperExtension.ModuleName;
            bo.Destination = destination.ToString();
            return bo;
        }
    }
}

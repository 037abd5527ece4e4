/*
 * Reads and writes the central-mode settings, kept as one XML document in the XmlData column of
 * CONFIGURATIONEXT. Reading extracts each element's text in SQL and maps the aliased columns onto
 * MELDADEXCentralModel. Saving builds the same element names and writes them back with an update
 * or an insert. Booleans are stored as 1 or 0, which the read side turns back into true or false.
 */
namespace MELDADEX.Central.Data.Factories
{
    using Models;
    using MELDADEX.Framework.Factories;
    using MELDADEX.Framework.Helpers;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using System.Data.SqlClient;

    public class ConfigurationFactory : MELDADEXSqlFactoryBase<ConfigurationModel>
    {
        public override string TableName { get { return "Configuration"; } }

        /// <summary>
        /// Uses the connection string this factory holds, while the static overload does the work.
        /// </summary>
        public Task<MELDADEXCentralModel> GetMELDADEXCentralModel(bool isForceCentralMode = false)
        {
            return GetMELDADEXCentralModel(this.ConnectionString, isForceCentralMode);
        }

        public async static Task<MELDADEXCentralModel> GetMELDADEXCentralModel(string connectionString, bool isForceCentralMode = false)
        {
            // Returned only when the query yields no row, so isForceCentralMode has no effect once
            // a settings row exists.
            MELDADEXCentralModel defaultCentralModel = new MELDADEXCentralModel();
            if (isForceCentralMode)
            {
                defaultCentralModel.CentralMode = true;
            }
            // IsForceUpdate is true only for the text exactly '1', and any other value, including
            // an empty element, gives false; the other two flags rely on a direct BIT cast
            // instead.
            var sqlQueryCheckExistence = @"
SELECT TOP (1)
    XmlData.query('Configuration/ServerURL/text()') as ServerURL,
    CAST(CAST(XmlData.query('Configuration/CentralMode/text()') AS NVARCHAR) AS BIT) AS CentralMode,
    XmlData.query('Configuration/HubURL/text()') as HubURL,
    CAST(CASE WHEN CAST(XmlData.query('Configuration/IsForceUpdate/text()') AS NVARCHAR) = '1' THEN 1 ELSE 0 END AS BIT) AS IsForceUpdate,
    CAST(CAST(XmlData.query('Configuration/DoNotAllowNegativeTendering/text()') AS NVARCHAR) AS BIT) as DoNotAllowNegativeTendering,
    XmlData.query('Configuration/CodeRandomWeightEAN13/text()') as CodeRandomWeightEAN13
FROM CONFIGURATIONEXT
";

            return (await DataHelpers.Map<MELDADEXCentralModel>(connectionString, sqlQueryCheckExistence)).FirstOrDefault() ?? defaultCentralModel;
        }

        public async Task SetMELDADEXCentralModel(MELDADEXCentralModel centralModel)
        {
            string xmlData = new XElement("Configuration",
                new XElement("CentralMode", centralModel.CentralMode ? "1" : "0"),
                new XElement("IsForceUpdate", centralModel.IsForceUpdate ? "1" : "0"),
                new XElement("ServerURL", centralModel.ServerURL),
                new XElement("HubURL", centralModel.HubURL),
                new XElement("DoNotAllowNegativeTendering", centralModel.DoNotAllowNegativeTendering ? "1" : "0"),
                new XElement("CodeRandomWeightEAN13", centralModel.CodeRandomWeightEAN13)).ToString();

            // Updates every existing row when any exist and otherwise inserts one, so the first
            // save creates the row that the read takes with TOP (1).
            var sqlQueryUpdateMELDADEXCentralModel = new SqlCommand(@"
                    IF ((SELECT COUNT(1) FROM [ConfigurationExt]) > 0)
                        UPDATE [ConfigurationExt] SET [XmlData] = @xmldata
                    ELSE
                        INSERT INTO [ConfigurationExt] ([XmlData]) VALUES (@xmldata)");
            sqlQueryUpdateMELDADEXCentralModel.Parameters.AddWithValue("@xmldata", xmlData);

            await DataHelpers.ExecuteScalarAsync(this.ConnectionString, sqlQueryUpdateMELDADEXCentralModel);
        }
    }
}

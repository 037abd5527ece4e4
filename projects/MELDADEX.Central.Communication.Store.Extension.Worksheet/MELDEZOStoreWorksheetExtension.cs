/*
 * Uploads a snapshot of the store's item quantities to central in pages, as a command named
 * Worksheet501. On initialization the extension builds that command with its own config, contexts,
 * hub proxy and logger, then registers it. When the command runs, it reads the page size from its
 * JSON parameter and counts the item table to get the number of pages. For each page it runs a
 * paged query, turns the rows into insert jobs through a rule file, and sends them as one package.
 * Every package belongs to a group keyed by the worksheet's sync guid.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Models.Parameters;
using MELDADEX.Central.Communication.Store.Extension.Worksheet.Arguments;
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Components.Services;
using System.Composition;
using MELDADEX.Framework.Arguments;



namespace MELDADEX.Central.Communication.Store.Extension.Worksheet
{
    /// <summary>
    /// Exported through System.Composition as an IRMHFlashCommandExtension so a composition
    /// container can find it.
    /// </summary>
    [Export(typeof(IRMHFlashCommandExtension))]
    public class MELDEZOStoreWorksheetExtension : MELDADEXFlashCommandExtensionBase
    {
        /// <summary>
        /// Hides the base ModuleName. It is stamped on each business object and used as the sending
        /// module of each package.
        /// </summary>
        public new const string ModuleName = "MELDEZO Worksheet Extension - Store Side";

        /// <summary>
        /// Name of the central-side module. It goes into the group's feedback path.
        /// </summary>
        public const string CentralWorksheetModuleName = "MELDEZO Worksheet Extension";

        public override string Name => ModuleName;

        public override Guid ExtensionGuid => new Guid("{29A86155-F259-465E-BDDE-3505EC0CEC2A}");

        protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
        {
            base.OnInitialize(argument);

            Worksheet501Command worksheet501Command = new Worksheet501Command();
            // The command shares the extension's config, contexts, hub proxy and logger.
            worksheet501Command.Initialize(new Worksheet501CommandInitArgument()
            {
                Config = InitArgument.Config,
                FlashContext = InitArgument.FlashContext,
                ServiceContext = InitArgument.ServiceContext,
                HubProxy = InitArgument.HubProxy,
                Logger = InitArgument.Logger
            });

            RegisterCommand(worksheet501Command);
        }
    }



    public class Worksheet501Command : MELDADEXFlashCommandProcessor<Worksheet501CommandInitArgument>
    {
        /// <summary>
        /// Relative path; BuildJobs resolves it against the assembly's folder, so the process
        /// working directory does not matter.
        /// </summary>
        private static readonly string RuleFile = Path.Combine("RuleFiles", "Worksheet501Feedback.xml");

        public override string CommandName => "Worksheet501";

        protected override async Task<bool> OnProcess(string parameter)
        {
            // If this yields null, PageSize stays as it was and the command reports failure
            // without touching the database.
            Worksheet501Parameter parameterObject = JsonConvert.DeserializeObject<Worksheet501Parameter>(parameter);
            if (parameterObject != null)
            {
                // BachSize drives both the page count and each query's FETCH size. It stays in
                // effect for later runs on this instance.
                this.PageSize = parameterObject.BachSize;
            }

            return parameterObject != null && await BuildJobs(parameterObject);
        }


        #region Core
        private async Task<bool> BuildJobs(Worksheet501Parameter parameter)
        {
            string scriptRuleFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), RuleFile);

            Logger.Event(InitArgument.FlashContext.CurrentDestination, Destination.Central, $"Start uploading Worksheet 501 (ID: {parameter.WorksheetID}) - {parameter.WorksheetName} to Central.");
            using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(ConnectionString))
            {
                try
                {
                    await connection.OpenAsync();

                    // Example: 2500 items with PageSize 1000 give 3 pages.
                    var totalPage = await GetTotalPageOfItem(connection);
                    for (int page = 1; page <= totalPage; page++)
                    {
                        // A new guid per page gives each package its own PackageId.
                        var newSyncGuid = SyncGuidHelpers.GenerateSyncGuidFromCurrentSettings();

                        // With page starting at 1, the offsets are 0, 1000 and 2000 for the
                        // example above.
                        int offset = Math.Max((page - 1) * PageSize, 0);

                        // ORDER BY [ID] keeps the pages in a fixed order so OFFSET/FETCH neither
                        // skips nor repeats rows between queries. SyncGuid fills both the row key
                        // and FK_ItemID, and the store ID is written into the query as a literal.
                        string sqlScript = $"SELECT [SyncGuid], [SyncGuid] AS [FK_ItemID],{this.InitArgument.FlashContext.CurrentDestination.StoreID} AS [StoreID], [Quantity] AS [SnapShotQuantity], [QuantityCommitted] AS [SnapShotQuantityCommitted] FROM [dbo].[Item] WITH (NOLOCK) WHERE 1=1 ORDER BY [ID] OFFSET {offset} ROWS FETCH NEXT {PageSize} ROWS ONLY;";
                        using (BOGenerator generator = new SqlBOGenerator(connection))
                        {
                            BusinessObject bo = generator.GenerateJob(scriptRuleFile, JobOperation.Insert, InitArgument.FlashContext.CurrentDestination, sqlScript);
                            // A page that yields no jobs is skipped, yet TotalGroupPackages still
                            // counts it.
                            if (bo.Jobs == null || bo.Jobs.Count == 0)
                            {
                                continue;
                            }
                            bo.ModuleName = MELDEZOStoreWorksheetExtension.ModuleName;
                            // Every page carries the same group Id, name and total, so all
                            // packages of one upload share one group.
                            bo.Group = new BusinessObjectGroup()
                            {
                                Id = parameter.WorksheetSyncGuid,
                                Name = $"Worksheet 501 (ID: {parameter.WorksheetID}) - {parameter.WorksheetName}",
                                TotalGroupPackages = totalPage,
                                FeedbackPath = BusinessObjectGroup.BuildFeedbackPath(Destination.Central, parameter.CentralServiceID, MELDEZOStoreWorksheetExtension.CentralWorksheetModuleName)
                            };
                            bo.Destination = Destination.Central.ToString();

                            RMHDTOReceiveNewBOPackage package = new RMHDTOReceiveNewBOPackage()
                            {
                                FromDestination = FlashContext.CurrentDestination,
                                FromService = Config.ComponentID,
                                FromModule = MELDEZOStoreWorksheetExtension.ModuleName,
                                ToDestination = Destination.Central,
                                PackageId = newSyncGuid
                            }.Assign(bo);

                            // Each send is awaited before the next page is read, so pages go out
                            // one at a time.
                            await HubProxy.Send(package);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in opening, counting, generating or sending ends the upload with
                    // false. Pages sent before the failure are not recalled, and the completion
                    // event is not logged.
                    Logger.Error(ex);
                    return false;
                }
            }

            Logger.Event(InitArgument.FlashContext.CurrentDestination, Destination.Central, $"Uploaded Worksheet 501 (ID: {parameter.WorksheetID}) - {parameter.WorksheetName} to Central.");
            return true;
        }
        #endregion

        #region Get Count Item
        private async Task<int> GetTotalPageOfItem(SqlConnection connection)
        {
            string scriptGetCountItem = @"SELECT COUNT(1) FROM [dbo].[Item]";

            var count = (int)await DataHelpers.ExecuteScalarAsync(connection, scriptGetCountItem);

            // Rounds up so a partial last page is included, e.g. ceiling(2500 / 1000.0) = 3. An
            // empty table gives 0 pages, and the loop sends nothing.
            return (int)Math.Ceiling(count / (double)PageSize);
        }

        /// <summary>
        /// Stays at 1000 until OnProcess reads a parameter.
        /// </summary>
        private int PageSize { get; set; } = 1000;

        #endregion
    }
}

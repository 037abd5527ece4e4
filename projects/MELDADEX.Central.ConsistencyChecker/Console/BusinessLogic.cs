/*
 * Runs the store-versus-central consistency check from parsed console arguments. Run validates an
 * optional client config and loads the hub config, then resolves the date range and picks the
 * checkers through ParseEntity. It opens a log, stops the store services, and splits the range
 * into week-long batches. For each batch it initializes every checker with the same argument, then
 * runs the checkers one at a time and streams their report lines to console and log. At the end it
 * restarts the hub service. Output goes through WriteLine, so the logger must be initialized
 * before anything is printed through it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Console
{
    public class BusinessLogic
    {
        #region self reference

        /// <summary>
        /// Backing field for Instance, created on first access and shared for the process lifetime.
        /// </summary>
        private static BusinessLogic instance;

        #endregion

        #region private members

        /// <summary>
        /// Subtracted from the start of every period window in ParseTimePeriod, so each window
        /// reaches two hours further back than one whole unit.
        /// </summary>
        private static readonly TimeSpan PeriodGap = TimeSpan.FromHours(2);
        /// <summary>
        /// Longest span one batch may cover; SplitDateIntoBatches cuts the range at this length.
        /// </summary>
        private static readonly TimeSpan MaxBatchDays = TimeSpan.FromDays(7);
        private static string AppName = "Consistency Checker";

        /// <summary>
        /// Resolves under the machine-wide application data folder, so the log location does not
        /// depend on the user running the tool.
        /// </summary>
        private static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ("SelneRia\\" + AppName + "\\Logs\\").Replace('\\', Path.DirectorySeparatorChar));

        #endregion

        #region public members

        /// <summary>
        /// Filled by ParseEntity and run in list order for every batch; nothing in this class
        /// removes entries.
        /// </summary>
        public List<global::MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic.IEntityChecker> Checkers { get; } = new();

        #endregion

        #region construction and initializing methods

        public static BusinessLogic Instance => instance ??= new BusinessLogic();

        #endregion

        #region public methods

        public async Task Run(ConsoleArguments opts)
        {
            var totalSw = Stopwatch.StartNew();

            // A client name switches the app name first, so that Constants.ConfigFile points at
            // that client's config before it is validated.
            if (!string.IsNullOrWhiteSpace(opts.ClientName))
            {
                Constants.SetAppName(opts.ClientName);

                var failMsg = MELDEZOStoreConfigManager.Instance.ValidateConfigFile(Constants.ConfigFile, false);
                if (!string.IsNullOrWhiteSpace(failMsg))
                {
                    // Written straight to the console because the logger is not initialized yet;
                    // the message then ends the run as an exception, after a key press unless
                    // Nowait is set.
                    System.Console.WriteLine($"{failMsg}. Please re-run the Wizard");
                    if (!opts.Nowait) System.Console.ReadKey();
                    throw new Exception(failMsg);
                }
            }

            MELDEZOStoreConfigManager.Instance.Initialize(new MELDADEXFlashConfigManagerInitArgument());
            // Takes the first output destination flagged as going to central; its DestinationUrl
            // becomes the REST server for every batch.
            var centralConfig = MELDEZOStoreConfigManager.Instance.HubConfig.OutputGateways
                .SelectMany(o => o.Destinations).FirstOrDefault(o => o.Destination.IsToCentral);

            DateTime? fromDate = opts.From, toDate = opts.To;

            // Explicit dates are widened to whole days: From at 3 PM on day 1 becomes midnight of
            // day 1, and To at 9 AM on day 5 becomes the last tick of day 5.
            if (fromDate.HasValue && toDate.HasValue)
            {
                fromDate = fromDate.Value.Date;
                toDate = toDate.Value.Date.AddDays(1).AddTicks(-1);
            }

            // A period overrides any explicit dates. When either date is still missing, the
            // range defaults to the last day.
            if (!string.IsNullOrWhiteSpace(opts.Period))
            {
                ParseTimePeriod(opts.Period, ref fromDate, ref toDate);
            }
            if (!fromDate.HasValue || !toDate.HasValue)
            {
                ParseTimePeriod("d", ref fromDate, ref toDate);
            }

            // Runs once per Run call; every batch reuses the checker instances it creates.
            ParseEntity(opts.Includes);

            // Placed before ShowHeader so the header is the first text in the new log. The "u"
            // timestamp has its colons replaced because Windows file names cannot contain them.
            MELDEZOLogger.Instance.Initialize(new MELDADEXLoggerInitArgument
            {
                SourceName = "MELDADEX Central Consistency Checker",
                Folder = LogFolder,
                FileName = $"MELDEZOConsistencyChecker - {DateTime.Now:u}".Replace(":", "-")
            });

            ShowHeader(fromDate.Value, toDate.Value);

            // Services are stopped before any checker runs. The hub service is started again even
            // if anything below throws.
            try
            {
                StopClientServices(MELDEZOStoreConfigManager.Instance.HubConfig);

                // Split the date range into 7-day batches
                var dateBatches = SplitDateIntoBatches(fromDate.Value, toDate.Value, MaxBatchDays);

                WriteLine($"    Total batches: {dateBatches.Count}");
                WriteLine();

                var batchIndex = 0;

                foreach (var (batchFromDate, batchToDate) in dateBatches)
                {
                    WriteLine($"--- Processing batch {++batchIndex}/{dateBatches.Count}: {batchFromDate:g} - {batchToDate:g} ---");
                    WriteLine();

                    // One argument per batch: only FromDate and ToDate change between batches, and
                    // SyncAll is always false.
                    var batchParameter = new EntityCheckerInitArgument
                    {
                        CentralRestServerUrl = centralConfig.DestinationUrl,
                        DbConnectionString = MELDEZOStoreConfigManager.Instance.HubConfig.MainDatabaseConnectionString,
                        StoreID = (int)MELDEZOStoreConfigManager.Instance.HubConfig.Destination,
                        FromDate = batchFromDate,
                        ToDate = batchToDate,
                        SyncAll = false,
                        UpdateExistingData = opts.UpdateExistingData
                    };

                    // Every checker is re-initialized with the batch bounds before the first one runs,
                    // so none keeps the previous batch's dates.
                    foreach (var checker in Checkers)
                    {
                        checker.Initialize(batchParameter);
                    }

                    // Checkers run strictly one after another; the next one starts only after
                    // IsRunning turns false.
                    for (int i = 0; i < Checkers.Count; i++)
                    {
                        var checker = Checkers[i];

                        checker.Run();

                        // Counts report lines already printed for this checker in this batch and is
                        // passed to GetLogs as the starting point, so each line is printed once.
                        var logsRead = 0;

                        // Polls every 100 ms while the checker runs, printing lines as they appear.
                        while (checker.IsRunning)
                        {
                            await Task.Delay(100);

                            foreach (var log in checker.Report.GetLogs(logsRead))
                            {
                                logsRead++;
                                WriteLine(log);
                            }
                        }

                        // Final drain after IsRunning turns false, for lines added between the last
                        // poll and completion.
                        foreach (var log in checker.Report.GetLogs(logsRead))
                        {
                            logsRead++;
                            WriteLine(log);
                        }

                        // Adds a blank separator only when the checker produced output.
                        if (logsRead > 0)
                        {
                            WriteLine();
                        }
                    }
                }
            }
            finally
            {
                // Only the hub service is started here; the custom, gateway and processor services
                // stopped earlier are not started by this class.
                StartClientServices(MELDEZOStoreConfigManager.Instance.HubConfig);
            }

            // With Nowait the footer and the total time are skipped as well as the key wait, so a
            // silent run ends right after the services restart.
            if (!opts.Nowait)
            {
                ShowFooter();

                totalSw.Stop();
                WriteLine($"Total time taken: {totalSw.Elapsed.TotalSeconds} s");

                System.Console.ReadKey();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// The "g" format prints short date and short time in the current culture, so the
        /// ticks-level end of day shows as 11:59 PM or 23:59.
        /// </summary>
        private void ShowHeader(DateTime fromDate, DateTime toDate)
        {
            WriteLine("**************************************************************************************");
            WriteLine("                      MELDADEX Central Consistency Checker");
            WriteLine("**************************************************************************************");
            WriteLine();
            WriteLine($"    From Date: {fromDate:g}");
            WriteLine($"    To Date  : {toDate:g}");
            WriteLine($"    Client   : {Constants.AppName}");
            WriteLine();
            WriteLine();
            WriteLine("The Consistency Checker started syncing, do not close this window until its complete the process to generate log.");
            WriteLine();
        }

        private void ShowFooter()
        {
            WriteLine();
            WriteLine("The Consistency Checker has completed successfully. You may now close this window.");
            WriteLine("**************************************************************************************");
            WriteLine();
        }

        /// <summary>
        /// BatchChecker and TaxTotalsChecker are always added first. Include values are neither
        /// deduplicated nor validated: "-i sales ar" adds ArChecker, the ledger checkers and all
        /// six DailySalesChecker variants twice, and both copies run. Unknown values add nothing.
        /// </summary>
        private void ParseEntity(IEnumerable<string> includes)
        {
            // Default Checkers
            Checkers.Add(new BatchChecker());
            Checkers.Add(new TaxTotalsChecker());

            if (includes.Any())
            {
                foreach (var include in includes)
                {
                    // Normalizes input, so "Sales:", " SALES" and "sales" all match the same case.
                    switch (include.Trim().Replace(":", string.Empty).ToLower())
                    {
                        case "s":
                        case "sales":
                            Checkers.Add(new ItemValueLogChecker());
                            Checkers.Add(new TransactionChecker());
                            Checkers.Add(new TransactionEntryChecker());
                            Checkers.Add(new TaxEntryChecker());
                            Checkers.Add(new InventoryTransferLogChecker());
                            Checkers.Add(new ArChecker());
                            Checkers.Add(new ARLedgerEntryChecker());
                            Checkers.Add(new ARLedgerEntryDetailChecker());
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.CurrentDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.MonthToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.ThirteenLastSalesWeek));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.QuarterToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.YearToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.SpecifiedDate));
                            break;
                        case "ar":
                        case "accountreceivable":
                            Checkers.Add(new PaymentChecker());
                            Checkers.Add(new ArChecker());
                            Checkers.Add(new ARLedgerEntryChecker());
                            Checkers.Add(new ARLedgerEntryDetailChecker());
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.CurrentDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.MonthToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.ThirteenLastSalesWeek));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.QuarterToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.YearToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.SpecifiedDate));
                            break;
                        case "o":
                        case "orders":
                            Checkers.Add(new OrderChecker((int)MELDEZOStoreConfigManager.Instance.HubConfig.Destination));
                            Checkers.Add(new OrderHistoryChecker());
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.CurrentDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.MonthToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.ThirteenLastSalesWeek));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.QuarterToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.YearToDate));
                            Checkers.Add(new DailySalesChecker(DailySalesChecker.DailySalesType.SpecifiedDate));
                            break;
                        case "po":
                        case "purchaseorder":
                            Checkers.Add(new PurchaseOrderChecker());
                            Checkers.Add(new InventoryTransferLogChecker());
                            break;
                        case "dp":
                        case "droppayout":
                            Checkers.Add(new DropPayoutChecker());
                            break;
                        // "tc" adds both time checkers, while "timecard" and "timeclock" each add
                        // one.
                        case "tc":
                            Checkers.Add(new TimeCardChecker());
                            Checkers.Add(new TimeClockChecker());
                            break;
                        case "timecard":
                            Checkers.Add(new TimeCardChecker());
                            break;
                        case "timeclock":
                            Checkers.Add(new TimeClockChecker());
                            break;
                    }
                }
            }
            else
            {
                // Default set used when no include is given. It has no ItemValueLogChecker,
                // OrderHistoryChecker or DailySalesChecker, so those run only when named through
                // an include.
                Checkers.Add(new TransactionChecker());
                Checkers.Add(new TransactionEntryChecker());
                Checkers.Add(new PaymentChecker());
                Checkers.Add(new ArChecker());
                Checkers.Add(new ARLedgerEntryChecker());
                Checkers.Add(new ARLedgerEntryDetailChecker());
                Checkers.Add(new DropPayoutChecker());
                Checkers.Add(new TaxEntryChecker());
                Checkers.Add(new InventoryTransferLogChecker());
                Checkers.Add(new OrderChecker((int)MELDEZOStoreConfigManager.Instance.HubConfig.Destination));
                Checkers.Add(new PurchaseOrderChecker());
                Checkers.Add(new TimeClockChecker());
                Checkers.Add(new TimeCardChecker());
            }
        }

        /// <summary>
        /// Sets the range to end now and start one unit back minus PeriodGap. For "w" at 14:00,
        /// fromDate is 12:00 seven days earlier. AddMonths and AddYears clamp to the last valid
        /// day, so one month before the 31st can land on the 30th. An unrecognized period leaves
        /// both dates unchanged.
        /// </summary>
        private void ParseTimePeriod(string period, ref DateTime? fromDate, ref DateTime? toDate)
        {
            period = period.Trim().Replace(":", string.Empty).ToLower();
            switch (period)
            {
                case "d":
                case "day":
                    toDate = DateTime.Now;
                    fromDate = toDate.Value.AddDays(-1) - PeriodGap;
                    break;
                case "w":
                case "week":
                    toDate = DateTime.Now;
                    fromDate = toDate.Value.AddDays(-7) - PeriodGap;
                    break;
                case "m":
                case "month":
                    toDate = DateTime.Now;
                    fromDate = toDate.Value.AddMonths(-1) - PeriodGap;
                    break;
                case "y":
                case "year":
                    toDate = DateTime.Now;
                    fromDate = toDate.Value.AddYears(-1) - PeriodGap;
                    break;
            }
        }

        /// <summary>
        /// Split date range into smaller batches to prevent timeout
        /// </summary>
        private List<(DateTime From, DateTime To)> SplitDateIntoBatches(DateTime fromDate, DateTime toDate, TimeSpan maxDuration)
        {
            var batches = new List<(DateTime From, DateTime To)>();
            var currentStart = fromDate;

            // Emits consecutive batches until the range is used up; a range whose start is not
            // before its end gives an empty list and so no checks. For day 1 00:00 through the
            // last tick of day 10, this yields day 1 00:00 to day 8 00:00, then day 8 00:00 plus
            // one tick to the end of day 10.
            while (currentStart < toDate)
            {
                var currentEnd = currentStart + maxDuration;
                // Clamps the final batch so it never reaches past toDate; it may be shorter than
                // maxDuration.
                if (currentEnd > toDate)
                {
                    currentEnd = toDate;
                }

                batches.Add((currentStart, currentEnd));
                
                // Next batch starts 1 tick after current batch ends to avoid overlap
                currentStart = currentEnd.AddTicks(1);
            }

            return batches;
        }

        /// <summary>
        /// Stops the hub service first, then the custom service, input gateways, output gateways
        /// and BO processors, each with the same argument of 30.
        /// </summary>
        private void StopClientServices(MELDADEXFlashHubConfig hubConfig)
        {
            WriteLine("Stop MELDADEX Central Store Services.");

            ServiceHelper.StopService(hubConfig.ServiceName, 30d);
            ServiceHelper.StopService(hubConfig.CustomService.ServiceName, 30d);

            foreach (var inputGateway in hubConfig.InputGateways)
            {
                ServiceHelper.StopService(inputGateway.ServiceName, 30d);
            }

            foreach (var outputGateway in hubConfig.OutputGateways)
            {
                ServiceHelper.StopService(outputGateway.ServiceName, 30d);
            }

            foreach (var boProcessor in hubConfig.BoProcessors)
            {
                ServiceHelper.StopService(boProcessor.ServiceName, 30d);
            }
        }

        private void StartClientServices(MELDADEXFlashHubConfig hubConfig)
        {
            WriteLine("Start MELDADEX Central Store Services.");
            ServiceHelper.StartService(hubConfig.ServiceName);
        }

        private void WriteLine()
        {
            WriteLine(string.Empty);
        }

        /// <summary>
        /// Every line goes to both the console and the log file; output written directly to
        /// System.Console, as in Run's config check, never reaches the log.
        /// </summary>
        private void WriteLine(string content)
        {
            System.Console.WriteLine(content);
            MELDEZOLogger.Instance.RawText(content);
        }

        #endregion
    }
}

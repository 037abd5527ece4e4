/*
 * Reconciles store data with the head-office server for a date window taken from the command-line
 * options. Run works in a fixed order: it resolves the window, builds the checker list, validates
 * and loads the store hub config, and sets up the logger. It then prints a header, stops the store
 * services and initializes every checker. Finally it runs the checkers one at a time, streaming
 * each one's report lines through WriteLine, and restarts the main service. WriteLine sends every
 * line to both the console and the log file, so the logger must be initialized before the first
 * call.
 */
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EntityCheckers = MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Console
{
	public class BusinessLogic
	{
		/// <summary>
		/// Extra span subtracted from the start of every named period, so each window begins two
		/// hours earlier than a plain day, week, month or year back.
		/// </summary>
		private static readonly TimeSpan PeriodGap = TimeSpan.FromHours(2);
		private static string AppName = "Consistency Checker";
		/// <summary>
		/// Created lazily by Instance on first access and reused after that.
		/// </summary>
		private static BusinessLogic instance;

		public static BusinessLogic Instance 
		{ 
			get
			{
				if (instance == null)
				{
					instance = new BusinessLogic();
				}
				return instance;
			} 
		}

		/// <summary>
		/// Filled by ParseEntity and then consumed by Run in list order, so the order of insertion
		/// is the order in which checks run.
		/// </summary>
		public List<EntityCheckers.IEntityChecker> Checkers { get; } = new List<EntityCheckers.IEntityChecker>();
		private static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $@"SelneRia\{AppName}\Logs\");

		public async Task Run(ConsoleArguments opts)
		{
			var fromDate = opts.From;
			var toDate = opts.To;

			// When both bounds are given, the window is widened to whole days. For example, From 3
			// May 14:00 and To 5 May 09:00 become 3 May 00:00 and 5 May 23:59:59.9999999.
			if (fromDate.HasValue && toDate.HasValue)
			{
				fromDate = fromDate.Value.Date;
				toDate = toDate.Value.Date.AddDays(1).AddTicks(-1);
			}

			// A period option takes precedence over explicit dates. If From or To is still missing
			// after any recognized period, the window falls back to the last day.
			if (!string.IsNullOrWhiteSpace(opts.Period))
			{
				ParseTimePeriod(opts.Period, ref fromDate, ref toDate);
			}
			if (!fromDate.HasValue || !toDate.HasValue)
			{
				ParseTimePeriod("d", ref fromDate, ref toDate);
			}
				
			ParseEntity(opts.Includes);

			if (!string.IsNullOrWhiteSpace(opts.ClientName))
			{
				// The client name is set before the config file is validated, and the header later
				// shows it as the client.
				Constants.SetAppName(opts.ClientName);

				var configError = MELDEZOStoreConfigManager.Instance.ValidateConfigFile(Constants.ConfigFile, addDefaultValues: false);

				if (!string.IsNullOrWhiteSpace(configError))
				{
					System.Console.WriteLine($"{configError}. Please re-run the Wizard");

					if (!opts.Nowait)
					{
						System.Console.ReadKey();
					}

					// The user sees the message first (and presses a key unless Nowait is set),
					// then the exception stops the run before any service is touched.
					throw new Exception(configError);
				}
			}

			MELDEZOStoreConfigManager.Instance.Initialize(new MELDADEX.Communication.Flash.Arguments.MELDADEXFlashConfigManagerInitArgument());

			// The first output destination flagged as going to central supplies the server URL
			// that every checker uses.
			var centralDestination = MELDEZOStoreConfigManager.Instance.HubConfig.OutputGateways
				.SelectMany(o => o.Destinations)
				.Where(o => o.Destination.IsToCentral)
				.FirstOrDefault();

			var initArgs = new EntityCheckerInitArgument()
			{
				CentralRestServerUrl = centralDestination.DestinationUrl,
				DbConnectionString = MELDEZOStoreConfigManager.Instance.HubConfig.MainDatabaseConnectionString,
				StoreID = (int)MELDEZOStoreConfigManager.Instance.HubConfig.Destination,
				FromDate = fromDate.Value,
				ToDate = toDate.Value,
				SyncAll = false, 
			};


			MELDEZOLogger.Instance.Initialize(new MELDADEXLoggerInitArgument()
			{
				SourceName = "MELDADEX Central Consistency Checker",
				Folder = LogFolder,
				FileName = $"MELDEZOConsistencyChecker - {DateTime.Now:u}".Replace(":", "-")
			});

			ShowHeader(fromDate.Value, toDate.Value);

			try
			{
				StopClientServices(MELDEZOStoreConfigManager.Instance.HubConfig);

				// Every checker is initialized with the same arguments before any of them runs.
				foreach (var checker in Checkers)
				{
					checker.Initialize(initArgs);
				}

				for (int i = 0; i < Checkers.Count; i++)
				{
					var checker = Checkers[i];

					checker.Run();

					// Counts the report lines already printed for this checker and is passed to
					// GetLogs on each 100 ms poll while the checker runs, and once more after it
					// stops. Checkers therefore run one after another, never at the same time.
					int logIndex = 0;
					while (checker.IsRunning)
					{
						await Task.Delay(100);

						foreach (var log in checker.Report.GetLogs(logIndex))
						{
							WriteLine(log);
							logIndex++;
						}
					}

					foreach (var log in checker.Report.GetLogs(logIndex))
					{
						WriteLine(log);
						logIndex++;
					}

					WriteLine();
					WriteLine();
				}
			}
			finally
			{
				StartClientServices(MELDEZOStoreConfigManager.Instance.HubConfig);
			}

			if (!opts.Nowait)
			{
				System.Console.ReadKey();
			}
		}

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

		private void ParseEntity(IEnumerable<string> includes)
		{
			// The batch check is always added first, whatever the includes are.
			Checkers.Add(new EntityCheckers.BatchChecker());

			if (includes.Any())
			{
				foreach (var include in includes)
				{
					// Matching ignores case, surrounding spaces and colons, so " PO: " selects
					// purchase orders. Values that match no case are skipped without any message.
					switch (include.Trim().Replace(":", string.Empty).ToLower())
					{
						case "s":
						case "sales":

							Checkers.Add(new EntityCheckers.TransactionChecker());
							Checkers.Add(new EntityCheckers.TransactionEntryChecker());
							Checkers.Add(new EntityCheckers.TaxEntryChecker());
							Checkers.Add(new EntityCheckers.InventoryTransferLogChecker());

							break;

						case "o":
						case "orders":

							Checkers.Add(new EntityCheckers.OrderChecker());

							break;

						case "po":
						case "purchaseorder":

							Checkers.Add(new EntityCheckers.PurchaseOrderChecker());
							Checkers.Add(new EntityCheckers.InventoryTransferLogChecker());

							break;

						case "dp":
						case "droppayout":

							Checkers.Add(new EntityCheckers.DropPayoutChecker());

							break;

						// "tc" covers both time cards and the time clock, while "timecard" and
						// "timeclock" each select only one of them.
						case "tc":

							Checkers.Add(new EntityCheckers.TimeCardChecker());
							Checkers.Add(new EntityCheckers.TimeClockChecker());

							break;

						case "timecard":

							Checkers.Add(new EntityCheckers.TimeCardChecker());

							break;

						case "timeclock":
							Checkers.Add(new EntityCheckers.TimeClockChecker());

							break;
					}
				}
			}
			else
			{
				// With no includes, every entity check is added once.
				Checkers.Add(new EntityCheckers.TransactionChecker());
				Checkers.Add(new EntityCheckers.TransactionEntryChecker());
				Checkers.Add(new EntityCheckers.DropPayoutChecker());
				Checkers.Add(new EntityCheckers.TaxEntryChecker());
				Checkers.Add(new EntityCheckers.InventoryTransferLogChecker());
				Checkers.Add(new EntityCheckers.OrderChecker());
				Checkers.Add(new EntityCheckers.PurchaseOrderChecker());
				Checkers.Add(new EntityCheckers.TimeClockChecker());
				Checkers.Add(new EntityCheckers.TimeCardChecker());
			}
		}

		private void ParseTimePeriod(string period, ref DateTime? fromDate, ref DateTime? toDate)
		{
			// Each named period ends at the current time. For "d" run at 10:00 on 5 May, toDate is
			// 5 May 10:00 and fromDate is 4 May 08:00. An unrecognized value leaves both dates
			// unchanged.
			switch (period.Trim().Replace(":", string.Empty).ToLower())
			{
				case "day":
				case "d":
					toDate = DateTime.Now;
					fromDate = toDate.Value.AddDays(-1) - PeriodGap;
					break;

				case "week":
				case "w":
					toDate = DateTime.Now;
					fromDate = toDate.Value.AddDays(-7) - PeriodGap;
					break;

				case "month":
				case "m":
					toDate = DateTime.Now;
					fromDate = toDate.Value.AddMonths(-1) - PeriodGap;
					break;

				case "year":
				case "y":
					toDate = DateTime.Now;
					fromDate = toDate.Value.AddYears(-1) - PeriodGap;
					break;
			}
		}

		private void StopClientServices(MELDADEXFlashHubConfig hubConfig)
		{
			WriteLine("Stop MELDADEX Central Store Services.");

			// Stops the main service, the custom service, and every input gateway, output gateway
			// and BO processor service, each call passing 30 to ServiceHelper.StopService.
			ServiceHelper.StopService(hubConfig.ServiceName, 30);
			ServiceHelper.StopService(hubConfig.CustomService.ServiceName, 30);

			foreach (var inputGateway in hubConfig.InputGateways)
			{
				ServiceHelper.StopService(inputGateway.ServiceName, 30);
			}

			foreach (var outputGateway in hubConfig.OutputGateways)
			{
				ServiceHelper.StopService(outputGateway.ServiceName, 30);
			}

			foreach (var boProcessor in hubConfig.BoProcessors)
			{
				ServiceHelper.StopService(boProcessor.ServiceName, 30);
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

		private void WriteLine(string content)
		{
			System.Console.WriteLine(content);
			MELDEZOLogger.Instance.RawText(content);
		}
	}
}

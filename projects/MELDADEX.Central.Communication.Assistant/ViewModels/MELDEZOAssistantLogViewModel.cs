/*
 * Lists the dated log folders, reads the selected date's .log files into a sorted view that can be
 * filtered, and narrows that view by entry type. The work runs as a chain through the
 * OnPropertyChanged override. Setting LogFolder loads the dates and selects the first one. Setting
 * LogDate loads that date's file names and then all their entries. Changing SelectedType only
 * filters again. OnViewLoaded starts the chain, and the refresh command restarts it from the
 * dates.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Communication.Flash.Logger;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Logger.Models;
using MELDADEX.Framework.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantLogViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantLogViewModel
    {
        private string logFolder;
        private string logDate;
        private LogEntryType selectedType = LogEntryType.All;
        private ObservableRangeCollection<LogEntry> logEntries;
        private IRMHLogger logger;
        private UICommand refreshCommand;

        public MELDEZOAssistantLogViewModel(IRMHLogger logger) : base()
        {
            this.logger = logger;
            LogFiles = new ObservableRangeCollection<string>();
            LogDates = new ObservableRangeCollection<string>();
            logEntries = new ObservableRangeCollection<LogEntry>();
            // The filter and the Time-descending sort live on the view, so entries are added
            // unsorted and the newest shows first. The filter reads SelectedType again on every
            // Refresh.
            LogEntries = CollectionViewSource.GetDefaultView(logEntries);
            LogEntries.Filter = LogEntriesFilter;
            LogEntries.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
        }
        public ObservableRangeCollection<string> LogFiles { get; }

        public ObservableRangeCollection<string> LogDates { get; }

        public string LogDate
        {
            get => logDate;
            set => SetProperty(ref logDate, value);
        }

        public string LogFolder
        {
            get => logFolder;
            set => SetProperty(ref logFolder, value);
        }

        public LogEntryType SelectedType
        {
            get => selectedType;
            set => SetProperty(ref selectedType, value);
        }

        public ICollectionView LogEntries { get; }

        public UICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new UICommand(ExecuteRefreshCommand);
                }

                return refreshCommand;
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // With a rolling trace listener, the parent of logger.LogFolder is the root whose
            // subfolders become the dates. Otherwise logger.LogFolder itself is that root.
            if (logger.IsRollingTraceListener)
            {
                LogFolder = Path.GetDirectoryName(logger.LogFolder);
            }
            else
            {
                LogFolder = logger.LogFolder;
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(LogDate):
                    // File names must be loaded first, because ReloadData reads entries from
                    // whatever LogFiles holds.
                    LoadLogFiles();
                    ReloadData();
                    break;
                case nameof(LogFolder):
                    LoadLogDates();
                    break;
                case nameof(SelectedType):
                    LogEntries.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Clears the entries and refreshes the view before the guard, so a blank date or a date
        /// with no .log files leaves the list empty rather than stale. An exception from any file
        /// ends the loop and shows a message box, and entries already added from earlier files
        /// stay.
        /// </summary>
        private void ReloadData()
        {
            logEntries.Clear();
            LogEntries.Refresh();
            if (string.IsNullOrWhiteSpace(LogDate) || LogFiles.Count == 0) return;
            try
            {
                foreach (var logFile in LogFiles)
                {
                    logEntries.AddRange(LoadLogEntries(logFile));
                }
                LogEntries.Refresh();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Cannot read the log file", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private IEnumerable<LogEntry> LoadLogEntries(string logFile)
        {
            // A file that no longer exists yields no entries instead of an error.
            if (!File.Exists(Path.Combine(LogFolder, LogDate, logFile)))
            {
                return new List<LogEntry>();
            }
            using (FileStream fs = File.Open(Path.Combine(LogFolder, LogDate, logFile), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BufferedStream bs = new BufferedStream(fs))
                {
                    using (StreamReader sr = new StreamReader(bs))
                    {
                        // Parses the stream as a YAML list with the shared deserializer and drops
                        // items that are not LogEntry. Each kept entry is tagged with its file
                        // name, so entries merged from several files can be told apart.
                        var objects = MELDADEXFlashYamlLogPattern.Instance.Deserializer.Deserialize<System.Collections.IList>(sr);
                        if (objects != null && objects.Count > 0)
                        {
                            var entries = objects.OfType<LogEntry>();
                            entries.AsParallel().ForAll(logEntry => logEntry.SourceName = logFile);
                            return entries;
                        }
                    }
                }
            }
            return new List<LogEntry>();
        }

        private bool LogEntriesFilter(object obj)
        {
            // With All, every item passes. Otherwise an item must be a LogEntry whose LogType
            // equals SelectedType.
            if (SelectedType == LogEntryType.All) return true;
            var entry = obj as LogEntry;
            if (entry == null) return false;
            return entry.LogType == SelectedType;
        }

        private void LoadLogDates()
        {
            LogDates.Clear();
            // A blank or missing folder leaves the date list empty and does not change LogDate.
            if (string.IsNullOrWhiteSpace(LogFolder) || !Directory.Exists(LogFolder)) return;
            // Folder names are sorted in descending order as plain strings, and the first becomes
            // LogDate, which starts loading its files. With no subfolders, LogDate is set to null.
            LogDates.AddRange(Directory.GetDirectories(LogFolder).Select(o => Path.GetFileName(o)).OrderByDescending(o => o));
            LogDate = LogDates.FirstOrDefault();
        }

        private void LoadLogFiles()
        {
            LogFiles.Clear();
            if (string.IsNullOrWhiteSpace(LogFolder) || !Directory.Exists(LogFolder) || string.IsNullOrWhiteSpace(LogDate)) return;
            LogFiles.AddRange(Directory.GetFiles(Path.Combine(LogFolder, LogDate), "*.log").Select(o => Path.GetFileName(o)));
        }

        /// <summary>
        /// Rescans the date folders, which selects the first date again and reloads the entries
        /// from there.
        /// </summary>
        private void ExecuteRefreshCommand(object obj)
        {
            var previousDate = LogDate;
            LoadLogDates();
            if (LogDate == previousDate)
            {
                LoadLogFiles();
                ReloadData();
            }
        }
    }
}

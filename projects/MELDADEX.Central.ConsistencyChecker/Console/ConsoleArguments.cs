/*
 * Command-line options bound by CommandLineParser and passed to BusinessLogic.Run. From and To are
 * positional values; each switch has a short and a long name.
 */
using System;
using System.Collections.Generic;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Console
{
    public class ConsoleArguments
    {
        #region public properties
        /// <summary>
        /// Positional value 0; any time of day is widened to the whole day, but only when To is
        /// given too.
        /// </summary>
        [CommandLine.Value(0, Required = false, Default = null, HelpText = "From Time")]
        public DateTime? From { get; set; }

        [CommandLine.Value(1, Required = false, Default = null, HelpText = "To Time")]
        public DateTime? To { get; set; }

        [CommandLine.Option('n', "nowait", Required = false, Default = false, HelpText = "Run the checker silently.")]
        public bool Nowait { get; set; }

        /// <summary>
        /// Accepts d, w, m or y (or day, week, month, year) and takes precedence over From and To.
        /// </summary>
        [CommandLine.Option('p', "period", Required = false, HelpText = "The time period.")]
        public string Period { get; set; }

        /// <summary>
        /// Each value selects checker groups; when none are given, the full default set is used.
        /// </summary>
        [CommandLine.Option('i', "include", Required = false, HelpText = "The transaction type that include to checker.")]
        public IEnumerable<string> Includes { get; set; }

        [CommandLine.Option('c', "client", Required = false, HelpText = "The client name.")]
        public string ClientName { get; set; }

        [CommandLine.Option('u', "updateExistingData", Required = false, Default = false, HelpText = "Update existing data.")]
        public bool UpdateExistingData { get; set; }

        #endregion
    }
}

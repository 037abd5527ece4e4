/*
 * Describes the command line the CommandLine parser binds into: two optional positional times,
 * then named switches for waiting, period, included types and client.
 */
using System;
using System.Collections.Generic;
using CommandLine;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Console
{
    public class ConsoleArguments
    {
        /// <summary>
        /// Positional, so the first bare argument fills this; when it is left out, the null default
        /// leaves From unset.
        /// </summary>
        [Value(0, Required = false, Default = null, HelpText = "From Time")]
        public DateTime? From { get; set; }

        [Value(1, Required = false, Default = null, HelpText = "To Time")]
        public DateTime? To { get; set; }

        [Option('n', "nowait", Required = false, Default = false, HelpText = "Run the checker silently.")]
        public bool Nowait { get; set; }

        [Option('p', "period", Required = false, HelpText = "The time period.")]
        public string Period { get; set; }

        /// <summary>
        /// As a sequence option, one switch can take several values.
        /// </summary>
        [Option('i', "include", Required = false, HelpText = "The transaction type that include to checker.")]
        public IEnumerable<string> Includes { get; set; }
    
        [Option('c', "client", Required = false, HelpText = "The client name.")]
        public string ClientName { get; set; }
    }
}

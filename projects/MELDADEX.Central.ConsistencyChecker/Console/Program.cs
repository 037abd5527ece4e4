/*
 * Parses the command line into ConsoleArguments and hands them to the shared BusinessLogic
 * instance. The exit code is 0 when Run finishes, and -1 when parsing fails or Run throws; in the
 * second case the exception is written to standard error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommandLine;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Console
{
    public class Program
    {
        private static readonly TimeSpan PeriodGap = TimeSpan.FromHours(2);
        private static List<IEntityChecker> Checkers { get; } = new List<IEntityChecker>();

        public static async Task<int> Main(string[] args)
        {
            // Both MapResult branches must produce Task<int>, so the parse-error branch wraps -1
            // in Task.FromResult to match the async success branch.
            return await Parser.Default.ParseArguments<ConsoleArguments>(args)
                .MapResult(
                    async (opts) =>
                    {
                        try
                        {
                            await BusinessLogic.Instance.Run(opts);
                            return 0;
                        }
                        catch (Exception ex)
                        {
                            System.Console.Error.WriteLine(ex);
                            return -1;
                        }
                    },
                    errs => Task.FromResult(-1));
        }
    }
}

/*
 * Checks where MELDADEXLogger writes and in what form. Whatever folder it is given, entries land
 * in a folder named for today's date under Logs, appended to FileName.log as a YAML list that
 * YamlLogPattern reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Logger.Models;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class MELDADEXLoggerTests
    {
        // The programs pass a folder ending in a separator ("...\Logs\"); a folder that is already
        // a date folder is swapped for today's sibling, which is how a rollover moves on.
        [Theory]
        [InlineData("Logs/")]
        [InlineData("Logs/2000-01-01")]
        public void Entries_are_appended_as_yaml_in_todays_dated_folder(string folder)
        {
            var root = Path.Combine(Path.GetTempPath(), "meldadex-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                var logger = new MELDADEXLogger();
                logger.Initialize(new MELDADEXLoggerInitArgument { SourceName = "Test Service", Folder = Path.Combine(root, folder), FileName = "TestService" });

                logger.Info("first");
                logger.Warn("second");

                // The expected folder uses the local date as yyyy-MM-dd, for either input folder.
                var today = Path.Combine(root, "Logs", DateTime.Now.ToString("yyyy-MM-dd"));
                Assert.Equal(today, logger.LogFolder);
                // Only today's folder exists, so the given 2000-01-01 folder is never created.
                Assert.Equal(new[] { today }, Directory.GetDirectories(Path.Combine(root, "Logs")));
                var entries = new YamlLogPattern().Deserializer.Deserialize<List<LogEntry>>(File.ReadAllText(Path.Combine(today, "TestService.log")));
                // Entries come back in call order, each with its type, its message and the
                // logger's source name.
                Assert.Collection(entries,
                    e => { Assert.Equal((LogEntryType.Info, "first", "Test Service"), (e.LogType, e.Message, e.SourceName)); },
                    e => { Assert.Equal((LogEntryType.Warning, "second", "Test Service"), (e.LogType, e.Message, e.SourceName)); });
            }
            finally
            {
                // Guarded because a failure before the first write may leave no folder to delete.
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}

/*
 * Removes old log subfolders as a background extension exported through MEF, reading the day limit
 * from the service configuration and then scanning and deleting on a thread-pool task.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace MELDEZO.Central.Communication.Extensions.LogCleanerExtensions
{
    [Export(typeof(IRMHFlashBackgroundExtension))]
    public class LogCleanerExtensions : MELDADEXFlashBackgroundExtensionBase
    {
        public override string Name => "MELDEZO Log Cleaner";

        public override Guid ExtensionGuid => Guid.Parse("0C353365-4DC8-4928-B589-E65C26630E94");

        /// <summary>
        /// Milliseconds left until the next local midnight, for example 86,400,000 minus 64,800,000
        /// gives 21,600,000 at 18:00.
        /// </summary>
        public override int ProcessInterval => (int)TimeSpan.FromHours(24).TotalMilliseconds - (int)DateTime.Now.TimeOfDay.TotalMilliseconds;

        protected override Task OnExecuteAsync()
        {
            var limitDay = ((MELDADEXFlashServiceConfig)FlashContext.Config).RuntimeConfig.EventLimitDays;
            // The parent of the logger's folder is scanned, so its sibling subfolders are the
            // deletion candidates.
            var logFoler = Path.GetDirectoryName(Logger.LogFolder);
            return Task.Run(() =>
            {
                var limitDate = DateTime.Now.AddDays(-limitDay);
                var folders = Directory.GetDirectories(logFoler).ToList();
                var deletedFolders = new List<string>();
                foreach (var item in folders)
                {
                    var directoryInfo = new DirectoryInfo(item);
                    // Either timestamp at or before the cutoff qualifies, so a folder created
                    // before it is removed even if it was written to recently.
                    if (directoryInfo.CreationTime <= limitDate || directoryInfo.LastWriteTime <= limitDate)
                    {
                        // A folder that fails to delete is logged and the loop moves on to the
                        // rest.
                        try
                        {
                            Directory.Delete(item, true);
                            deletedFolders.Add(directoryInfo.Name);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }
                // This is logged even when nothing was deleted.
                Logger.Info($"Delete outdate log folders: {string.Join(',', deletedFolders)}");
            });
        }
    }
}

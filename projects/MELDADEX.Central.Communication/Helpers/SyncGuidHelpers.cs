/*
 * Builds SyncGuids with the same layout as the GenerateSyncGuid SQL function that the assistant
 * installs: the first three hex digits are the store ID (masked to 12 bits) and the rest comes
 * from a new random GUID.
 */
using System;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class SyncGuidHelpers
    {
        public static Guid GenerateSyncGuid(int storeID)
        {
            // FORMAT(@storeID & 4095, 'X3') + SUBSTRING(CAST(NEWID() AS nvarchar(36)), 4, 34)
            return new Guid((storeID & 4095).ToString("X3") + Guid.NewGuid().ToString().Substring(3));
        }

        /// <summary>
        /// Uses the store of the hub configuration loaded in this process.
        /// </summary>
        public static Guid GenerateSyncGuidFromCurrentSettings()
        {
            return GenerateSyncGuid(StoreListHelper.CurrentHubConfig.Destination.StoreID);
        }
    }
}

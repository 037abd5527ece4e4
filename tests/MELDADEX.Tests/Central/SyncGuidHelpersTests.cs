/*
 * Checks that GenerateSyncGuid starts the Guid with the store id as three lowercase hex digits and
 * gives a new value per call; 4096 + 5 is 0x1005, of which only 005 shows.
 */
using MELDADEX.Central.Communication.Helpers;
using Xunit;

namespace MELDADEX.Tests.Central
{
    public class SyncGuidHelpersTests
    {
        [Fact]
        public void Generated_SyncGuid_starts_with_the_store_id_in_three_hex_digits()
        {
            Assert.StartsWith("2a5", SyncGuidHelpers.GenerateSyncGuid(0x2A5).ToString());
            Assert.StartsWith("005", SyncGuidHelpers.GenerateSyncGuid(4096 + 5).ToString());
            Assert.NotEqual(SyncGuidHelpers.GenerateSyncGuid(5), SyncGuidHelpers.GenerateSyncGuid(5));
        }
    }
}

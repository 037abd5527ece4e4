/*
 * Carries the database connection string and store ID, zero meaning central, into bridge
 * initialization.
 */
using MELDADEX.Framework.Arguments;
using System;

namespace MELDADEX.Central.FlashBridge.Arguments
{
    public class MELDADEXFlashBridgeInitArgument : MELDADEXInitArgument
    {
        public String ConnectionString { get; set; }

        public int StoreID { get; set; }
    }
}

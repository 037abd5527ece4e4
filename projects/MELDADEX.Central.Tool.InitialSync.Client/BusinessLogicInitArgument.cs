/*
 * Carries initialization settings as plain settable properties on top of the inherited flash
 * component init argument.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using System;

namespace MELDADEX.Central.Tool.InitialSync.Client
{
    /// <summary>
    /// Nothing is checked here, so each property keeps its default (zero, false or null) until a
    /// caller sets it.
    /// </summary>
    public class BusinessLogicInitArgument : MELDADEXFlashComponentInitArgument
    {
        public int StoreID { get; set; }
        public int Version { get; set; }
        public bool IsLogInitSync { get; set; }
        public string CentralRestServerUrl { get; set; }
        public string DbConnectionString { get; set; }
        public string StoreKey { get; set; }
    }
}

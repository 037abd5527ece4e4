/*
 * Gives flash exception entries their own type for YAML tagging, and the parameterless constructor
 * serves deserialization.
 */
using System;
using MELDADEX.Framework.Logger.Models;

namespace MELDADEX.Communication.Flash.Logger.Models
{
    public class MELDADEXFlashExceptionLogEntry : ExceptionLogEntry
    {
        public MELDADEXFlashExceptionLogEntry() : base() { }
        public MELDADEXFlashExceptionLogEntry(Exception exception) : base(exception) { }
    }
}

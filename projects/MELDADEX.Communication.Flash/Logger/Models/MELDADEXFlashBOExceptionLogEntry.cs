/*
 * Builds a detailed error entry from one of two exception kinds. A business-object exception gives
 * its inner exception to the base entry and copies the object's fields. A holder exception gives
 * itself to the base entry and copies the package fields. Fields not filled keep their defaults:
 * null strings, zero OriginalSource and an empty BoID.
 */
using System;
using MELDADEX.Communication.Core.Exceptions;
using MELDADEX.Communication.Flash.Exceptions;

namespace MELDADEX.Communication.Flash.Logger.Models
{

    public class MELDADEXFlashBOExceptionLogEntry : MELDADEXFlashExceptionLogEntry
    {
        /// <summary>
        /// Lets the YAML deserializer create an entry before it fills the properties.
        /// </summary>
        public MELDADEXFlashBOExceptionLogEntry() : base() { }
        /// <summary>
        /// The base entry records the inner exception, not the wrapper, while the business object
        /// supplies the descriptive fields.
        /// </summary>
        public MELDADEXFlashBOExceptionLogEntry(MELDEZOBusinessObjectException exception) : base(exception.InnerException)
        {
            if (exception.BusinessObject is not null)
            {
                Name = exception.BusinessObject.Name;
                ModuleName = exception.BusinessObject.ModuleName;
                Destination = exception.BusinessObject.Destination;
                OriginalSource = exception.BusinessObject.OriginalSource;
                DebugInfo = exception.BusinessObject.DebugInfo;
                StackTrace = exception.BusinessObject.StackTrace;
                BuildVersion = exception.BusinessObject.BuildVersion;
                BoID = exception.BoID;
            }
            // The payload is copied even when BusinessObject is null.
            CompressedData = exception.CompressedData;
        }
        public MELDADEXFlashBOExceptionLogEntry(MELDEZOBoHolderException exception) : base(exception)
        {
            if (exception.Holder != null)
            {
                Name = exception.Holder.PackageName;
                ModuleName = exception.Holder.SourceModuleName;
                // Destination is converted with an explicit cast to fit this string property.
                Destination = (string)exception.Holder.Destination;
                OriginalSource = exception.Holder.Source;
            }
            // A null holder gives null data instead of throwing.
            CompressedData = exception.Holder?.Data;
        }
        public string? Name { get; set; }
        public string? ModuleName { get; set; }
        public string? Destination { get; set; }
        public int OriginalSource { get; set; }
        public string? DebugInfo { get; set; }
        public string? StackTrace { get; set; }
        public string? BuildVersion { get; set; }
        public string? CompressedData { get; set; }
        public Guid BoID { get; set; }
    }
}

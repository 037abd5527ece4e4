/*
 * Exception that keeps a business object, a Guid identifier and a compressed data string next to
 * its message and inner exception, each exposed as a read-only property.
 */
using MELDADEX.Communication.Core.Models;
using System;

namespace MELDADEX.Communication.Core.Exceptions
{
    public class MELDEZOBusinessObjectException : Exception
    {
        public MELDEZOBusinessObjectException(Guid boId, BusinessObject businessObject, string compressedData, string message, Exception innerException)
            : base(message, innerException)
        {
            // The three values are stored as given, with no check for null or empty.
            BoID = boId;
            BusinessObject = businessObject;
            CompressedData = compressedData;
        }

        public BusinessObject BusinessObject { get; }

        public string CompressedData { get; }

        public Guid BoID { get; }
    }
}

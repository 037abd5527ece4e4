/*
 * Describes one group of packaged business objects (id, package index and count, and a feedback
 * path) and builds or splits that feedback path. DataRootObject is the JSON envelope that
 * ParseDataString looks for, with the payload JSON held as a string in Data.
 */
using MELDADEX.Communication.Base.Models;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models
{
    [System.Serializable()]
    public class BusinessObjectGroup : ElementBase
    {
        [DefaultValue("")]
        public string Name { get; set; }
        public Guid Id { get; set; }
        public int PackageIndex { get; set; }
        public int TotalGroupPackages { get; set; }
        public bool WaitForAllPackages { get; set; }

        public string FeedbackPath { get; set; }

        [DefaultValue("")]
        public string Data { get; set; }

        /// <summary>
        /// Destination formats through its ToString, so store 5 with module "Sales" gives
        /// "5/&lt;guid&gt;/Sales", and the global catalog gives "gc/&lt;guid&gt;/Sales".
        /// </summary>
        public static string BuildFeedbackPath(Destination destination, Guid serviceId, string moduleName)
        {
            return string.Format("{0}/{1}/{2}", destination, serviceId, moduleName);
        }

        public static Tuple<Destination, Guid, string> ParseFeedbackPath(string feedbackPath)
        {
            // Expects at least three '/'-separated parts and throws IndexOutOfRangeException on
            // fewer; a module name containing '/' comes back cut at its first slash.
            string[] data = feedbackPath.Split('/');
            return new Tuple<Destination, Guid, string>(Destination.FromString(data[0]), Guid.Parse(data[1]), data[2]);
        }

        protected override object OnClone()
        {
            return new BusinessObjectGroup()
            {
                Name = this.Name,
                Id = this.Id,
                PackageIndex = this.PackageIndex,
                TotalGroupPackages = this.TotalGroupPackages,
                WaitForAllPackages = this.WaitForAllPackages,
                FeedbackPath = this.FeedbackPath,
                Data = this.Data
            };
        }
    }

    public class DataRootObject
    {
        public int Version { get; set; } = 2;
        public string Data { get; set; }

        public Guid OriginalSyncGuid { get; set; }

        public DataRootType DataRootType { get; set; }
    }
}

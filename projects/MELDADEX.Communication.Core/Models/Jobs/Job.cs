/*
 * Describes one job of a rule: an operation on a table with its fields, foreign fields and nested
 * linked jobs, forming a tree that OnClone copies recursively. Only the XML-attribute members and
 * LinkedJobs come from rule files. Fields, foreign fields, related jobs, sync key and destination
 * are XmlIgnore and must be set elsewhere or come from JSON. JobCollection is the list type used
 * for both Jobs and LinkedJobs.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Jobs
{
    [System.Serializable()]
    public class Job : ElementBase
    {
        /// <summary>
        /// Read from XML but left out of JSON.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        [JsonIgnore]
        public string RefPath { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Table { get; set; }

        [XmlAttribute]
        [DefaultValue(JobOperation.None)]
        public JobOperation Operation { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AutoRecreateCollection { get; set; }

        /// <summary>
        /// Carried in neither XML nor JSON; it exists only in memory and is kept by cloning.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool IsForwardedJob { get; set; }

        public JobCollection LinkedJobs { get; set; } = new JobCollection();

        [XmlIgnore]
        public ForeignFieldCollection ForeignFields { get; set; } = new ForeignFieldCollection();

        /// <summary>
        /// Not loaded from XML and null until assigned, unlike ForeignFields, which starts as an
        /// empty list.
        /// </summary>
        [XmlIgnore]
        public FieldCollection Fields { get; set; }

        [XmlIgnore]
        public List<string> RelatedJobs { get; set; } = new List<string>();

        [XmlIgnore]
        public string SyncKey { get; set; }

        /// <summary>
        /// Defaults to None (StoreID -1) rather than the default struct value, which would mean
        /// central.
        /// </summary>
        [XmlIgnore]
        public Destination Destination { get; set; } = Destination.None;

        [XmlAttribute]
        [DefaultValue("")]
        public string CustomBulkUpdateQuery { get; set; }

        /// <summary>
        /// RelatedJobs must not be null here because ToList is called on it directly, and the
        /// result is a new list; the three collections are cloned only when present.
        /// </summary>
        protected override object OnClone()
        {
            return new Job()
            {
                RefPath = this.RefPath,
                Name = this.Name,
                Table = this.Table,
                RelatedJobs = this.RelatedJobs.ToList(),
                Operation = this.Operation,
                IsForwardedJob = this.IsForwardedJob,
                AutoRecreateCollection = this.AutoRecreateCollection,
                IsMandatory = this.IsMandatory,
                LinkedJobs = this.LinkedJobs?.Clone() as JobCollection,
                ForeignFields = this.ForeignFields?.Clone() as ForeignFieldCollection,
                Fields = this.Fields?.Clone() as FieldCollection,
                SyncKey = this.SyncKey,
                Destination = this.Destination,
                CustomBulkUpdateQuery = this.CustomBulkUpdateQuery
            };
        }

        private bool ShouldSerializeDestination()
        {
            return this.Destination != Destination.None;
        }

        private bool ShouldSerializeRelatedJobs()
        {
            return this.RelatedJobs != null && this.RelatedJobs.Count > 0;
        }

        private bool ShouldSerializeLinkedJobs()
        {
            return this.LinkedJobs != null && this.LinkedJobs.Count > 0;
        }

        private bool ShouldSerializeForeignFields()
        {
            return this.ForeignFields != null && this.ForeignFields.Count > 0;
        }
    }

    [System.Serializable()]
    public class JobCollection : ElementCollectionBase<Job>
    {
        public JobCollection() { }
        public JobCollection(IEnumerable<Job> source) : base(source)
        {
        }

        /// <summary>
        /// Null jobs are dropped, and each remaining job is cloned together with its whole
        /// LinkedJobs subtree.
        /// </summary>
        protected override object OnClone()
        {
            return new JobCollection(this
                                    .Where(
                                            o => o != null
                                          )
                                    .Select(
                                            o => o.Clone()
                                           )
                                    .OfType<Job>()
                                   );
        }
    }
}

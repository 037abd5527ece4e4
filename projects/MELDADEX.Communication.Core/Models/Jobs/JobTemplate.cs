/*
 * Describes a reusable job shape (name, table, fields and foreign fields) and its list type, with
 * deep cloning for both. Unlike in Job, Fields and ForeignFields are not XmlIgnore here, so they
 * are read from rule files, and both start null.
 */
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core.Models.Field;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Jobs
{
    [System.Serializable()]
    public class JobTemplate : ElementBase
    {
        [XmlAttribute]
        [DefaultValue("")]
        public string RefPath { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Table { get; set; }

        public ForeignFieldCollection ForeignFields { get; set; }
        public FieldCollection Fields { get; set; }

        /// <summary>
        /// Both field lists are cloned only when present, so a template without them clones to one
        /// without them; IsMandatory is not copied.
        /// </summary>
        protected override object OnClone()
        {
            return new JobTemplate()
            {
                RefPath = this.RefPath,
                Name = this.Name,
                Table = this.Table,
                ForeignFields = this.ForeignFields?.Clone() as ForeignFieldCollection,
                Fields = this.Fields?.Clone() as FieldCollection
            };
        }
    }

    [System.Serializable()]
    public class JobTemplateCollection : ElementCollectionBase<JobTemplate>
    {
        public JobTemplateCollection() { }
        public JobTemplateCollection(IEnumerable<JobTemplate> source) : base(source)
        {
        }

        /// <summary>
        /// Null templates are dropped, and each remaining one is cloned together with its field
        /// lists.
        /// </summary>
        protected override object OnClone()
        {
            return new JobTemplateCollection(this
                                    .Where(
                                            o => o != null
                                          )
                                    .Select(
                                            o => o.Clone()
                                           )
                                    .OfType<JobTemplate>()
                                   );
        }
    }
}

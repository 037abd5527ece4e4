/*
 * Describes a condition on a table column, located by Path, together with the jobs it serves, and
 * the list type that deep-clones such conditions. Table, Column, Path and IncludeInJob come from
 * XML, while Value and MainJobs are filled at run time.
 */
using MELDADEX.Communication.Base.Models;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Jobs
{
    [System.Serializable()]
    public class Prerequisite : ElementBase
    {

        [XmlAttribute]
        public string Table { get; set; }

        [XmlAttribute]
        public string Column { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlIgnore]
        public string Value { get; set; }

        [XmlIgnore]
        public List<string> MainJobs { get; set; } = new List<string>();

        /// <summary>
        /// Has no DefaultValue, so XmlSerializer writes it even when it is true.
        /// </summary>
        [XmlAttribute]
        public bool IncludeInJob { get; set; } = true;

        public override string ToString()
        {
            // For example, Table Store, Column Id and Value 5 print as Store.Id=5.
            return $"{this.Table}.{this.Column}={this.Value}";
        }

        /// <summary>
        /// MainJobs must not be null because ToList is called on it directly, and the copy is a new
        /// list; IsMandatory is not copied.
        /// </summary>
        protected override object OnClone()
        {
            return new Prerequisite()
            {
                Table = this.Table,
                MainJobs = this.MainJobs.ToList(),
                Column = this.Column,
                Path = this.Path,
                IncludeInJob = this.IncludeInJob,
                Value = this.Value
            };
        }
    }

    [System.Serializable()]
    public class PrerequisiteCollection : ElementCollectionBase<Prerequisite>
    {
        public PrerequisiteCollection() { }
        public PrerequisiteCollection(IEnumerable<Prerequisite> source) : base(source)
        {
        }

        protected override object OnClone()
        {
            // Null entries are dropped before each remaining prerequisite is cloned.
            return new PrerequisiteCollection(this
                                    .Where(
                                            o => o != null
                                          )
                                    .Select(
                                            o => o.Clone()
                                           )
                                    .OfType<Prerequisite>()
                                   );
        }
    }
}

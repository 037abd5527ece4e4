/*
 * Describes a field whose value is looked up in another table through ReferenceTable and
 * ReferenceColumn. It can also use a multi-column reference and a Coalesce list of alternative
 * foreign fields, and it comes with a list type that deep-clones its entries. When ReferenceReturn
 * and ReferenceDestination are left blank, they fall back along a chain that ends at
 * ReferenceColumn.
 */
using MELDADEX.Communication.Base.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Field
{
    [System.Serializable()]
    [XmlType("ForeignField")]
    public sealed class ForeignField : FieldBase
    {
        [XmlAttribute]
        [DefaultValue("")]
        public string ReferenceTable { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string ReferenceColumn { get; set; }

        /// <summary>
        /// Defaults to Int, and XmlSerializer leaves the attribute out while it stays Int.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(System.Data.SqlDbType.Int)]
        public System.Data.SqlDbType ForeignType { get; set; } = System.Data.SqlDbType.Int;

        /// <summary>
        /// Holds nested foreign fields of the same type, so lookups can form a tree that is cloned
        /// deeply.
        /// </summary>
        public ForeignFieldCollection Coalesce { get; set; }

        public string[] ReferenceColumns { get; set; }


        private string _referenceReturn;
        [XmlAttribute]
        public string ReferenceReturn
        {
            get
            {
                // A blank or whitespace value falls back, so with ReferenceColumn "Id" and no
                // ReferenceReturn set, this returns "Id".
                if (string.IsNullOrWhiteSpace(this._referenceReturn))
                {
                    return this.ReferenceColumn;
                }
                return this._referenceReturn;
            }
            set
            {
                this._referenceReturn = value;
            }
        }

        private string _referenceDestination;
        [XmlAttribute]
        public string ReferenceDestination
        {
            get
            {
                // Chains through ReferenceReturn, so with only ReferenceColumn "Id" set,
                // ReferenceDestination is also "Id".
                if (string.IsNullOrWhiteSpace(this._referenceDestination))
                {
                    return this.ReferenceReturn;
                }
                return this._referenceDestination;
            }
            set
            {
                this._referenceDestination = value;
            }
        }

        [XmlIgnore]
        public bool IsComplex
        {
            get
            {
                // A null array and an empty array both mean a simple single-column reference.
                return this.ReferenceColumns != null && this.ReferenceColumns.Length > 0;
            }
        }

        public bool ShouldSerializeCoalesce()
        {
            // Keeps a missing or empty Coalesce list out of the serialized output.
            return this.Coalesce != null && this.Coalesce.Count > 0;
        }

        /// <summary>
        /// ReferenceReturn and ReferenceDestination are copied through their getters, so fallback
        /// values become explicit in the clone and no longer follow later changes to
        /// ReferenceColumn. ReferenceColumns is the same array instance in both objects.
        /// </summary>
        protected override object OnClone()
        {
            return new ForeignField()
            {
                Operator = this.Operator,
                Name = this.Name,
                Value = this.Value,
                Type = this.Type,
                DefaultValue = this.DefaultValue,
                IgnoreForInsert = this.IgnoreForInsert,
                IgnoreForUpdate = this.IgnoreForUpdate,
                IsSyncKey = IsSyncKey,
                IsMandatory = this.IsMandatory,
                Coalesce = this.Coalesce?.Clone() as ForeignFieldCollection,
                ReferenceTable = this.ReferenceTable,
                ReferenceColumn = this.ReferenceColumn,
                ReferenceReturn = this.ReferenceReturn,
                ReferenceDestination = this.ReferenceDestination,
                ReferenceColumns = this.ReferenceColumns,
                ForeignType = this.ForeignType,
                CustomSqlQuery = this.CustomSqlQuery,
                CustomSelectQuery = this.CustomSelectQuery,
                Destination = this.Destination
            };
        }
    }

    [System.Serializable()]
    public class ForeignFieldCollection : ElementCollectionBase<ForeignField>
    {
        public ForeignFieldCollection() { }
        public ForeignFieldCollection(System.Collections.Generic.IEnumerable<ForeignField> source) : base(source)
        {
        }

        /// <summary>
        /// Drops null entries and clones each remaining foreign field, including its own Coalesce
        /// list.
        /// </summary>
        protected override object OnClone()
        {
            return new ForeignFieldCollection(this
                                    .Where(
                                            o => o != null
                                          )
                                    .Select(
                                            o => o.Clone()
                                           )
                                    .OfType<ForeignField>()
                                   );
        }
    }
}

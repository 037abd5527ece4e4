/*
 * Defines the ordinary column field of a job and its list, adding a primary-key flag to FieldBase
 * and deep-copying both.
 */
using MELDADEX.Communication.Base.Models;
using MELDADEX.Framework.Enums;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Field
{
    [System.Serializable()]
    [XmlInclude(typeof(Field))]
    public sealed class Field : FieldBase
    {
        /// <summary>
        /// Written to XML only when true, because an attribute at its false default is left out.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Copies every FieldBase member plus IsMandatory and IsPrimaryKey; Destination is a
        /// struct, so its StoreList is still shared with the source.
        /// </summary>
        protected override object OnClone()
        {
            return new Field()
            {
                Operator = this.Operator,
                Name = this.Name,
                Value = this.Value,
                Type = this.Type,
                DefaultValue = this.DefaultValue,
                IsPrimaryKey = this.IsPrimaryKey,
                IsMandatory = this.IsMandatory,
                IsSyncKey = IsSyncKey,
                IgnoreForInsert = IgnoreForInsert,
                IgnoreForUpdate = IgnoreForUpdate,
                CustomSqlQuery = this.CustomSqlQuery,
                CustomSelectQuery = this.CustomSelectQuery,
                Destination = this.Destination
            };
        }
    }

    [System.Serializable()]
    public class FieldCollection : ElementCollectionBase<Field>
    {
        public FieldCollection() { }
        public FieldCollection(System.Collections.Generic.IEnumerable<Field> source) : base(source)
        {
        }

        /// <summary>
        /// Null entries are dropped and each remaining field is cloned, so [a, null, b] becomes a
        /// new list of two fresh copies.
        /// </summary>
        protected override object OnClone()
        {
            return new FieldCollection(this
                                    .Where(
                                            o => o != null
                                          )
                                    .Select(
                                            o => o.Clone()
                                           )
                                    .OfType<Field>()
                                   );
        }
    }
}

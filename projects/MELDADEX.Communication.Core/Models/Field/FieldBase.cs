/*
 * Holds the members shared by plain and foreign fields: column name, value, SQL type, comparison
 * operator, insert and update exclusions, custom SQL, and a routing destination. String members
 * default to "" and flags default to false. XmlSerializer leaves out any attribute still at its
 * DefaultValue.
 */
using MELDADEX.Communication.Base.Models;
using MELDADEX.Framework.Enums;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models.Field
{
    [System.Serializable()]
    public abstract class FieldBase : ElementBase
    {
        [XmlAttribute]
        [DefaultValue(SqlDbOperator.Equal)]
        public SqlDbOperator Operator { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public System.Data.SqlDbType Type { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string DefaultValue { get; set; } = "";

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IgnoreForInsert { get; set; } = false;

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IgnoreForUpdate { get; set; } = false;

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsSyncKey { get; set; } = false;

        [XmlAttribute]
        [DefaultValue("")]
        public string CustomSqlQuery { get; set; } = "";

        [XmlAttribute]
        [DefaultValue("")]
        public string CustomSelectQuery { get; set; } = "";

        /// <summary>
        /// Never read from or written to XML; it starts as None (StoreID -1).
        /// </summary>
        [XmlIgnore]
        [DefaultValue(typeof(Destination), "-1")]
        public Destination Destination { get; set; } = Destination.None;

        public override string ToString()
        {
            // For example, a field Qty with operator Equal and value 5 prints as: Qty Equal '5'.
            return $"{this.Name} {this.Operator} '{this.Value}'";
        }

        public bool ShouldSerializeDestination()
        {
            // Compares StoreIDs through the implicit int conversion, so any destination other than
            // None is serialized.
            return this.Destination != Destination.None;
        }
    }
}

/*
 * A dictionary that caches foreign key values under keys of the form "table.column=keyValue", for
 * example "Item.ID=42". Every SetForeignKey overload ends in the string overload, which adds or
 * overwrites an entry. Every GetForeignKey goes through the virtual OnGetForeignKey, which here
 * returns the cached value or null. SQLForeignKeyHolder overrides that hook to fall back to the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Communication.Core.Base.DataDefinition;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Core.Helpers
{
    public class ForeignKeyHolder : Dictionary<string, object>
    {
        public ForeignKeyHolder()
        {
        }

        public ForeignKeyHolder(DataDefinition dataDefinition)
        {
            DataDefinition = dataDefinition;
        }

        public DataDefinition DataDefinition { get; }

        public void SetForeignKey(ForeignField foreignField, string keyValue, object foreignKey)
        {
            SetForeignKey(foreignField.ReferenceTable, foreignField.ReferenceReturn, keyValue, foreignKey);
        }

        /// <summary>
        /// Null on either side is ignored. This overload needs DataDefinition, which the
        /// parameterless constructor leaves null. Tables are matched by runtime type name, the
        /// first relationship referencing the foreign type is used, and a missing table or
        /// relationship throws.
        /// </summary>
        public void SetForeignKey(object source, object foreign)
        {
            if (source == null || foreign == null) return;

            var sourceDefinitionTable = DataDefinition.Tables.FirstOrDefault(o => o.TableName == GetTableName(source));
            if (sourceDefinitionTable == null)
                throw new Exception($"Table \"{GetTableName(source)}\" does not have definition.");

            // The nullable cast lets FirstOrDefault return null on no match instead of a default
            // struct.
            TableRelationship? relationship = sourceDefinitionTable.Relationships.Where(o => o.ReferenceTable == GetTableName(foreign)).Select(o => (TableRelationship?)o).FirstOrDefault();
            if (relationship == null)
                throw new Exception($"Data definition does not contain any relationships between \" {GetTableName(source)}\" and \" {GetTableName(foreign)}\".");


            // The key takes the source's Column value as a string, and the stored value is the
            // foreign model's first reference column, filed under ReferenceTable and
            // ReferenceReturn.
            var columnKeyValue = SqlValueHelper.GetStringValue(source.GetPropertyValue(relationship.Value.Column));
            var foreignKeyValue = foreign.GetPropertyValue(relationship.Value.ReferenceColumns.First());
            SetForeignKey(relationship.Value.ReferenceTable, relationship.Value.ReferenceReturn, columnKeyValue, foreignKeyValue);
        }

        public void SetForeignKey(string table, string column, string keyValue, object foreignKey)
        {
            var key = BuildKey(table, column, keyValue);

            if (ContainsKey(key))
            {
                this[key] = foreignKey;
                return;
            }

            Add(key, foreignKey);
        }

        public object GetForeignKey(ForeignField foreignField, string keyValue)
        {
            return OnGetForeignKey(foreignField, keyValue);
        }

        public object GetForeignKey(string table, string column, string keyValue)
        {
            return OnGetForeignKey(table, column, keyValue);
        }


        /// <summary>
        /// A shared instance without DataDefinition; it stays writable, so entries set on it are
        /// seen by every user of Empty.
        /// </summary>
        public static ForeignKeyHolder Empty { get; } = new ForeignKeyHolder();

        protected virtual object OnGetForeignKey(ForeignField foreignField, string keyValue)
        {
            return OnGetForeignKey(foreignField.ReferenceTable, foreignField.ReferenceReturn, keyValue);
        }

        protected virtual object OnGetForeignKey(string table, string column, string keyValue)
        {
            var key = BuildKey(table, column, keyValue);
            if (ContainsKey(key))
            {
                return this[key];
            }

            return null;
        }

        protected string BuildKey(string table, string column, string keyValue)
        {
            // A blank table gives a fresh random key, so that entry is stored but no later lookup
            // finds it.
            if (string.IsNullOrWhiteSpace(table))
            {
                return Guid.NewGuid().ToString();
            }

            return $"{table}.{column}={keyValue}";
        }

        protected virtual string GetTableName(object model)
        {
            return model.GetType().Name;
        }
    }
}

// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the data reader and the type map.
// A batch's result sets are read in full when it runs; each column gets the CLR type SQL Server would
// give its declared type (INT -> Int32, BIGINT -> Int64, BIT -> bool, DATETIME -> DateTime,
// UNIQUEIDENTIFIER -> Guid, DECIMAL/MONEY -> decimal ...); a column with no declared type (an
// expression) gets the type of its values (integers -> Int32 when they all fit).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;

namespace System.Data.SqlClient
{
    internal sealed class ResultSet
    {
        public string[] Names;
        public Type[] Types;
        public string[] TypeNames;
        public List<object[]> Rows = new List<object[]>();
    }

    internal sealed class BatchResult
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public int RecordsAffected = -1;
    }

    public sealed class SqlDataReader : DbDataReader
    {
        private readonly BatchResult result;
        private readonly SqlConnection closeOnClose;
        private int set, row = -1;
        private bool closed;

        internal SqlDataReader(BatchResult result, SqlConnection closeOnClose)
        {
            this.result = result;
            this.closeOnClose = closeOnClose;
        }

        private ResultSet Current => set < result.Sets.Count ? result.Sets[set] : null;
        private object[] CurrentRow => Current != null && row >= 0 && row < Current.Rows.Count ? Current.Rows[row]
            : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

        public override int FieldCount => Current?.Names.Length ?? 0;
        public override bool HasRows => Current?.Rows.Count > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected => result.RecordsAffected;
        public override int Depth => 0;
        public override bool Read() => Current != null && ++row < Current.Rows.Count;
        public override bool NextResult() { set++; row = -1; return Current != null; }

        public override void Close()
        {
            closed = true;
            closeOnClose?.Close();
        }

        public override string GetName(int ordinal) => Current.Names[ordinal];

        public override int GetOrdinal(string name)
        {
            int i = Array.IndexOf(Current?.Names ?? Array.Empty<string>(), name);
            if (i < 0 && Current != null) i = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException(name);
        }

        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];
        public override object GetValue(int ordinal) => CurrentRow[ordinal];

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(CurrentRow, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override T GetFieldValue<T>(int ordinal)
        {
            object value = GetValue(ordinal);
            if (value is DBNull) throw new SqlNullValueException();
            if (value is T typed) return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // A stored value that is not already of type T is converted through SqlTypeMap, so
            // GetInt32 on a bigint column, for example, succeeds when the value fits; the real
            // SqlDataReader throws InvalidCastException on such a type mismatch.
            return (T)SqlTypeMap.ConvertTo(value, target);
        }

        private T Get<T>(int ordinal) => GetFieldValue<T>(ordinal);
        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        /// <summary>
        /// Returns the first character of the string value, and an empty string throws
        /// IndexOutOfRangeException; the real SqlDataReader.GetChar throws NotSupportedException.
        /// </summary>
        public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
            => Copy(Get<byte[]>(ordinal), dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
            => Copy(Get<string>(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length);

        private static long Copy<T>(T[] source, long offset, T[] buffer, int bufferOffset, int length)
        {
            if (buffer == null) return source.Length;
            int n = (int)Math.Max(0, Math.Min(length, source.Length - offset));
            Array.Copy(source, offset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override DataTable GetSchemaTable()
        {
            if (Current == null) return null;
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("ColumnSize", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            table.Columns.Add("DataTypeName", typeof(string));
            foreach (var flag in new[] { "AllowDBNull", "IsKey", "IsUnique", "IsAutoIncrement", "IsReadOnly", "IsLong" }) table.Columns.Add(flag, typeof(bool));
            for (int i = 0; i < FieldCount; i++)
                table.Rows.Add(Current.Names[i], i, -1, Current.Types[i], Current.TypeNames[i], true, false, false, false, false, false);
            return table;
        }
    }

    /// <summary>Maps between .NET values, SqlDbType, SQL Server type names and what SQLite stores.</summary>
    internal static class SqlTypeMap
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static SqlDbType Infer(object value) => value switch
        {
            bool => SqlDbType.Bit, byte => SqlDbType.TinyInt, short => SqlDbType.SmallInt, int => SqlDbType.Int,
            long => SqlDbType.BigInt, decimal => SqlDbType.Decimal, double => SqlDbType.Float, float => SqlDbType.Real,
            DateTime => SqlDbType.DateTime, DateTimeOffset => SqlDbType.DateTimeOffset, TimeSpan => SqlDbType.Time,
            Guid => SqlDbType.UniqueIdentifier, byte[] => SqlDbType.VarBinary, _ => SqlDbType.NVarChar
        };

        public static DbType ToDbType(SqlDbType t) => t switch
        {
            SqlDbType.Bit => DbType.Boolean, SqlDbType.TinyInt => DbType.Byte, SqlDbType.SmallInt => DbType.Int16,
            SqlDbType.Int => DbType.Int32, SqlDbType.BigInt => DbType.Int64, SqlDbType.Decimal => DbType.Decimal,
            SqlDbType.Money or SqlDbType.SmallMoney => DbType.Currency, SqlDbType.Float => DbType.Double, SqlDbType.Real => DbType.Single,
            SqlDbType.DateTime or SqlDbType.SmallDateTime or SqlDbType.DateTime2 => DbType.DateTime, SqlDbType.Date => DbType.Date,
            SqlDbType.Time => DbType.Time, SqlDbType.DateTimeOffset => DbType.DateTimeOffset, SqlDbType.UniqueIdentifier => DbType.Guid,
            SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp => DbType.Binary,
            SqlDbType.VarChar or SqlDbType.Char or SqlDbType.Text => DbType.AnsiString, SqlDbType.Xml => DbType.Xml, _ => DbType.String
        };

        public static SqlDbType FromDbType(DbType t) => Enum.GetValues<SqlDbType>().FirstOrDefault(s => ToDbType(s) == t);

        /// <summary>
        /// Keeps at most milliseconds, so a DateTime parameter loses its sub-millisecond ticks even
        /// for datetime2, which SQL Server stores to 100 nanoseconds.
        /// </summary>
        public static string DateText(DateTime d)
            => d.ToString(d.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);

        public static string GuidText(Guid g) => g.ToString("D").ToUpperInvariant();

        /// <summary>The value SQLite stores for a parameter: dates and GUIDs as text, bools as 0/1, decimals as real.</summary>
        public static object ToSqlite(object value, SqlDbType? type = null, int size = 0)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is INullable n && n.IsNull) return DBNull.Value;
            switch (value)
            {
                case SqlXml x: return x.Value;
                case SqlBinary b: return b.Value;
                case Enum e: return Convert.ToInt64(e, Inv);
                case bool b: return b ? 1L : 0L;
                case Guid g: return GuidText(g);
                case DateTime d: return type == SqlDbType.Date ? d.ToString("yyyy-MM-dd", Inv) : DateText(d);
                case DateTimeOffset o: return o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv);
                case TimeSpan t: return t.ToString("c", Inv);
                // Decimals are stored as SQLite reals, so a value with more than about 15
                // significant digits comes back rounded, unlike SQL Server's exact decimal and
                // money types.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case char c: return c.ToString();
                case ulong or uint or ushort or sbyte: return Convert.ToInt64(value, Inv);
                case string s when type.HasValue: return FromText(s, type.Value, size);
                default: return value;
            }
        }

        private static object FromText(string s, SqlDbType type, int size)
        {
            switch (type)
            {
                case SqlDbType.UniqueIdentifier: return Guid.TryParse(s, out var g) ? GuidText(g) : s;
                case SqlDbType.DateTime or SqlDbType.DateTime2 or SqlDbType.SmallDateTime:
                    return DateTime.TryParse(s, Inv, DateTimeStyles.None, out var d) ? DateText(d) : s;
                case SqlDbType.Bit: return s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : s.Trim() == "" ? s : 0L;
                case SqlDbType.NVarChar or SqlDbType.VarChar or SqlDbType.NChar or SqlDbType.Char:
                    return size > 0 && s.Length > size ? s.Substring(0, size) : s;
                default: return s;
            }
        }

        /// <summary>The CLR type for a declared SQL Server type, or null when the column has no declared type.</summary>
        public static Type ClrType(string declared) => BaseName(declared) switch
        {
            "int" or "mediumint" => typeof(int), "bigint" => typeof(long), "smallint" => typeof(short), "tinyint" => typeof(byte),
            "bit" or "boolean" => typeof(bool), "decimal" or "numeric" or "money" or "smallmoney" => typeof(decimal),
            "float" or "double" => typeof(double), "datetime" or "datetime2" or "smalldatetime" or "date" => typeof(DateTime),
            "datetimeoffset" => typeof(DateTimeOffset), "time" => typeof(TimeSpan), "uniqueidentifier" => typeof(Guid),
            "char" or "varchar" or "nchar" or "nvarchar" or "ntext" or "xml" or "sysname" => typeof(string),
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => typeof(byte[]),
            _ => null  // integer, real, text, blob, or no declared type: decided from the values
        };

        public static string BaseName(string declared)
        {
            if (string.IsNullOrWhiteSpace(declared)) return string.Empty;
            int p = declared.IndexOf('(');
            return (p >= 0 ? declared.Substring(0, p) : declared).Trim().Trim('"', '[', ']').ToLowerInvariant();
        }

        /// <summary>Type of a column with no (SQL Server) declared type, from its values.</summary>
        public static Type FromValues(IEnumerable<object> values)
        {
            var kinds = values.Where(v => !(v is DBNull)).Select(v => v.GetType()).Distinct().ToList();
            if (kinds.Count == 0) return typeof(string);
            if (kinds.All(k => k == typeof(long))) return values.All(v => v is DBNull || (long)v is >= int.MinValue and <= int.MaxValue) ? typeof(int) : typeof(long);
            if (kinds.All(k => k == typeof(long) || k == typeof(double))) return typeof(double);
            return kinds.Count == 1 ? kinds[0] : typeof(string);
        }

        public static string TypeName(Type t) => t == typeof(int) ? "int" : t == typeof(long) ? "bigint" : t == typeof(double) ? "float"
            : t == typeof(byte[]) ? "varbinary" : t == typeof(bool) ? "bit" : t == typeof(decimal) ? "decimal" : t == typeof(DateTime) ? "datetime"
            : t == typeof(Guid) ? "uniqueidentifier" : "nvarchar";

        /// <summary>Converts a stored value to the column's CLR type; a value that does not convert is left as stored.</summary>
        public static object ConvertOut(object value, Type type)
        {
            if (value is DBNull || value.GetType() == type) return value;
            try { return ConvertTo(value, type); }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException) { return value; }
        }

        public static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value, Inv));
            if (type == typeof(DateTime)) return value is string s ? DateTime.Parse(s, Inv) : Convert.ToDateTime(value, Inv);
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(Convert.ToString(value, Inv), Inv);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(Convert.ToString(value, Inv), Inv);
            if (type == typeof(bool) && value is string b) return b == "1" || bool.Parse(b);
            if (type == typeof(byte[])) return value is string t ? Text.Encoding.UTF8.GetBytes(t) : throw new InvalidCastException();
            if (type == typeof(string)) return value is double d ? d.ToString("R", Inv) : Convert.ToString(value, Inv);
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, Inv));
            return Convert.ChangeType(value, type, Inv);
        }
    }
}

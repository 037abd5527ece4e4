// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the SQL Server functions the project
// calls, registered on every SQLite connection (GETDATE, NEWID, LEN, CHARINDEX, DB_NAME, the xml type's
// query/value/exist/modify methods) and the conversions the rule table maps CAST/CONVERT and the
// catalog views to.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Registers on a SQLite connection the SQL Server built-ins and the helper conversions that
    /// translated statements call, each taking and returning SQLite values.
    /// </summary>
    internal static class SqlFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static bool Null(object v) => v == null || v is DBNull;

        private static string Text(object v) => Null(v) ? null : Convert.ToString(v, Inv);

        public static void Register(SqliteConnection c)
        {
            string database = Path(c.DataSource);
            c.CreateFunction("GETDATE", () => SqlTypeMap.DateText(DateTime.Now));
            c.CreateFunction("SYSDATETIME", () => SqlTypeMap.DateText(DateTime.Now));
            c.CreateFunction("GETUTCDATE", () => SqlTypeMap.DateText(DateTime.UtcNow));
            c.CreateFunction("NEWID", () => SqlTypeMap.GuidText(Guid.NewGuid()));
            c.CreateFunction("DB_NAME", () => database, isDeterministic: true);
            c.CreateFunction("LEN", (object v) => Null(v) ? (object)null : (long)Text(v).TrimEnd(' ').Length, isDeterministic: true);
            c.CreateFunction("CHARINDEX", (object find, object within) => Null(find) || Null(within) ? (object)null
                : (long)Text(within).IndexOf(Text(find), StringComparison.OrdinalIgnoreCase) + 1, isDeterministic: true);
            c.CreateFunction("TOGUID", (object v) => Null(v) ? null : SqlTypeMap.GuidText(ToGuid(v)), isDeterministic: true);
            c.CreateFunction("TODATETIME", (object v) => Null(v) ? null : SqlTypeMap.DateText(ToDate(v)), isDeterministic: true);
            c.CreateFunction("TODATE", (object v) => Null(v) ? null : ToDate(v).ToString("yyyy-MM-dd", Inv), isDeterministic: true);
            c.CreateFunction("TOBIT", (object v) => Null(v) ? (object)null : ToBit(v), isDeterministic: true);
            c.CreateFunction("OBJNAME", (object v) => TSqlRules.ObjectName(Text(v)), isDeterministic: true);
            c.CreateFunction("SQLTYPE", (object v) => SqlTypeMap.BaseName(Text(v)) is "integer" ? "int" : SqlTypeMap.BaseName(Text(v)), isDeterministic: true);
            c.CreateFunction("SQLTYPELEN", (object v) => CharLength(Text(v)), isDeterministic: true);
            c.CreateFunction("COLLENGTH", (object v) => ByteLength(Text(v)), isDeterministic: true);
            c.CreateFunction("XMLQUERY", (object x, object path) => Null(x) ? null
                : string.Concat(Select(x, Text(path)).Select(o => o is XObject node ? node.ToString() : Convert.ToString(o, Inv))), isDeterministic: true);
            c.CreateFunction("XMLVALUE", (object x, object path) => Null(x) ? null : Select(x, Text(path)).Select(ValueOf).FirstOrDefault(), isDeterministic: true);
            c.CreateFunction("XMLEXIST", (object x, object path) => Null(x) ? (object)null : Select(x, Text(path)).Any() ? 1L : 0L, isDeterministic: true);
            c.CreateFunction("XMLMODIFY", (object[] args) => Modify(args), isDeterministic: true);
        }

        private static string Path(string file) => System.IO.Path.GetFileNameWithoutExtension(file);

        private static Guid ToGuid(object v) => v switch
        {
            byte[] b => new Guid(b.Concat(new byte[16]).Take(16).ToArray()),
            long l => new Guid(BitConverter.GetBytes(l).Concat(new byte[8]).ToArray()),
            _ => Guid.TryParse(Text(v), out var g) ? g : throw new FormatException("Conversion failed when converting from a character string to uniqueidentifier.")
        };

        private static DateTime ToDate(object v)
            => DateTime.TryParse(Text(v), Inv, DateTimeStyles.None, out var d) ? d
               : throw new FormatException("Conversion failed when converting date and/or time from character string.");

        private static long ToBit(object v)
        {
            string s = Text(v).Trim();
            if (double.TryParse(s, NumberStyles.Float, Inv, out var n)) return n != 0 ? 1 : 0;
            if (s.Length == 0 || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
            if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
            throw new FormatException($"Conversion failed when converting the nvarchar value '{s}' to data type bit.");
        }

        private static object CharLength(string declared)
        {
            if (!(SqlTypeMap.ClrType(declared) == typeof(string) || SqlTypeMap.BaseName(declared) is "binary" or "varbinary")) return null;
            var m = Regex.Match(declared, @"\(\s*(-?\d+)");
            return m.Success ? long.Parse(m.Groups[1].Value) : SqlTypeMap.BaseName(declared) is "ntext" or "xml" ? -1L : 1L;
        }

        private static long ByteLength(string declared)
        {
            if (CharLength(declared) is long n) return n < 0 ? -1 : SqlTypeMap.BaseName(declared).StartsWith("n") ? 2 * n : n;
            return SqlTypeMap.BaseName(declared) switch
            {
                "bit" or "tinyint" => 1, "smallint" => 2, "int" or "integer" or "real" or "smalldatetime" or "smallmoney" => 4,
                "date" => 3, "time" => 5, "uniqueidentifier" => 16, "decimal" or "numeric" => 9, "datetimeoffset" => 10, _ => 8
            };
        }

        private static XDocument Xml(object x) => XDocument.Parse(Text(x), LoadOptions.PreserveWhitespace);

        private static object[] Select(object xml, string path) => Select(Xml(xml), path);

        private static object[] Select(XDocument doc, string path)
        {
            object result = doc.XPathEvaluate(path);
            return result is IEnumerable nodes && !(result is string) ? nodes.Cast<object>().ToArray() : new[] { result };
        }

        private static string ValueOf(object node) => node switch
        {
            XElement e => e.Value, XText t => t.Value, XAttribute a => a.Value, _ => Convert.ToString(node, Inv)
        };

        /// <summary>xml.modify(): delete PATH | replace value of PATH with VALUE | insert XML (as first|as last)? into|before|after PATH.
        /// sql:variable("@x") takes the extra arguments in order.</summary>
        private static object Modify(object[] args)
        {
            if (Null(args[0])) throw new InvalidOperationException("Mutator 'modify()' cannot be called on a null value.");
            var doc = Xml(args[0]);
            string dml = Text(args[1]).Trim();
            int next = 2;
            // sql:variable references are filled from the extra arguments in the order they appear
            // in the text, not looked up by variable name as SQL Server does.
            string Vars(string s, bool escape) => Regex.Replace(s, @"\{?\s*sql:variable\(""@\w+""\)\s*\}?", _ =>
            {
                string v = Text(args[next++]) ?? string.Empty;
                return escape ? SecurityElement.Escape(v) : v;
            });
            Match m;
            // Only delete, replace value of and insert are handled, and any other XML DML throws
            // NotSupportedException where SQL Server runs it; replace value of writes just the
            // first selected node, where SQL Server rejects a target that is not a single node.
            if ((m = Regex.Match(dml, @"^delete\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                foreach (var node in Select(doc, m.Groups[1].Value))
                    if (node is XNode n) n.Remove(); else if (node is XAttribute a) a.Remove();
            }
            else if ((m = Regex.Match(dml, @"^replace\s+value\s+of\s+(.+?)\s+with\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                string value = Vars(m.Groups[2].Value.Trim(), false).Trim('"');
                switch (Select(doc, m.Groups[1].Value).FirstOrDefault())
                {
                    case XText t: t.Value = value; break;
                    case XElement e: e.Value = value; break;
                    case XAttribute a: a.Value = value; break;
                }
            }
            else if ((m = Regex.Match(dml, @"^insert\s+(.+?)\s+(as\s+first\s+into|as\s+last\s+into|into|before|after)\s+(\(?/.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                // Only one XML element can be inserted here; SQL Server also accepts text, several
                // nodes or a sequence.
                var element = XElement.Parse(Vars(m.Groups[1].Value, true));
                if (Select(doc, m.Groups[3].Value).OfType<XElement>().FirstOrDefault() is XElement target)
                {
                    string where = Regex.Replace(m.Groups[2].Value.ToLowerInvariant(), @"\s+", " ");
                    if (where == "as first into") target.AddFirst(element);
                    else if (where == "before") target.AddBeforeSelf(element);
                    else if (where == "after") target.AddAfterSelf(element);
                    else target.Add(element);
                }
            }
            else throw new NotSupportedException("The SQL Server stand-in does not translate this XML DML: " + dml);
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}

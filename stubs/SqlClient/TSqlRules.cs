// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the rule table that rewrites one T-SQL
// statement into SQLite. String literals are masked first (so no rule touches them), [brackets] become
// "quotes", and the rules below run in order. A form with no rule here fails loudly with SqlException.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class TSqlRules
    {
        private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Id = @"(?:""[^""]*""|[\w#]+)";
        private const string Objs = "(SELECT name, type, tbl_name FROM sqlite_master UNION ALL SELECT name, type, tbl_name FROM sqlite_temp_master)";
        private const string ObjType = "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' WHEN 'trigger' THEN 'TR' ELSE 'X' END";

        /// <summary>Forms this stand-in does not translate: they raise SqlException with the statement.</summary>
        private static readonly Regex[] Unsupported = new[]
        {
            @"^\s*(MERGE|WHILE|OPEN|CLOSE|FETCH|DEALLOCATE|GOTO|USE|COMMIT|ROLLBACK|BEGIN|SAVE|RAISERROR|THROW|BULK|DBCC|GRANT|REVOKE|DENY|BACKUP|RESTORE|WAITFOR|KILL)\b",
            @"^\s*(CREATE|ALTER)\s+(PROC|PROCEDURE|FUNCTION|TRIGGER|TYPE|SCHEMA|DATABASE|LOGIN|USER|ROLE|ASSEMBLY|SYNONYM|SEQUENCE)\b",
            @"^\s*ALTER\s+(VIEW|INDEX)\b", @"^\s*ALTER\s+TABLE\b.*\bALTER\s+COLUMN\b", @"^\s*ALTER\s+TABLE\b.*\bADD\s+(CONSTRAINT\s+\S+\s+)?DEFAULT\b",
            @"\bFOR\s+XML\b", @"\b(CROSS|OUTER)\s+APPLY\b", @"\bPIVOT\b", @"\bOUTPUT\s+(INSERTED|DELETED)\b", @"@@FETCH_STATUS",
            @"^\s*SELECT\s+(TOP\s*\(?\s*\d+\s*\)?\s+)?@\w+\s*=(?!=)", @"\bTOP\s*(\(\s*[^()]*\)|\d+)\s+(PERCENT|WITH\s+TIES)\b",
        }.Select(p => new Regex(p, I)).ToArray();

        /// <summary>Plain rewrites, applied to the masked statement in this order.</summary>
        private static readonly (Regex Find, string Replace)[] Rewrites = new (string, string)[]
        {
            (@"\bWITH\s*\(\s*(NOLOCK|READUNCOMMITTED|READCOMMITTED|ROWLOCK|PAGLOCK|TABLOCKX?|UPDLOCK|XLOCK|HOLDLOCK|READPAST|NOWAIT|SERIALIZABLE|REPEATABLEREAD)(\s*,\s*\w+)*\s*\)", " "),
            (@"(?<![\w.])\(\s*NOLOCK\s*\)", " "),                                     // old-style (NOLOCK)
            (@"(?:""dbo""|\bdbo)\s*\.\s*(?=[""\w#])", ""),                           // dbo.X / [dbo].[X]
            (@"^\s*CREATE\s+TABLE\s+(?=#)", "CREATE TEMP TABLE "),
            (@"(?<![\w""])#(\w+)", "\"#$1\""),                                      // #temp -> "#temp"
            (@"\bISNULL\s*\(", "IFNULL("),
            (@"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()"),
            (@"@@ROWCOUNT\b", "@__rowcount"),
            (@"\bOFFSET\s+(\([^()]*\)|\S+?)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\([^()]*\)|\S+?)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1"),
            (@"^\s*DELETE\s*(?!FROM\b)(?=[""\w#])", "DELETE FROM "),
            (@"^\s*TRUNCATE\s+TABLE\b", "DELETE FROM"),
            (@"(\u0003\s*)\+", "$1||"), (@"\+(\s*\u0002)", "||$1"),                 // 'text' + x
        }.Select(r => (new Regex(r.Item1, I), r.Item2)).ToArray();

        /// <summary>Catalog views, as subqueries over sqlite_master and pragma_table_info.</summary>
        private static readonly (Regex Find, string Replace)[] Catalog = new (string, string)[]
        {
            (@"(?:\bsys\s*\.\s*)?\bsysobjects\b", $"(SELECT name COLLATE NOCASE AS name, name COLLATE NOCASE AS id, {ObjType} AS xtype, {ObjType} AS type FROM {Objs} WHERE type IN ('table','view','trigger'))"),
            (@"\bsys\s*\.\s*(objects|tables)\b", $"(SELECT name COLLATE NOCASE AS name, name COLLATE NOCASE AS object_id, {ObjType} AS type FROM {Objs} WHERE type IN ('table','view','trigger'))"),
            (@"\bsys\s*\.\s*columns\b", $"(SELECT p.name COLLATE NOCASE AS name, m.name COLLATE NOCASE AS object_id, p.cid + 1 AS column_id FROM {Objs} m, pragma_table_info(m.name) p WHERE m.type IN ('table','view'))"),
            (@"\bsys\s*\.\s*indexes\b", $"(SELECT name COLLATE NOCASE AS name, tbl_name COLLATE NOCASE AS object_id FROM {Objs} WHERE type = 'index')"),
            (@"""?\bINFORMATION_SCHEMA""?\s*\.\s*""?TABLES\b""?", "(SELECT DB_NAME() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!')"),
            (@"""?\bINFORMATION_SCHEMA""?\s*\.\s*""?COLUMNS\b""?", "(SELECT DB_NAME() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, SQLTYPE(p.type) COLLATE NOCASE AS DATA_TYPE, SQLTYPELEN(p.type) AS CHARACTER_MAXIMUM_LENGTH FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!')"),
        }.Select(r => (new Regex(r.Item1, I), r.Item2)).ToArray();

        /// <summary>Rewrites for CREATE / ALTER / DROP statements.</summary>
        private static readonly (Regex Find, string Replace)[] Ddl = new (string, string)[]
        {
            (@"\b(NON)?CLUSTERED\b", ""),
            (@"\bTEXTIMAGE_ON\s*" + Id, ""), (@"\bON\s*""PRIMARY""", ""),
            (@"\bWITH\s*\(\s*(PAD_INDEX|STATISTICS_NORECOMPUTE|SORT_IN_TEMPDB|DROP_EXISTING|ONLINE|IGNORE_DUP_KEY|ALLOW_ROW_LOCKS|ALLOW_PAGE_LOCKS|FILLFACTOR|DATA_COMPRESSION|OPTIMIZE_FOR_SEQUENTIAL_KEY)\b[^()]*\)", ""),
            (@"\bWITH\s+SCHEMABINDING\b", ""), (@"\bINCLUDE\s*\([^()]*\)", ""),
            (@"^\s*DROP\s+INDEX\s+(" + Id + @")\s+ON\s+" + Id, "DROP INDEX $1"),
            (@"(?<=(?:""[^""]*""|\w)\s+)""(bigint|int|smallint|tinyint|bit|decimal|numeric|money|smallmoney|float|real|datetime|datetime2|smalldatetime|date|time|datetimeoffset|char|varchar|text|nchar|nvarchar|ntext|binary|varbinary|image|uniqueidentifier|xml|timestamp|rowversion|sysname)""", "$1"),
            (@"\(\s*max\s*\)", "(-1)"),
            (@"(" + Id + @")\s+(?:big|small|tiny)?int\s+IDENTITY\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?", "$1 INTEGER PRIMARY KEY AUTOINCREMENT"),
            (@"(PRIMARY KEY AUTOINCREMENT(?:\s+NOT\s+NULL)?)\s+PRIMARY\s+KEY", "$1"),
        }.Select(r => (new Regex(r.Item1, I), r.Item2)).ToArray();

        private static readonly Regex TextType = new Regex(@"(?<=(?:""[^""]*""|\w)\s+)\b(n?varchar|n?char|n?text|uniqueidentifier|xml|sysname)\b(?>(\s*\(\s*-?\d+\s*\))?)(?!\s*COLLATE)", I);
        private static readonly Regex Top = new Regex(@"\bSELECT(\s+(?:DISTINCT|ALL))?\s+TOP\s*(?:\(([^()]*)\)|(\d+|@\w+))", I);
        private static readonly Regex Compound = new Regex(@"\G(UNION|EXCEPT|INTERSECT)\b", I);
        private static readonly Regex Placeholder = new Regex("\u0002(\\d+)\u0003");

        private static readonly Dictionary<string, Regex> Cache = new Dictionary<string, Regex>();

        private static Regex Re(string pattern)
        {
            lock (Cache) return Cache.TryGetValue(pattern, out var re) ? re : Cache[pattern] = new Regex(pattern, I);
        }

        public static SqlException NotTranslated(string statement)
            => new SqlException("The SQL Server stand-in (SQLite) cannot translate this statement: " + statement, 50000);

        /// <summary>Masks string literals as \u0002n\u0003 (N prefix dropped), drops comments, turns [x] into "x" and GO lines into ';'.</summary>
        public static string Mask(string sql, List<string> literals)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < sql.Length && (sql[j] != '\'' || (j + 1 < sql.Length && sql[j + 1] == '\'' && ++j > 0))) j++;
                    if (sb.Length > 0 && (sb[^1] == 'N' || sb[^1] == 'n') && (sb.Length == 1 || !char.IsLetterOrDigit(sb[^2]) && sb[^2] != '_')) sb.Length--;
                    literals.Add(sql.Substring(i, Math.Min(j, sql.Length - 1) - i + 1));
                    sb.Append('\u0002').Append(literals.Count - 1).Append('\u0003');
                    i = j;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; sb.Append('\n'); }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = j < 0 ? sql.Length : j + 1; sb.Append(' '); }
                else if (c == '[')
                {
                    int j = sql.IndexOf(']', i + 1);
                    if (j < 0) j = sql.Length;
                    if (sb.Length > 0 && sb[^1] == '"') sb.Append(' ');   // [a][b]: two names, not "a""b"
                    sb.Append('"').Append(sql.Substring(i + 1, j - i - 1).Replace("\"", "\"\"")).Append('"');
                    i = j;
                }
                else if (c == '"') { int j = sql.IndexOf('"', i + 1); if (j < 0) j = sql.Length - 1; sb.Append(sql, i, j - i + 1); i = j; }
                else sb.Append(c);
            }
            // Lines holding only GO become statement breaks here. With the real SqlClient, GO is
            // sent to the server, which rejects it as a syntax error.
            return Regex.Replace(sb.ToString(), @"^\s*GO\s*$", ";", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }

        public static string Unmask(string text, List<string> literals) => Placeholder.Replace(text, m => literals[int.Parse(m.Groups[1].Value)]);

        public static string LiteralValue(string placeholder, List<string> literals)
        {
            var m = Placeholder.Match(placeholder.Trim());
            if (!m.Success) return null;
            var lit = literals[int.Parse(m.Groups[1].Value)];
            return lit.Substring(1, lit.Length - 2).Replace("''", "'");
        }

        /// <summary>A name as OBJECT_ID or a bulk copy gives it ([dbo].[X], dbo.X, tempdb..#t) reduced to the table name.</summary>
        public static string ObjectName(string name) => name?.Split('.').Last().Trim().Trim('[', ']', '"').Trim();

        /// <summary>Translates one masked T-SQL statement. typeHints receives, per select-list item, the type a CAST/CONVERT gives it.</summary>
        public static string Translate(string text, List<string> literals, out Type[] typeHints)
        {
            string original = Unmask(text, literals);
            if (Unsupported.Any(r => r.IsMatch(text))) throw NotTranslated(original);
            typeHints = Hints(text);
            foreach (var (find, replace) in Rewrites) text = find.Replace(text, replace);
            text = TopToLimit(text);
            var insert = Regex.Match(text, @"^\s*INSERT\s+(?:INTO\s+)?" + Id + @"\s*(?:\([^()]*\))?\s*(?=\(\s*SELECT\b)", I);   // INSERT t (c) (SELECT ...)
            if (insert.Success && Close(text, insert.Length) is int shut && shut > 0 && text.Substring(shut + 1).Trim().Length == 0)
                text = text.Substring(0, insert.Length) + text.Substring(insert.Length + 1, shut - insert.Length - 1);
            text = Calls(text, @"\bCAST\s*\(", (m, a) => a.Count == 1 && LastTopAs(a[0]) is int k && k > 0 ? CastTo(a[0].Substring(0, k), a[0].Substring(k + 4), original) : throw NotTranslated(original));
            // CONVERT's third argument, the style, is ignored here. SQL Server uses it to pick the
            // date or number format of the conversion.
            text = Calls(text, @"\bCONVERT\s*\(", (m, a) => a.Count >= 2 ? CastTo(a[1], a[0], original) : throw NotTranslated(original));
            text = Calls(text, @"\bOBJECT_ID\s*\(", (m, a) => $"(SELECT name FROM {Objs} WHERE type IN ('table','view','trigger') AND name = OBJNAME({a[0]}) COLLATE NOCASE LIMIT 1)");
            // Only the 'IsUserTable' property is answered. SQL Server supports many other
            // OBJECTPROPERTY names, and each of those throws here.
            text = Calls(text, @"\bOBJECTPROPERTY\s*\(", (m, a) => a.Count == 2 && LiteralValue(a[1], literals) == "IsUserTable"
                ? $"(SELECT COUNT(*) FROM {Objs} WHERE type = 'table' AND name = ({a[0]}) COLLATE NOCASE)" : throw NotTranslated(original));
            text = Calls(text, @"\bCOL_LENGTH\s*\(", (m, a) => $"(SELECT COLLENGTH(p.type) FROM pragma_table_info(OBJNAME({a[0]})) p WHERE p.name = ({a[1]}) COLLATE NOCASE)");
            text = Calls(text, @"(" + Id + @"(?:\s*\.\s*" + Id + @")?)\s*\.\s*(query|value|exist|nodes)\s*\(", (m, a) => m.Groups[2].Value.ToLowerInvariant() == "nodes"
                ? throw NotTranslated(original) : $"XML{m.Groups[2].Value.ToUpperInvariant()}({m.Groups[1].Value}, {a[0]})");
            text = Calls(text, @"\bSET\s+(" + Id + @")\s*\.\s*modify\s*\(", (m, a) => $"SET {m.Groups[1].Value} = XMLMODIFY({m.Groups[1].Value}, {a[0]}"
                + string.Concat(Regex.Matches(LiteralValue(a[0], literals) ?? "", @"sql:variable\(""(@\w+)""\)").Select(v => ", " + v.Groups[1].Value)) + ")");
            // These catalog views give only the columns written in Catalog. Their id and object_id
            // columns hold the object's name, whereas SQL Server returns integer ids.
            // INFORMATION_SCHEMA reports every table under the schema 'dbo', whatever its real
            // schema would be.
            foreach (var (find, replace) in Catalog) text = find.Replace(text, replace);
            text = UpdateFrom(text, original);
            if (Regex.IsMatch(text, @"^\s*UPDATE\b", I) && TopIndex(text, @"\bSET\b", 0) is int set && set > 0)
            {   // SET a += b  ->  SET a = a + (b)
                int end = new[] { TopIndex(text, @"\bFROM\b", set), TopIndex(text, @"\bWHERE\b", set), text.Length }.Where(e => e >= 0).Min();
                text = text.Substring(0, set + 3) + string.Join(",", SplitTop(text.Substring(set + 3, end - set - 3), ',').Select(a =>
                    Regex.Replace(a, @"^(\s*)(" + Id + @"(?:\s*\.\s*" + Id + @")?)\s*([-+*/%&|])=\s*(.+?)(\s*)$", "$1$2 = $2 $3 ($4)$5", I))) + " " + text.Substring(end);
            }
            if (Regex.IsMatch(text, @"^\s*(CREATE|ALTER|DROP)\b", I))
            {
                foreach (var (find, replace) in Ddl) text = find.Replace(text, replace);
                var identity = Regex.Match(text, "(" + Id + @")\s+INTEGER PRIMARY KEY AUTOINCREMENT", I);
                if (identity.Success)
                    text = Regex.Replace(text, @",\s*(CONSTRAINT\s*" + Id + @"\s*)?PRIMARY\s+KEY\s*\(\s*" + Regex.Escape(identity.Groups[1].Value) + @"\s*(ASC|DESC)?\s*\)", "", I);
                if (Regex.IsMatch(text, @"^\s*(CREATE\s+(TEMP\s+)?TABLE|ALTER\s+TABLE)\b", I)) text = TextType.Replace(text, "$0 COLLATE NOCASE");
            }
            return Unmask(text, literals);
        }

        /// <summary>CAST(x AS t) / CONVERT(t, x): to SQLite's CAST, or to a function where SQLite's affinity would lose the value.</summary>
        private static string CastTo(string expr, string type, string original)
        {
            var len = Regex.Match(type, @"\(\s*(-?\d+)");
            string Truncate(string e) => len.Success && int.Parse(len.Groups[1].Value) < 0 ? e : $"SUBSTR({e}, 1, {(len.Success ? len.Groups[1].Value : "30")})";
            return SqlTypeMap.BaseName(type) switch
            {
                "uniqueidentifier" => $"TOGUID({expr})",
                "datetime" or "datetime2" or "smalldatetime" => $"TODATETIME({expr})",
                "date" => $"TODATE({expr})",
                "bit" => $"TOBIT({expr})",
                "char" or "varchar" or "nchar" or "nvarchar" or "sysname" => Truncate($"CAST({expr} AS TEXT)"),
                "text" or "ntext" or "xml" => $"CAST({expr} AS TEXT)",
                "int" or "bigint" or "smallint" or "tinyint" => $"CAST({expr} AS INTEGER)",
                "decimal" or "numeric" or "money" or "smallmoney" => $"CAST({expr} AS NUMERIC)",
                "float" or "real" => $"CAST({expr} AS REAL)",
                "binary" or "varbinary" => $"CAST({expr} AS BLOB)",
                _ => throw NotTranslated(original)
            };
        }

        /// <summary>Per item of the outermost select list, the CLR type its CAST/CONVERT gives it (null otherwise).</summary>
        private static Type[] Hints(string text)
        {
            var select = Regex.Match(text, @"^\s*SELECT\s+(?:DISTINCT\s+)?(?:TOP\s*(?:\([^()]*\)|\d+)\s+)?", I);
            if (!select.Success) return null;
            int from = TopIndex(text, @"\bFROM\b", select.Length);
            return SplitTop(text.Substring(select.Length, (from < 0 ? text.Length : from) - select.Length), ',').Select(item =>
            {
                var m = Regex.Match(item, @"^\s*(CAST\s*\(.*\bAS\s+(\w+)\s*(?:\([^()]*\))?\s*\)|CONVERT\s*\(\s*(\w+).*\))\s*((AS\s+)?" + Id + @")?\s*$", I);
                if (Regex.IsMatch(item, @"^\s*(SCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY)\s*((AS\s+)?" + Id + @")?\s*$", I)) return typeof(decimal);
                return m.Success ? SqlTypeMap.ClrType(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
            }).ToArray();
        }

        /// <summary>SELECT TOP n ... -> SELECT ... LIMIT n (wrapped when a UNION follows).</summary>
        private static string TopToLimit(string text)
        {
            for (var m = Top.Match(text); m.Success; m = Top.Match(text))
            {
                string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int end = m.Index + m.Length, depth = 0, i = end;
                bool union = false;
                for (; i < text.Length; i++)
                {
                    if (text[i] == '"') { i = text.IndexOf('"', i + 1); if (i < 0) i = text.Length - 1; }
                    else if (text[i] == '(') depth++;
                    else if (text[i] == ')' && --depth < 0) break;
                    else if (depth == 0 && (text[i] == ';' || (union = (i == 0 || !char.IsLetterOrDigit(text[i - 1])) && Compound.IsMatch(text, i)))) break;
                }
                string body = "SELECT" + m.Groups[1].Value + text.Substring(end, i - end) + " LIMIT " + n + " ";
                text = text.Substring(0, m.Index) + (union ? "SELECT * FROM (" + body + ") " : body) + text.Substring(i);
            }
            return text;
        }

        /// <summary>T-SQL UPDATE alias SET ... FROM t AS alias JOIN u ON c -> UPDATE t AS alias SET ... FROM u WHERE c.</summary>
        private static string UpdateFrom(string text, string original)
        {
            var head = Regex.Match(text, @"^\s*UPDATE\s+(" + Id + @")\s+SET\s+", I);
            int from = head.Success ? TopIndex(text, @"\bFROM\b", head.Length) : -1;
            if (from < 0) return text;
            int where = TopIndex(text, @"\bWHERE\b", from);
            string target = head.Groups[1].Value.Trim('"'), sets = text.Substring(head.Length, from - head.Length);
            string fromPart = text.Substring(from + 4, (where < 0 ? text.Length : where) - from - 4);
            if (Regex.IsMatch(fromPart, @"\b(LEFT|RIGHT|FULL)(\s+OUTER)?\s+JOIN\b", I)) throw NotTranslated(original);
            var sources = SplitTop(Regex.Replace(fromPart, @"\b(INNER\s+|CROSS\s+)?JOIN\b", ","), ',').Select(s =>
            {
                var m = Regex.Match(s, @"^\s*(\(.*\)|" + Id + @")(?:\s+(?:AS\s+)?(?!ON\b)(" + Id + @"))?(?:\s+ON\s+(.+))?\s*$", I);
                return m.Success ? (Table: m.Groups[1].Value, Alias: m.Groups[2].Success ? m.Groups[2].Value : null, On: m.Groups[3].Success ? m.Groups[3].Value : null)
                                 : throw NotTranslated(original);
            }).ToList();
            var self = sources.FirstOrDefault(s => (s.Alias ?? s.Table).Trim('"').Equals(target, StringComparison.OrdinalIgnoreCase));
            if (self.Table == null) return text;   // UPDATE t SET ... FROM u WHERE ...: SQLite has the same form
            var others = sources.Where(s => !s.Equals(self)).ToList();
            var conditions = sources.Where(s => s.On != null).Select(s => "(" + s.On + ")").ToList();
            if (where >= 0) conditions.Add("(" + text.Substring(where + 5) + ")");
            string setList = string.Join(", ", SplitTop(sets, ',').Select(s => Regex.Replace(s, @"^\s*" + Id + @"\s*\.\s*", "")));
            return $"UPDATE {self.Table} AS {self.Alias ?? self.Table} SET {setList}"
                + (others.Count > 0 ? " FROM " + string.Join(", ", others.Select(o => o.Table + (o.Alias != null ? " AS " + o.Alias : ""))) : "")
                + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
        }

        /// <summary>Rewrites each call matched by pattern (ending in '('): build gets the match and the top-level arguments.</summary>
        private static string Calls(string text, string pattern, Func<Match, List<string>, string> build)
        {
            var re = Re(pattern);
            var sb = new StringBuilder();
            int pos = 0;
            for (var m = re.Match(text, pos); m.Success; m = re.Match(text, pos))
            {
                int open = m.Index + m.Length - 1, close = Close(text, open);
                if (close < 0) break;
                var args = SplitTop(text.Substring(open + 1, close - open - 1), ',').Select(a => Calls(a, pattern, build)).ToList();
                sb.Append(text, pos, m.Index - pos).Append(build(m, args));
                pos = close + 1;
            }
            return sb.Append(text, pos, text.Length - pos).ToString();
        }

        private static int Close(string text, int open)
        {
            for (int i = open, depth = 0; i < text.Length; i++)
            {
                if (text[i] == '"') { i = text.IndexOf('"', i + 1); if (i < 0) return -1; }
                else if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        public static List<string> SplitTop(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"') { i = text.IndexOf('"', i + 1); if (i < 0) break; }
                else if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == separator && depth == 0) { parts.Add(text.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>Index of the first match of pattern at parenthesis depth 0, from start; -1 if none.</summary>
        public static int TopIndex(string text, string pattern, int start)
        {
            var re = Re(@"\G(?:" + pattern + ")");
            for (int i = start, depth = 0; i < text.Length; i++)
            {
                if (text[i] == '"') { i = text.IndexOf('"', i + 1); if (i < 0) return -1; }
                else if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (depth == 0 && re.IsMatch(text, i)) return i;
            }
            return -1;
        }

        private static int LastTopAs(string text)
        {
            int found = -1;
            for (int k = TopIndex(text, @"\sAS\s", 0); k >= 0; k = TopIndex(text, @"\sAS\s", k + 1)) found = k;
            return found;
        }
    }
}

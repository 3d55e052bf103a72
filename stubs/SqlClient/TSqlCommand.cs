// Stands in for System.Data.SqlClient on PostgreSQL: an Npgsql command that turns the T-SQL it was
// given into PostgreSQL just before it runs (after Dapper has expanded its list parameters).
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace System.Data.SqlClient
{
    internal sealed class TSqlCommand : NpgsqlCommand
    {
        /// <summary>
        /// Run at each open; creates, once per database, what T-SQL has and PostgreSQL lacks:
        /// ISNULL, boolean = integer (bit = 0/1) and integer LIKE text.
        /// </summary>
        internal const string Setup = @"DO $$ BEGIN
IF to_regprocedure('isnull(boolean,integer)') IS NULL THEN
  PERFORM pg_advisory_xact_lock(7140203);
  IF to_regprocedure('isnull(boolean,integer)') IS NULL THEN
    CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
    CREATE OR REPLACE FUNCTION isnull(boolean, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1::integer, $2)';
    CREATE OR REPLACE FUNCTION tsql_bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
    CREATE OR REPLACE FUNCTION tsql_int_like_text(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::text LIKE $2';
    CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bool_eq_int);
    CREATE OPERATOR ~~ (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_int_like_text);
  END IF;
END IF;
END $$";

        private static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "NULL", "AS", "ON", "INNER", "LEFT", "JOIN",
            "ORDER", "BY", "ASC", "DESC", "CASE", "WHEN", "THEN", "ELSE", "END", "LIKE", "ILIKE", "OFFSET", "ROWS",
            "FETCH", "NEXT", "ONLY", "CREATE", "TEMP", "TABLE", "PRIMARY", "KEY", "UNIQUEIDENTIFIER", "BIT", "DATE"
        };

        private static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["UNIQUEIDENTIFIER"] = "uuid", ["NVARCHAR"] = "varchar", ["BIT"] = "boolean", ["GETDATE"] = "now",
            // SQL Server sorts NULL as the lowest value.
            ["ASC"] = "ASC NULLS FIRST", ["DESC"] = "DESC NULLS LAST"
        };

        private readonly SqlConnection _owner;
        private string _translated;

        public TSqlCommand(SqlConnection owner) : base(null, owner.Inner) => _owner = owner;

        /// <summary>
        /// Dapper sees the SqlConnection, so it expands lists as for SQL Server instead of sending arrays.
        /// </summary>
        protected override DbConnection DbConnection { get => _owner ?? base.DbConnection; set => base.DbConnection = value; }

        public override int ExecuteNonQuery() { ToPostgres(); return base.ExecuteNonQuery(); }
        public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) { ToPostgres(); return base.ExecuteNonQueryAsync(cancellationToken); }
        public override object ExecuteScalar() { ToPostgres(); return base.ExecuteScalar(); }
        public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) { ToPostgres(); return base.ExecuteScalarAsync(cancellationToken); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { ToPostgres(); return base.ExecuteDbDataReader(behavior); }
        protected override Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) { ToPostgres(); return base.ExecuteDbDataReaderAsync(behavior, cancellationToken); }

        private void ToPostgres()
        {
            if (CommandText != _translated) CommandText = _translated = Translate(CommandText);
        }

        /// <summary>
        /// Quotes [x], x after a dot, and every bare word that is no keyword, function, type or
        /// table alias (a word written before a dot somewhere in the command), so tables, columns
        /// and result names keep their case.
        /// </summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[(Requests|Identity)\.API\]\.", "");
            sql = Regex.Replace(sql, @"\bCREATE\s+TABLE\s+#", "CREATE TEMP TABLE #", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\s+COLLATE\s+\w+_CI_\w+\s+LIKE\b", " ILIKE", RegexOptions.IgnoreCase);
            // Dapper writes an empty list as (SELECT @x WHERE 1 = 0); PostgreSQL would type that @x as text.
            sql = Regex.Replace(sql, @"\b(NOT\s+)?IN\s*\(SELECT @\w+ WHERE 1 = 0\)", m => m.Groups[1].Success ? "<> ALL('{}')" : "= ANY('{}')", RegexOptions.IgnoreCase);
            // DATEDIFF(DAY, a, b) counts midnights: date(b) - date(a), and DATEADD(DAY, n, d) is d + n days.
            sql = Regex.Replace(sql, @"DATEDIFF\(DAY,\s*GETDATE\(\),\s*DATEADD\(DAY,\s*(.+?),\s*([^,()]+)\)\)",
                "(CAST($2 AS DATE) + $1 - CAST(GETDATE() AS DATE))", RegexOptions.IgnoreCase);

            var tokens = Regex.Matches(sql, @"--[^\n]*|'(?:[^']|'')*'|""[^""]*""|\[[^\]]*\]|[@#]?\w+|\s+|.")
                .Select(m => m.Value).ToList();
            bool IsWord(string t) => char.IsLetter(t[0]) || t[0] == '_';
            int Next(int i) { do i++; while (i < tokens.Count && string.IsNullOrWhiteSpace(tokens[i])); return i; }
            string At(int i) => i >= 0 && i < tokens.Count ? tokens[i] : "";
            var aliases = tokens.Where((t, i) => IsWord(t) && At(i + 1) == ".").ToHashSet();

            var sb = new StringBuilder();
            var limits = new Dictionary<int, string>();
            var applies = new HashSet<int>();
            int depth = 0;
            bool onTrue = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (t == "(") depth++;
                if (t == ")")
                {
                    // SELECT TOP n inside these parentheses ends here with LIMIT n.
                    if (limits.Remove(depth, out var n)) sb.Append(" LIMIT ").Append(n);
                    onTrue |= applies.Remove(depth--);
                }

                if (t.StartsWith('['))
                {
                    t = $"\"{t[1..^1]}\"";
                }
                else if (t.StartsWith('#'))
                {
                    t = t[1..];
                }
                else if (IsWord(t))
                {
                    var next = Next(i);
                    if (t.Equals("TOP", StringComparison.OrdinalIgnoreCase))
                    {
                        limits[depth] = At(next);
                        i = next;
                        continue;
                    }

                    if (At(next).Equals("APPLY", StringComparison.OrdinalIgnoreCase))
                    {
                        var outer = t.Equals("OUTER", StringComparison.OrdinalIgnoreCase);
                        if (outer) applies.Add(depth + 1);
                        sb.Append(outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL");
                        i = next;
                        continue;
                    }

                    var quote = At(i - 1) == "." || (At(i + 1) != "." && At(next) != "(" && !Keywords.Contains(t) && !aliases.Contains(t));
                    t = quote ? $"\"{t}\"" : Renames.GetValueOrDefault(t, t);
                    if (onTrue)
                    {
                        // OUTER APPLY (...) x: the alias x closes LEFT JOIN LATERAL (...) x ON TRUE.
                        sb.Append(t).Append(" ON TRUE");
                        onTrue = false;
                        continue;
                    }
                }

                sb.Append(t);
            }

            return sb.ToString();
        }
    }
}

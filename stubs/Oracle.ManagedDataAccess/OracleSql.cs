// Part of the stand-in for Oracle.ManagedDataAccess, written from the project's SQL: a token-level
// rewrite of the Oracle constructs that its statements use and MariaDB 10.11 in sql_mode=ORACLE lacks
// or reads otherwise. Runs on the text whose binds are already @__bN placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MySqlConnector;

[assembly: InternalsVisibleTo("Oracle.ManagedDataAccess.EntityFramework")]

namespace Oracle.ManagedDataAccess.Client
{
    static class OracleSql
    {
        sealed class Node
        {
            public char Kind;        // ' ' blank or comment, 'w' word, 'n' number, 's' string, 'q' quoted name, 'p' punctuation, 'g' (group), 'x' rewritten
            public string Text;
            public List<Node> Items; // a group's content
            public bool Open;        // a group left without its ')'
            public bool Date;        // the value is an Oracle DATE (for a word before a group: the call returns one)
            public override string ToString() => Kind == 'g' ? "(" + string.Concat(Items) + (Open ? "" : ")") : Text;
        }

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "IS", "IN", "LIKE", "BETWEEN", "THEN", "WHEN", "ELSE", "END", "CASE",
            "BY", "ORDER", "GROUP", "HAVING", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS", "UNION", "ALL", "MINUS", "EXCEPT",
            "INTERSECT", "SET", "VALUES", "INTO", "INSERT", "UPDATE", "DELETE", "DISTINCT", "ASC", "DESC", "OFFSET", "ROWS", "ROW", "FETCH",
            "FIRST", "NEXT", "ONLY", "LIMIT", "WITH", "OVER", "PARTITION", "EXISTS", "ESCAPE", "WITHIN", "USING", "ANY", "SOME", "PRIOR",
            "CONNECT", "START", "MERGE", "MATCHED", "RETURNING", "FOR",
        };
        static readonly HashSet<string> DateFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "TO_DATE", "ADD_MONTHS", "LAST_DAY", "NEXT_DAY", "TO_TIMESTAMP" };

        /// <summary>The schema's column names that are a DATE in every table holding them; Oracle adds days to those.</summary>
        static HashSet<string> DateColumns;

        /// <summary>batch: the caller's own ';'-separated statements (EF); Oracle refuses them in one command.</summary>
        public static string Translate(string sql, bool batch, MySqlConnection cnn)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            if (DateColumns == null) DateColumns = LoadDateColumns(cnn);
            int i = 0;
            var l = Parse(sql, ref i, false);
            if (!batch) CheckEnd(l);
            Rewrite(l, true);
            return string.Concat(l);
        }

        static HashSet<string> LoadDateColumns(MySqlConnection cnn)
        {
            var r = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var c = new MySqlCommand("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() GROUP BY COLUMN_NAME HAVING MIN(DATA_TYPE IN ('date', 'datetime', 'timestamp')) = 1", cnn))
            using (var rd = c.ExecuteReader()) while (rd.Read()) r.Add(rd.GetString(0));
            return r;
        }

        static List<Node> Parse(string s, ref int i, bool nested)
        {
            var l = new List<Node>();
            int n = s.Length;
            while (i < n)
            {
                char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
                int j = i + 1;
                char kind = 'p';
                if (c == ')' && nested) { i++; return l; }
                if (c == '(') { i++; var g = new Node { Kind = 'g', Open = true }; g.Items = Parse(s, ref i, true); g.Open = i > n || s[i - 1] != ')'; l.Add(g); continue; }
                if (char.IsWhiteSpace(c)) { while (j < n && char.IsWhiteSpace(s[j])) j++; kind = ' '; }
                else if (c == '-' && d == '-') { j = s.IndexOf('\n', i); if (j < 0) j = n; kind = ' '; }
                else if (c == '/' && d == '*') { j = s.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2; kind = ' '; }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    while (j < n && !(s[j] == c && (j + 1 >= n || s[j + 1] != c))) j += s[j] == c ? 2 : 1;
                    j = Math.Min(j + 1, n); kind = c == '\'' ? 's' : 'q';
                }
                else if (char.IsLetter(c) || c == '_' || c == '@') { while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '$' || s[j] == '#' || s[j] == '@')) j++; kind = 'w'; }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d))) { while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++; kind = 'n'; }
                else if ((c == '<' && (d == '=' || d == '>')) || ((c == '>' || c == '!') && d == '=') || (c == '|' && d == '|')) j++;
                l.Add(new Node { Kind = kind, Text = s.Substring(i, j - i) });
                i = j;
            }
            i = n + 1;
            return l;
        }

        static bool Is(Node x, string w) => x != null && x.Kind == 'w' && string.Equals(x.Text, w, StringComparison.OrdinalIgnoreCase);
        static bool IsP(Node x, string p) => x != null && x.Kind == 'p' && x.Text == p;
        static int Next(List<Node> l, int i) { i++; while (i < l.Count && l[i].Kind == ' ') i++; return i; }
        static int Prev(List<Node> l, int i) { i--; while (i >= 0 && l[i].Kind == ' ') i--; return i; }
        static Node At(List<Node> l, int i) => i >= 0 && i < l.Count ? l[i] : null;
        static bool IsCall(List<Node> l, int i) => l[i].Kind == 'w' && !Keywords.Contains(l[i].Text) && At(l, Next(l, i))?.Kind == 'g';

        /// <summary>A group's top-level arguments, each as its nodes.</summary>
        static List<List<Node>> Args(Node g)
        {
            var r = new List<List<Node>> { new List<Node>() };
            foreach (var x in g.Items) if (IsP(x, ",")) r.Add(new List<Node>()); else r[r.Count - 1].Add(x);
            return r;
        }
        static string Text(List<Node> l) => string.Concat(l).Trim();
        static List<Node> Solid(List<Node> l) => l.Where(x => x.Kind != ' ').ToList();

        static void CheckEnd(List<Node> l)
        {   // Oracle runs one SQL statement per command; PL/SQL blocks end with their own ';'
            var s = Solid(l);
            if (s.Count == 0 || Is(s[0], "BEGIN") || Is(s[0], "DECLARE")) return;
            int k = s.FindIndex(x => IsP(x, ";"));
            if (k >= 0) throw new InvalidOperationException(k == s.Count - 1 ? "ORA-00911: invalid character" : "ORA-00933: SQL command not properly ended");
        }

        static void Rewrite(List<Node> l, bool top)
        {
            foreach (var g in l.Where(x => x.Kind == 'g'))
            {
                Rewrite(g.Items, false);
                var s = Solid(g.Items);
                g.Date = s.Count == 1 && s[0].Date;
            }
            for (int i = 0; i < l.Count; i++)
            {
                var w = l[i];
                if (w.Kind != 'w') continue;
                if (IsP(At(l, Prev(l, i)), ".")) { w.Date = DateColumns.Contains(w.Text); continue; }
                if (!IsCall(l, i))
                {
                    if (Is(w, "SYSTIMESTAMP")) l[i] = new Node { Kind = 'x', Text = "CURRENT_TIMESTAMP(6)", Date = true };
                    else w.Date = Is(w, "SYSDATE") || Is(w, "CURRENT_DATE") || Is(w, "CURRENT_TIMESTAMP") || DateColumns.Contains(w.Text);
                    continue;
                }
                int gi = Next(l, i);
                var args = Args(l[gi]);
                var name = w.Text.ToUpperInvariant();
                if (name == "LISTAGG" && Is(At(l, Next(l, gi)), "WITHIN") && Is(At(l, Next(l, Next(l, gi))), "GROUP") && At(l, Next(l, Next(l, Next(l, gi))))?.Kind == 'g')
                {   // LISTAGG(x, sep) WITHIN GROUP (ORDER BY ..) -> GROUP_CONCAT(x ORDER BY .. SEPARATOR sep)
                    int end = Next(l, Next(l, Next(l, gi)));
                    var sep = args.Count > 1 ? Text(args[1]) : "''";
                    var x = new Node { Kind = 'x', Text = "GROUP_CONCAT(" + Text(args[0]) + " " + Text(l[end].Items) + " SEPARATOR " + sep + ")" };
                    l.RemoveRange(i, end - i + 1);
                    l.Insert(i, x);
                }
                else if (name == "TO_CHAR" && args.Count == 1)
                {   // MariaDB's TO_CHAR takes a date and a format; with one argument Oracle gives the value as text
                    l.RemoveRange(i, gi - i + 1);
                    l.Insert(i, new Node { Kind = 'x', Text = "CAST(" + Text(args[0]) + " AS CHAR)" });
                }
                else if (name == "CONTAINS" && args.Count == 2) w.Text = "ORA_CONTAINS"; // Oracle Text (db/oracle_compat.sql)
                else w.Date = DateFunctions.Contains(name) || (name == "TRUNC" && !(Solid(args[0]).Count == 1 && Solid(args[0])[0].Kind == 'n'));
            }
            DateArithmetic(l);
            if (top) DeleteAlias(l);
            WindowKeys(l);
        }

        /// <summary>One operand: a name, a call (with its OVER (..)), a group, a literal or bind. Returns the index after it, or -1.</summary>
        static int Unit(List<Node> l, int i, out bool date)
        {
            date = false;
            var x = At(l, i);
            if (x == null) return -1;
            if (x.Kind == 'n' || x.Kind == 's' || x.Kind == 'x' || x.Kind == 'g') { date = x.Date; return Next(l, i); }
            if (x.Kind != 'w' && x.Kind != 'q') return -1;
            if (x.Kind == 'w' && Keywords.Contains(x.Text)) return -1;
            while (IsP(At(l, Next(l, i)), ".") && At(l, Next(l, Next(l, i)))?.Kind is char k && (k == 'w' || k == 'q')) i = Next(l, Next(l, i));
            date = l[i].Date;
            if (IsCall(l, i))
            {
                i = Next(l, i);
                if (Is(At(l, Next(l, i)), "OVER") && At(l, Next(l, Next(l, i)))?.Kind == 'g') i = Next(l, Next(l, i));
            }
            return Next(l, i);
        }

        /// <summary>Oracle adds days to a DATE with + and -, and subtracts two DATEs into days; MariaDB would add them as numbers.</summary>
        static void DateArithmetic(List<Node> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                var terms = new List<(int from, int to, bool date)>();
                var ops = new List<string>();
                int at = i;
                while (true)
                {   // a term: operands joined by * and /
                    int start = at, n, e = Unit(l, at, out bool date);
                    if (e < 0) break;
                    for (n = 1; IsP(At(l, e), "*") || IsP(At(l, e), "/"); n++) { e = Unit(l, Next(l, e), out _); if (e < 0) break; }
                    if (e < 0) break;
                    terms.Add((start, Prev(l, e), date && n == 1));
                    if (!IsP(At(l, e), "+") && !IsP(At(l, e), "-")) break;
                    ops.Add(l[e].Text);
                    at = Next(l, e);
                }
                if (ops.Count == terms.Count && ops.Count > 0) ops.RemoveAt(ops.Count - 1); // a '+' or '-' with no operand after it
                if (terms.Count < 2 || !terms.Any(t => t.date)) { if (terms.Count > 0) i = terms[terms.Count - 1].to; continue; }
                string T((int from, int to, bool date) t) => string.Concat(l.GetRange(t.from, t.to - t.from + 1)).Trim();
                string acc = T(terms[0]);
                bool accDate = terms[0].date;
                for (int k = 1; k < terms.Count; k++)
                {
                    string t = T(terms[k]), op = ops[k - 1];
                    if (accDate && !terms[k].date) acc = "(" + acc + " " + op + " INTERVAL ROUND((" + t + ") * 86400) SECOND)"; // date +/- days
                    else if (terms[k].date && op == "+") { acc = "(" + t + " + INTERVAL ROUND((" + acc + ") * 86400) SECOND)"; accDate = true; }
                    else if (terms[k].date) { acc = "(TIMESTAMPDIFF(SECOND, " + t + ", " + acc + ") / 86400e0)"; accDate = false; } // date - date
                    else { acc = acc + " " + op + " " + t; accDate = false; }
                }
                int last = terms[terms.Count - 1].to;
                l.RemoveRange(i, last - i + 1);
                l.Insert(i, new Node { Kind = 'x', Text = acc, Date = accDate });
            }
        }

        /// <summary>DELETE FROM t a WHERE .. -> DELETE a FROM t a WHERE .. (MariaDB 10.11 takes no alias in a one-table DELETE).</summary>
        static void DeleteAlias(List<Node> l)
        {
            int d = Next(l, -1), f = Next(l, d), t = Next(l, f);
            if (!Is(At(l, d), "DELETE") || !Is(At(l, f), "FROM") || At(l, t)?.Kind != 'w') return;
            while (IsP(At(l, Next(l, t)), ".")) t = Next(l, Next(l, t));
            var a = At(l, Next(l, t));
            if (a != null && a.Kind == 'w' && !Keywords.Contains(a.Text)) l.Insert(d + 1, new Node { Kind = 'x', Text = " " + a.Text });
        }

        /// <summary>
        /// In a window's PARTITION BY / ORDER BY, Oracle takes a bare name for a column of the FROM source;
        /// MariaDB takes a select-list alias of that name first. Qualify such names with the source.
        /// </summary>
        static void WindowKeys(List<Node> l)
        {
            for (int s = 0; s < l.Count; s++)
            {
                if (!Is(l[s], "SELECT")) continue;
                int f = s + 1;
                while (f < l.Count && !Is(l[f], "FROM")) f++; // a subquery's SELECT and FROM are inside its group
                if (f >= l.Count) return;
                var items = new List<List<Node>> { new List<Node>() };
                for (int k = s + 1; k < f; k++) if (IsP(l[k], ",")) items.Add(new List<Node>()); else items[items.Count - 1].Add(l[k]);
                var aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var it in items.Select(Solid))
                    if (it.Count > 1 && it.Last().Kind == 'w' && !Keywords.Contains(it.Last().Text) && !IsP(it[it.Count - 2], ".")) aliases.Add(it.Last().Text);
                var hits = new List<Node>();
                for (int k = s + 1; k < f; k++)
                    if (Is(l[k], "OVER") && At(l, Next(l, k))?.Kind == 'g') Bare(l[Next(l, k)].Items, aliases, hits);
                if (hits.Count == 0) continue;
                int src = Next(l, f), after = Next(l, src);
                if (At(l, src) == null || At(l, src).Kind == 'w' && Keywords.Contains(l[src].Text)) continue;
                while (IsP(At(l, after), ".")) after = Next(l, Next(l, after));
                if (Is(At(l, after), "AS")) after = Next(l, after);
                string q;
                var a = At(l, after);
                if (a != null && a.Kind == 'w' && !Keywords.Contains(a.Text)) { q = a.Text; after = Next(l, after); }
                else if (l[src].Kind == 'g') { q = "ora_src"; l.Insert(src + 1, new Node { Kind = 'x', Text = " " + q }); after++; }
                else q = l[src].Text;
                var next = At(l, after);
                if (IsP(next, ",") || Is(next, "JOIN") || Is(next, "LEFT") || Is(next, "RIGHT") || Is(next, "INNER") || Is(next, "CROSS") || Is(next, "FULL")) continue;
                foreach (var h in hits) h.Text = q + "." + h.Text;
            }
        }

        static void Bare(List<Node> l, HashSet<string> names, List<Node> hits)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].Kind == 'g') { Bare(l[i].Items, names, hits); continue; }
                if (l[i].Kind == 'w' && names.Contains(l[i].Text) && !IsP(At(l, Prev(l, i)), ".") && !IsP(At(l, Next(l, i)), ".") && !IsCall(l, i)) hits.Add(l[i]);
            }
        }
    }
}

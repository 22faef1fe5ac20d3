// Part of the stand-in for Oracle's EF6 provider: a token-level rewrite of the T-SQL that EF's
// SqlProviderServices generates into MariaDB text for sql_mode=ORACLE (ANSI quotes, :name binds).
using System;
using System.Collections.Generic;
using System.Text;

namespace Oracle.ManagedDataAccess.EntityFramework
{
    static class TSqlToMariaDb
    {
        enum K { Ws, Str, Ident, Word, Num, Punct }
        struct Tok { public K Kind; public string Text; public Tok(K k, string t) { Kind = k; Text = t; } }

        static List<Tok> Lex(string s)
        {
            var l = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i]; int j = i + 1;
                if (char.IsWhiteSpace(c)) { while (j < n && char.IsWhiteSpace(s[j])) j++; l.Add(new Tok(K.Ws, s.Substring(i, j - i))); }
                else if (c == '\'' || (c == 'N' && j < n && s[j] == '\''))
                {   // N'..' -> '..'
                    int st = c == '\'' ? i : i + 1; j = st + 1;
                    while (j < n && !(s[j] == '\'' && (j + 1 >= n || s[j + 1] != '\''))) j += s[j] == '\'' ? 2 : 1;
                    j++; l.Add(new Tok(K.Str, s.Substring(st, Math.Min(j, n) - st)));
                }
                else if (c == '[') { while (j < n && !(s[j] == ']' && (j + 1 >= n || s[j + 1] != ']'))) j += s[j] == ']' ? 2 : 1; l.Add(new Tok(K.Ident, s.Substring(i + 1, j - i - 1).Replace("]]", "]"))); j++; }
                else if (char.IsLetter(c) || c == '_' || c == '@') { while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '$')) j++; l.Add(new Tok(K.Word, s.Substring(i, j - i))); }
                else if (char.IsDigit(c)) { while (j < n && (char.IsDigit(s[j]) || s[j] == '.' || s[j] == 'E' || s[j] == 'e')) j++; l.Add(new Tok(K.Num, s.Substring(i, j - i))); }
                else l.Add(new Tok(K.Punct, c.ToString()));
                i = j;
            }
            return l;
        }

        static bool Is(Tok t, string w) => t.Kind == K.Word && string.Equals(t.Text, w, StringComparison.OrdinalIgnoreCase);
        static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].Kind == K.Ws) i++; return i; }
        static bool Call(List<Tok> t, int i) { int j = Next(t, i); return j < t.Count && t[j].Text == "("; }

        // SQL Server type inside CAST(.. AS type) -> MariaDB cast type
        static string CastType(string type, string args)
        {
            switch (type.ToLowerInvariant())
            {
                case "bit": case "tinyint": case "smallint": case "int": case "bigint": return "SIGNED";
                case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": return args == null || args.Contains("max") ? "CHAR" : "CHAR" + args;
                case "datetime": case "datetime2": case "smalldatetime": return "DATETIME";
                case "date": return "DATE";
                case "time": return "TIME";
                case "decimal": case "numeric": return "DECIMAL" + args;
                case "float": case "real": return "DOUBLE";
                default: return null;
            }
        }

        static readonly Dictionary<string, string> Funcs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {   // T-SQL function names that EF emits for canonical functions
            ["LEN"] = "CHAR_LENGTH", ["DATALENGTH"] = "LENGTH", ["GETDATE"] = "NOW", ["SYSDATETIME"] = "NOW", ["GETUTCDATE"] = "UTC_TIMESTAMP",
            ["SYSUTCDATETIME"] = "UTC_TIMESTAMP", ["NEWID"] = "UUID", ["SCOPE_IDENTITY"] = "LAST_INSERT_ID", ["ISNULL"] = "IFNULL",
            ["DATEADD"] = "TIMESTAMPADD", ["DATEDIFF"] = "TIMESTAMPDIFF", ["COUNT_BIG"] = "COUNT", ["CHARINDEX"] = "LOCATE",
        };

        public static string Translate(string tsql)
        {
            var t = Lex(tsql);
            var sb = new StringBuilder(tsql.Length + 32);
            var limits = new List<KeyValuePair<int, string>>(); // (paren depth, TOP expression) -> LIMIT at the end of that SELECT
            var casts = new Stack<int>();
            var converts = new Stack<KeyValuePair<int, string>>(); // (paren depth, text that closes the CONVERT)
            int depth = 0; string stmt = null;
            void Flush(int d) { for (int k = limits.Count - 1; k >= 0; k--) if (limits[k].Key >= d) { sb.Append(" LIMIT ").Append(limits[k].Value); limits.RemoveAt(k); } }
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.Text == "(" && x.Kind == K.Punct) { depth++; sb.Append('('); continue; }
                if ((x.Text == ")" || x.Text == ",") && x.Kind == K.Punct && converts.Count > 0 && converts.Peek().Key == depth)
                {   // end of CONVERT's value: drop the style argument
                    if (x.Text == ",") for (int d = 0; !(t[i].Text == ")" && d == 0); i++) { if (t[i].Text == "(") d++; if (t[i].Text == ")") d--; }
                    sb.Append(converts.Pop().Value); depth--; continue;
                }
                if (x.Text == ")" && x.Kind == K.Punct) { Flush(depth); if (casts.Count > 0 && casts.Peek() == depth) casts.Pop(); depth--; sb.Append(')'); continue; }
                if (x.Text == ";" && x.Kind == K.Punct) { Flush(depth); sb.Append(';'); if (depth == 0) stmt = null; continue; }
                if (Is(x, "UNION") || Is(x, "EXCEPT") || Is(x, "INTERSECT")) Flush(depth);
                if (x.Kind == K.Word && depth == 0 && stmt == null) stmt = x.Text.ToUpperInvariant();
                if (Is(x, "SELECT") && depth == 0 && (stmt == "INSERT" || stmt == "UPDATE" || stmt == "DELETE"))
                {   // a T-SQL batch needs no ';' between its statements
                    Flush(0); sb.Append(";\n"); stmt = "SELECT";
                }
                if (Is(x, "SELECT"))
                {   // SELECT [DISTINCT] TOP (n) ... -> SELECT [DISTINCT] ... LIMIT n
                    sb.Append(x.Text);
                    int j = Next(t, i);
                    if (j < t.Count && Is(t[j], "DISTINCT")) { sb.Append(" DISTINCT"); i = j; j = Next(t, j); }
                    if (j < t.Count && Is(t[j], "TOP"))
                    {
                        int k = Next(t, j); var e = new StringBuilder();
                        if (t[k].Text == "(") { for (int d = 1, m = k + 1; ; m++) { if (t[m].Text == "(") d++; if (t[m].Text == ")" && --d == 0) { k = m; break; } e.Append(Word(t[m])); } }
                        else e.Append(Word(t[k]));
                        limits.Add(new KeyValuePair<int, string>(depth, e.ToString())); i = k;
                    }
                    continue;
                }
                if (Is(x, "DELETE")) { sb.Append("DELETE"); int j = Next(t, i); if (j < t.Count && !Is(t[j], "FROM")) sb.Append(" FROM"); continue; }
                if (Is(x, "CAST") && Call(t, i)) { casts.Push(depth + 1); sb.Append(x.Text); continue; }
                if (Is(x, "AS") && casts.Count > 0 && casts.Peek() == depth)
                {   // CAST(x AS sqlservertype) -> MariaDB cast type
                    int j = Next(t, i), k = Next(t, j), end = j; string args = null;
                    if (k < t.Count && t[k].Text == "(") { var a = new StringBuilder(); while (t[k].Text != ")") a.Append(t[k++].Text); args = a.Append(')').ToString(); end = k; }
                    var m = CastType(t[j].Text, args);
                    if (m != null) { sb.Append("AS ").Append(m); i = end; continue; }
                }
                if (Is(x, "@@ROWCOUNT")) { sb.Append("ROW_COUNT()"); continue; }
                if (Is(x, "DATEPART") && Call(t, i))
                {   // DATEPART (year, x) -> EXTRACT(year FROM x)
                    int a = Next(t, i), u = Next(t, a), c = Next(t, u);
                    sb.Append("EXTRACT(").Append(t[u].Text).Append(" FROM"); depth++; i = c; continue;
                }
                if (x.Kind == K.Word && Funcs.TryGetValue(x.Text, out var f) && Call(t, i)) { sb.Append(f); continue; }
                if (Is(x, "CONVERT") && Call(t, i))
                {   // CONVERT(type, x[, style]) -> CAST(x AS type); TruncateTime's convert(varchar(255), x, 102) -> DATE_FORMAT(x, '%Y.%m.%d')
                    int a = Next(t, i), ty = Next(t, a), c = Next(t, ty), args = -1;
                    if (t[c].Text == "(") { args = c; while (t[c].Text != ")") c++; c = Next(t, c); }
                    var type = CastType(t[ty].Text, args < 0 ? null : string.Concat(t.GetRange(args, c - args).ConvertAll(k => k.Text)).Trim());
                    int d = 0, style = -1;
                    for (int k = c + 1; k < t.Count && d >= 0; k++) { if (t[k].Text == "(") d++; else if (t[k].Text == ")") d--; else if (d == 0 && t[k].Text == ",") style = Next(t, k); }
                    bool date = style >= 0 && t[style].Text == "102" && type != null && type.StartsWith("CHAR");
                    sb.Append(date ? "DATE_FORMAT(" : "CAST(");
                    converts.Push(new KeyValuePair<int, string>(++depth, date ? ", '%Y.%m.%d')" : " AS " + (type ?? t[ty].Text) + ")"));
                    i = c; continue;
                }
                sb.Append(Word(x));
            }
            Flush(0);
            return sb.ToString();
        }

        // [x] -> "x"; @p -> :p (OracleCommand binds by name)
        static string Word(Tok x) =>
            x.Kind == K.Ident ? "\"" + x.Text.Replace("\"", "\"\"") + "\"" :
            x.Kind == K.Word && x.Text.StartsWith("@") && !x.Text.StartsWith("@@") ? ":" + x.Text.Substring(1) : x.Text;
    }
}

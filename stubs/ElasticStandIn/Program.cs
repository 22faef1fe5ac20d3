// A stand-in for the Elasticsearch 7 server, written from the project's callers: the requests
// that NEST / Elasticsearch.Net 7.17.5 send for the business code's calls (the product check on
// GET /, bulk and document index/get/update/delete, search with the query shapes the code builds,
// from/size, sort, _source, scroll, terms/nested/filter aggregations, count, delete_by_query and
// update_by_query with field assignments, index create/exists/delete and aliases), answered over
// an in-memory store that lives as long as the process. Text is matched on lower-cased words,
// not through real analyzers. Usage: mono ElasticStandIn.exe [http://127.0.0.1:9200/]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Runs a single-threaded HTTP loop: Main reads each request and passes the method, the decoded
/// path segments, the query string and the body to Handle, which routes them to index, document,
/// bulk, alias, search and by-query operations. All of these share the static Indices dictionary
/// and the seqNo and nextId counters. Queries are evaluated document by document through Matches.
/// Search filters, sorts, pages and aggregates the hits, and it can park the rest of them in
/// Scrolls for later scroll calls. A thrown Fail becomes an error body shaped like Elasticsearch's,
/// with the same status.
/// </summary>
class Program
{
    class Doc { public string Index, Id; public JObject Source; public long Version, SeqNo; }
    class Index { public readonly Dictionary<string, Doc> Docs = new Dictionary<string, Doc>(); public readonly HashSet<string> Aliases = new HashSet<string>(); public JToken Mappings = new JObject(); }
    class Fail : Exception { public readonly int Status; public readonly string Type; public Fail(int status, string type, string reason) : base(reason) { Status = status; Type = type; } }

    static readonly Dictionary<string, Index> Indices = new Dictionary<string, Index>();
    /// <summary>
    /// Scroll contexts here stay until they are cleared or the process ends, whereas Elasticsearch
    /// drops them once the keep-alive named in the scroll parameter runs out.
    /// </summary>
    static readonly Dictionary<string, (Queue<JObject> rest, int size, long total)> Scrolls = new Dictionary<string, (Queue<JObject>, int, long)>();
    static long seqNo, nextId;

    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:9200/");
        listener.Start();
        while (true)
        {
            var ctx = listener.GetContext();
            int status; JToken reply;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var path = ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                (status, reply) = Handle(ctx.Request.HttpMethod, path, ctx.Request.QueryString, body);
            }
            catch (Fail f) { status = f.Status; reply = Error(f.Status, f.Type, f.Message); }
            catch (Exception e) { Console.WriteLine(e); status = 400; reply = Error(400, "parsing_exception", e.Message); }
            ctx.Response.StatusCode = status;
            ctx.Response.Headers["X-elastic-product"] = "Elasticsearch";
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            if (ctx.Request.HttpMethod != "HEAD")
            {
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }
    }

    static JObject Error(int status, string type, string reason) =>
        new JObject { ["error"] = new JObject { ["root_cause"] = new JArray(new JObject { ["type"] = type, ["reason"] = reason }), ["type"] = type, ["reason"] = reason }, ["status"] = status };

    static (int, JToken) Handle(string method, string[] p, NameValueCollection q, string body)
    {
        JObject json = body.Trim().Length > 0 && !(p.LastOrDefault() == "_bulk") ? Parse(body) : new JObject();
        if (p.Length == 0)
            return (200, new JObject
            {
                ["name"] = "elastic-stand-in", ["cluster_name"] = "niis", ["cluster_uuid"] = "stand-in",
                ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["build_type"] = "tar", ["build_hash"] = "stand-in", ["build_date"] = "2022-06-23T00:00:00.000Z", ["build_snapshot"] = false, ["lucene_version"] = "8.11.1", ["minimum_wire_compatibility_version"] = "6.8.0", ["minimum_index_compatibility_version"] = "6.0.0-beta1" },
                ["tagline"] = "You Know, for Search"
            });
        string last = p[p.Length - 1];
        if (last == "_bulk") return (200, Bulk(p.Length > 1 ? p[0] : null, body));
        if (p[0] == "_search" && p.Length == 2 && p[1] == "scroll")
        {
            string id = (string)json["scroll_id"] ?? q["scroll_id"];
            // num_freed is always 1 here, even for an id that was never issued, whereas
            // Elasticsearch reports how many contexts it actually freed.
            if (method == "DELETE") { Scrolls.Remove(id ?? ""); return (200, new JObject { ["succeeded"] = true, ["num_freed"] = 1 }); }
            if (id == null || !Scrolls.ContainsKey(id)) throw new Fail(404, "search_context_missing_exception", "No search context found for id [" + id + "]");
            var scroll = Scrolls[id];
            var page = new JArray();
            while (scroll.rest.Count > 0 && page.Count < scroll.size) page.Add(scroll.rest.Dequeue());
            return (200, SearchReply(page, scroll.total, null, id));
        }
        if (p[0] == "_aliases") { foreach (var a in json["actions"] ?? new JArray()) AliasAction((JProperty)a.First); return (200, Ack()); }
        if (p[0] == "_alias" || (p.Length >= 2 && p[1] == "_alias"))
        {
            string name = p[0] == "_alias" ? p.ElementAtOrDefault(1) : p.ElementAtOrDefault(2);
            var found = new JObject();
            foreach (var kv in Indices.Where(i => p[0] == "_alias" || Resolve(p[0], false).Contains(i.Key)))
            {
                var aliases = kv.Value.Aliases.Where(a => name == null || name.Split(',').Contains(a)).ToList();
                if (aliases.Count > 0 || name == null) found[kv.Key] = new JObject { ["aliases"] = new JObject(aliases.Select(a => new JProperty(a, new JObject()))) };
            }
            return (found.Count > 0 ? 200 : 404, found);
        }
        string indexExpr = p[0].StartsWith("_") ? "_all" : p[0];
        // NEST 6 callers may name a mapping type between the index and the endpoint: it is skipped.
        string op = p.Length >= 3 && p[2].StartsWith("_") && !p[1].StartsWith("_") ? p[2] : p.ElementAtOrDefault(p[0].StartsWith("_") ? 0 : 1);
        switch (op)
        {
            case "_search":
                return (200, Search(Resolve(indexExpr, true), json, q));
            case "_count":
                return (200, new JObject { ["count"] = Matching(Resolve(indexExpr, true), json["query"]).Count(), ["_shards"] = Shards() });
            case "_delete_by_query":
            {
                var hits = Matching(Resolve(indexExpr, true), json["query"]).ToList();
                foreach (var d in hits) Indices[d.Index].Docs.Remove(d.Id);
                return (200, ByQueryReply(hits.Count, "deleted"));
            }
            case "_update_by_query":
            {
                var hits = Matching(Resolve(indexExpr, true), json["query"]).ToList();
                foreach (var d in hits) { RunScript(d.Source, json["script"]); d.Version++; d.SeqNo = ++seqNo; }
                return (200, ByQueryReply(hits.Count, "updated"));
            }
            // Writes here are searchable as soon as they are made, so refresh and flush do
            // nothing. In Elasticsearch, new or changed documents only show up in search after a
            // refresh.
            case "_refresh":
            case "_flush":
                return (200, new JObject { ["_shards"] = Shards() });
            case "_mapping":
                if (method == "GET") return (200, new JObject(Resolve(indexExpr, true).Select(i => new JProperty(i, new JObject { ["mappings"] = Indices[i].Mappings }))));
                // Mappings are stored and returned here but never applied to documents, whereas
                // Elasticsearch rejects documents whose field values conflict with the mapping.
                GetOrCreate(p[0]).Mappings = json;
                return (200, Ack());
            case "_update":
                return Update(p[0], p[p.Length - 1], json);
            case "_doc":
            case "_create":
                if (p.Length == 2 && method == "POST") return Put(p[0], (++nextId).ToString(CultureInfo.InvariantCulture), json, false);
                return DocOp(method, p[0], p[p.Length - 1], json, op == "_create");
            case null:
                return IndexOp(method, p[0], json);
        }
        if (p.Length == 3 && !p[1].StartsWith("_")) return DocOp(method, p[0], p[2], json, false);
        throw new Fail(400, "illegal_argument_exception", "no handler for " + method + " /" + string.Join("/", p));
    }

    static JObject Parse(string s)
    {
        using (var reader = new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            return JObject.Load(reader);
    }

    static JObject Ack() => new JObject { ["acknowledged"] = true };
    static JObject Shards() => new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 };

    static JObject ByQueryReply(int n, string what) => new JObject
    {
        ["took"] = 1, ["timed_out"] = false, ["total"] = n, [what] = n, ["batches"] = n > 0 ? 1 : 0, ["version_conflicts"] = 0, ["noops"] = 0,
        ["retries"] = new JObject { ["bulk"] = 0, ["search"] = 0 }, ["throttled_millis"] = 0, ["requests_per_second"] = -1.0, ["throttled_until_millis"] = 0, ["failures"] = new JArray()
    };

    static Index GetOrCreate(string name)
    {
        if (!Indices.TryGetValue(name, out var index)) Indices[name] = index = new Index();
        return index;
    }

    static void AliasAction(JProperty action)
    {
        var index = (string)action.Value["index"]; var alias = (string)action.Value["alias"];
        foreach (var i in Resolve(index, false))
            if (action.Name == "add") Indices[i].Aliases.Add(alias); else Indices[i].Aliases.Remove(alias);
    }

    static (int, JToken) IndexOp(string method, string name, JObject json)
    {
        switch (method)
        {
            case "HEAD": return (Resolve(name, false).Count > 0 ? 200 : 404, new JObject());
            case "DELETE":
                foreach (var i in Resolve(name, true)) Indices.Remove(i);
                return (200, Ack());
            case "PUT":
                if (Indices.ContainsKey(name)) throw new Fail(400, "resource_already_exists_exception", "index [" + name + "] already exists");
                var index = GetOrCreate(name);
                index.Mappings = json["mappings"] ?? new JObject();
                foreach (var a in (json["aliases"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()) index.Aliases.Add(a.Name);
                return (200, new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name });
            default:
                return (200, new JObject(Resolve(name, true).Select(i => new JProperty(i, new JObject
                {
                    ["aliases"] = new JObject(Indices[i].Aliases.Select(a => new JProperty(a, new JObject()))), ["mappings"] = Indices[i].Mappings, ["settings"] = new JObject()
                }))));
        }
    }

    // Index names, aliases, comma lists and * patterns; a missing concrete name is an error when asked.
    static List<string> Resolve(string expr, bool mustExist)
    {
        var result = new List<string>();
        foreach (var part in (expr ?? "_all").Split(','))
        {
            if (part == "_all" || part == "*") { result.AddRange(Indices.Keys); continue; }
            if (part.Contains("*"))
            {
                var re = new Regex("^" + Regex.Escape(part).Replace("\\*", ".*") + "$");
                result.AddRange(Indices.Where(i => re.IsMatch(i.Key) || i.Value.Aliases.Any(re.IsMatch)).Select(i => i.Key));
                continue;
            }
            var named = Indices.Where(i => i.Key == part || i.Value.Aliases.Contains(part)).Select(i => i.Key).ToList();
            if (named.Count == 0 && mustExist) throw new Fail(404, "index_not_found_exception", "no such index [" + part + "]");
            result.AddRange(named);
        }
        return result.Distinct().ToList();
    }

    static JObject WriteReply(Doc d, string result) => new JObject
    {
        ["_index"] = d.Index, ["_type"] = "_doc", ["_id"] = d.Id, ["_version"] = d.Version, ["result"] = result,
        ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 }, ["_seq_no"] = d.SeqNo, ["_primary_term"] = 1
    };

    static (int, JToken) Put(string index, string id, JObject source, bool create)
    {
        var docs = GetOrCreate(index).Docs;
        if (docs.TryGetValue(id, out var old) && create)
            throw new Fail(409, "version_conflict_engine_exception", "[" + id + "]: version conflict, document already exists");
        var d = new Doc { Index = index, Id = id, Source = source, Version = (old?.Version ?? 0) + 1, SeqNo = ++seqNo };
        docs[id] = d;
        return (old == null ? 201 : 200, WriteReply(d, old == null ? "created" : "updated"));
    }

    static (int, JToken) DocOp(string method, string index, string id, JObject json, bool create)
    {
        Doc d = null;
        bool found = Indices.TryGetValue(index, out var ix) && ix.Docs.TryGetValue(id, out d);
        switch (method)
        {
            case "PUT":
            case "POST":
                return Put(index, id, json, create);
            case "DELETE":
                if (!found) return (404, new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["result"] = "not_found" });
                ix.Docs.Remove(id); d.Version++; d.SeqNo = ++seqNo;
                return (200, WriteReply(d, "deleted"));
            default:
                if (!found) return (404, new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["found"] = false });
                return (200, new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = d.Version, ["_seq_no"] = d.SeqNo, ["_primary_term"] = 1, ["found"] = true, ["_source"] = d.Source });
        }
    }

    static (int, JToken) Update(string index, string id, JObject json)
    {
        Doc d = null;
        if (!(Indices.TryGetValue(index, out var ix) && ix.Docs.TryGetValue(id, out d)))
        {
            var upsert = json["upsert"] as JObject ?? ((bool?)json["doc_as_upsert"] == true ? json["doc"] as JObject : null);
            if (upsert == null) throw new Fail(404, "document_missing_exception", "[_doc][" + id + "]: document missing");
            return Put(index, id, upsert, false);
        }
        if (json["doc"] is JObject doc) d.Source.Merge(doc, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
        if (json["script"] != null) RunScript(d.Source, json["script"]);
        // The version is bumped and "updated" is reported even when the merge or script changes
        // nothing. By default, Elasticsearch reports "noop" in that case and keeps the version.
        d.Version++; d.SeqNo = ++seqNo;
        return (200, WriteReply(d, "updated"));
    }

    // Painless scripts of the form the callers send: "ctx._source.A = params.A; ctx._source.B = 'x'".
    static void RunScript(JObject source, JToken script)
    {
        string text = script.Type == JTokenType.String ? (string)script : (string)(script["source"] ?? script["inline"]);
        var parameters = script["params"] as JObject ?? new JObject();
        foreach (var statement in (text ?? "").Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
        {
            var m = Regex.Match(statement, @"^ctx\._source\.([\w.]+)\s*=\s*(.+)$");
            if (!m.Success) throw new Fail(400, "script_exception", "unsupported script statement: " + statement);
            string value = m.Groups[2].Value.Trim();
            JToken v = value.StartsWith("params.") ? parameters[value.Substring(7)]
                : value.StartsWith("'") || value.StartsWith("\"") ? new JValue(value.Substring(1, value.Length - 2))
                : value == "null" ? JValue.CreateNull() : JToken.Parse(value);
            var target = source; var names = m.Groups[1].Value.Split('.');
            for (int i = 0; i < names.Length - 1; i++) target = (JObject)(target[names[i]] ?? (target[names[i]] = new JObject()));
            target[names[names.Length - 1]] = v?.DeepClone();
        }
    }

    static JObject Bulk(string defaultIndex, string body)
    {
        var items = new JArray(); bool errors = false;
        var lines = body.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        for (int i = 0; i < lines.Count; i++)
        {
            var action = (JProperty)Parse(lines[i]).First;
            var meta = (JObject)action.Value;
            string index = (string)meta["_index"] ?? defaultIndex, id = (string)meta["_id"] ?? (++nextId).ToString(CultureInfo.InvariantCulture);
            JObject source = action.Name == "delete" ? null : Parse(lines[++i]);
            int status; JToken reply;
            try
            {
                switch (action.Name)
                {
                    case "index": (status, reply) = Put(index, id, source, false); break;
                    case "create": (status, reply) = Put(index, id, source, true); break;
                    case "update": (status, reply) = Update(index, id, source); break;
                    case "delete": (status, reply) = DocOp("DELETE", index, id, null, false); break;
                    default: throw new Fail(400, "illegal_argument_exception", "unknown bulk action [" + action.Name + "]");
                }
            }
            catch (Fail f) { status = f.Status; reply = new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["error"] = Error(f.Status, f.Type, f.Message)["error"] }; errors = true; }
            reply["status"] = status;
            items.Add(new JObject { [action.Name] = reply });
        }
        return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items };
    }

    static IEnumerable<Doc> Matching(List<string> indices, JToken query) =>
        indices.SelectMany(i => Indices[i].Docs.Values).Where(d => query == null || Matches(d.Id, d.Source, query)).ToList();

    static JObject Search(List<string> indices, JObject json, NameValueCollection q)
    {
        var hits = Matching(indices, json["query"] ?? json["post_filter"]).ToList();
        var sort = json["sort"] == null ? new JArray() : json["sort"] is JArray a ? a : new JArray(json["sort"]);
        foreach (var s in sort.Reverse()) // stable sorts, last key first
        {
            string field; bool desc;
            if (s.Type == JTokenType.String) { field = (string)s; desc = field == "_score"; }
            else { var prop = ((JObject)s).Properties().First(); field = prop.Name; var order = prop.Value.Type == JTokenType.String ? (string)prop.Value : (string)prop.Value["order"]; desc = order == "desc"; }
            // Every hit scores 1.0 here, so sorting on _score is skipped and hits keep store
            // order, whereas Elasticsearch ranks hits by relevance.
            if (field == "_score" || field == "_doc") continue;
            // Any field can be sorted on here, whereas Elasticsearch refuses to sort on text
            // fields unless fielddata is enabled for them.
            var keyed = hits.Select(h => new { h, key = SortKey(h.Source, field, desc) }).ToList();
            var ordered = keyed.Where(k => k.key != null).ToList();
            ordered = (desc ? ordered.OrderByDescending(k => k.key, Comparer) : ordered.OrderBy(k => k.key, Comparer)).ToList();
            hits = ordered.Concat(keyed.Where(k => k.key == null)).Select(k => k.h).ToList();
        }
        // from plus size has no upper limit here, whereas Elasticsearch rejects result windows
        // beyond index.max_result_window, which is 10,000 by default.
        int from = (int?)json["from"] ?? int.Parse(q["from"] ?? "0"), size = (int?)json["size"] ?? int.Parse(q["size"] ?? "10");
        var all = hits.Select(d => Hit(d, json["_source"], sort)).ToList();
        var aggDefs = (JObject)(json["aggs"] ?? json["aggregations"]);
        JObject aggs = aggDefs != null ? Aggregate(aggDefs, hits.Select(h => h.Source).ToList(), q["typed_keys"] == "true") : null;
        string scrollId = null;
        if (q["scroll"] != null)
        {
            scrollId = Guid.NewGuid().ToString("N");
            Scrolls[scrollId] = (new Queue<JObject>(all.Skip(from + size)), size, hits.Count);
        }
        return SearchReply(new JArray(all.Skip(from).Take(size)), hits.Count, aggs, scrollId);
    }

    static JObject Hit(Doc d, JToken sourceFilter, JArray sort)
    {
        // _score is fixed at 1.0 here, whereas Elasticsearch computes a relevance score for each
        // hit.
        var hit = new JObject { ["_index"] = d.Index, ["_type"] = "_doc", ["_id"] = d.Id, ["_score"] = 1.0 };
        if (sourceFilter == null || sourceFilter.Type != JTokenType.Boolean || (bool)sourceFilter) hit["_source"] = FilterSource(d.Source, sourceFilter);
        // The sort values returned here are raw source values, always taken as the smallest value
        // of a multi-valued field because desc is passed as false. Elasticsearch returns dates as
        // epoch milliseconds and uses the largest value for a descending sort.
        if (sort.Count > 0) hit["sort"] = new JArray(sort.Select(s => SortKey(d.Source, s.Type == JTokenType.String ? (string)s : ((JObject)s).Properties().First().Name, false)));
        return hit;
    }

    static JObject SearchReply(JArray hits, long total, JObject aggs, string scrollId)
    {
        var reply = new JObject
        {
            ["took"] = 1, ["timed_out"] = false, ["_shards"] = Shards(),
            ["hits"] = new JObject { ["total"] = new JObject { ["value"] = total, ["relation"] = "eq" }, ["max_score"] = hits.Count > 0 ? (JToken)1.0 : JValue.CreateNull(), ["hits"] = hits }
        };
        if (scrollId != null) reply["_scroll_id"] = scrollId;
        if (aggs != null) reply["aggregations"] = aggs;
        return reply;
    }

    // Includes only ("a", "a.*", "a.b" keep the top-level "a"); excludes drop top-level fields.
    static JObject FilterSource(JObject source, JToken filter)
    {
        if (filter == null || filter.Type == JTokenType.Boolean) return source;
        var includes = (filter is JObject o ? o["includes"] ?? o["include"] : filter) is JToken inc && inc.Type != JTokenType.Null ? (inc is JArray ia ? ia.Select(x => (string)x) : new[] { (string)inc }).ToList() : new List<string>();
        var excludes = (filter as JObject)?["excludes"]?.Select(x => (string)x).ToList() ?? new List<string>();
        var result = new JObject();
        foreach (var prop in source.Properties())
        {
            bool keep = includes.Count == 0 || includes.Any(i => Regex.IsMatch(prop.Name, "^" + Regex.Escape(i.Split('.')[0]).Replace("\\*", ".*") + "$"));
            if (keep && !excludes.Contains(prop.Name)) result.Add(prop.Name, prop.Value);
        }
        return result;
    }

    // ---- fields and values ----

    static IEnumerable<JToken> Values(JToken token, string path)
    {
        if (path.EndsWith(".keyword")) path = path.Substring(0, path.Length - 8);
        return Walk(token, path.Split('.'), 0);
    }

    static IEnumerable<JToken> Walk(JToken token, string[] names, int at)
    {
        if (token == null || token.Type == JTokenType.Null) yield break;
        if (token is JArray array) { foreach (var e in array) foreach (var v in Walk(e, names, at)) yield return v; yield break; }
        if (at == names.Length) { if (token is JValue) yield return token; yield break; }
        if (!(token is JObject obj)) yield break;
        var child = obj[names[at]];
        if (child != null) foreach (var v in Walk(child, names, at + 1)) yield return v;
        else if (obj[string.Join(".", names.Skip(at))] is JToken dotted) foreach (var v in Walk(dotted, names, names.Length)) yield return v;
    }

    static object SortKey(JObject source, string field, bool desc)
    {
        var values = Values(source, field).ToList();
        if (values.Count == 0) return null;
        var sorted = values.OrderBy(v => v, Comparer).ToList();
        return desc ? sorted.Last() : sorted.First();
    }

    static readonly IComparer<object> Comparer = Comparer<object>.Create((x, y) => Compare((JToken)x, (JToken)y));

    static bool IsNumber(JToken v, out decimal d) =>
        decimal.TryParse(v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && v.Type != JTokenType.Boolean;

    static bool IsDate(JToken v, out DateTime t)
    {
        t = default(DateTime);
        var s = v.Type == JTokenType.String ? (string)v : null;
        // Only a bare "now" is read as a date here. Values such as "now-1d" fall through to plain
        // string comparison, and anything after "||" is dropped, whereas Elasticsearch applies the
        // date math and rounding.
        if (s == null || !Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}")) return s == "now" && (t = DateTime.UtcNow) != default(DateTime);
        int math = s.IndexOf("||", StringComparison.Ordinal);
        return DateTime.TryParse(math >= 0 ? s.Substring(0, math) : s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t);
    }

    static int Compare(JToken a, JToken b)
    {
        if (IsNumber(a, out var x) && IsNumber(b, out var y)) return x.CompareTo(y);
        if (IsDate(a, out var s) && IsDate(b, out var t)) return s.CompareTo(t);
        return string.CompareOrdinal(Text(a), Text(b));
    }

    static string Text(JToken v) => v.Type == JTokenType.String ? (string)v : v.Type == JTokenType.Boolean ? ((bool)v ? "true" : "false") : v.ToString(Formatting.None);

    static List<string> Words(string s) => Regex.Split(s.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToList();

    // A term equals a value exactly (numbers by value, true/false in any case), or one of its words.
    static bool Equal(JToken value, JToken term)
    {
        if (IsNumber(value, out var x) && IsNumber(term, out var y)) return x == y;
        string v = Text(value), t = Text(term);
        if (v == t || ((v == "true" || v == "false") && string.Equals(v, t, StringComparison.OrdinalIgnoreCase))) return true;
        return value.Type == JTokenType.String && Words(v).Contains(t);
    }

    // ---- queries ----

    static (string, JToken) FieldAndBody(JToken q)
    {
        var prop = ((JObject)q).Properties().First(p => p.Name != "boost" && p.Name != "_name");
        return (prop.Name, prop.Value);
    }

    static IEnumerable<JToken> Clauses(JToken t) => t == null ? Enumerable.Empty<JToken>() : t is JArray a ? a : new[] { t };

    static bool Matches(string id, JObject doc, JToken query)
    {
        foreach (var prop in ((JObject)query).Properties())
            if (!Matches(id, doc, prop.Name, prop.Value)) return false;
        return true;
    }

    static bool Matches(string id, JObject doc, string type, JToken body)
    {
        switch (type)
        {
            case "match_all": return true;
            case "match_none": return false;
            case "bool":
            {
                var must = Clauses(body["must"]).Concat(Clauses(body["filter"])).ToList();
                var should = Clauses(body["should"]).ToList();
                if (!must.All(c => Matches(id, doc, c)) || Clauses(body["must_not"]).Any(c => Matches(id, doc, c))) return false;
                // A percentage is read here as an absolute count. For example, "50%" with two
                // should clauses requires 50 matches, so nothing matches, whereas Elasticsearch
                // takes 50% of the should clauses and needs one.
                int minimum = body["minimum_should_match"] != null ? int.Parse(((string)body["minimum_should_match"]).TrimEnd('%')) : must.Count == 0 && should.Count > 0 ? 1 : 0;
                return should.Count == 0 || should.Count(c => Matches(id, doc, c)) >= minimum;
            }
            case "constant_score": return Matches(id, doc, body["filter"]);
            case "ids": return body["values"].Any(v => (string)v == id);
            case "exists": return Values(doc, (string)body["field"]).Any();
            case "nested":
            {
                string path = (string)body["path"];
                return NestedDocs(doc, path).Any(n => Matches(id, n, body["query"]));
            }
        }
        var (field, spec) = FieldAndBody(body);
        var values = Values(doc, field).ToList();
        JToken Arg(string name) => spec is JObject o ? o[name] : spec;
        switch (type)
        {
            case "term": return values.Any(v => Equal(v, Arg("value")));
            case "terms": return spec.Any(t => values.Any(v => Equal(v, t)));
            case "range":
            {
                JToken gt = spec["gt"] ?? ((bool?)spec["include_lower"] == false ? spec["from"] : null), gte = spec["gte"] ?? ((bool?)spec["include_lower"] != false ? spec["from"] : null);
                JToken lt = spec["lt"] ?? ((bool?)spec["include_upper"] == false ? spec["to"] : null), lte = spec["lte"] ?? ((bool?)spec["include_upper"] != false ? spec["to"] : null);
                bool Set(JToken b) => b != null && b.Type != JTokenType.Null;
                return values.Any(v => (!Set(gt) || Compare(v, gt) > 0) && (!Set(gte) || Compare(v, gte) >= 0) && (!Set(lt) || Compare(v, lt) < 0) && (!Set(lte) || Compare(v, lte) <= 0));
            }
            case "match":
            case "match_phrase":
            case "match_phrase_prefix":
            {
                var query = Arg("query");
                if (query.Type != JTokenType.String) return values.Any(v => Equal(v, query));
                var words = Words((string)query);
                if (words.Count == 0) return type == "match";
                foreach (var v in values)
                {
                    var docWords = Words(Text(v));
                    if (type == "match")
                    {
                        bool and = string.Equals((string)Arg("operator"), "and", StringComparison.OrdinalIgnoreCase);
                        if (and ? words.All(docWords.Contains) : words.Any(docWords.Contains)) return true;
                    }
                    else
                        for (int i = 0; i + words.Count <= docWords.Count; i++)
                            if (words.Select((w, k) => type == "match_phrase_prefix" && k == words.Count - 1 ? docWords[i + k].StartsWith(w) : docWords[i + k] == w).All(ok => ok)) return true;
                }
                return false;
            }
            case "wildcard":
            case "prefix":
            {
                string pattern = (string)(Arg("value") ?? Arg("wildcard"));
                var re = new Regex("^" + (type == "prefix" ? Regex.Escape(pattern) + ".*" : Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".")) + "$",
                    (bool?)(spec as JObject)?["case_insensitive"] == true ? RegexOptions.IgnoreCase : RegexOptions.None);
                return values.Any(v => re.IsMatch(Text(v)) || (v.Type == JTokenType.String && Words(Text(v)).Any(re.IsMatch)));
            }
        }
        if (type == "query_string" || type == "multi_match")
        {
            // The AND and OR operators are only removed here, so a document matches on any one
            // word. Field prefixes, quoted phrases and negation are not interpreted, whereas
            // Elasticsearch's query_string syntax honours them.
            var words = Words(((string)body["query"]).Replace(" OR ", " ").Replace(" AND ", " "));
            var fields = body["fields"]?.Select(f => (string)f).ToList();
            var texts = (fields == null ? doc.Descendants().OfType<JValue>() : fields.SelectMany(f => Values(doc, f.Split('^')[0]))).SelectMany(v => Words(Text(v))).ToList();
            return words.Any(texts.Contains);
        }
        throw new Fail(400, "parsing_exception", "unknown query [" + type + "]");
    }

    // The document once for each object under a nested path, with only that object at the path.
    static IEnumerable<JObject> NestedDocs(JObject doc, string path)
    {
        var names = path.Split('.');
        JToken parent = doc;
        foreach (var n in names.Take(names.Length - 1)) parent = parent?[n];
        if (!(parent is JObject p) || p[names.Last()] == null) yield break;
        foreach (var element in Clauses(p[names.Last()]).ToList())
        {
            var copy = (JObject)doc.DeepClone();
            JToken at = copy;
            foreach (var n in names.Take(names.Length - 1)) at = at[n];
            at[names.Last()] = new JArray(element.DeepClone());
            yield return copy;
        }
    }

    // ---- aggregations ----

    static JObject Aggregate(JObject defs, List<JObject> docs, bool typedKeys)
    {
        var result = new JObject();
        foreach (var def in defs.Properties())
        {
            var body = (JObject)def.Value;
            var typeProp = body.Properties().First(p => p.Name != "aggs" && p.Name != "aggregations" && p.Name != "meta");
            var subDefs = (JObject)(body["aggs"] ?? body["aggregations"]);
            var spec = typeProp.Value;
            JObject agg; string typed = typeProp.Name;
            switch (typeProp.Name)
            {
                case "terms":
                {
                    string field = (string)spec["field"] ?? Regex.Match((string)(spec["script"]?["source"] ?? spec["script"]) ?? "", @"doc\[['""]([^'""]+)['""]\]").Groups[1].Value;
                    var groups = new List<(JToken key, List<JObject> docs)>();
                    foreach (var d in docs)
                        foreach (var v in Values(d, field).GroupBy(Text).Select(g => g.First()))
                        {
                            var g = groups.FirstOrDefault(x => Compare(x.key, v) == 0 && Text(x.key) == Text(v));
                            if (g.docs == null) groups.Add((v, new List<JObject> { d })); else g.docs.Add(d);
                        }
                    var order = Clauses(spec["order"]).SelectMany(o => ((JObject)o).Properties()).ToList();
                    IEnumerable<(JToken key, List<JObject> docs)> sorted = groups.OrderByDescending(g => g.docs.Count).ThenBy(g => g.key, Comparer);
                    foreach (var o in Enumerable.Reverse(order))
                    {
                        bool desc = (string)o.Value == "desc";
                        sorted = o.Name == "_count" ? (desc ? sorted.OrderByDescending(g => g.docs.Count) : sorted.OrderBy(g => g.docs.Count))
                            : desc ? sorted.OrderByDescending(g => g.key, Comparer) : sorted.OrderBy(g => g.key, Comparer);
                    }
                    int size = (int?)spec["size"] ?? 10, min = (int?)spec["min_doc_count"] ?? 1;
                    var kept = sorted.Where(g => g.docs.Count >= min).ToList();
                    var buckets = new JArray(kept.Take(size).Select(g =>
                    {
                        var b = new JObject { ["key"] = g.key.Type == JTokenType.Boolean ? ((bool)g.key ? 1 : 0) : g.key, ["doc_count"] = g.docs.Count };
                        if (g.key.Type == JTokenType.Boolean) b["key_as_string"] = Text(g.key);
                        if (subDefs != null) b.Merge(Aggregate(subDefs, g.docs, typedKeys));
                        return b;
                    }));
                    typed = kept.Count > 0 && kept.All(g => g.key.Type == JTokenType.Integer || g.key.Type == JTokenType.Boolean) ? "lterms" : kept.Count > 0 && kept.All(g => g.key.Type == JTokenType.Float) ? "dterms" : "sterms";
                    agg = new JObject { ["doc_count_error_upper_bound"] = 0, ["sum_other_doc_count"] = kept.Skip(size).Sum(g => g.docs.Count), ["buckets"] = buckets };
                    break;
                }
                case "nested":
                case "filter":
                {
                    var inner = typeProp.Name == "nested" ? docs.SelectMany(d => NestedDocs(d, (string)spec["path"])).ToList() : docs.Where(d => Matches(null, d, spec)).ToList();
                    agg = new JObject { ["doc_count"] = inner.Count };
                    if (subDefs != null) agg.Merge(Aggregate(subDefs, inner, typedKeys));
                    break;
                }
                case "value_count":
                case "cardinality":
                case "sum":
                case "min":
                case "max":
                case "avg":
                {
                    var values = docs.SelectMany(d => Values(d, (string)spec["field"])).ToList();
                    var numbers = values.Select(v => IsNumber(v, out var n) ? n : (decimal?)null).Where(n => n != null).Select(n => n.Value).ToList();
                    JToken value = typeProp.Name == "value_count" ? values.Count : typeProp.Name == "cardinality" ? values.Select(Text).Distinct().Count()
                        : typeProp.Name == "sum" ? numbers.Sum() : numbers.Count == 0 ? JValue.CreateNull()
                        : typeProp.Name == "min" ? numbers.Min() : typeProp.Name == "max" ? numbers.Max() : (JToken)numbers.Average();
                    agg = new JObject { ["value"] = value };
                    break;
                }
                default:
                    throw new Fail(400, "parsing_exception", "unknown aggregation type [" + typeProp.Name + "]");
            }
            result[typedKeys ? typed + "#" + def.Name : def.Name] = agg;
        }
        return result;
    }
}

// Stand-in for a MongoDB server, written from the project's callers (DAL.Mongo's
// MongoDbRepository<T> and the business classes, through the real MongoDB.Driver 2.30). It speaks
// the wire protocol over an in-memory store: OP_QUERY for the driver's first handshake, OP_MSG for
// the rest (hello heartbeats, insert, find, count, update, delete). A find answers in one
// batch, so the driver never needs getMore/killCursors; no session timeout is announced, so it
// sends no lsid/endSessions. Nothing is kept on disk. Usage: mono MongoStandIn.exe [port]
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MongoStandIn
{
    public static class Program
    {
        const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        static readonly object Gate = new object();
        static readonly Dictionary<string, List<BsonDocument>> Store = new Dictionary<string, List<BsonDocument>>();

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 27017;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MongoDB stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var header = ReadExact(stream, 16);
                        if (header == null) return;
                        int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                        var body = ReadExact(stream, length - 16);
                        if (body == null) return;
                        byte[] reply;
                        if (opCode == OpMsg)
                        {
                            uint flags = BitConverter.ToUInt32(body, 0);
                            var result = Handle(ParseMsg(body, flags));
                            if ((flags & 2) != 0) continue; // moreToCome: the client wants no answer
                            reply = Frame(requestId, OpMsg, new byte[4], new byte[] { 0 }, result);
                        }
                        else if (opCode == OpQuery)
                        {
                            int pos = 4;
                            CString(body, ref pos); // full collection name, "admin.$cmd"
                            pos += 8; // numberToSkip, numberToReturn
                            var query = ReadDoc(body, ref pos);
                            if (query.Contains("$query")) query = query["$query"].AsBsonDocument;
                            reply = Frame(requestId, OpReply, new byte[4], new byte[8], new byte[4], BitConverter.GetBytes(1), Handle(query));
                        }
                        else
                        {
                            Console.WriteLine("unsupported opCode " + opCode);
                            return;
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        static BsonDocument ParseMsg(byte[] body, uint flags)
        {
            // When the checksum flag is set, the trailing four bytes are skipped without being
            // checked; a real server verifies that CRC-32C checksum.
            int pos = 4, end = body.Length - ((flags & 1) != 0 ? 4 : 0);
            BsonDocument command = null;
            var sequences = new List<BsonElement>();
            while (pos < end)
            {
                byte kind = body[pos++];
                if (kind == 0) { command = ReadDoc(body, ref pos); continue; }
                int sectionEnd = pos + BitConverter.ToInt32(body, pos);
                pos += 4;
                var name = CString(body, ref pos);
                var docs = new BsonArray();
                while (pos < sectionEnd) docs.Add(ReadDoc(body, ref pos));
                sequences.Add(new BsonElement(name, docs));
            }
            foreach (var s in sequences) command[s.Name] = s.Value;
            return command;
        }

        static byte[] Handle(BsonDocument command)
        {
            lock (Gate)
            {
                BsonDocument result;
                try { result = Run(command); }
                catch (Exception e) { result = new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 2 }, { "codeName", "BadValue" } }; }
                return result.ToBson();
            }
        }

        static BsonDocument Run(BsonDocument cmd)
        {
            var name = cmd.GetElement(0).Name;
            var ns = cmd.GetValue("$db", "admin").AsString + "." + cmd[0];
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "connectionId", Interlocked.Increment(ref nextId) }, { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }, { "ok", 1.0 }
                    };
                case "insert":
                    return Insert(Collection(ns), cmd["documents"].AsBsonArray, cmd.GetValue("ordered", true).ToBoolean(), ns);
                case "find":
                    {
                        var docs = Collection(ns).Where(d => Match(d, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument));
                        if (cmd.Contains("sort")) docs = Sort(docs, cmd["sort"].AsBsonDocument);
                        docs = docs.Skip(cmd.GetValue("skip", 0).ToInt32());
                        var limit = Math.Abs(cmd.GetValue("limit", 0).ToInt32());
                        if (limit > 0) docs = docs.Take(limit);
                        var projection = cmd.GetValue("projection", new BsonDocument()).AsBsonDocument;
                        var batch = new BsonArray(docs.Select(d => Project(d, projection)));
                        return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", batch }, { "id", 0L }, { "ns", ns } } }, { "ok", 1.0 } };
                    }
                case "count":
                    {
                        var n = Collection(ns).Count(d => Match(d, cmd.GetValue("query", new BsonDocument()).AsBsonDocument));
                        n = Math.Max(0, n - cmd.GetValue("skip", 0).ToInt32());
                        var limit = Math.Abs(cmd.GetValue("limit", 0).ToInt32());
                        return new BsonDocument { { "n", limit > 0 ? Math.Min(n, limit) : n }, { "ok", 1.0 } };
                    }
                case "update":
                    return Update(Collection(ns), cmd["updates"].AsBsonArray);
                case "delete":
                    {
                        var list = Collection(ns);
                        int n = 0;
                        foreach (BsonDocument d in cmd["deletes"].AsBsonArray)
                        {
                            var q = d["q"].AsBsonDocument;
                            if (d.GetValue("limit", 0).ToInt32() == 1)
                            {
                                var i = list.FindIndex(x => Match(x, q));
                                if (i >= 0) { list.RemoveAt(i); n++; }
                            }
                            else n += list.RemoveAll(x => Match(x, q));
                        }
                        return new BsonDocument { { "n", n }, { "ok", 1.0 } };
                    }
                default:
                    Console.WriteLine("no such command: " + name);
                    return new BsonDocument { { "ok", 0.0 }, { "errmsg", "no such command: '" + name + "'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
            }
        }

        static List<BsonDocument> Collection(string ns)
        {
            if (!Store.TryGetValue(ns, out var list)) Store[ns] = list = new List<BsonDocument>();
            return list;
        }

        /// <summary>
        /// Only _id is kept unique. There are no secondary indexes, and a createIndexes command
        /// gets CommandNotFound from Run, unlike a real server.
        /// </summary>
        static BsonDocument Insert(List<BsonDocument> list, BsonArray documents, bool ordered, string ns)
        {
            int n = 0;
            var errors = new BsonArray();
            for (int i = 0; i < documents.Count; i++)
            {
                var doc = documents[i].AsBsonDocument;
                if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                if (list.Any(x => Compare(x["_id"], doc["_id"]) == 0))
                {
                    errors.Add(new BsonDocument { { "index", i }, { "code", 11000 }, { "errmsg", "E11000 duplicate key error collection: " + ns + " index: _id_" } });
                    if (ordered) break;
                    continue;
                }
                list.Add(doc);
                n++;
            }
            var result = new BsonDocument { { "n", n }, { "ok", 1.0 } };
            if (errors.Count > 0) result["writeErrors"] = errors;
            return result;
        }

        /// <summary>
        /// The upsert and arrayFilters fields of each update are never read. An upsert that matches
        /// nothing inserts nothing and reports n 0, where a real server would insert a document.
        /// </summary>
        static BsonDocument Update(List<BsonDocument> list, BsonArray updates)
        {
            int matched = 0, modified = 0;
            foreach (BsonDocument u in updates)
            {
                var q = u["q"].AsBsonDocument;
                var change = u["u"].AsBsonDocument;
                var multi = u.GetValue("multi", false).ToBoolean();
                for (int i = 0; i < list.Count; i++)
                {
                    if (!Match(list[i], q)) continue;
                    matched++;
                    var old = list[i];
                    BsonDocument updated;
                    if (change.ElementCount > 0 && change.GetElement(0).Name.StartsWith("$"))
                    {
                        updated = old.DeepClone().AsBsonDocument;
                        foreach (var op in change)
                        {
                            // Only $set is understood. $inc, $unset, $push and the other operators
                            // a real server accepts end here, and the command answers ok 0 with
                            // code 2.
                            if (op.Name != "$set") throw new NotSupportedException("unsupported update operator " + op.Name);
                            foreach (var field in op.Value.AsBsonDocument) Set(updated, field.Name.Split('.'), field.Value);
                        }
                    }
                    else
                    {
                        // An _id in a replacement document is dropped and the old one kept, while
                        // a real server rejects a replacement that changes _id.
                        updated = new BsonDocument("_id", old["_id"]);
                        foreach (var e in change) if (e.Name != "_id") updated.Add(e);
                    }
                    if (!updated.Equals(old)) { list[i] = updated; modified++; }
                    if (!multi) break;
                }
            }
            return new BsonDocument { { "n", matched }, { "nModified", modified }, { "ok", 1.0 } };
        }

        /// <summary>
        /// A path step that holds a non-document value, an array included, is overwritten by a new
        /// subdocument. A real server refuses to create a field inside a scalar and reads a numeric
        /// step as an array index.
        /// </summary>
        static void Set(BsonDocument doc, string[] path, BsonValue value)
        {
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (!doc.TryGetValue(path[i], out var next) || !next.IsBsonDocument) doc[path[i]] = next = new BsonDocument();
                doc = next.AsBsonDocument;
            }
            doc[path[path.Length - 1]] = value;
        }

        // Query language: implicit equality, $and/$or/$nor, and the field operators the driver's
        // filter builders and LINQ translation produce for the project's expressions.
        static bool Match(BsonDocument doc, BsonDocument filter)
        {
            foreach (var e in filter)
            {
                switch (e.Name)
                {
                    case "$and": if (!e.Value.AsBsonArray.All(f => Match(doc, f.AsBsonDocument))) return false; break;
                    case "$or": if (!e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument))) return false; break;
                    case "$nor": if (e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument))) return false; break;
                    default:
                        var values = Values(doc, e.Name.Split('.'), 0).ToList();
                        if (!(IsOperators(e.Value) ? Operators(values, e.Value.AsBsonDocument) : Test(values, "$eq", e.Value))) return false;
                        break;
                }
            }
            return true;
        }

        static bool IsOperators(BsonValue v) =>
            v.IsBsonDocument && v.AsBsonDocument.ElementCount > 0 && v.AsBsonDocument.GetElement(0).Name.StartsWith("$");

        static bool Operators(List<BsonValue> values, BsonDocument ops) => ops.All(op => Test(values, op.Name, op.Value));

        static bool Test(List<BsonValue> values, string op, BsonValue arg)
        {
            switch (op)
            {
                case "$eq": return values.Count == 0 ? arg.IsBsonNull : values.Any(v => Compare(v, arg) == 0);
                case "$ne": return !Test(values, "$eq", arg);
                case "$in": return arg.AsBsonArray.Any(a => Test(values, "$eq", a));
                case "$nin": return !Test(values, "$in", arg);
                case "$gt": return values.Any(v => Compare(v, arg) > 0);
                case "$gte": return values.Any(v => Compare(v, arg) >= 0);
                case "$lt": return values.Any(v => Compare(v, arg) < 0);
                case "$lte": return values.Any(v => Compare(v, arg) <= 0);
                case "$exists": return (values.Count > 0) == arg.ToBoolean();
                case "$not": return !Operators(values, arg.AsBsonDocument);
                // Operators such as $regex, $elemMatch, $size or $all, which a real server
                // supports, throw here, and the command answers ok 0.
                default: throw new NotSupportedException("unsupported query operator " + op);
            }
        }

        // The values a dotted path reaches: through subdocuments and arrays of subdocuments; an
        // array at the end also offers each of its elements, as MongoDB matches them.
        static IEnumerable<BsonValue> Values(BsonValue value, string[] path, int i)
        {
            if (i == path.Length)
            {
                yield return value;
                if (value.IsBsonArray) foreach (var e in value.AsBsonArray) yield return e;
            }
            else if (value.IsBsonDocument)
            {
                if (value.AsBsonDocument.TryGetValue(path[i], out var child))
                    foreach (var v in Values(child, path, i + 1)) yield return v;
            }
            else if (value.IsBsonArray)
            {
                foreach (var e in value.AsBsonArray)
                    if (e.IsBsonDocument) foreach (var v in Values(e, path, i)) yield return v;
            }
        }

        // Values compare only within one kind (numbers with numbers, strings with strings, dates
        // with dates ...); null means they don't compare.
        static int? Compare(BsonValue a, BsonValue b)
        {
            if (Kind(a) != Kind(b)) return null;
            return a.CompareTo(b);
        }

        static int Kind(BsonValue v) => v.IsNumeric ? -1 : v.BsonType == BsonType.Symbol ? (int)BsonType.String : (int)v.BsonType;

        static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument sort)
        {
            IOrderedEnumerable<BsonDocument> sorted = null;
            foreach (var e in sort)
            {
                var path = e.Name.Split('.');
                // For an array field the key is the array itself, since Values yields it before
                // its elements. A real server sorts by the array's smallest element ascending and
                // its largest descending.
                Func<BsonDocument, BsonValue> key = d => Values(d, path, 0).FirstOrDefault() ?? BsonNull.Value;
                var descending = e.Value.ToInt32() < 0;
                sorted = sorted == null
                    ? (descending ? docs.OrderByDescending(key) : docs.OrderBy(key))
                    : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }
            return sorted ?? docs;
        }

        // Inclusion projections keep _id unless it is excluded; a dotted field keeps its whole
        // top-level field. Exclusion projections drop the named top-level fields.
        static BsonDocument Project(BsonDocument doc, BsonDocument projection)
        {
            if (projection.ElementCount == 0) return doc;
            if (projection.Any(e => e.Name != "_id" && e.Value.ToBoolean()))
            {
                var result = new BsonDocument();
                if (projection.GetValue("_id", true).ToBoolean() && doc.Contains("_id")) result["_id"] = doc["_id"];
                foreach (var e in projection)
                {
                    var top = e.Name.Split('.')[0];
                    if (e.Name != "_id" && e.Value.ToBoolean() && doc.Contains(top) && !result.Contains(top)) result[top] = doc[top];
                }
                return result;
            }
            var copy = doc.DeepClone().AsBsonDocument;
            // A dotted name matches no top-level field, so it removes nothing; a real server would
            // drop that subfield.
            foreach (var e in projection) copy.Remove(e.Name);
            return copy;
        }

        static BsonDocument ReadDoc(byte[] buffer, ref int pos)
        {
            int size = BitConverter.ToInt32(buffer, pos);
            var doc = BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(buffer, pos, size));
            pos += size;
            return doc;
        }

        static string CString(byte[] buffer, ref int pos)
        {
            int end = Array.IndexOf(buffer, (byte)0, pos);
            var s = Encoding.UTF8.GetString(buffer, pos, end - pos);
            pos = end + 1;
            return s;
        }

        static byte[] ReadExact(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        static int nextId;

        static byte[] Frame(int responseTo, int opCode, params byte[][] parts)
        {
            var length = 16 + parts.Sum(p => p.Length);
            var message = new MemoryStream(length);
            foreach (var v in new[] { length, Interlocked.Increment(ref nextId), responseTo, opCode }) message.Write(BitConverter.GetBytes(v), 0, 4);
            foreach (var p in parts) message.Write(p, 0, p.Length);
            return message.ToArray();
        }
    }
}

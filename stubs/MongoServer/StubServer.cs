// A stand-in for MongoDB: keeps documents in memory and answers the commands that the services send
// through MongoDB.Driver (hello, find, insert, update, delete) over MongoDB's wire protocol.
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public class StubServer
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        private readonly TcpListener _listener;
        private readonly Dictionary<string, List<BsonDocument>> _collections = new();
        private int _requestId;

        public StubServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public int Port { get; }

        private async Task AcceptAsync()
        {
            while (true)
            {
                _ = ServeAsync(await _listener.AcceptTcpClientAsync());
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using var stream = client.GetStream();
            var header = new byte[16];
            try
            {
                while (true)
                {
                    await stream.ReadExactlyAsync(header);
                    int requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                    var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                    await stream.ReadExactlyAsync(body);
                    await stream.WriteAsync(opCode == OpQuery ? Reply(requestId, Query(body)) : Message(requestId, Run(ReadMessage(body))));
                }
            }
            catch (Exception exception) when (exception is EndOfStreamException or IOException)
            {
            }
        }

        // OP_QUERY: flags, full collection name, skip, count to return, then the command.
        private BsonDocument Query(byte[] body)
        {
            int position = Array.IndexOf(body, (byte)0, 4) + 9;
            return Run(ReadDocument(body, ref position));
        }

        // OP_MSG: flag bits, then sections: kind 0 the command, kind 1 a size, a name and a batch of documents.
        private static BsonDocument ReadMessage(byte[] body)
        {
            BsonDocument command = new();
            var batches = new List<BsonElement>();
            int position = 4;
            while (position < body.Length)
            {
                if (body[position++] == 0)
                {
                    command = ReadDocument(body, ref position);
                    continue;
                }
                int end = position + BitConverter.ToInt32(body, position);
                int nameEnd = Array.IndexOf(body, (byte)0, position + 4);
                string name = System.Text.Encoding.UTF8.GetString(body, position + 4, nameEnd - position - 4);
                var documents = new BsonArray();
                for (position = nameEnd + 1; position < end;)
                    documents.Add(ReadDocument(body, ref position));
                batches.Add(new BsonElement(name, documents));
            }
            command.AddRange(batches);
            return command;
        }

        private static BsonDocument ReadDocument(byte[] body, ref int position)
        {
            int length = BitConverter.ToInt32(body, position);
            position += length;
            return BsonSerializer.Deserialize<BsonDocument>(body[(position - length)..position]);
        }

        private byte[] Reply(int responseTo, BsonDocument document)
        {
            var payload = new byte[20];
            BitConverter.GetBytes(1).CopyTo(payload, 16);
            return Frame(responseTo, OpReply, payload.Concat(document.ToBson()));
        }

        private byte[] Message(int responseTo, BsonDocument document)
        {
            return Frame(responseTo, OpMsg, new byte[5].Concat(document.ToBson()));
        }

        private byte[] Frame(int responseTo, int opCode, IEnumerable<byte> payload)
        {
            var body = payload.ToArray();
            return BitConverter.GetBytes(body.Length + 16)
                .Concat(BitConverter.GetBytes(Interlocked.Increment(ref _requestId)))
                .Concat(BitConverter.GetBytes(responseTo))
                .Concat(BitConverter.GetBytes(opCode))
                .Concat(body).ToArray();
        }

        private BsonDocument Run(BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            lock (_collections)
            {
                switch (name)
                {
                    case "hello":
                    case "isMaster":
                    case "ismaster":
                        return new BsonDocument
                        {
                            { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                            { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "maxBsonObjectSize", 16 * 1024 * 1024 },
                            { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                            { "localTime", DateTime.UtcNow }, { "ok", 1 },
                        };
                    case "ping":
                    case "buildInfo":
                    case "buildinfo":
                    case "endSessions":
                        // buildInfo answers only ok, without the version fields that a MongoDB
                        // server returns.
                        return new BsonDocument("ok", 1);
                    case "find":
                        return Find(command);
                    case "insert":
                        return Insert(command);
                    case "update":
                        return Update(command);
                    case "delete":
                        return Delete(command);
                    default:
                        return new BsonDocument { { "ok", 0 }, { "errmsg", $"no such command: '{name}'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
                }
            }
        }

        private List<BsonDocument> Collection(BsonDocument command)
        {
            string name = $"{command.GetValue("$db", "test")}.{command[0]}";
            if (!_collections.TryGetValue(name, out var documents))
                _collections[name] = documents = new List<BsonDocument>();
            return documents;
        }

        private static bool Matches(BsonDocument document, BsonValue filter)
        {
            // Each filter field is compared by plain equality on the top-level field, so operator
            // documents such as $in or $gt and dotted paths are matched literally, unlike MongoDB,
            // which evaluates them.
            return filter.AsBsonDocument.All(e => document.GetValue(e.Name, BsonNull.Value).Equals(e.Value));
        }

        private BsonDocument Find(BsonDocument command)
        {
            IEnumerable<BsonDocument> found = Collection(command).Where(d => Matches(d, command.GetValue("filter", new BsonDocument())));
            if (command.TryGetValue("sort", out var sort))
            {
                found = found.OrderBy(d => d, Comparer<BsonDocument>.Create((a, b) => sort.AsBsonDocument
                    .Select(s => a.GetValue(s.Name, BsonNull.Value).CompareTo(b.GetValue(s.Name, BsonNull.Value)) * s.Value.ToInt32())
                    .FirstOrDefault(c => c != 0)));
            }
            if (command.TryGetValue("limit", out var limit) && limit.ToInt64() != 0)
                found = found.Take((int)Math.Abs(limit.ToInt64()));
            // skip, projection and batchSize are ignored here, and every match comes back in the
            // first batch with cursor id 0, whereas MongoDB applies them and can leave a cursor
            // open.
            var cursor = new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", $"{command["$db"]}.{command[0]}" } };
            return new BsonDocument { { "cursor", cursor }, { "ok", 1 } };
        }

        private BsonDocument Insert(BsonDocument command)
        {
            var documents = command["documents"].AsBsonArray.Select(d => d.AsBsonDocument).ToList();
            // There is no check for a duplicate _id, unlike MongoDB, which refuses such a document
            // with a duplicate key error.
            Collection(command).AddRange(documents);
            return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
        }

        // ReplaceOne: the first match is replaced whole; a replacement that changes _id is refused as MongoDB refuses it.
        private BsonDocument Update(BsonDocument command)
        {
            var documents = Collection(command);
            int matched = 0, modified = 0;
            var errors = new BsonArray();
            foreach (var (update, index) in command["updates"].AsBsonArray.Select((u, i) => (u.AsBsonDocument, i)))
            {
                int at = documents.FindIndex(d => Matches(d, update["q"]));
                if (at < 0)
                    continue;
                // Every update is taken as a whole replacement of the first match only, so
                // $set-style operators, multi and upsert are not applied as MongoDB applies them.
                var replacement = update["u"].AsBsonDocument;
                if (replacement.TryGetValue("_id", out var id) && !id.Equals(documents[at]["_id"]))
                {
                    errors.Add(new BsonDocument { { "index", index }, { "code", 66 }, { "errmsg", "After applying the update, the (immutable) field '_id' was found to have been altered" } });
                    continue;
                }
                replacement = new BsonDocument("_id", documents[at]["_id"]).Merge(replacement);
                matched++;
                if (!replacement.Equals(documents[at]))
                    modified++;
                documents[at] = replacement;
            }
            var answer = new BsonDocument { { "n", matched }, { "nModified", modified }, { "ok", 1 } };
            if (errors.Count > 0)
                answer["writeErrors"] = errors;
            return answer;
        }

        private BsonDocument Delete(BsonDocument command)
        {
            var documents = Collection(command);
            int deleted = 0;
            foreach (BsonDocument delete in command["deletes"].AsBsonArray)
            {
                var matches = documents.Where(d => Matches(d, delete["q"])).Take(delete["limit"].ToInt32() == 1 ? 1 : int.MaxValue).ToList();
                matches.ForEach(d => documents.Remove(d));
                deleted += matches.Count;
            }
            return new BsonDocument { { "n", deleted }, { "ok", 1 } };
        }
    }
}

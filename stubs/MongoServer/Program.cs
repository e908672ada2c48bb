// A stand-in for MongoDB: starts the in-memory StubServer on 127.0.0.1 at the port given, 27017 by default.
using MongoServer;

var server = new StubServer(args.Length > 0 ? int.Parse(args[0]) : 27017);
Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{server.Port}");
await Task.Delay(Timeout.Infinite);

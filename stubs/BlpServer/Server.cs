// Stand-in for the Bloomberg API server, which can't be had here. It listens on loopback and answers the
// stand-in library in stubs/Blpapi from a JSON data file: service -> request key -> list of messages.
// Usage: dotnet run --project stubs/BlpServer -- [PORT (8194; 0 for a free one)] [DATAFILE (sample.json)]
namespace BlpServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text.Json.Nodes;

    public class Server
    {
        private readonly JsonNode _data;
        private readonly TcpListener _listener;

        public Server(int port = 8194, string dataFile = null)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "sample.json")));
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Stop() => _listener.Stop();

        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8194, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Stand-in Bloomberg API server listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        // Each line from a client is an "open" of a service, answered true or false, or a request, answered
        // with the messages listed under the value that its initializer set: each but the last a partial
        // response, the last the final one; an unknown key gets a final response with no message.
        private void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonNode query = JsonNode.Parse(line);
                    if (query["open"] != null)
                    {
                        writer.WriteLine(_data[query["open"].ToString()] != null ? "true" : "false");
                        continue;
                    }
                    string key = query["fields"].AsObject().Select(field => field.Value?.ToString()).FirstOrDefault() ?? string.Empty;
                    JsonArray messages = _data[query["service"].ToString()][key]?.AsArray() ?? new JsonArray();
                    for (int i = 0; i < messages.Count; i++)
                    {
                        writer.WriteLine(new JsonObject { ["final"] = i == messages.Count - 1, ["message"] = messages[i].DeepClone() }.ToJsonString());
                    }
                    if (messages.Count == 0)
                    {
                        writer.WriteLine(new JsonObject { ["final"] = true }.ToJsonString());
                    }
                }
            }
        }
    }
}

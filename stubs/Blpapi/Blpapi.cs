// Stand-in for Bloomberg's API library (Bloomberglp.Blpapi), which is the maker's own and not to be had here.
// It holds only the members that ParamsService calls. Elements are JSON nodes; the Session speaks one JSON
// object a line over TCP to the stand-in server in stubs/BlpServer.
namespace Bloomberglp.Blpapi
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text.Json.Nodes;

    public class Element
    {
        private readonly JsonNode _node;
        private readonly JsonObject _parent;
        private readonly string _name;

        internal Element(JsonNode node, JsonObject parent = null, string name = null)
        {
            _node = node;
            _parent = parent;
            _name = name;
        }

        public bool IsArray => _node is JsonArray;

        public int NumValues => _node.AsArray().Count;

        public Element GetValueAsElement(int index) => new Element(_node.AsArray()[index]);

        public bool HasElement(string name) => _node.AsObject().ContainsKey(name);

        public Element GetElement(string name) => new Element(_node[name], _node.AsObject(), name);

        public string GetElementAsString(string name) => _node[name]?.ToString();

        public void SetValue(string value) => _parent[_name] = value;
    }

    public class Message
    {
        internal Message(JsonNode node)
        {
            AsElement = new Element(node);
        }

        public Element AsElement { get; }
    }

    public class Request
    {
        private readonly JsonObject _query = new JsonObject { ["fields"] = new JsonObject() };

        internal Request(string serviceUri, string operation)
        {
            _query["service"] = serviceUri;
            _query["operation"] = operation;
        }

        public Element GetElement(string name) => new Element(_query["fields"]).GetElement(name);

        internal string ToJsonString() => _query.ToJsonString();
    }

    public class Service
    {
        private readonly string _name;

        internal Service(string name)
        {
            _name = name;
        }

        public Request CreateRequest(string operation) => new Request(_name, operation);
    }

    public class Event : IEnumerable<Message>
    {
        /// <summary>
        /// This stub defines only these two kinds, so NextEvent yields nothing but responses. The
        /// real library's EventType also has kinds such as SESSION_STATUS and SERVICE_STATUS, which
        /// a real session delivers through NextEvent too.
        /// </summary>
        public enum EventType { PARTIAL_RESPONSE, RESPONSE }

        private readonly List<Message> _messages = new List<Message>();

        internal Event(JsonNode node)
        {
            Type = (bool)node["final"] ? EventType.RESPONSE : EventType.PARTIAL_RESPONSE;
            if (node["message"] != null)
            {
                _messages.Add(new Message(node["message"]));
            }
        }

        public EventType Type { get; }

        public IEnumerator<Message> GetEnumerator() => _messages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SessionOptions
    {
        public string ServerHost { get; set; }

        public int ServerPort { get; set; }
    }

    public class Session
    {
        private readonly SessionOptions _options;
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public Session(SessionOptions options)
        {
            _options = options;
        }

        public bool Start()
        {
            try
            {
                _client = new TcpClient(_options.ServerHost, _options.ServerPort);
            }
            catch (SocketException)
            {
                return false;
            }
            _reader = new StreamReader(_client.GetStream());
            _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
            return true;
        }

        public bool OpenService(string uri)
        {
            _writer.WriteLine(new JsonObject { ["open"] = uri }.ToJsonString());
            return _reader.ReadLine() == "true";
        }

        public Service GetService(string uri) => new Service(uri);

        public void SendRequest(Request request) => _writer.WriteLine(request.ToJsonString());

        public Event NextEvent() => new Event(JsonNode.Parse(_reader.ReadLine()));

        public void Stop() => _client.Close();
    }
}

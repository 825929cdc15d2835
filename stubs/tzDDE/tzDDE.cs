// Stand-in for the Windows DDE library that the program serves its quotes through (namespace tzDDE);
// Windows DDE can't be had here. It does DDE's work inside one process: servers register their
// service names in a process-wide table, and DdeClient plays the charting program's side (connect,
// request, advise links). Service, topic and item names match without regard to case, as in DDE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using tzDDE.Proof;

namespace tzDDE.Properties
{
    public static class Resources
    {
        public static string NotRegisteredMessage { get { return "The server is not registered."; } }
    }
}

namespace tzDDE.Proof
{
    /// <summary>
    /// The context a server runs in; here it carries nothing.
    /// </summary>
    public class DdeContext
    {
    }
}

namespace tzDDE.Server
{
    /// <summary>
    /// One client's connection to a topic of a server, with its advise links (item and format).
    /// </summary>
    public class DdeConversation
    {
        internal readonly Dictionary<string, int> Links = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal Action<string, byte[]> Advised;

        internal DdeConversation(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; private set; }
    }

    public abstract class DdeServer : IDisposable
    {
        static readonly Dictionary<string, DdeServer> Services = new Dictionary<string, DdeServer>(StringComparer.OrdinalIgnoreCase);
        readonly List<DdeConversation> conversations = new List<DdeConversation>();

        public struct RequestResult
        {
            public RequestResult(byte[] data)
            {
                Data = data;
            }

            public byte[] Data;
        }

        protected DdeServer(string service) : this(service, new DdeContext())
        {
        }

        protected DdeServer(string service, DdeContext context)
        {
            Service = service;
        }

        public string Service { get; private set; }
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// A name that another server holds refuses the registration.
        /// </summary>
        public void Register()
        {
            lock (Services)
            {
                DdeServer holder;
                if (Services.TryGetValue(Service, out holder) && holder != this)
                    throw new InvalidOperationException("The service " + Service + " is already registered.");
                Services[Service] = this;
                IsRegistered = true;
            }
        }

        /// <summary>
        /// Sends the value of item, from OnAdvise, to every conversation on topic linked to it.
        /// </summary>
        public void Advise(string topic, string item)
        {
            if (!IsRegistered)
                throw new InvalidOperationException(Properties.Resources.NotRegisteredMessage);
            DdeConversation[] linked;
            lock (conversations)
                linked = conversations.Where(c => string.Equals(c.Topic, topic, StringComparison.OrdinalIgnoreCase) && c.Links.ContainsKey(item)).ToArray();
            foreach (var conversation in linked)
                conversation.Advised?.Invoke(item, OnAdvise(topic, item, conversation.Links[item]));
        }

        public virtual void Dispose()
        {
            lock (Services)
            {
                DdeServer holder;
                if (Services.TryGetValue(Service, out holder) && holder == this)
                    Services.Remove(Service);
                IsRegistered = false;
            }
            lock (conversations)
                conversations.Clear();
        }

        protected virtual bool OnBeforeConnect(string topic)
        {
            return true;
        }

        protected virtual byte[] OnAdvise(string topic, string item, int format)
        {
            return null;
        }

        protected virtual RequestResult OnRequest(DdeConversation conversation, string item, int format)
        {
            return new RequestResult(null);
        }

        protected virtual bool OnStartAdvise(DdeConversation conversation, string item, int format)
        {
            return false;
        }

        internal static DdeConversation Connect(string service, string topic)
        {
            DdeServer server;
            lock (Services)
            {
                if (!Services.TryGetValue(service, out server))
                    throw new InvalidOperationException("No server is registered as " + service + ".");
            }
            if (!server.OnBeforeConnect(topic))
                throw new InvalidOperationException("The server refused the topic " + topic + ".");
            var conversation = new DdeConversation(topic);
            lock (server.conversations)
                server.conversations.Add(conversation);
            return conversation;
        }

        internal static DdeServer Find(string service)
        {
            lock (Services)
            {
                DdeServer server;
                return Services.TryGetValue(service, out server) ? server : null;
            }
        }

        internal byte[] Request(DdeConversation conversation, string item, int format)
        {
            return OnRequest(conversation, item, format).Data;
        }

        internal bool StartAdvise(DdeConversation conversation, string item, int format)
        {
            if (!OnStartAdvise(conversation, item, format))
                return false;
            conversation.Links[item] = format;
            return true;
        }
    }
}

namespace tzDDE.Client
{
    /// <summary>
    /// The charting program's side of a conversation; values travel as text (format 1).
    /// </summary>
    public class DdeClient
    {
        readonly string service;
        readonly string topic;
        tzDDE.Server.DdeConversation conversation;

        public DdeClient(string service, string topic)
        {
            this.service = service;
            this.topic = topic;
        }

        /// <summary>
        /// Raised with the item and its new text for each advise on a linked item.
        /// </summary>
        public event Action<string, string> Advise;

        public void Connect()
        {
            conversation = tzDDE.Server.DdeServer.Connect(service, topic);
            conversation.Advised = (item, data) => Advise?.Invoke(item, Text(data));
        }

        public string Request(string item)
        {
            return Text(FindServer().Request(conversation, item, 1));
        }

        public void StartAdvise(string item)
        {
            if (!FindServer().StartAdvise(conversation, item, 1))
                throw new InvalidOperationException("The server refused the advise link on " + item + ".");
        }

        tzDDE.Server.DdeServer FindServer()
        {
            return tzDDE.Server.DdeServer.Find(service) ?? throw new InvalidOperationException("No server is registered as " + service + ".");
        }

        static string Text(byte[] data)
        {
            return data == null ? "" : Encoding.ASCII.GetString(data).TrimEnd('\0');
        }
    }
}

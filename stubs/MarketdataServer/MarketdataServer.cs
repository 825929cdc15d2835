// Stand-in for the market data server that SydaZo.Marketdata talks to; the real server can't be had.
// It answers the login, the symbol and broker lists, history, adjustment factors and time zones from
// the files of a data folder, and serves realtime lines (SSE or polling) to the sessions subscribed
// to their symbols. The lines come from Publish, which the console program calls for each line read
// on its standard input, and from its clock tick each second.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MarketdataServer
{
    public class MarketdataServer
    {
        class Session
        {
            public ConcurrentDictionary<string, int> Subscriptions = new ConcurrentDictionary<string, int>();
            public BlockingCollection<string> Lines = new BlockingCollection<string>();
        }

        readonly HttpListener listener = new HttpListener();
        readonly string address;
        readonly string folder;
        readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();
        /// <summary>
        /// The latest line per "T;symbol" (ticks) and "M;symbol" (minibooks).
        /// </summary>
        readonly ConcurrentDictionary<string, string> latest = new ConcurrentDictionary<string, string>();
        Timer clock;

        public MarketdataServer(string ip, int port, string dataFolder)
        {
            address = "http://" + ip + ":" + port;
            folder = dataFolder;
            listener.Prefixes.Add(address + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: MarketdataServer.exe <loopback ip> <port> <data folder>");
                Environment.Exit(2);
            }
            var server = new MarketdataServer(args[0], int.Parse(args[1]), args[2]);
            server.Start();
            Console.WriteLine("Listening on " + server.address + "; each line typed here goes to its subscribers.");
            string line;
            while ((line = Console.ReadLine()) != null)
                server.Publish(line.Trim());
            server.Stop();
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        Task.Run(() => Handle(context));
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            clock = new Timer(_ => Send(s => true, "TS;.;" + DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)), null, 1000, 1000);
        }

        public void Stop()
        {
            clock.Dispose();
            listener.Stop();
        }

        /// <summary>
        /// A line is "code;symbol;...": MB lines are minibooks, every other code a tick.
        /// </summary>
        public void Publish(string line)
        {
            var x = line.Split(';');
            if (x.Length < 2)
                return;
            string key = Key(x[0], x[1]);
            latest[key] = line;
            Send(s => s.Subscriptions.ContainsKey(key), line);
        }

        static string Key(string code, string symbol)
        {
            return (code == "MB" || code == "M" ? "M;" : "T;") + symbol.ToUpperInvariant();
        }

        void Send(Func<Session, bool> to, string line)
        {
            foreach (var s in sessions.Values.Where(to))
                s.Lines.Add(line);
        }

        void Handle(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            var response = context.Response;
            try
            {
                Session session = null;
                if (q["session"] != null && !sessions.TryGetValue(q["session"], out session))
                {
                    Reply(response, 404, "unknown session");
                    return;
                }
                switch (context.Request.Url.AbsolutePath.Trim('/'))
                {
                    case "login":
                        if (string.IsNullOrEmpty(q["user"]) || string.IsNullOrEmpty(q["pwd"]))
                        {
                            Reply(response, 403, "login refused");
                            return;
                        }
                        string id = Guid.NewGuid().ToString("N");
                        sessions[id] = new Session();
                        Reply(response, 200, JsonConvert.SerializeObject(new { Id = id, RTServers = address }));
                        return;
                    case "symbols":
                        Reply(response, 200, Read("symbols.json"));
                        return;
                    case "brokers":
                        Reply(response, 200, Read("brokers.json"));
                        return;
                    case "parameters":
                        Reply(response, 200, Read(Path.Combine("parameters", q["symbol"] + ".json")));
                        return;
                    case "timezones":
                        Reply(response, 200, Read("timezones.txt"));
                        return;
                    case "history":
                        DateTime start = DateTime.ParseExact(q["start"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        DateTime end = DateTime.ParseExact(q["end"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        var rows = JArray.Parse(Read(Path.Combine("history", q["symbol"] + "." + q["period"] + ".json")));
                        Reply(response, 200, new JArray(rows.Where(r => (DateTime)r["Data"] >= start && (DateTime)r["Data"] <= end)).ToString());
                        return;
                    case "subscribe":
                        string key = Key(q["kind"], q["symbol"]);
                        string last;
                        if (session.Subscriptions.TryAdd(key, 0) && latest.TryGetValue(key, out last))
                            session.Lines.Add(last);
                        Reply(response, 200, "");
                        return;
                    case "poll":
                        var lines = new StringBuilder();
                        string polled;
                        while (session.Lines.TryTake(out polled))
                            lines.Append(polled).Append('\n');
                        Reply(response, 200, lines.ToString());
                        return;
                    case "sse":
                        Stream(response, session, q["session"]);
                        return;
                }
                Reply(response, 404, "not found");
            }
            catch (Exception ex)
            {
                try { Reply(response, 500, ex.Message); } catch { }
            }
        }

        void Stream(HttpListenerResponse response, Session session, string id)
        {
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            try
            {
                foreach (var line in session.Lines.GetConsumingEnumerable())
                {
                    var data = Encoding.UTF8.GetBytes("data: " + line + "\n\n");
                    response.OutputStream.Write(data, 0, data.Length);
                    response.OutputStream.Flush();
                }
            }
            catch (Exception) { }
            finally
            {
                sessions.TryRemove(id, out session);
                try { response.Abort(); } catch { }
            }
        }

        /// <summary>
        /// A missing file reads as an empty list.
        /// </summary>
        string Read(string name)
        {
            string file = Path.Combine(folder, name);
            return File.Exists(file) ? File.ReadAllText(file) : "[]";
        }

        static void Reply(HttpListenerResponse response, int status, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}

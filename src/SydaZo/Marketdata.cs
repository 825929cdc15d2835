using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;

namespace SydaZo
{
    /// <summary>
    /// The client of the market data server: login, the realtime stream of the subscribed
    /// symbols, history, the symbol and broker lists. All traffic is HTTP through WCHelper.
    /// </summary>
    public static class Marketdata
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Address of the server that answers the login, history and lists.
        /// </summary>
        public static string Server;
        /// <summary>
        /// The realtime stream comes as Server-Sent Events; when false it is polled.
        /// </summary>
        public static bool IsSSE = true;
        const int PollInterval = 500;

        public static string UserId { get; set; }
        public static string Pwd { get; set; }
        public static string Product { get; set; }
        static string provider;

        public static SessionResponse CurrentIdSession { get; private set; }
        public static SydaZoRealtimeState State { get; private set; }
        /// <summary>
        /// Local time at which the last realtime line arrived.
        /// </summary>
        public static DateTime LastRemoteDate { get; private set; } = DateTime.MinValue;

        public static event TradeDelegate TradeArrived;
        public static event MinibookDelegate MinibookArrived;

        /// <summary>
        /// Subscriptions as "T;symbol" for trades and "M;symbol" for minibooks; sent again at each
        /// start.
        /// </summary>
        static ConcurrentDictionary<string, int> Subscriptions = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Each start takes a new number, so a stream of an earlier start ends and leaves the
        /// state alone.
        /// </summary>
        static int generation;

        static List<SymbolsResponse> symbols;

        static string CacheFolder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SydaZo", "Cache"); } }

        public static void SelectProvider(string providerName)
        {
            provider = providerName;
        }

        /// <summary>
        /// Returns at once; the login and the stream run on their own thread.
        /// </summary>
        public static void StartRealtime()
        {
            int gen = Interlocked.Increment(ref generation);
            State = SydaZoRealtimeState.Connecting;
            Task.Factory.StartNew(() => Realtime(gen), TaskCreationOptions.LongRunning);
        }

        public static void RequestStop()
        {
            Interlocked.Increment(ref generation);
            State = SydaZoRealtimeState.Disconnected;
        }

        private static void Realtime(int gen)
        {
            try
            {
                using (var wc = WCHelper.Get())
                {
                    var session = JsonConvert.DeserializeObject<SessionResponse>(wc.DownloadString(Url(Server, "login", "provider", provider, "user", UserId, "pwd", Pwd, "product", Product)));
                    if (gen != generation)
                        return;
                    CurrentIdSession = session;
                    State = SydaZoRealtimeState.Connected;
                    foreach (var key in Subscriptions.Keys)
                        Subscribe(key);

                    if (IsSSE)
                    {
                        using (var reader = new StreamReader(wc.OpenRead(Url(session.RTServers, "sse", "session", session.Id))))
                        {
                            string line;
                            while (gen == generation && (line = reader.ReadLine()) != null)
                            {
                                if (line.StartsWith("data:"))
                                    Dispatch(gen, line.Substring(5).Trim());
                            }
                        }
                    }
                    else
                    {
                        while (gen == generation)
                        {
                            foreach (var line in wc.DownloadString(Url(session.RTServers, "poll", "session", session.Id)).Split('\n'))
                            {
                                if (line.Trim() != "")
                                    Dispatch(gen, line.Trim());
                            }
                            Thread.Sleep(PollInterval);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (gen == generation)
                    Logger.Error(ex, "Realtime");
            }
            finally
            {
                if (gen == generation)
                    State = SydaZoRealtimeState.Disconnected;
            }
        }

        /// <summary>
        /// A line that reaches a stream after its stop is dropped.
        /// </summary>
        private static void Dispatch(int gen, string line)
        {
            if (gen != generation)
                return;
            LastRemoteDate = DateTime.Now;
            var trade = Trade.ParseTrade(line);
            if (trade != null)
            {
                TradeArrived?.Invoke(new TradeEventArgs(trade));
                return;
            }
            var minibook = Minibook.ParseMinibook(line);
            if (minibook != null)
                MinibookArrived?.Invoke(new MinibookEventArgs(minibook));
        }

        public static void RegisterTrade(string symbol, bool history, bool hiRes)
        {
            Register("T;" + symbol);
        }

        public static void RegisterMini(string symbol, bool history)
        {
            Register("M;" + symbol);
        }

        private static void Register(string key)
        {
            if (Subscriptions.TryAdd(key, 0) && State == SydaZoRealtimeState.Connected)
                Subscribe(key);
        }

        private static void Subscribe(string key)
        {
            var session = CurrentIdSession;
            var x = key.Split(new[] { ';' }, 2);
            try
            {
                Download(Url(session.RTServers, "subscribe", "session", session.Id, "kind", x[0], "symbol", x[1]));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Subscribe");
            }
        }

        /// <summary>
        /// Rows of symbol between start and end, newest first; count above 0 keeps that many of
        /// the newest. adjusted applies the server's factors for the symbol, and useCache keeps
        /// the reply in the cache folder and reuses it. A failure gives an empty list.
        /// </summary>
        public static Task<List<Bar>> GetHistory(string symbol, string period, DateTime start, DateTime end, int count, bool adjusted, object userState, bool history, bool useCache)
        {
            return Task.Run(() =>
            {
                try
                {
                    string url = Url(Server, "history", "symbol", symbol, "period", period, "start", start.ToString("yyyyMMddHHmmss"), "end", end.ToString("yyyyMMddHHmmss"));
                    string data = useCache ? Cached("history_" + symbol + "_" + period + "_" + start.ToString("yyyyMMdd") + "_" + end.ToString("yyyyMMdd"), url) : Download(url);
                    var bars = HistoryResponse.ParseJSON(symbol, data).OrderByDescending(b => b.Date).ToList();
                    if (count > 0)
                        bars = bars.Take(count).ToList();
                    if (adjusted)
                        ApplyParameters(symbol, bars);
                    return bars;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "GetHistory");
                    return new List<Bar>();
                }
            });
        }

        /// <summary>
        /// Bars are newest first, so the factors dated after each bar add up as the walk goes
        /// back.
        /// </summary>
        private static void ApplyParameters(string symbol, List<Bar> bars)
        {
            var ajustes = JsonConvert.DeserializeObject<List<ParametersResponse>>(Download(Url(Server, "parameters", "symbol", symbol)));
            var helper = new ApplyParametersHelper(ajustes.OrderByDescending(a => a.Data).ToList());
            int iPrice = 0, iQtt = 0;
            decimal price = 1, qtt = 1;
            foreach (var bar in bars)
            {
                price *= helper.GetAdjustPrice(bar.Date, ref iPrice);
                qtt *= helper.GetAdjustQTT(bar.Date, ref iQtt);
                bar.Open *= price;
                bar.High *= price;
                bar.Low *= price;
                bar.Close *= price;
                bar.Volume = (long)(bar.Volume * qtt);
            }
        }

        /// <summary>
        /// The server's symbol list, loaded once and kept in the cache folder; empty when it can't
        /// be had.
        /// </summary>
        public static List<SymbolsResponse> Symbols
        {
            get
            {
                if (symbols == null)
                {
                    try
                    {
                        symbols = JsonConvert.DeserializeObject<List<SymbolsResponse>>(Cached("symbols", Url(Server, "symbols")));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Symbols");
                    }
                }
                return symbols ?? new List<SymbolsResponse>();
            }
        }

        public static List<BrokersResponse> GetBrokers()
        {
            return JsonConvert.DeserializeObject<List<BrokersResponse>>(Download(Url(Server, "brokers")));
        }

        /// <summary>
        /// Empties the cache folder and forgets the symbol list, so the next calls ask the server.
        /// </summary>
        public static void DeleteAllFromCache()
        {
            if (Directory.Exists(CacheFolder))
            {
                foreach (var file in Directory.GetFiles(CacheFolder))
                    File.Delete(file);
            }
            symbols = null;
        }

        private static string Cached(string name, string url)
        {
            string file = Path.Combine(CacheFolder, name + ".json");
            if (File.Exists(file))
                return File.ReadAllText(file);
            string data = Download(url);
            Directory.CreateDirectory(CacheFolder);
            File.WriteAllText(file, data);
            return data;
        }

        private static string Download(string url)
        {
            using (var wc = WCHelper.Get())
                return wc.DownloadString(url);
        }

        /// <summary>
        /// address/path?name=value&amp;..., the values escaped.
        /// </summary>
        private static string Url(string address, string path, params string[] query)
        {
            string url = address.TrimEnd('/') + "/" + path;
            for (int i = 0; i + 1 < query.Length; i += 2)
                url += (i == 0 ? "?" : "&") + query[i] + "=" + Uri.EscapeDataString(query[i + 1] ?? "");
            return url;
        }
    }
}

/*
 * Sets up a local market data server once per test run, on a free loopback port over a private
 * copy of the shipped data folder, and points the static Marketdata client at it. Tests then use
 * Connect to restart the realtime session, WaitFor to poll a condition for about five seconds, and
 * NextTrade to catch the first matching trade a publish action produces.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SydaZo;
using Xunit;

namespace TelneRia.Tests
{
    /// <summary>
    /// The market data stand-in on 127.0.0.1, one for the test run, over a copy of its data folder.
    /// </summary>
    public static class StandIns
    {
        /// <summary>
        /// A fresh temp folder per run, so tests that write history or symbol files leave the
        /// shipped data untouched.
        /// </summary>
        public static readonly string Data = Path.Combine(Path.GetTempPath(), "telneria-data-" + Guid.NewGuid().ToString("N"));
        public static readonly MarketdataServer.MarketdataServer Server;

        static StandIns()
        {
            var shipped = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until one contains a stubs folder.
            while (!Directory.Exists(Path.Combine(shipped, "stubs")))
                shipped = Path.GetDirectoryName(shipped);
            shipped = Path.Combine(shipped, "stubs", "MarketdataServer", "data");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Data, file.Substring(shipped.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Binding port 0 makes the OS choose a free port, which is then released and given to
            // the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new MarketdataServer.MarketdataServer("127.0.0.1", port, Data);
            Server.Start();
            WebRequest.DefaultWebProxy = null;
            Marketdata.Server = "http://127.0.0.1:" + port;
            // Clears cached lists, so reads come from the copied data rather than an earlier run.
            Marketdata.DeleteAllFromCache();
        }

        /// <summary>
        /// Logs in again with a valid user and waits for the stream.
        /// </summary>
        public static void Connect(bool sse = true)
        {
            // Stops any running session before setting SSE mode and the credentials, then waits
            // for Connected.
            Marketdata.RequestStop();
            Marketdata.IsSSE = sse;
            Marketdata.UserId = "user";
            Marketdata.Pwd = "pwd";
            Marketdata.StartRealtime();
            WaitFor(() => Marketdata.State == SydaZoRealtimeState.Connected);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms up to 100 times, about five seconds, then asserts once more.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// The first trade that matches and arrives after publish runs.
        /// </summary>
        public static Trade NextTrade(Func<Trade, bool> match, Action publish)
        {
            var got = new TaskCompletionSource<Trade>();
            TradeDelegate handler = e => { if (match(e.TradeObject)) got.TrySetResult(e.TradeObject); };
            Marketdata.TradeArrived += handler;
            try
            {
                publish();
                Assert.True(got.Task.Wait(5000), "no trade");
                return got.Task.Result;
            }
            finally
            {
                Marketdata.TradeArrived -= handler;
            }
        }
    }
}

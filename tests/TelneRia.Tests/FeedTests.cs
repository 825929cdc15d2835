/*
 * Checks the realtime feed client against the local market data server that StandIns starts. It
 * covers login outcomes, trades and minibooks published as text lines and received through
 * Marketdata events, clock ticks, polling mode, reconnection, history requests, and the cached
 * symbol and broker lists. Most tests first call StandIns.Connect to restart the session. Static
 * Marketdata settings that a test changes, such as the zone, SSE mode and the symbols file, are
 * set back before it ends because later tests share them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SydaZo;
using Xunit;

namespace TelneRia.Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Same trade fields as in the DDE tests: a UTC time, then last, open, high, low, previous
        /// close, order number, volumes, and broker codes 8 and 27.
        /// </summary>
        const string TradeLine = ";14/12/2026 13:00:00;31,5;30;32;29,5;30,5;120;45000;1417500;100;3150;8;27";

        [Fact]
        public void RefusedLoginEndsDisconnected()
        {
            StandIns.Connect();
            // Stops the session and starts again with an empty password. The state is Connecting
            // straight after the start and must fall to Disconnected within the WaitFor window.
            Marketdata.RequestStop();
            Marketdata.Pwd = "";
            Marketdata.StartRealtime();
            Assert.Equal(SydaZoRealtimeState.Connecting, Marketdata.State);
            StandIns.WaitFor(() => Marketdata.State == SydaZoRealtimeState.Disconnected);
        }

        [Fact]
        public void LoginReachesConnectedWithTheRealtimeServer()
        {
            StandIns.Connect();
            // After login, the session's realtime server text equals the configured server
            // address.
            Assert.Equal(Marketdata.Server, Marketdata.CurrentIdSession.RTServers);
        }

        [Fact]
        public void SubscribedTradeArrivesInTheCurrentZone()
        {
            TimezoneHandler.Setup(TimezoneHandler.TimezoneURI);
            // Tokyo is UTC+9 with no daylight saving, so the line's 13:00 UTC arrives as 22:00.
            TimezoneHandler.CurrentZone = "Tokyo Standard Time";
            StandIns.Connect();
            var before = DateTime.Now;
            // Subscribes before publishing; NextTrade attaches its handler before the publish
            // action runs.
            Marketdata.RegisterTrade("FEED1", false, true);

            var t = StandIns.NextTrade(t => t.Stock == "FEED1", () => StandIns.Server.Publish("C;FEED1" + TradeLine));

            Assert.Equal(new DateTime(2026, 12, 14, 22, 0, 0), t.Timestamp);
            Assert.Equal(TickType.FullTick, t.Type);
            Assert.Equal(new[] { 31.5, 30, 32, 29.5, 30.5 }, new[] { t.Last, t.Open, t.High, t.Low, t.PreviousClose });
            Assert.Equal(new[] { 120L, 45000, 100 }, new[] { t.OrderNumber, t.TotalVolume, t.TradeVolume });
            Assert.Equal(3150, t.TradeFinancialVolume);
            Assert.Equal("8", t.BuyerBroker);
            Assert.Equal("27", t.SellerBroker);
            // LastRemoteDate is moved to at least the time taken before the trade arrived.
            Assert.True(Marketdata.LastRemoteDate >= before);
            // Clears the zone set above so it doesn't carry into later tests.
            TimezoneHandler.CurrentZone = null;
        }

        [Fact]
        public void ClockTickArrivesAsTimeStamp()
        {
            StandIns.Connect();
            var before = DateTime.Now.AddSeconds(-1);
            // Nothing is published: the server's clock tick arrives on its own, stamped between
            // one second before the wait and now.
            Assert.InRange(StandIns.NextTrade(t => t.Type == TickType.TimeStamp, () => { }).Timestamp, before, DateTime.Now);
        }

        [Fact]
        public void MinibookArrives()
        {
            StandIns.Connect();
            var got = new TaskCompletionSource<Minibook>();
            // Only FEED2's minibook completes the task, and TrySetResult ignores repeats. The
            // handler is removed in finally, so it never outlives the test.
            MinibookDelegate handler = e => { if (e.MinibookObject.Stock == "FEED2") got.TrySetResult(e.MinibookObject); };
            Marketdata.MinibookArrived += handler;
            try
            {
                Marketdata.RegisterMini("FEED2", false);
                // Levels read level@bid@bid quantity@bid count@ask@ask quantity@ask count, so item
                // 0 has ask 31,6 for 700 and item 1 has 2 asks.
                StandIns.Server.Publish("MB;FEED2;1@31,4@500@3@31,6@700@4;2@31,3@200@1@31,7@100@2");
                Assert.True(got.Task.Wait(5000));
            }
            finally
            {
                Marketdata.MinibookArrived -= handler;
            }
            var m = got.Task.Result;
            Assert.Equal(new byte[] { 1, 2 }, m.Items.Take(2).Select(i => i.order));
            Assert.Equal(31.6f, m.Items[0].BestAskPrice);
            Assert.Equal(700UL, m.Items[0].TotalQuantityAsks);
            Assert.Equal(2U, m.Items[1].NumberOfAsks);
        }

        [Fact]
        public void PollingWhenSseIsDisabled()
        {
            // Polling mode must deliver the same trade. The Connect() at the end restores SSE for
            // later tests.
            StandIns.Connect(sse: false);
            Marketdata.RegisterTrade("FEED3", false, true);
            Assert.Equal(31.5, StandIns.NextTrade(t => t.Stock == "FEED3", () => StandIns.Server.Publish("C;FEED3" + TradeLine)).Last);
            StandIns.Connect();
        }

        [Fact]
        public void RestartResubscribesAndGetsTheLatestLine()
        {
            StandIns.Connect();
            Marketdata.RegisterTrade("FEED4", false, true);
            // Published before the restart, so the trade must come from the reconnect
            // resubscribing FEED4 and receiving its latest line.
            StandIns.Server.Publish("C;FEED4" + TradeLine);

            Assert.Equal(31.5, StandIns.NextTrade(t => t.Stock == "FEED4", () => StandIns.Connect()).Last);
        }

        [Fact]
        public async Task HistoryNewestFirstWithCountAndAdjusted()
        {
            // Count 3 returns the three newest daily bars, newest first.
            var bars = await Marketdata.GetHistory("PETR4", "1440", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), 3, false, null, false, false);
            Assert.Equal(new[] { new DateTime(2026, 12, 14), new DateTime(2026, 12, 11), new DateTime(2026, 12, 10) }, bars.Select(b => b.Date));

            var all = await Marketdata.GetHistory("PETR4", "1440", new DateTime(2026, 11, 13), new DateTime(2026, 11, 17), 0, false, null, false, false);
            // Adjustment halves the third bar's close and doubles its volume, while the first two
            // bars match the raw ones.
            var adjusted = await Marketdata.GetHistory("PETR4", "1440", new DateTime(2026, 11, 13), new DateTime(2026, 11, 17), 0, true, null, false, false);
            Assert.Equal(all[0].Close, adjusted[0].Close);
            Assert.Equal(all[1].Close, adjusted[1].Close);
            Assert.Equal(all[2].Close * 0.5m, adjusted[2].Close);
            Assert.Equal(all[2].Volume * 2, adjusted[2].Volume);
        }

        [Fact]
        public void SymbolsAndBrokers()
        {
            Assert.Equal("VALE ON", Marketdata.Symbols.Single(s => s.Ativo == "VALE3").Nome);
            Assert.Equal("BETA", Marketdata.GetBrokers().Single(b => b.id == "27").nickname);
        }

        [Fact]
        public void DeleteAllFromCacheAsksTheServerAgain()
        {
            var file = Path.Combine(StandIns.Data, "symbols.json");
            // Keeps the shipped file to write it back in finally. A second cache clear then makes
            // later reads see the original list again.
            var original = File.ReadAllText(file);
            Assert.NotEmpty(Marketdata.Symbols);
            try
            {
                File.WriteAllText(file, "[{\"Ativo\":\"NEW11\"}]");
                // Symbols stays cached, so the rewritten file is only seen after
                // DeleteAllFromCache makes the next read go to the server.
                Assert.NotEqual("NEW11", Marketdata.Symbols[0].Ativo);
                Marketdata.DeleteAllFromCache();
                Assert.Equal("NEW11", Marketdata.Symbols.Single().Ativo);
            }
            finally
            {
                File.WriteAllText(file, original);
                Marketdata.DeleteAllFromCache();
            }
        }
    }
}

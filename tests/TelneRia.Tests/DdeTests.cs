/*
 * Drives the DDE servers end to end. Each test saves the enabled formats through Configurations
 * and starts DDELoader again. It then publishes trade ("C;") or book ("MB;") lines through
 * StandIns.Server and reads the answers through DdeClient requests or advise callbacks. The static
 * constructor logs the feed in once, and Answers polls because a symbol's first request only
 * subscribes it, so values appear some time after publishing. The tests share one server, one feed
 * session and today's log file, and they use their own symbols for published lines.
 * ProgramPartsTests covers the stock table, value formatting, registry settings and registry time
 * zones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SydaZo;
using tzDDE.Client;
using Vellanex.DDEServer;
using Xunit;

namespace TelneRia.Tests
{
    /// <summary>
    /// The DDE formats as the main window starts them, the feed logged in to the market data
    /// stand-in, and the DDE stand-in's client side as the charting program.
    /// </summary>
    public class DdeTests
    {
        /// <summary>
        /// One trade line body, appended after "C;" and a symbol. FeedTests reads its fields as a
        /// UTC time, last 31,5, open 30, high 32, low 29,5, previous close 30,5, order number 120,
        /// total volume 45000, financial volume 1417500, trade volume 100, trade financial volume
        /// 3150, buyer broker 8 and seller broker 27. Commas are decimal separators.
        /// </summary>
        const string Fields = ";14/12/2026 13:00:00;31,5;30;32;29,5;30,5;120;45000;1417500;100;3150;8;27";

        /// <summary>
        /// Logs the feed in once for the whole class, so DDE requests can subscribe symbols.
        /// </summary>
        static DdeTests()
        {
            StandIns.Connect();
        }

        /// <summary>
        /// Replaces the whole settings object with every format box set to the same value, then
        /// starts DDELoader again. As the first test checks, TZ is served either way and each other
        /// service only when its box is on.
        /// </summary>
        static void Formats(bool on)
        {
            Configurations.Set(new Configurations { Login = "user", Pwd = "pwd", Provider = "VELLANEX", ADVFN = on, Apligraf = on, Enfoque = on, ProfitChart = on, TZMetaSolution = on });
            DDELoader.Start();
        }

        /// <summary>
        /// Connecting to a service that isn't being served throws InvalidOperationException, which
        /// TzAlwaysAndTheOthersByTheirBoxes relies on.
        /// </summary>
        static DdeClient Client(string service, string topic)
        {
            var client = new DdeClient(service, topic);
            client.Connect();
            return client;
        }

        /// <summary>
        /// Asks until the answer is the expected one: the first request subscribes the symbol.
        /// </summary>
        static void Answers(string expected, string service, string topic, string item)
        {
            string answer = null;
            // Each try opens a fresh client and sleeps 50 ms after a miss, so it gives up after
            // 100 tries, about five seconds. The final assert then reports the last answer.
            for (int i = 0; i < 100 && answer != expected; i++, Thread.Sleep(50))
                answer = Client(service, topic).Request(item);
            Assert.Equal(expected, answer);
        }

        [Fact]
        public void TzAlwaysAndTheOthersByTheirBoxes()
        {
            // With every box off only TZ answers, and ADVFN refuses the connection.
            Formats(false);
            Client("TZ", "PETR4");
            Assert.Throws<InvalidOperationException>(() => Client("ADVFN", "BOV_PETR4"));

            Formats(true);
            foreach (var service in new[] { "ADVFN", "APLIGRAF", "GOL", "PROFITCHART", "TZMS" })
                Client(service, "COT");

            // These settings leave only the Apligraf box on, so TZMS now refuses while APLIGRAF
            // still connects.
            Configurations.Set(new Configurations { Provider = "VELLANEX", Apligraf = true });
            DDELoader.Start();
            Assert.Throws<InvalidOperationException>(() => Client("tzms", "PETR4"));
            Client("APLIGRAF", "COT");
        }

        [Fact]
        public void RequestsInEachFormatAnswerTheLatestTrade()
        {
            Formats(true);
            // Requesting before publishing subscribes DDE1, so the published line reaches the DDE
            // data.
            Client("TZ", "DDE1").Request("ULT");
            StandIns.Server.Publish("C;DDE1" + Fields);
            Answers(31.5.ToString(), "TZ", "DDE1", "ULT");

            // The line's 13:00:00 is UTC and answers come converted, so the expected time is built
            // through the same TimezoneHandler.FromUtc.
            var time = TimezoneHandler.FromUtc(new DateTime(2026, 12, 14, 13, 0, 0, DateTimeKind.Utc));
            // Expected texts in the current culture. VAR's 3.28 matches (31.5 − 30.5) / 30.5 × 100
            // ≈ 3.2787 rounded to two places, and VAP is the 1.0 difference. SEC and BUC are the
            // raw broker codes 27 and 8, while SEL and BUY give nicknames.
            var tz = new Dictionary<string, string>
            {
                { "ULT", 31.5.ToString() }, { "ABE", 30.0.ToString() }, { "MAX", 32.0.ToString() }, { "MIN", 29.5.ToString() },
                { "FEC", 30.5.ToString() }, { "NEG", "120" }, { "QTT", "45000" }, { "QUL", "100" }, { "VFT", 1417500.0.ToString() },
                { "VFU", 3150.0.ToString() }, { "VAR", 3.28.ToString("N2") }, { "VAP", 1.0.ToString("N2") }, { "HOR", time.ToString() },
                { "DAT", time.Date.ToString() }, { "SEC", "27" }, { "BUC", "8" }, { "SEL", "BETA" }, { "BUY", "ALFA" }
            };
            foreach (var field in tz)
            {
                Answers(field.Value, "TZ", "DDE1", field.Key);
                // TZMS gives the same answers to the lowercase field names.
                Answers(field.Value, "TZMS", "DDE1", field.Key.ToLower());
            }
            // The other formats name the same values differently. ADVFN prefixes topics with BOV_,
            // while APLIGRAF, GOL and PROFITCHART use topic COT with symbol.field items. GOL's
            // bare "DDE1." answers the last price.
            Answers(30.5.ToString(), "ADVFN", "BOV_DDE1", "FEC_ANT");
            Answers(time.ToString(), "ADVFN", "BOV_DDE1", "HORA_ULT");
            Answers("100", "ADVFN", "BOV_DDE1", "VOL_ULT");
            Answers(1.0.ToString("N2"), "APLIGRAF", "COT", "DDE1.VARPTS");
            Answers(time.Date.ToString(), "APLIGRAF", "COT", "DDE1.DATAULT");
            Answers(31.5.ToString(), "GOL", "COT", "DDE1.");
            Answers(3.28.ToString("N2"), "GOL", "COT", "DDE1.VARPCT");
            Answers(1417500.0.ToString(), "GOL", "COT", "DDE1.VOLF");
            Answers(1417500.0.ToString(), "PROFITCHART", "COT", "DDE1.VOL");
            Answers("ALFA", "PROFITCHART", "COT", "DDE1.BUY");
        }

        [Fact]
        public void BookLevelsKeepWhatALaterLineLeavesOut()
        {
            Formats(false);
            // Each MB level reads level@bid price@bid quantity@bid count@ask price@ask
            // quantity@ask count, as MinibookArrives confirms. Here level 5 has bid 10,1 for 500
            // by 5 offers and ask 11 for 600 by 6.
            Client("TZ", "DDE2").Request("OCP1");
            StandIns.Server.Publish("MB;DDE2;1@10,5@100@1@10,6@200@2;2@10,4@300@3@10,7@400@4;3@10,3@1@1@10,8@1@1;4@10,2@1@1@10,9@1@1;5@10,1@500@5@11@600@6");
            Answers(10.1f.ToString(), "TZ", "DDE2", "OCP5");
            Answers(11f.ToString(), "TZ", "DDE2", "OVDE");
            Answers("500", "TZ", "DDE2", "QOC5");
            Answers("600", "TZ", "DDE2", "QOV5");
            Answers("5", "TZ", "DDE2", "NOC5");
            Answers("6", "TZ", "DDE2", "NOV5");
            Answers(10.4f.ToString(), "TZ", "DDE2", "OCP2");

            // A later line carrying only level 2 replaces that level. OCPB now answers its new bid
            // 9,9, while OCP and OCP5 keep the earlier 10,5 and 10,1 from levels 1 and 5.
            StandIns.Server.Publish("MB;DDE2;2@9,9@1@1@10,7@1@1");
            Answers(9.9f.ToString(), "TZ", "DDE2", "OCPB");
            Answers(10.5f.ToString(), "TZ", "DDE2", "OCP");
            Answers(10.1f.ToString(), "TZ", "DDE2", "OCP5");
        }

        [Fact]
        public void AShortBookHasEmptyLevelsThatStayFive()
        {
            Formats(false);
            Client("TZ", "DDE5").Request("OCP1");
            // Only level 1 is sent, yet OCP3 answers "0", so the missing levels exist and read as
            // zero.
            StandIns.Server.Publish("MB;DDE5;1@10,5@100@1@10,6@200@2");
            Answers(10.5f.ToString(), "TZ", "DDE5", "OCP1");
            Assert.Equal("0", Client("TZ", "DDE5").Request("OCP3"));

            var levels = new List<string>();
            var client = Client("TZ", "DDE5");
            // Any notification on this client ends the wait, and the level-4 value is then checked
            // with a plain request.
            client.Advise += (item, text) => levels.Add(item);
            client.StartAdvise("QOC4");
            // The repeated level-1 line leaves QOC4 as it was; the second line sets level 4's bid
            // quantity to 7.
            StandIns.Server.Publish("MB;DDE5;1@10,5@100@1@10,6@200@2");
            StandIns.Server.Publish("MB;DDE5;4@9,5@7@1@11,6@8@1");
            StandIns.WaitFor(() => levels.Count > 0);
            Assert.Equal("7", client.Request("QOC4"));
        }

        [Fact]
        public void LinkedItemsGetChangesUnderEachAlias()
        {
            Formats(true);
            // Requests first so DDE3's trade and book are subscribed before the lines are
            // published.
            Client("TZ", "DDE3").Request("ULT");
            Client("TZ", "DDE3").Request("OCP1");
            StandIns.Server.Publish("C;DDE3" + Fields);
            StandIns.Server.Publish("MB;DDE3;1@10,5@100@1@10,6@200@2;2@10,4@100@1@10,7@200@2");
            Answers(31.5.ToString(), "TZ", "DDE3", "ULT");
            Answers(10.5f.ToString(), "TZ", "DDE3", "OCP1");

            var advised = new Dictionary<string, string>();
            var client = Client("TZ", "DDE3");
            // Keeps only the latest text per reported item name, under a lock because got reads
            // the dictionary while Advise may still be writing.
            client.Advise += (item, text) => { lock (advised) advised[item] = text; };
            // Aliases of the same fields: lowercase, quoted and _xlbgnm.-prefixed names must each
            // be notified. BUC is advised, but the next line keeps buyer broker 8, so it is absent
            // from expected.
            var items = new[] { "ult", "SEC", "BUC", "OCP", "OCP1", "OCP2", "'OCP2'", "_xlbgnm.OCP2", "'_xlbgnm.OCP2'" };
            foreach (var item in items)
                client.StartAdvise(item);
            var gol = Client("GOL", "COT");
            gol.Advise += (item, text) => { lock (advised) advised["GOL " + item] = text; };
            gol.StartAdvise("DDE3.OC");

            // A new trade with last 32 and seller broker 99, buyer broker still 8. The book line
            // lowers level 1's bid to 10,4 and level 2's to 10,3.
            StandIns.Server.Publish("C;DDE3;14/12/2026 13:00:01;32;30;32;29,5;30,5;121;45100;1420700;100;3200;8;99");
            StandIns.Server.Publish("MB;DDE3;1@10,4@100@1@10,6@200@2;2@10,3@100@1@10,7@200@2");

            // Names come back uppercased with quotes kept: "ult" as ULT and _xlbgnm.OCP2 as
            // _XLBGNM.OCP2. OCP, OCP1 and GOL's DDE3.OC all follow the level-1 bid.
            var expected = "ULT=" + 32.0 + " SEC=99 OCP=" + 10.4f + " OCP1=" + 10.4f + " GOL DDE3.OC=" + 10.4f +
                " OCP2=" + 10.3f + " 'OCP2'=" + 10.3f + " _XLBGNM.OCP2=" + 10.3f + " '_XLBGNM.OCP2'=" + 10.3f;
            // Sorts entries by where their key sits in expected, so the joined text matches only
            // when exactly these items with these values arrived. An extra key has index −1, sorts
            // first and makes the strings differ.
            Func<string> got = () => { lock (advised) return string.Join(" ", advised.OrderBy(a => expected.IndexOf(a.Key + "=")).Select(a => a.Key + "=" + a.Value)); };
            for (int i = 0; i < 100 && got() != expected; i++)
                Thread.Sleep(50);
            Assert.Equal(expected, got());
        }

        [Fact]
        public void SymbolFieldsFromTheSymbolList()
        {
            Formats(false);
            // TIT and ISI come from the symbol list, and a symbol missing from it answers its own
            // code as TIT.
            Answers("PETROBRAS PN", "TZ", "PETR4", "TIT");
            Answers("BRPETRACNPR6", "TZ", "PETR4", "ISI");
            Answers("UNKNOWN1", "TZ", "UNKNOWN1", "TIT");
            Answers("5", "TZ", "PETRL300", "BDE");
        }

        [Fact]
        public void SelicFromHistory()
        {
            // Yesterday is the newest history day. The file goes into the copied data folder
            // before the formats start, so the SELIC topic reads it.
            var day = DateTime.Today.AddDays(-1);
            File.WriteAllText(Path.Combine(StandIns.Data, "history", "SELIC.1440.json"),
                "[{\"Data\":\"" + day.AddDays(-1).ToString("yyyy-MM-dd") + "\",\"Fec\":15},{\"Data\":\"" + day.ToString("yyyy-MM-dd") + "\",\"Fec\":14.9}]");
            Formats(false);
            // ULT answers the newest close, 14.9, and DAT that day as a UTC DateTime.
            Answers(14.9m.ToString(), "TZ", "SELIC", "ULT");
            Answers(DateTime.SpecifyKind(day, DateTimeKind.Utc).ToString(), "TZ", "SELIC", "DAT");
        }

        [Fact]
        public void HistoricalVolatilityFromDailyHistory()
        {
            var today = DateTime.Today;
            // Three daily closes, 100, 115 and 121, ending today.
            File.WriteAllText(Path.Combine(StandIns.Data, "history", "VOL1.1440.json"),
                "[{\"Data\":\"" + today.AddDays(-2).ToString("yyyy-MM-dd") + "\",\"Fec\":100},{\"Data\":\"" + today.AddDays(-1).ToString("yyyy-MM-dd") + "\",\"Fec\":115}," +
                "{\"Data\":\"" + today.ToString("yyyy-MM-dd") + "\",\"Fec\":121}]");
            Formats(false);
            Client("TZ", "VOL1").Request("ULT");
            // The live line sets last 121, the same as today's close.
            StandIns.Server.Publish("C;VOL1;14/12/2026 13:00:00;121;100;121;100;110;3;300;33100;100;12100;8;27");
            Answers(121.0.ToString(), "TZ", "VOL1", "ULT");

            // 70.5649854605 equals the population standard deviation of the log returns
            // ln(115/100) ≈ 0.13976 and ln(121/115) ≈ 0.05086, about 0.044452, times √252 times
            // 100. It is compared to six decimals.
            Assert.Equal(70.5649854605, double.Parse(Client("TZ", "VOL1").Request("VH3")), 6);
            // With three closes, VH4 answers zero formatted to ten decimals.
            Assert.Equal(0.0.ToString("N10"), Client("TZ", "VOL1").Request("VH4"));
        }

        [Fact]
        public void TimerAnswersTheServersClock()
        {
            Formats(false);
            string answer = "";
            // Retries until TIMER answers, up to 60 tries 50 ms apart. The answer must parse as a
            // local time from five seconds before now to one second after.
            for (int i = 0; i < 60 && answer == ""; i++, Thread.Sleep(50))
                answer = Client("TZ", "TIMER").Request("HOR");
            Assert.InRange(DateTime.Parse(answer), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void UnknownTopicOrFieldAnswersEmptyAndLogsAnError()
        {
            Formats(true);
            // Counts error lines before and after the requests. An unknown field on TZ and an
            // unknown topic on APLIGRAF each answer empty and add exactly one line.
            int before = LoggedErrors();
            Assert.Equal("", Client("TZ", "PETR4").Request("XYZ"));
            Assert.Equal("", Client("APLIGRAF", "XYZ").Request("PETR4.ULT"));
            Assert.Equal(before + 2, LoggedErrors());
        }

        static int LoggedErrors()
        {
            // Reads today's yyyyMMdd.log, counting only lines that start with "Erro" and a tab.
            // FileShare.ReadWrite lets it open while the logger may still hold it for writing, and
            // a missing file counts as zero.
            var log = Path.Combine(LogProvider.FolderLog, DateTime.Today.ToString("yyyyMMdd") + ".log");
            if (!File.Exists(log))
                return 0;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split('\n').Count(l => l.StartsWith("Erro\t"));
        }
    }
}

namespace TelneRia.Tests
{
    /// <summary>
    /// Checks program pieces that need no DDE traffic.
    /// </summary>
    public class ProgramPartsTests
    {
        [Fact]
        public void StockInfoTableAndFormatting()
        {
            // Touching StandIns.Server runs its static constructor first, so the local server is
            // started and Marketdata points at it.
            Assert.NotNull(StandIns.Server);
            var table = StockInfoProvider.GetStockInfoDatatable();
            var row = table.Select("Symbol = 'VALE3'").Single();
            Assert.Equal(new object[] { "VALE3", "VALE ON", "ACAO", "BOVESPA" }, row.ItemArray);

            var converter = new FormattingConverter();
            // Zero decimals and DateTime.MinValue format to empty strings, and null gives empty.
            // Without a format, a string passes through unchanged.
            Assert.Equal("", converter.Convert(0.00m, null, "{0:N2}", null));
            Assert.Equal("", converter.Convert(DateTime.MinValue, null, "{0:d}", null));
            Assert.Equal(1.5.ToString("N2"), converter.Convert(1.5, null, "{0:N2}", null));
            Assert.Equal("PETR4", converter.Convert("PETR4", null, null, null));
            Assert.Equal("", converter.Convert(null, null, null, null));
        }

        [Fact]
        public void SettingsKeepThePasswordsUnreadableInTheRegistry()
        {
            // Set writes to the current user's registry key opened below.
            Configurations.Set(new Configurations { Login = "user", Pwd = "segredo", ProxyPwd = "proxy", Provider = "VELLANEX", ADVFN = true });
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\TelneRia", true))
            {
                // Pwd is stored as base64, but its decoded bytes must not contain the plain
                // password. Get still returns both passwords and the box.
                Assert.DoesNotContain("segredo", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)key.GetValue("Pwd"))));
                var saved = Configurations.Get();
                Assert.Equal(new object[] { "segredo", "proxy", true }, new object[] { saved.Pwd, saved.ProxyPwd, saved.ADVFN });

                // A password saved by an earlier version, in plain base64, is still read.
                key.SetValue("Pwd", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("antiga")));
            }
            // A value that is plain base64 of the password is read back as that text.
            Assert.Equal("antiga", Configurations.Get().Pwd);
        }

        [Fact]
        public void WindowsTimeZonesFromTheRegistry()
        {
            // A test zone under HKLM, which needs write access to that hive. Its Std name wraps
            // the machine's current standard name in extra words.
            const string path = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Time Zones\\Test Local Standard Time";
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("Display", "(UTC) Test Local");
                key.SetValue("Std", "Zone " + TimeZone.CurrentTimeZone.StandardName + " Std");
                key.SetValue("Dlt", "Zone Dlt");
            }
            try
            {
                var zone = Vellanex.Timezone.WindowsTimeZoneInfo.GetTimeZonesFromRegistry().Single(z => z.Key.Equals("Test Local Standard Time", StringComparison.OrdinalIgnoreCase));
                Assert.Equal("(UTC) Test Local", zone.ToString());
                Assert.Equal("Zone Dlt", zone.DaylightName);
                // The local key lookup must resolve to this test key, even though its Std text is
                // not equal to the current standard name.
                Assert.Equal(zone.Key, Vellanex.Timezone.WindowsTimeZoneInfo.GetLocalTimezoneKey());
            }
            finally
            {
                // Deleted in finally, so a failing assert still removes the test zone.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(path);
            }
        }
    }
}

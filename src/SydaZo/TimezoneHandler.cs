using System;
using System.Collections.Concurrent;
using NLog;

namespace SydaZo
{
    /// <summary>
    /// Converts the feed's UTC times into the Windows time zone named by CurrentZone.
    /// </summary>
    public static class TimezoneHandler
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        static ConcurrentDictionary<string, TimeZoneInfo> Zones = new ConcurrentDictionary<string, TimeZoneInfo>();

        /// <summary>
        /// Where the configured server publishes its zone definitions.
        /// </summary>
        public static string TimezoneURI { get { return Marketdata.Server + "/timezones"; } }

        /// <summary>
        /// A Windows time zone key, e.g. "E. South America Standard Time".
        /// </summary>
        public static string CurrentZone { get; set; }

        /// <summary>
        /// Loads the definitions published at uri, one TimeZoneInfo serialized string a line. A
        /// failure is logged and leaves the zones loaded before.
        /// </summary>
        public static void Setup(string uri)
        {
            try
            {
                using (var wc = WCHelper.Get())
                {
                    foreach (var line in wc.DownloadString(uri).Split('\n'))
                    {
                        if (line.Trim() == "")
                            continue;
                        var zone = TimeZoneInfo.FromSerializedString(line.Trim());
                        Zones[zone.Id] = zone;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Setup");
            }
        }

        /// <summary>
        /// A loaded definition first, else the system's zone of that id, else the machine's zone.
        /// </summary>
        public static DateTime FromUtc(DateTime utc)
        {
            TimeZoneInfo zone = TimeZoneInfo.Local;
            if (!string.IsNullOrEmpty(CurrentZone) && !Zones.TryGetValue(CurrentZone, out zone))
            {
                try
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById(CurrentZone);
                }
                catch
                {
                    zone = TimeZoneInfo.Local;
                }
            }
            return TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
        }
    }
}

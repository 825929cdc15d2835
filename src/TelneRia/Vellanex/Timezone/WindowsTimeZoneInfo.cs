/*
 * Reads the time zones listed in the Windows registry and finds the one whose standard name
 * matches the machine's current zone. GetTimeZonesFromRegistry builds one instance per subkey.
 * Both lookup methods re-read the registry on every call and return the first match in subkey
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;

namespace Vellanex.Timezone
{
    public class WindowsTimeZoneInfo
    {
        string m_displayName;
        string m_standardName;
        string m_daylightName;
        string m_Key;

        /// <summary>
        /// Private, so instances come only from the registry scan.
        /// </summary>
        WindowsTimeZoneInfo()
        { }

        /// <summary>
        /// Returns the display name so lists of zones show it directly.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }
        public string Key
        {
            get
            {
                return m_Key;
            }
        }

        public string StandardName
        {
            get
            {
                return m_standardName;
            }
        }
        public string DaylightName
        {
            get
            {
                return m_daylightName;
            }
        }

        public static WindowsTimeZoneInfo[] GetTimeZonesFromRegistry()
        {
            List<WindowsTimeZoneInfo> TimeZones = new List<WindowsTimeZoneInfo>();
            var subKeyPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Time Zones";

            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKeyPath))
            {
                // Each subkey name becomes Key; its Display, Dlt and Std values fill the display,
                // daylight and standard names, which stay null when a value is absent.
                var subKeyNames = localKey.GetSubKeyNames();
                foreach (var Key in subKeyNames)
                {
                    using (RegistryKey tzKey = localKey.OpenSubKey(Key))
                    {
                        WindowsTimeZoneInfo tz = new WindowsTimeZoneInfo();
                        tz.m_displayName = (string)tzKey.GetValue("Display");
                        tz.m_daylightName = (string)tzKey.GetValue("Dlt");
                        tz.m_standardName = (string)tzKey.GetValue("Std");
                        tz.m_Key = Key;
                        TimeZones.Add(tz);
                    }
                }
            }

            return TimeZones.ToArray();
        }
        
        public static string GetLocalTimezoneKey()
        {
            String LocalKey = TimeZone.CurrentTimeZone.StandardName;
            foreach (var tz in WindowsTimeZoneInfo.GetTimeZonesFromRegistry())
                if (tz.StandardName.Contains(LocalKey))
                    return tz.Key;
            // Empty string when no zone matches.
            return "";
        }

        public static String GetLocaltimezoneDisplay()
        {
            String LocalKey = TimeZone.CurrentTimeZone.StandardName;
            foreach (var tz in WindowsTimeZoneInfo.GetTimeZonesFromRegistry())
                if (tz.StandardName.Contains(LocalKey))
                    return tz.DisplayName;
            return "";
        }
    
    }
}

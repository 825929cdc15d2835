/*
 * Maps a broker id to its nickname, loading the id-to-broker table from market data on first use.
 * The static Brokers property fills _Brokers through RetrieveBrokers whenever the table is null or
 * empty. Convert then looks the value's text up in that table and falls back to the raw text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Vellanex.DDEServer
{
    public class BrokerNickNameConverter
    {
        public class Broker
        {
            public String Name;
            public String NickName;
            public String Market;

            public override String ToString()
            {
                return NickName;
            }
        }

        public static ConcurrentDictionary<String, Broker> _Brokers;
        public static ConcurrentDictionary<String, Broker> Brokers
        {
            get
            {
                // An empty table counts as not loaded, so a retrieval that failed or returned
                // nothing is tried again on the next access.
                if (_Brokers == null || _Brokers.Count == 0)
                {
                    _Brokers = new ConcurrentDictionary<string, Broker>();
                    RetrieveBrokers(_Brokers);
                }
                return _Brokers;
            }
        }

        private static void RetrieveBrokers(ConcurrentDictionary<String, Broker> Brokers)
        {
            try
            {
                var items = SydaZo.Marketdata.GetBrokers();
                // TryAdd keeps the first broker for a repeated id; any exception is swallowed,
                // leaving the table as filled so far.
                foreach (var item in items)
                    Brokers.TryAdd(item.id, new Broker() { Name = item.name, Market = item.market, NickName = item.nickname });
            }
            catch { }
        }

        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            if (value != null)
            {
                if (Brokers != null)
                {
                    if (Brokers.ContainsKey(value.ToString()))
                        return Brokers[value.ToString()].NickName;
                }
            }
            else return "";

            // Unknown ids come back as their own text, except text made only of zeros and spaces:
            // "123" stays "123" while "000" becomes empty.
            if (value.ToString().Replace("0", "").Trim() != "")
                return value.ToString();
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

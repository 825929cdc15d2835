using System;
using System.Globalization;
using NLog;

namespace SydaZo
{
    /// <summary>
    /// One tick of a symbol. The server's clock tick comes as a Trade whose Stock is "." and whose
    /// Type is TimeStamp.
    /// </summary>
    public class Trade
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        public string Stock { get; set; }
        /// <summary>
        /// Time of the tick in TimezoneHandler.CurrentZone.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public TickType Type { get; set; }
        public double Last { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double PreviousClose { get; set; }
        public long OrderNumber { get; set; }
        public long TotalVolume { get; set; }
        public double TotalFinancialVolume { get; set; }
        public long TradeVolume { get; set; }
        public double TradeFinancialVolume { get; set; }
        public string BuyerBroker { get; set; }
        public string SellerBroker { get; set; }

        /// <summary>
        /// Parses a tick line: code;symbol;UTC time;last;open;high;low;previous close;trades;
        /// total volume;total financial volume;trade volume;trade financial volume;buyer;seller.
        /// The codes are those of TickType (C, CH, D, DH) and TS for the clock, which carries only
        /// the symbol "." and the time. Other codes, or a line that fails to parse, give null.
        /// </summary>
        internal static Trade ParseTrade(string line)
        {
            CultureInfo pt_br = new CultureInfo("pt-BR");
            var x = line.Split(';');
            TickType type;
            switch (x[0])
            {
                case "C": type = TickType.FullTick; break;
                case "CH": type = TickType.HistoryTick; break;
                case "D": type = TickType.DelayTick; break;
                case "DH": type = TickType.HistoryDelay; break;
                case "TS": type = TickType.TimeStamp; break;
                default: return null;
            }
            try
            {
                var trade = new Trade { Type = type, Stock = x[1] };
                trade.Timestamp = TimezoneHandler.FromUtc(DateTime.SpecifyKind(DateTime.Parse(x[2], pt_br), DateTimeKind.Utc));
                if (x.Length > 14)
                {
                    trade.Last = Convert.ToDouble(x[3], pt_br);
                    trade.Open = Convert.ToDouble(x[4], pt_br);
                    trade.High = Convert.ToDouble(x[5], pt_br);
                    trade.Low = Convert.ToDouble(x[6], pt_br);
                    trade.PreviousClose = Convert.ToDouble(x[7], pt_br);
                    trade.OrderNumber = Convert.ToInt64(x[8], pt_br);
                    trade.TotalVolume = Convert.ToInt64(x[9], pt_br);
                    trade.TotalFinancialVolume = Convert.ToDouble(x[10], pt_br);
                    trade.TradeVolume = Convert.ToInt64(x[11], pt_br);
                    trade.TradeFinancialVolume = Convert.ToDouble(x[12], pt_br);
                    trade.BuyerBroker = x[13];
                    trade.SellerBroker = x[14];
                }
                return trade;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ParseTrade");
            }
            return null;
        }
    }
}

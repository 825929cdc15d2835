using System;

namespace SydaZo
{
    /// <summary>
    /// One history row: a bar of a period, or a single tick when the row carries a price.
    /// </summary>
    public class Bar
    {
        public string Stock { get; set; }
        public DateTime Date { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
        public long Volume { get; set; }
        public decimal FinVolume { get; set; }
        public long Trades { get; set; }
        public decimal Ajuste { get; set; }
        public long OpenInt { get; set; }
        public decimal VWAP { get; set; }
        public string Status { get; set; }
        public string BuyerBroker { get; set; }
        public string SellerBroker { get; set; }
    }
}

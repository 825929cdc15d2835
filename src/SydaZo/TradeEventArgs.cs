using System;

namespace SydaZo
{
    /// <summary>
    /// ARgumento do Evento OnTrade
    /// </summary>
    public class TradeEventArgs : EventArgs
    {
        /// <summary>
        /// Objeto Trade
        /// </summary>
        public Trade TradeObject { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="tradeObject"></param>
        public TradeEventArgs(Trade tradeObject)
        {
            // Stored as given, with no null check, so handlers should expect the Trade reference
            // exactly as raised.
            TradeObject = tradeObject;
        }
    }


}

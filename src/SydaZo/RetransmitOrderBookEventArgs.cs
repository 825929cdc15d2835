/*
 * Event payload wrapping a RetransmitOrderBook object; the constructor assigns it to
 * RetransmitOrderBookObject, where handlers read it.
 */
using System;

namespace SydaZo
{
    public class RetransmitOrderBookEventArgs : EventArgs
    {
        public RetransmitOrderBook RetransmitOrderBookObject { get; set; }
        public RetransmitOrderBookEventArgs(RetransmitOrderBook retransmitOrderBookObject) : base()
        {
            this.RetransmitOrderBookObject = retransmitOrderBookObject;
        }
    }
}

/*
 * Event payload wrapping one ReferentialPrice object, which the constructor stores in
 * ReferentialPriceObject for handlers to read.
 */
using System;

namespace SydaZo
{
    public class ReferentialPriceEventArgs : EventArgs
    {
        public ReferentialPrice ReferentialPriceObject { get; set; }
        public ReferentialPriceEventArgs(ReferentialPrice referentialPriceObject) : base()
        {
            ReferentialPriceObject = referentialPriceObject;
        }
    }
}

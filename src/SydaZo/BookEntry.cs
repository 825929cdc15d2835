/*
 * Holds a single resting order as Book parses and updates it, with direction 'A' for bids and 'V'
 * for asks. The broker and message id strings start empty rather than null. The timestamp pair is
 * filled only when the source message carries it.
 */
using System;

namespace SydaZo
{
    public class BookEntry
    {
        public char DirectionOfOffer { set; get; }

        public long QuantityShown { get; set; }

        public decimal OfferPrice { get; set; }

        private string brokerIdentification = string.Empty;
        public string BrokerIdentification
        {
            get { return brokerIdentification; }
            set { brokerIdentification = value; }
        }

        public DateTime OfferDate { get; set; }

        public decimal TheoreticalOpeningPrice { get; set; }

        public char TypeOfPriceRegistered { get; set; }

        private string messageId = string.Empty;

        public string MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        public DateTime OrderTimestamp { get; set; }
        public int OrderTimestampSeq { get; set; }
    }
}

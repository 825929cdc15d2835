/*
 * Holds one price level of a book side: the side, the total shown quantity, the number of orders
 * at that price, and the price.
 */
namespace SydaZo
{
    public class AggregatedBookEntry
    {
        public char DirectionOfOffer { set; get; }

        public long QuantityShown { get; set; }
        public long Quantityoffers { get; set; }

        public decimal OfferPrice { get; set; }
    }
}

/*
 * Keeps a per-symbol order book: the individual entries of each side (bids 'A', asks 'V') in queue
 * order, plus per-side price levels and the largest level quantity among the first 16 levels.
 * ParseCompleteBook builds a snapshot from a semicolon-separated message, aggregates it, and
 * copies it into the shared instance from the static registry. Incremental updates, cancellations
 * and retransmission markers then edit entries by 1-based position and keep the levels in step,
 * each under a lock on the Stock string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;

namespace SydaZo
{
    public class Book
    {
        private string stock = string.Empty;

        /// <summary>
        /// Process-wide registry keyed by symbol; GetBookFor adds an empty book on first use.
        /// </summary>
        public static ConcurrentDictionary<string, Book> Books = new ConcurrentDictionary<string, Book>();

        public List<BookEntry> _Bids = new List<BookEntry>();

        public List<BookEntry> _Asks = new List<BookEntry>();

        /// <summary>
        /// Price levels in book order, so that index 0 is the best level: incremental inserts keep
        /// bids descending and asks ascending.
        /// </summary>
        public List<AggregatedBookEntry> AggBids = new List<AggregatedBookEntry>();
        public List<AggregatedBookEntry> AggAsks = new List<AggregatedBookEntry>();

        /// <summary>
        /// Largest QuantityShown within the first 16 levels of each side. It is fully recomputed on
        /// snapshots and cancellations, but only ever raised by inserts.
        /// </summary>
        public long MaxQttForBidAgg;
        public long MaxQttForAskAgg;

        public Book(string Stock)
        {
            this.Stock = Stock;
        }

        public Book()
        {

        }

        /// <summary>
        /// Copies the snapshot into this instance. The lists are new, but the BookEntry and
        /// AggregatedBookEntry objects in them are shared with the source book.
        /// </summary>
        public void Load(Book book)
        {
            stock = book.Stock;
            _Asks = book.Asks.ToList();
            _Bids = book.Bids.ToList();

            AggAsks = book.AggAsks.ToList();
            AggBids = book.AggBids.ToList();
            EnteredInMarketLag = book.EnteredInMarketLag;
            Retransmiting = book.Retransmiting;
            MaxQttForAskAgg = book.MaxQttForAskAgg;
            MaxQttForBidAgg = book.MaxQttForBidAgg;
        }

        public virtual string Stock
        {
            get { return stock; }
            set { stock = value; }
        }

        public bool EnteredInMarketLag { get; set; }

        public bool Retransmiting { get; protected set; }

        public List<BookEntry> Entries
        {
            // BookEntry does not override equality, so Union removes only identical references;
            // the result lists bids before asks.
            get { return Bids.Union(Asks).ToList(); }
            set
            {
                // Entries whose direction is neither 'A' nor 'V' are dropped.
                Bids = value.Where(x => x.DirectionOfOffer.Equals('A')).ToList();
                Asks = value.Where(x => x.DirectionOfOffer.Equals('V')).ToList();
            }
        }

        /// <summary>
        /// Returns the length of the longer side; for example, 3 bids and 5 asks give 5.
        /// </summary>
        public int GetCount()
        {
            int count = 0;

            if (count < Bids.Count)
                count = Bids.Count;

            if (count < Asks.Count)
                count = Asks.Count;

            return count;
        }

        public virtual List<BookEntry> Bids {
            get { return _Bids; }
            set { _Bids = value; }
        }

        public virtual List<BookEntry> Asks
        {
            get { return _Asks; }
            set { _Asks = value; }
        }

        /// <summary>
        /// Same as GetCount, applied to the aggregated levels.
        /// </summary>
        public int GetAggCount()
        {
            int count = 0;

            if (count < AggBids.Count)
                count = AggBids.Count;

            if (count < AggAsks.Count)
                count = AggAsks.Count;

            return count;
        }

 
        public static Book ParseCompleteBook(string book)
        {
            // Numbers and dates are parsed with pt-BR conventions, so "10,50" reads as 10.50.
            CultureInfo ci = new CultureInfo("pt-BR", false);

            Book b = null;

            // CP, HP, CB and HB prefixes are all handled alike; any other prefix returns null.
            if (book.StartsWith("CP") || book.StartsWith("HP"))
            {
                b = new Book();

            }
            else if (book.StartsWith("CB") || book.StartsWith("HB"))
            {
                b = new Book();
            }
            else
            {
                return null;
            }
           
            // Drops the two-letter prefix and the character after it, expected to be a separator.
            book = book.Remove(0, 3);
            
            // fields[0] is the symbol. Each later field is either a side marker ('V' or 'A') that
            // applies to the entries after it, or one '@'-separated entry.
            string[] fields = book.Split(';');

            b.Stock = fields[0].Trim();

            string Dir = "";
            for (int j = 1; j < fields.Length; j++)
            {
                #region PopulateBookEntry
                if (fields[j].Trim() == "V" || fields[j].Trim() == "A") //VENDA || COMPRA
                {
                    Dir = fields[j].Trim();
                    continue;
                }

                // Entry layout: broker, quantity, price, an unread value at index 3, date,
                // theoretical opening price, then optionally the price type, the message id and,
                // with 10 or more values, the order timestamp and its sequence. Fields with fewer
                // than 6 values are skipped.
                string[] bookEntryString = fields[j].Split('@');

                if (bookEntryString.Length >= 6)
                {
                    BookEntry bookEntry = new BookEntry();

                    bookEntry.BrokerIdentification = bookEntryString[0];
                    // Any marker other than "V", including the case of no marker yet, files the
                    // entry as a bid.
                    bookEntry.DirectionOfOffer = Dir == "V" ? 'V' : 'A';
                    bookEntry.QuantityShown = Convert.ToInt64(bookEntryString[1], ci);
                    bookEntry.OfferPrice = Convert.ToDecimal(bookEntryString[2], ci);
                    bookEntry.OfferDate = Convert.ToDateTime(bookEntryString[4], ci);
                    bookEntry.TheoreticalOpeningPrice = Convert.ToDecimal(bookEntryString[5], ci);
                    if (bookEntryString.Length >= 7)
                        bookEntry.TypeOfPriceRegistered = bookEntryString[6].Length > 0 ? bookEntryString[6][0] : ' ';
                    if (bookEntryString.Length >= 8)
                        bookEntry.MessageId = bookEntryString[7];
                    if (bookEntryString.Length >= 10)
                    {
                        bookEntry.OrderTimestamp = Convert.ToDateTime(bookEntryString[8], ci);
                        bookEntry.OrderTimestampSeq = Convert.ToInt32(bookEntryString[9], ci);
                    }

                    if (bookEntry.DirectionOfOffer == 'A')
                    {
                        b.Bids.Add(bookEntry);
                    }
                    else
                    {
                        b.Asks.Add(bookEntry);
                    }
                }

                #endregion
            }

            // The levels are built on the temporary book, then everything is copied into the
            // registry instance, so existing references to it see the new snapshot.
            InitializeAggregatedBook(b);

            Book NewBook = GetBookFor(b.stock);
            NewBook.Load(b);

            return NewBook;
        }

        /// <summary>
        /// Groups runs of adjacent entries with equal price into levels, in list order; equal
        /// prices that are not adjacent form separate levels. Example: asks at 10, 10, 11 with
        /// quantities 100, 200, 50 give the levels (10, 2 offers, 300) and (11, 1 offer, 50).
        /// </summary>
        private static void InitializeAggregatedBook(Book b)
        {
            b.AggBids.Clear();
            b.AggAsks.Clear();

            // decimal.MinValue marks that no level is open yet, so the first entry only opens a
            // level.
            decimal Preco = decimal.MinValue;
            long quantity = 0;
            int Nofertas = 0;
            for (int j = 0; j < b.Asks.Count; j++)
            {
                if (b.Asks[j].OfferPrice != Preco)
                {
                    if (Preco != decimal.MinValue)
                    {
                        b.AggAsks.Add(new AggregatedBookEntry() { DirectionOfOffer = 'V', OfferPrice = Preco, Quantityoffers = Nofertas, QuantityShown = quantity });
                    }

                    Preco = b.Asks[j].OfferPrice;
                    Nofertas = 0;
                    quantity = 0;
                }
                Nofertas++;
                quantity += b.Asks[j].QuantityShown;

                if (quantity < 0)
                {
                    Console.WriteLine(" A");
                }
            }
            // Flushes the last open level, which is kept only when its total is positive.
            if (quantity > 0)
            {
                b.AggAsks.Add(new AggregatedBookEntry() { DirectionOfOffer = 'V', OfferPrice = Preco, Quantityoffers = Nofertas, QuantityShown = quantity });
            }

            Preco = decimal.MinValue;
            quantity = 0;
            Nofertas = 0;
            for (int j = 0; j < b.Bids.Count; j++)
            {
                if (b.Bids[j].OfferPrice != Preco)
                {
                    if (Preco != decimal.MinValue)
                    {
                        b.AggBids.Add(new AggregatedBookEntry() { DirectionOfOffer = 'A', OfferPrice = Preco, Quantityoffers = Nofertas, QuantityShown = quantity });
                    }

                    Preco = b.Bids[j].OfferPrice;
                    Nofertas = 0;
                    quantity = 0;
                }
                Nofertas++;
                quantity += b.Bids[j].QuantityShown;
            }
            if (quantity > 0)
            {
                b.AggBids.Add(new AggregatedBookEntry() { DirectionOfOffer = 'A', OfferPrice = Preco, Quantityoffers = Nofertas, QuantityShown = quantity });
            }

            // Maximum over at most the first 16 levels. Max throws on an empty sequence, hence the
            // count check.
            if (b.AggBids.Count > 0)
                b.MaxQttForBidAgg = b.AggBids.Take(16).Max(q => q.QuantityShown);
            else
                b.MaxQttForBidAgg = 0;

            if (b.AggAsks.Count > 0)
                b.MaxQttForAskAgg = b.AggAsks.Take(16).Max(r => r.QuantityShown);
            else
                b.MaxQttForAskAgg = 0;
        }

        /// <summary>
        /// Applies one incremental update to the side chosen by DirectionOfOffer ('A' for bids,
        /// anything else for asks). The entry is addressed by the 1-based SequentialNumberOfOffer.
        /// Returns the 0-based index, or -1 when an insert position lies beyond the end.
        /// </summary>
        public virtual int ProcessUpdateOrderSend(UpdateOrderBook UpdateOrderBook)
        {
            lock (Stock)
            {
                List<BookEntry> DirOrder = null;

                if (UpdateOrderBook.DirectionOfOffer.Equals('A'))
                    DirOrder = Bids;
                else
                    DirOrder = Asks;

                bool Modific = false;

                // A modify first takes the old entry out of its level at the old price and
                // quantity, overwrites it, then adds it back at the new values. A modify position
                // past the end becomes an insert instead.
                if (UpdateOrderBook.ActionType == 'M')
                {
                    if (DirOrder.Count > UpdateOrderBook.SequentialNumberOfOffer - 1)
                    {
                        BookEntry bookEntry = DirOrder[UpdateOrderBook.SequentialNumberOfOffer - 1];

                        ProcessCancellationsInOrderBookForAggregated(bookEntry);

                        bookEntry.BrokerIdentification = UpdateOrderBook.BrokerIdentification;
                        bookEntry.MessageId = UpdateOrderBook.MessageId;
                        bookEntry.OfferDate = UpdateOrderBook.OfferDate;
                        bookEntry.OfferPrice = UpdateOrderBook.RegisteredOfferPrice;
                        bookEntry.QuantityShown = UpdateOrderBook.QuantityShown;
                        bookEntry.TheoreticalOpeningPrice = UpdateOrderBook.TheoreticalOpeningPrice;
                        bookEntry.TypeOfPriceRegistered = UpdateOrderBook.TypeOfPriceRegistered;
                        bookEntry.OrderTimestamp = UpdateOrderBook.OrderTimestamp;
                        bookEntry.OrderTimestampSeq = UpdateOrderBook.OrderTimestampSeq;

                        ProcessUpdateOrderSendForAggregate(UpdateOrderBook);

                    }
                    else
                        Modific = true;
                }

                // 'A' and 'R' insert a new entry; for example, position 1 inserts at index 0 and
                // pushes the others back.
                if ((UpdateOrderBook.ActionType == 'A' || UpdateOrderBook.ActionType == 'R') | Modific)
                {
                    BookEntry NewBookEntry = new BookEntry
                    {
                        BrokerIdentification = UpdateOrderBook.BrokerIdentification,
                        DirectionOfOffer = UpdateOrderBook.DirectionOfOffer,
                        OfferDate = UpdateOrderBook.OfferDate,
                        MessageId = UpdateOrderBook.MessageId,
                        OfferPrice = UpdateOrderBook.RegisteredOfferPrice,
                        QuantityShown = UpdateOrderBook.QuantityShown,
                        TheoreticalOpeningPrice = UpdateOrderBook.TheoreticalOpeningPrice,
                        TypeOfPriceRegistered = UpdateOrderBook.TypeOfPriceRegistered,
                        OrderTimestamp = UpdateOrderBook.OrderTimestamp,
                        OrderTimestampSeq = UpdateOrderBook.OrderTimestampSeq
                    };

                    // Inserting at index Count, which appends, is allowed. Only a gap beyond it
                    // returns -1, and it does so before the levels are touched.
                    if (UpdateOrderBook.SequentialNumberOfOffer - 1 > DirOrder.Count)
                    {
                        return -1;
                    }

                    ProcessUpdateOrderSendForAggregate(UpdateOrderBook);

                    DirOrder.Insert(UpdateOrderBook.SequentialNumberOfOffer - 1, NewBookEntry);
                }

                // Other action types leave the book unchanged but still return the index.
                return UpdateOrderBook.SequentialNumberOfOffer - 1;
            }
        }

        /// <summary>
        /// Adds one order to its side's levels. Bids look for the first level with a lower price
        /// and asks for the first with a higher price; an equal price joins that level, otherwise a
        /// one-order level is inserted there or appended at the end. The 16-level maximum is only
        /// ever raised here.
        /// </summary>
        private void ProcessUpdateOrderSendForAggregate(UpdateOrderBook updateOrderBook)
        {
            var Aggregated = AggAsks;
            if (updateOrderBook.DirectionOfOffer == 'A')
                Aggregated = AggBids;

            decimal Price = updateOrderBook.RegisteredOfferPrice;

            if (Aggregated.Count == 0)
            {
                var agg = new AggregatedBookEntry
                {
                    DirectionOfOffer = updateOrderBook.DirectionOfOffer,
                    OfferPrice = Price,
                    Quantityoffers = 1,
                    QuantityShown = updateOrderBook.QuantityShown
                };
                Aggregated.Add(agg);

                // Reference comparison decides which side's maximum to update.
                if (Aggregated == AggBids)
                    MaxQttForBidAgg = agg.QuantityShown;
                else
                    MaxQttForAskAgg = agg.QuantityShown;
            }
            else
            {
                for (int i = 0; i < Aggregated.Count; i++)
                {
                    if (Price > Aggregated[i].OfferPrice && Aggregated == AggBids)
                    {
                        var agg = new AggregatedBookEntry
                        {
                            DirectionOfOffer = 'A',
                            OfferPrice = Price,
                            Quantityoffers = 1,
                            QuantityShown = updateOrderBook.QuantityShown
                        };

                        Aggregated.Insert(i, agg);

                        if (i < 16 && MaxQttForBidAgg < agg.QuantityShown)
                            MaxQttForBidAgg = agg.QuantityShown;

                        return;
                    }
                    else if (Price == Aggregated[i].OfferPrice && Aggregated == AggBids)
                    {
                        Aggregated[i].Quantityoffers += 1;
                        Aggregated[i].QuantityShown += updateOrderBook.QuantityShown;

                        if (i < 16 && MaxQttForBidAgg < Aggregated[i].QuantityShown)
                            MaxQttForBidAgg = Aggregated[i].QuantityShown;

                        return;
                    }
                    else if (Price < Aggregated[i].OfferPrice && Aggregated == AggAsks)
                    {
                        var agg = new AggregatedBookEntry
                        {
                            DirectionOfOffer = 'V',
                            OfferPrice = Price,
                            Quantityoffers = 1,
                            QuantityShown = updateOrderBook.QuantityShown
                        };

                        Aggregated.Insert(i, agg);

                        if (i < 16 && MaxQttForAskAgg < agg.QuantityShown)
                            MaxQttForAskAgg = agg.QuantityShown;

                        return;
                    }
                    else if (Price == Aggregated[i].OfferPrice && Aggregated == AggAsks)
                    {
                        Aggregated[i].Quantityoffers += 1;
                        Aggregated[i].QuantityShown += updateOrderBook.QuantityShown;

                        if (i < 16 && MaxQttForAskAgg < Aggregated[i].QuantityShown)
                            MaxQttForAskAgg = Aggregated[i].QuantityShown;

                        return;
                    }
                }

                var last = new AggregatedBookEntry
                {
                    DirectionOfOffer = updateOrderBook.DirectionOfOffer,
                    OfferPrice = Price,
                    Quantityoffers = 1,
                    QuantityShown = updateOrderBook.QuantityShown
                };
                Aggregated.Add(last);

                // An appended level counts toward the maximum only if it lands within the first
                // 16, for example as the 16th level but not the 17th.
                if (Aggregated.Count <= 16)
                {
                    if (Aggregated == AggBids && MaxQttForBidAgg < last.QuantityShown)
                        MaxQttForBidAgg = last.QuantityShown;
                    if (Aggregated == AggAsks && MaxQttForAskAgg < last.QuantityShown)
                        MaxQttForAskAgg = last.QuantityShown;
                }
            }
        }

        /// <summary>
        /// Removes entries by type. '1' deletes the entry at the 1-based position, '2' deletes that
        /// many entries from the front, and '3' empties the side and its levels. Returns the
        /// 0-based position, or -1 when a type '1' position lies past the end.
        /// </summary>
        public virtual int ProcessCancellationsInOrderBook(CancellationsInOrderBook cancellationsInOrderBookRT)
        {
            lock (Stock)
            {
                List<BookEntry> DirOrder = null;

                if (cancellationsInOrderBookRT.DirectionOfOffer.Equals('A'))
                    DirOrder = Bids;
                else
                    DirOrder = Asks;

                int index = cancellationsInOrderBookRT.SequentialNumberOfOffer - 1;
                // When the position exists, the current price of the addressed entry is written
                // onto the incoming message object.
                if (index < DirOrder.Count)
                {
                    BookEntry Old = DirOrder[index];
                    cancellationsInOrderBookRT.OfferPrice = Old.OfferPrice;
                }

                if (cancellationsInOrderBookRT.IndicationOfTypeOfCancellation == '1')
                {
                    if (cancellationsInOrderBookRT.SequentialNumberOfOffer > DirOrder.Count)
                    {
                        return -1;
                    }

                    ProcessCancellationsInOrderBookForAggregated(DirOrder[cancellationsInOrderBookRT.SequentialNumberOfOffer - 1]);

                    DirOrder.RemoveAt(cancellationsInOrderBookRT.SequentialNumberOfOffer - 1);
                }
                else if (cancellationsInOrderBookRT.IndicationOfTypeOfCancellation == '2')
                {
                    // Each removal shifts the list, so index 0 is always the next entry; for
                    // example, a count of 3 removes the first three.
                    for (int i = 0; i < cancellationsInOrderBookRT.SequentialNumberOfOffer; i++)
                    {
                        ProcessCancellationsInOrderBookForAggregated(DirOrder[0]);
                        DirOrder.RemoveAt(0);
                    }
                }
                else if (cancellationsInOrderBookRT.IndicationOfTypeOfCancellation == '3')
                {
                    // The levels and the maximum are cleared directly rather than level by level.
                    DirOrder.Clear();
                    if (cancellationsInOrderBookRT.DirectionOfOffer.Equals('A'))
                    {
                        AggBids.Clear();
                        MaxQttForBidAgg = 0;
                    }
                    else
                    {
                        AggAsks.Clear();
                        MaxQttForAskAgg = 0;
                    }
                }

                return index;
            }
        }

        /// <summary>
        /// Subtracts one entry from the first level with its price and drops the level once its
        /// order count reaches zero. It then recomputes that side's maximum over the first 16
        /// levels. If no level has the price, nothing changes.
        /// </summary>
        private void ProcessCancellationsInOrderBookForAggregated(BookEntry bookEntry)
        {
            var Aggregated = AggAsks;
            if (bookEntry.DirectionOfOffer == 'A')
                Aggregated = AggBids;

            decimal Price = bookEntry.OfferPrice;

            for (int i = 0; i < Aggregated.Count; i++)
            {
                if (Aggregated[i].OfferPrice == Price)
                {
                    Aggregated[i].Quantityoffers -= 1;
                    Aggregated[i].QuantityShown -= bookEntry.QuantityShown;
                    if (Aggregated[i].Quantityoffers == 0)
                        Aggregated.RemoveAt(i);

                    if (Aggregated == AggBids)
                        MaxQttForBidAgg = AggBids.Count > 0 ? AggBids.Take(16).Max(b => b.QuantityShown) : 0;
                    if (Aggregated == AggAsks)
                        MaxQttForAskAgg = AggAsks.Count > 0 ? AggAsks.Take(16).Max(b => b.QuantityShown) : 0;

                    break;
                }
            }
        }

        /// <summary>
        /// 'D' starts a retransmission by emptying both sides, their aggregates and maxima. 'F'
        /// ends it. Any other indicator is ignored.
        /// </summary>
        public virtual void ProcessRetransmitOrderBook(RetransmitOrderBook retransmitOrderBookRT)
        {
            lock (Stock)
            {
                if (retransmitOrderBookRT.Indicator == 'D') // If it's beginning of retransmit, clear books and wait.
                {
                    // Within this class the flag is only set, never checked, so updates between
                    // 'D' and 'F' are still applied.
                    Retransmiting = true;
                    Asks.Clear();
                    Bids.Clear();
                    AggAsks.Clear();
                    AggBids.Clear();
                    MaxQttForAskAgg = 0;
                    MaxQttForBidAgg = 0;
                }
                else if (retransmitOrderBookRT.Indicator == 'F')
                {
                    Retransmiting = false;
                }
            }
        }

        /// <summary>
        /// Returns the shared book for a symbol, creating an empty one on first request. Under
        /// concurrent calls the factory may run more than once, but only one instance is stored and
        /// returned.
        /// </summary>
        public static Book GetBookFor(string symbol)
        {
            return Books.GetOrAdd(symbol, (b) => new Book(b));
        }
    }
}

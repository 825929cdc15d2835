/*
 * Parses semicolon-separated order-book lines for cancellations, order updates and retransmit
 * requests into objects, and hands each one to the instrument's book returned by Book.GetBookFor.
 * Full messages (tags BC and BU) set every field. Compact ones (D2 and U2) fill only their
 * non-blank fields, on top of a copy of the last message stored for that instrument. The static
 * Lasts dictionaries hold that state, one per message class, keyed by the trimmed instrument. A
 * compact line for an instrument with no earlier entry is dropped with null, so a full message for
 * it must come first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using NLog;

namespace SydaZo
{
    /// <summary>
    /// One parsed cancellation of an offer in the book, one instance per message. A space in the
    /// char fields means no value was read.
    /// </summary>
    public class CancellationsInOrderBook
    {
        /// <summary>
        /// Shared logger; both cancellation parsers report their exceptions through it and then
        /// return null.
        /// </summary>
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        public string Stock;
        public char DirectionOfOffer = ' ';
        public char IndicationOfTypeOfCancellation = ' ';
        /// <summary>
        /// Código do participante (Corretora), Máximo (15) quinze caracteres
        /// </summary>
        public string BrokerIdentification;
        /// <summary>
        /// Data da Inclusão da Oferta, AAAAMMDD
        /// </summary>
        public DateTime OfferDate;
        /// <summary>
        /// Número Sequencial da Oferta Incluída
        /// </summary>
        public int SequentialNumberOfOffer; 
        /// <summary>
        /// Preço da Oferta Cancelada
        /// </summary>
        public decimal OfferPrice;
        public string MessageId = string.Empty;

        /// <summary>
        /// Last cancellation parsed for each trimmed instrument, from either parser.
        /// ParseCancellationsInOrderBookD2 needs an entry here and uses a copy of it as the base
        /// for the next message.
        /// </summary>
        public static ConcurrentDictionary<string, CancellationsInOrderBook> Lasts = new ConcurrentDictionary<string, CancellationsInOrderBook>();

        /// <summary>
        /// Copies field by field into a new object, so a compact message can change fields without
        /// altering the instance held in Lasts or already given to the book.
        /// </summary>
        public CancellationsInOrderBook Clone()
        {
            return new CancellationsInOrderBook
            {
                Stock = Stock,
                BrokerIdentification = BrokerIdentification,
                OfferDate = OfferDate,
                SequentialNumberOfOffer = SequentialNumberOfOffer,
                DirectionOfOffer = DirectionOfOffer,
                IndicationOfTypeOfCancellation = IndicationOfTypeOfCancellation,
                MessageId = MessageId,
                OfferPrice = OfferPrice,
            };
        }
       
        /// <summary>
        /// Parses a compact D2 cancellation: blank fields keep the value from the instrument's
        /// previous message, and non-blank ones replace it. Any exception, such as too few fields
        /// or an unparsable number or date, is logged and gives null. A line without the D2 tag, or
        /// for an instrument not yet in Lasts, also gives null.
        /// </summary>
        public static CancellationsInOrderBook ParseCancellationsInOrderBookD2(string book)
        {
            try
            {
                // With pt-BR, dates in the fields are read with the day before the month.
                var provider = new CultureInfo("pt-BR", false);
                if (book.StartsWith("D2"))
                {
                    // Drops the two-letter tag and the one separator character after it, so
                    // "D2;ABC;..." leaves "ABC;...".
                    book = book.Remove(0, 3);
                    var values = book.Split(';');
                    var instrument = values[0].Trim();

                    CancellationsInOrderBook last;
                    // Without a previous message there is nothing to take blank fields from, so
                    // the line is discarded and not forwarded to the book.
                    if (!Lasts.TryGetValue(instrument, out last))
                    {
                        return null;
                    }

                    // Copying leaves the stored previous message unchanged; a null stored value
                    // gives a fresh object with default fields.
                    var obj = last == null ? new CancellationsInOrderBook() : last.Clone();

                    obj.Stock = instrument;
                    if (!string.IsNullOrWhiteSpace(values[1]))
                    {
                        obj.BrokerIdentification = values[1];
                    }
                    if (!string.IsNullOrWhiteSpace(values[2]))
                    {
                        // Only the first character of the field is kept.
                        obj.IndicationOfTypeOfCancellation = values[2].ToCharArray()[0];
                    }
                    if (!string.IsNullOrWhiteSpace(values[3]))
                    {
                        obj.SequentialNumberOfOffer = Convert.ToInt32(values[3], provider);
                    }
                    if (!string.IsNullOrWhiteSpace(values[4]))
                    {
                        obj.DirectionOfOffer = values[4].ToCharArray()[0];
                    }
                    // Five fields, from instrument to direction, make the short form. A longer
                    // line also carries the offer date at index 5 and the message id at index 6.
                    if (values.Length > 5)
                    {
                        if (!string.IsNullOrWhiteSpace(values[5]))
                        {
                            // Rebuilding from Ticks keeps the same date and time with an
                            // unspecified Kind.
                            obj.OfferDate = new DateTime(Convert.ToDateTime(values[5], provider).Ticks);
                        }

                        if (!string.IsNullOrWhiteSpace(values[6]))
                        {
                            obj.MessageId = values[6];
                        }
                    }
                    else
                    {
                        // In the short form the date and id are not inherited from the previous
                        // message: the date becomes today at midnight and the id is empty.
                        obj.OfferDate = DateTime.Today;
                        obj.MessageId = "";
                    }
                    // Stored before processing, so the next D2 for this instrument builds on this
                    // result; the update delegate simply replaces any existing entry.
                    Lasts.AddOrUpdate(obj.Stock, obj, (x, y) => obj);
                    // An exception thrown by the book is also caught below, so the method then
                    // returns null even though Lasts already holds this message.
                    Book.GetBookFor(obj.Stock).ProcessCancellationsInOrderBook(obj);
                    return obj;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ParseCancellationsInOrderBook");
            }
            return null;
        }

        /// <summary>
        /// Parses a full BC cancellation, in which every field from index 0 to 6 is required; it
        /// seeds Lasts for later D2 lines. Missing fields or bad numbers and dates are logged and
        /// give null.
        /// </summary>
        public static CancellationsInOrderBook ParseCancellationsInOrderBook(string book)
        {
            try
            {
                var provider = new CultureInfo("pt-BR", false);
                if (book.StartsWith("BC"))
                {
                    book = book.Remove(0, 3);
                    var values = book.Split(';');
                    var obj = new CancellationsInOrderBook();
                    // Only the instrument is trimmed, so the key here matches Lasts lookups, which
                    // trim it too.
                    obj.Stock = values[0].Trim();
                    obj.BrokerIdentification = values[1];
                    // An empty field has no character at index 0 and throws; the catch turns that
                    // into null.
                    obj.IndicationOfTypeOfCancellation = values[2].ToCharArray()[0];
                    obj.SequentialNumberOfOffer = Convert.ToInt32(values[3], provider);
                    obj.DirectionOfOffer = values[4].ToCharArray()[0];

                    obj.OfferDate = new DateTime(Convert.ToDateTime(values[5], provider).Ticks);
                    obj.MessageId= values[6];

                    Lasts.AddOrUpdate(obj.Stock, obj, (x, y) => obj);
                    Book.GetBookFor(obj.Stock).ProcessCancellationsInOrderBook(obj);
                    return obj;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ParseCancellationsInOrderBook");
            }
            return null;
        }

    }

    /// <summary>
    /// One level of the aggregated mini book, holding the best prices and the totals of quantity
    /// and offers for both sides.
    /// </summary>
    public class MinibookItem
    {
        /// <summary>
        /// Nível do Book no qual o registro está sendo informado (de 1 a 5).
        /// </summary>
        public byte order;
        
        /// <summary>
        /// Quantidade total de ofertasde compra para o ativo no book.
        /// </summary>
        public ulong TotalQuantityBids;
        
        /// <summary>
        /// Número total de ofertas que compõem o total de  Offers de oferta de compra no Book.
        /// </summary>
        public uint NumberOfBids;
        
        /// <summary>
        /// Preço de melhor oferta de compra, no book,  para o instrumento no nível da atualização.
        /// </summary>
        public float BestBidPrice;
       
        /// <summary>
        /// Preço de melhor oferta de venda, no book, para o instrumento no nível da atualização.
        /// </summary>
        public float BestAskPrice;

        /// <summary>
        /// Número total de ofertas que compõem o total de  Offers de oferta de venda no Book.
        /// </summary>
        public uint NumberOfAsks;

        /// <summary>
        /// Quantidade total de ofertas de venda para o ativo no book.
        /// </summary>
        public ulong TotalQuantityAsks;

        /// <summary>
        /// All fields are value types, so the copy shares nothing with the original.
        /// </summary>
        public MinibookItem Clone()
        {
            return new MinibookItem
            {
                BestAskPrice = BestAskPrice,
                NumberOfAsks = NumberOfAsks,
                 order = order,
                 BestBidPrice = BestBidPrice,
                NumberOfBids = NumberOfBids,
                TotalQuantityAsks = TotalQuantityAsks,
                TotalQuantityBids = TotalQuantityBids,
            };
        }
    }

    /// <summary>
    /// Retransmit request for one instrument's book; unlike the other message classes it keeps no
    /// last-value state.
    /// </summary>
    public class RetransmitOrderBook
    {
        public string Stock;
        public char Indicator = ' ';
        public string MessageId = string.Empty;

        /// <summary>
        /// Parses a BR line of instrument, indicator and message id and forwards it to the
        /// instrument's book. Nothing is caught here, so a short line or an empty indicator throws
        /// to the caller. A line with another tag gives null.
        /// </summary>
        public static RetransmitOrderBook ParseRetransmitOrderBook(string book)
        {
            if (book.StartsWith("BR"))
            {
                book = book.Remove(0, 3);
                var values = book.Split(';');
                var obj = new RetransmitOrderBook();
                obj.Stock = values[0].Trim();
                obj.Indicator = values[1].ToCharArray()[0];
                obj.MessageId = values[2];
                Book.GetBookFor(obj.Stock).ProcessRetransmitOrderBook(obj);
                return obj;
            }
            return null;
        }
    }

    public class UpdateOrderBook
    {
        /// <summary>
        /// Last order update for each trimmed instrument, written by both parsers below.
        /// ParseUpdateOrderBookU2 needs an entry here and uses a copy of it as its base.
        /// </summary>
        public static ConcurrentDictionary<string, UpdateOrderBook> Lasts = new ConcurrentDictionary<string, UpdateOrderBook>();

        public string Stock;
        public char ActionType = ' ';
        public char DirectionOfOffer = ' ';
        public decimal RegisteredOfferPrice;
        public long QuantityShown;
        public decimal TheoreticalOpeningPrice;
        public char TypeOfPriceRegistered = ' ';

        /// <summary>
        /// Código do participante (Corretora), Máximo (15) quinze caracteres
        /// </summary>
        public string BrokerIdentification;
        /// <summary>
        /// Data da Inclusão da Oferta, AAAAMMDD
        /// </summary>
        public DateTime OfferDate;
        /// <summary>
        /// Número Sequencial da Oferta Incluída
        /// </summary>
        public int SequentialNumberOfOffer;
        /// <summary>
        /// Data e Hora em que os Dados da Atualização Estão Válidos
        /// </summary>
        public DateTime OrderTimestamp;
        /// <summary>
        /// Número Seqüencial da Mensagem na Segundo 
        /// </summary>
        public int OrderTimestampSeq;

        public string MessageId = string.Empty;

        public UpdateOrderBook Clone()
        {
            return new UpdateOrderBook
            {
                Stock = Stock,
                ActionType = ActionType,
                DirectionOfOffer = DirectionOfOffer,
                RegisteredOfferPrice = RegisteredOfferPrice,
                QuantityShown = QuantityShown,
                TheoreticalOpeningPrice = TheoreticalOpeningPrice,
                BrokerIdentification = BrokerIdentification,
                OfferDate = OfferDate,
                SequentialNumberOfOffer = SequentialNumberOfOffer,
                TypeOfPriceRegistered = TypeOfPriceRegistered,
                OrderTimestamp = OrderTimestamp,
                OrderTimestampSeq = OrderTimestampSeq,
                MessageId = MessageId,
            };
        }

        /// <summary>
        /// Parses a compact U2 update, laying its non-blank fields over a copy of the instrument's
        /// previous update. Unlike the cancellation parsers, it catches no exceptions, so they
        /// reach the caller. Returns null for another tag or an instrument not yet in Lasts.
        /// </summary>
        public static UpdateOrderBook ParseUpdateOrderBookU2(string book)
        {
            // pt-BR reads a comma as the decimal separator, so a price field of "12,50" becomes
            // 12.50m.
            var provider = new CultureInfo("pt-BR", false);
            if (book.StartsWith("U2"))
            {
                book = book.Remove(0, 3);
                var values = book.Split(';');
                var instrument = values[0].Trim();

                UpdateOrderBook last;
                if (!Lasts.TryGetValue(instrument, out last))
                {
                    return null;
                }

                // Copying leaves the stored update unchanged; a null stored value gives a fresh
                // object.
                var obj = last == null ? new UpdateOrderBook() : last.Clone(); 
                obj.Stock = instrument;

                if (!string.IsNullOrWhiteSpace(values[1]))
                {
                    obj.ActionType = values[1].ToCharArray()[0];
                }
                if (!string.IsNullOrWhiteSpace(values[2]))
                {
                    obj.DirectionOfOffer = values[2].ToCharArray()[0];
                }
                if (!string.IsNullOrWhiteSpace(values[3]))
                {
                    obj.BrokerIdentification = values[3];
                }
                if (!string.IsNullOrWhiteSpace(values[4]))
                {
                    obj.SequentialNumberOfOffer = Convert.ToInt32(values[4], provider);
                }
                if (!string.IsNullOrWhiteSpace(values[5]))
                {
                    obj.QuantityShown = Convert.ToInt64(values[5], provider);
                }
                if (!string.IsNullOrWhiteSpace(values[6]))
                {
                    obj.RegisteredOfferPrice = Convert.ToDecimal(values[6], provider);
                }
                // Seven fields, indexes 0 to 6, make the short form; a longer line is read through
                // index 12.
                if (values.Length > 7)
                {
                    if (!string.IsNullOrWhiteSpace(values[7]))
                    {
                        obj.OfferDate = new DateTime(Convert.ToDateTime(values[7], provider).Ticks);
                    }
                    if (!string.IsNullOrWhiteSpace(values[8]))
                    {
                        obj.OrderTimestamp = new DateTime(Convert.ToDateTime(values[8], provider).Ticks);
                    }
                    if (!string.IsNullOrWhiteSpace(values[9]))
                    {
                        // No provider is passed here, so this field is parsed with the thread's
                        // current culture.
                        obj.OrderTimestampSeq = Convert.ToInt32(values[9]);
                    }
                    if (!string.IsNullOrWhiteSpace(values[10]))
                    {
                        obj.TheoreticalOpeningPrice = Convert.ToDecimal(values[10], provider);
                    }
                    if (!string.IsNullOrWhiteSpace(values[11]))
                    {
                        obj.TypeOfPriceRegistered = values[11].Length > 0 ? values[11][0] : ' ';
                    }
                    if (!string.IsNullOrWhiteSpace(values[12]))
                    {
                        obj.MessageId = values[12];
                    }
                }
                else
                {
                    // The short form resets the time-related fields and the id instead of keeping
                    // the previous update's values. Both dates become today at midnight, and the
                    // sequence number and the theoretical opening price become zero.
                    obj.OfferDate = DateTime.Today;
                    obj.OrderTimestamp = DateTime.Today;
                    obj.OrderTimestampSeq = 0;
                    obj.TheoreticalOpeningPrice = default(decimal);
                    obj.MessageId = "";
                }

                // Saved before the book sees it, so even if ProcessUpdateOrderSend throws, this
                // update is still the base for the next U2.
                Lasts.AddOrUpdate(obj.Stock, obj, (x, y) => obj);

                Book.GetBookFor(obj.Stock).ProcessUpdateOrderSend(obj);

                return obj;
            }
            return null;
        }


        /// <summary>
        /// Parses a full BU update; all thirteen fields, indexes 0 to 12, must be present or an
        /// exception reaches the caller. It sets every field and seeds Lasts for later U2 lines.
        /// </summary>
        public static UpdateOrderBook ParseUpdateOrderBook(string book)
        {
            var provider = new CultureInfo("pt-BR", false);
            if (book.StartsWith("BU"))
            {
                book = book.Remove(0, 3);
                var values = book.Split(';');
                var obj = new UpdateOrderBook();
                obj.Stock = values[0].Trim();
                obj.ActionType = values[1].ToCharArray()[0];
                obj.DirectionOfOffer = values[2].ToCharArray()[0];
                obj.BrokerIdentification = values[3];
                obj.SequentialNumberOfOffer = Convert.ToInt32(values[4], provider);
                obj.QuantityShown = Convert.ToInt64(values[5], provider);
                obj.RegisteredOfferPrice = Convert.ToDecimal(values[6], provider);
                // .Date keeps only the day and drops any time in the field, while the U2 path
                // keeps the time.
                obj.OfferDate = new DateTime(Convert.ToDateTime(values[7], provider).Ticks).Date;
                obj.OrderTimestamp = new DateTime(Convert.ToDateTime(values[8], provider).Ticks);
                obj.OrderTimestampSeq = Convert.ToInt32(values[9], provider);
                obj.TheoreticalOpeningPrice = Convert.ToDecimal(values[10], provider);
                // An empty price-type field becomes a space instead of throwing, unlike the other
                // char fields in this parser.
                obj.TypeOfPriceRegistered = values[11].Length > 0 ? values[11][0] : ' ';
                obj.MessageId = values[12];
                Lasts.AddOrUpdate(obj.Stock, obj, (x, y) => obj);
                Book.GetBookFor(obj.Stock).ProcessUpdateOrderSend(obj);
                return obj;
            }
            return null;
        }
    }
}

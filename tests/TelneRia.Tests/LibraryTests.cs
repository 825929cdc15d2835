/*
 * Exercises the library's line and JSON parsers directly, with no server involved. Complete books,
 * updates, cancellations and retransmissions all change the per-symbol Book that Book.GetBookFor
 * returns, so each test uses its own symbol. Other tests cover news lines, history rows and an AES
 * round trip. The assembly attribute turns off parallel runs for every test class, since they
 * share static feed, book and configuration state.
 */
using System;
using System.Linq;
using System.Text;
using SydaZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelneRia.Tests
{
    public class OrderBookTests
    {
        [Fact]
        public void CompleteBookKeepsEntriesAndPriceLevels()
        {
            // A CP line lists bids after A and asks after V, each entry with quantity second and
            // price third. The two 10,50 bids of 100 and 200 form one level with 2 offers and 300,
            // which is also the largest aggregated bid quantity.
            var book = Book.ParseCompleteBook("CP;CPB1;A;1@100@10,50@x@01/02/2024@0;2@200@10,50@x@01/02/2024@0;3@50@10,40@x@01/02/2024@0;V;4@300@10,60@x@01/02/2024@0");

            // Parsing registers the book, and GetBookFor returns that same instance.
            Assert.Same(Book.GetBookFor("CPB1"), book);
            Assert.Equal(3, book.Bids.Count);
            Assert.Equal(new[] { 10.50m, 10.40m }, book.AggBids.Select(a => a.OfferPrice));
            Assert.Equal(new[] { 2L, 1L }, book.AggBids.Select(a => a.Quantityoffers));
            Assert.Equal(300, book.MaxQttForBidAgg);
            Assert.Equal(10.60m, book.Asks.Single().OfferPrice);
            Assert.Equal(300, book.MaxQttForAskAgg);
            // A line without the CP tag gives null.
            Assert.Null(Book.ParseCompleteBook("XX;CPB1"));
        }

        [Fact]
        public void UpdatesInsertAndModifyOverTheLastLine()
        {
            // A U2 delta for a symbol with no earlier BU line gives null.
            Assert.Null(UpdateOrderBook.ParseUpdateOrderBookU2("U2;UPD1;A;A; ;1;1;1,00"));
            UpdateOrderBook.ParseUpdateOrderBook("BU;UPD1;A;A;85;1;100;10,00;01/02/2024;01/02/2024 10:00:00;1;0;L;m1");
            // The delta has a blank broker field and takes 85 from the BU line before it. It
            // inserts 300 at 9,50 as the second bid.
            var delta = UpdateOrderBook.ParseUpdateOrderBookU2("U2;UPD1;A;A; ;2;300;9,50");
            var book = Book.GetBookFor("UPD1");

            Assert.Equal("85", delta.BrokerIdentification);
            Assert.Equal(new[] { 10.00m, 9.50m }, book.Bids.Select(b => b.OfferPrice));
            Assert.Equal(new[] { 10.00m, 9.50m }, book.AggBids.Select(a => a.OfferPrice));
            Assert.Equal(300, book.MaxQttForBidAgg);

            // M changes the first bid's quantity to 50 in both the entry list and its price level,
            // without adding an entry.
            UpdateOrderBook.ParseUpdateOrderBookU2("U2;UPD1;M;A; ;1;50;10,00");
            Assert.Equal(50, book.Bids[0].QuantityShown);
            Assert.Equal(50, book.AggBids[0].QuantityShown);
            Assert.Equal(2, book.Bids.Count);
        }

        [Fact]
        public void CancellationsOfEachType()
        {
            Assert.Null(CancellationsInOrderBook.ParseCancellationsInOrderBookD2("D2;CAN1; ;1;1;A"));
            // Four bids from 4,00 down to 1,00 with quantities 10 to 40, and one ask.
            var book = Book.ParseCompleteBook("CP;CAN1;A;1@10@4,00@x@01/02/2024@0;1@20@3,00@x@01/02/2024@0;1@30@2,00@x@01/02/2024@0;1@40@1,00@x@01/02/2024@0;V;1@50@5,00@x@01/02/2024@0");

            // BC removes the 3,00 bid and returns it. The largest aggregated bid quantity is now
            // 40, from the 1,00 bid.
            var one = CancellationsInOrderBook.ParseCancellationsInOrderBook("BC;CAN1;1;1;2;A;01/02/2024;m1");
            Assert.Equal(3.00m, one.OfferPrice);
            Assert.Equal(new[] { 4.00m, 2.00m, 1.00m }, book.AggBids.Select(a => a.OfferPrice));
            Assert.Equal(40, book.MaxQttForBidAgg);

            // This D2 leaves only the 1,00 bid of the remaining three.
            CancellationsInOrderBook.ParseCancellationsInOrderBookD2("D2;CAN1; ;2;2;A");
            Assert.Equal(1.00m, book.Bids.Single().OfferPrice);
            Assert.Equal(1.00m, book.AggBids.Single().OfferPrice);

            // Side V: the only ask goes, and the ask levels with it.
            CancellationsInOrderBook.ParseCancellationsInOrderBookD2("D2;CAN1; ;3;1;V");
            Assert.Empty(book.Asks);
            Assert.Empty(book.AggAsks);

            // A delta whose instrument is padded, as full lines are, applies to the same state.
            Assert.NotNull(CancellationsInOrderBook.ParseCancellationsInOrderBookD2("D2;CAN1   ; ;1;1;A"));
            Assert.Empty(book.Bids);
        }

        [Fact]
        public void RetransmissionEmptiesTheBookUntilItsEnd()
        {
            var book = Book.ParseCompleteBook("CP;RET1;A;1@10@4,00@x@01/02/2024@0;V;1@50@5,00@x@01/02/2024@0");

            // BR with D empties the book and sets Retransmiting; BR with F clears the flag.
            RetransmitOrderBook.ParseRetransmitOrderBook("BR;RET1;D;m1");
            Assert.True(book.Retransmiting);
            Assert.Equal(0, book.GetCount());
            Assert.Equal(0, book.GetAggCount());

            RetransmitOrderBook.ParseRetransmitOrderBook("BR;RET1;F;m2");
            Assert.False(book.Retransmiting);
        }
    }

    public class LibraryParserTests
    {
        [Fact]
        public void NewsWithAndWithoutPriority()
        {
            // Seven fields leave priority at 0; an eighth field sets it.
            var news = News.ParseNews("NW;1234;55;10:30;2;1;Primeira manchete");
            Assert.Equal(1234, news.AgencyIdentification);
            Assert.Equal(new TimeSpan(10, 30, 0), news.NewsSchedule);
            Assert.Equal("Primeira manchete", news.HeadLine);
            Assert.Equal(0, news.Priority);

            Assert.Equal(2, News.ParseNews("NW;1234;56;10:31;1;1;Outra;2").Priority);
            Assert.Null(News.ParseNews("RP;1234"));
        }

        [Fact]
        public void HistoryRowsBecomeBars()
        {
            // The first row's Ativo overrides the passed symbol, and the bar date drops its half
            // second. The second is a trade row whose Preco fills open, high, low and close, and
            // whose VolumeFinanceiro becomes FinVolume as Vol does in the first row.
            var bars = HistoryResponse.ParseJSON("PETR4", "[{\"Ativo\":\"VALE3\",\"Data\":\"2024-01-02T10:00:00.5\",\"Max\":11,\"Min\":9,\"Abe\":10,\"Fec\":10.5,\"Qtt\":100,\"Neg\":5,\"Vol\":1000}," +
                "{\"Data\":\"2024-01-03T11:00:00\",\"Preco\":10.5,\"Quantidade\":7,\"VolumeFinanceiro\":73.5,\"Negocios\":1,\"CorretCompra\":\"85\"}]");

            Assert.Equal("VALE3", bars[0].Stock);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc), bars[0].Date);
            Assert.Equal(new[] { 10m, 11m, 9m, 10.5m }, new[] { bars[0].Open, bars[0].High, bars[0].Low, bars[0].Close });
            Assert.Equal(1000m, bars[0].FinVolume);
            Assert.Equal("PETR4", bars[1].Stock);
            Assert.Equal(new[] { 10.5m, 10.5m, 10.5m, 10.5m }, new[] { bars[1].Open, bars[1].High, bars[1].Low, bars[1].Close });
            Assert.Equal(7, bars[1].Volume);
            Assert.Equal(1, bars[1].Trades);
            Assert.Equal(73.5m, bars[1].FinVolume);
            Assert.Equal("85", bars[1].BuyerBroker);
            // Empty input gives an empty list, not null.
            Assert.Empty(HistoryResponse.ParseJSON("PETR4", ""));
        }

        [Fact]
        public void AesRoundTrip()
        {
            var key = Encoding.ASCII.GetBytes("0123456789abcdef");
            // "cotação" is 9 bytes in UTF-8 and encrypts to 32 bytes.
            var data = Encoding.UTF8.GetBytes("cotação");
            var encrypted = Aes.EncryptData(key, data);

            Assert.Equal(32, encrypted.Length);
            Assert.Equal(data, Aes.DecryptData(key, encrypted));
        }
    }
}

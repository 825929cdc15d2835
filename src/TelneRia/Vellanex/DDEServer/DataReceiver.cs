using System.Collections.Generic;
using SydaZo;

namespace Vellanex.DDEServer
{
    /// <summary>
    /// Cached tick and minibook data for a symbol
    /// </summary>
    internal class ReceivedDataItem
    {
        public Trade Tick;
        public Minibook Minibook;
    }
    /// <summary>
    /// Latest tick and minibook per symbol, keyed by symbol text.
    /// </summary>
    internal class ReceivedDataList : SortedList<string, ReceivedDataItem>
    {

        public ReceivedDataList()
        { }
    }
}

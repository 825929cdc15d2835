/*
 * Declares enums for realtime connection state, minibook kind and tick kind, plus one delegate per
 * event that takes a single event-args object.
 */
namespace SydaZo
{
    /// <summary>
    /// These values reach handlers as the OldState and NewState pair in ChangeStateEventArgs.
    /// </summary>
    public enum SydaZoRealtimeState
    {
        Disconnected,
        Connecting,
        Logged,
        Connected,
        Rebinding,
        Session_Closed
    }

    public enum MinibookType
    {
        FullMinibook,
        HistoryMinibook,
        CompactMinibook
    }

    public enum TickType
    {
        /// <summary>
        /// Graph= C;
        /// </summary>
        FullTick,
        /// <summary>
        /// Graph= CH;
        /// </summary>
        HistoryTick,
        TimeStamp,
        /// <summary>
        /// Graph= D; 
        /// </summary>
        DelayTick,
        /// <summary>
        /// Graph= DH;
        /// </summary>
        HistoryDelay,
        VolumeTick,
        Trade
    }

    public delegate void NewsDelegate(NewsEventArgs e);
    public delegate void TradeDelegate(TradeEventArgs e);
    public delegate void MinibookDelegate(MinibookEventArgs e);
    /// <summary>
    /// SymbolState and TheoreticalOpeningPrice handlers receive the parsed object, whose Status is
    /// "H" for history lines and a space for live ones.
    /// </summary>
    public delegate void SymbolStateDelegate(SymbolStateEventArgs e);
    public delegate void TheoreticalOpeningPriceDelegate(TheoreticalOpeningPriceEventArgs e);
    /// <summary>
    /// Handlers receive the bars together with an opaque user state object.
    /// </summary>
    public delegate void HistoryReceivedDelegate(HistoryReceivedEventArgs e);
    /// <summary>
    /// Handlers get both the old and the new state, so they can compare the two to see the
    /// transition.
    /// </summary>
    public delegate void ChangeStateDelegate(ChangeStateEventArgs e);    
    public delegate void RetransmitOrderBookDelegate(RetransmitOrderBookEventArgs e);    
    public delegate void UpdateOrderBookDelegate(UpdateOrderBookEventArgs e);    
    public delegate void CancellationsInOrderBookDelegate(CancellationsInOrderBookEventArgs e);
    public delegate void ReferentialPriceDelegate(ReferentialPriceEventArgs e);
    public delegate void BookDelegate(BookEventArgs e);
}

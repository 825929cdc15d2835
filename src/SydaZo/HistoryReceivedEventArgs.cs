/*
 * Carries a list of bars plus an opaque user state object to handlers of the history-received
 * event.
 */
using System;
using System.Collections.Generic;
namespace SydaZo
{
    public class HistoryReceivedEventArgs : EventArgs
    {
        public List<Bar> Bars { get; set; }
        public object UserState { get; set; }

        public HistoryReceivedEventArgs(List<Bar> bars, object userState)
        {
            Bars = bars;
            UserState = userState;
        }
    }

    
}

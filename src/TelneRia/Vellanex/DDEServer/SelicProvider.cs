/*
 * Holds one SELIC bar from market data history, loaded in the background when the class is first
 * used, and exposes its close and date.
 */
using System;
using SydaZo;
using System.Windows;

namespace Vellanex.DDEServer
{
    /// <summary>
    /// Gets the latest SELIC rate bar
    /// </summary>
    public class SelicProvider
    {
        static decimal selic = 0;
        static Bar bar;

        static SelicProvider()
        {
            // LoadBar is async void and is not awaited, so GetSelic and GetDate return zero and
            // DateTime.MinValue until the history arrives.
            LoadBar();
        }
        static async void LoadBar()
        {
            if (selic == 0)
            {
                var bars = await Marketdata.GetHistory("SELIC", "1440", DateTime.Today.AddYears(-1), DateTime.Today.AddDays(2), 1, false, null, false, true);
                // Only the first bar returned is kept; an empty result leaves bar null.
                if (bars.Count > 0)
                    bar = bars[0];
            }
        }

        /// <summary>
        /// Gets the SELIC rate, or zero when not loaded.
        /// </summary>
        /// <returns></returns>
        public static decimal GetSelic()
        {
            if (bar != null)
                return bar.Close;
            else
                return 0;
        }
        public static DateTime GetDate()
        {
            if (bar != null)
                return bar.Date;
            else
                return DateTime.MinValue;
        }
    }
}

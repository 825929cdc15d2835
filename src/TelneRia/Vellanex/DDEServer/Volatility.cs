/*
 * Calc takes closes from history that is either cached for today or freshly fetched. On a same-day
 * cache hit it first overwrites the first close with the caller's last price. It returns the
 * scaled standard deviation of the log returns between consecutive bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SydaZo;

namespace Vellanex.DDEServer
{
    /// <summary>
    /// Calculates the annualized historical volatility of a symbol from its daily closes, caching the history per day.
    /// </summary>
  
    public class Volatility
    {
        private class CacheItem
        {
            public List<Bar> Bars;
            public DateTime DataAdded = DateTime.Today;
        }
        static SortedList<String, CacheItem> Cache = new SortedList<string, CacheItem>();
        public static int DaysPerYear = 252;
        public static async Task<double> Calc(string Symbol, int Length, double Last)
        {
            List<Bar> bars = null;
            if (Cache.ContainsKey(Symbol.ToUpper()) && Cache[Symbol.ToUpper()].DataAdded == DateTime.Today)
            {
                bars = Cache[Symbol.ToUpper()].Bars;
                if (bars.Count > 0)
                {
                    // This writes into the cached list, so each later call that day sees the
                    // latest price passed in.
                    bars[0].Close = Convert.ToDecimal(Last);
                }
            }
            else
            {
                bars = await Marketdata.GetHistory(Symbol, "1440", DateTime.Now.AddYears(-1), DateTime.Now.AddDays(2), 0, false, null,false,true);
                Cache[Symbol.ToUpper()] = new CacheItem() { Bars = bars };
            }

            // Too little history gives 0 rather than an error.
            if (Length > bars.Count)
                return 0;

            double sum = 0;
            for (int i = 0; i < Length - 1; i++)
                sum += Math.Log(Convert.ToDouble(bars[i].Close) / Convert.ToDouble(bars[i + 1].Close));

            // The mean divides by the number of returns.
            double mean = 1d / (Length - 1) * sum;

            double std = 0;
            for (int i = 0; i < Length - 1; i++)
                std += Math.Pow((mean - Math.Log(Convert.ToDouble(bars[i].Close) / Convert.ToDouble(bars[i + 1].Close))), 2);
            // Population deviation over Length-1 returns: closes 100, 110, 100 with Length 3 give
            // returns -0.0953 and 0.0953, mean 0 and std 0.0953, then 0.0953 × sqrt(252) × 100 ≈
            // 151.3.
            std = Math.Sqrt(1d / (Length - 1) * std);
            return std * Math.Sqrt(DaysPerYear) * 100;
            
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using NLog;

namespace SydaZo
{
    /// <summary>
    /// The best levels of a symbol's book; an update may carry only some of the levels.
    /// </summary>
    public class Minibook
    {
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        public string Stock { get; set; }
        public List<MinibookItem> Items { get; set; }

        /// <summary>
        /// Parses an MB line: MB;symbol;level@bid price@bid quantity@bids@ask price@ask
        /// quantity@asks, one field a level. A field with fewer than seven values is skipped;
        /// another prefix, or a line that fails to parse, gives null.
        /// </summary>
        internal static Minibook ParseMinibook(string line)
        {
            CultureInfo pt_br = new CultureInfo("pt-BR");
            if (!line.StartsWith("MB;"))
                return null;
            try
            {
                var x = line.Split(';');
                var minibook = new Minibook { Stock = x[1], Items = new List<MinibookItem>() };
                for (int i = 2; i < x.Length; i++)
                {
                    var level = x[i].Split('@');
                    if (level.Length < 7)
                        continue;
                    minibook.Items.Add(new MinibookItem
                    {
                        order = Convert.ToByte(level[0], pt_br),
                        BestBidPrice = Convert.ToSingle(level[1], pt_br),
                        TotalQuantityBids = Convert.ToUInt64(level[2], pt_br),
                        NumberOfBids = Convert.ToUInt32(level[3], pt_br),
                        BestAskPrice = Convert.ToSingle(level[4], pt_br),
                        TotalQuantityAsks = Convert.ToUInt64(level[5], pt_br),
                        NumberOfAsks = Convert.ToUInt32(level[6], pt_br)
                    });
                }
                return minibook;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ParseMinibook");
            }
            return null;
        }
    }
}

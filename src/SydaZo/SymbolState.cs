/*
 * Parses one semicolon-separated state line into a SymbolState holding stock, state code, time and
 * a history marker.
 */
using System;

namespace SydaZo
{
    /// <summary>
    /// Estado do Papel
    /// </summary>
    public class SymbolState
    {
        /// <summary>
        /// Papel
        /// </summary>
        public string Stock { get; set; }
        /// <summary>
        /// Sigla do Estado
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Tempo
        /// </summary>
        public TimeSpan Time { get; set; }
        public string Status { get; set; }

        internal static SymbolState ParseSymbolState(string dado)
        {
            if (dado.StartsWith("SC") || dado.StartsWith("SH"))
            {
                bool history = dado.StartsWith("SH");
                // Drops the two-letter prefix and the character after it, so a line like
                // "SC?XYZ;A;10:00" leaves "XYZ;A;10:00".
                dado = dado.Remove(0, 3);
                var items = dado.Split(';');
                // Fewer than three fields, or a line without either prefix, yields null.
                if (items.Length > 2)
                {
                    SymbolState state = new SymbolState
                    {
                        Stock = items[0],
                        State = items[1]
                    };

                    TimeSpan time = TimeSpan.Zero;
                    // An unparsable time leaves Time at TimeSpan.Zero instead of throwing.
                    TimeSpan.TryParse(items[2], out time);

                    state.Time = time;

                    // History lines get "H"; live lines get a single space.
                    state.Status = history ? "H" : " ";

                    return state;
                }
            }
            return null;
        }
    }

}

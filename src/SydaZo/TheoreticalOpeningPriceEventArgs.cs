using System;

namespace SydaZo
{
    /// <summary>
    /// Argumento do Evento de Leilao
    /// </summary>
    public class TheoreticalOpeningPriceEventArgs : EventArgs
    {
        /// <summary>
        /// Objeto TheoreticalOpeningPrice
        /// </summary>
        public TheoreticalOpeningPrice TheoreticalOpeningPriceObject { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="theoreticalOpeningPriceObject"></param>
        public TheoreticalOpeningPriceEventArgs(TheoreticalOpeningPrice theoreticalOpeningPriceObject)
        {
            // Stored as given; a null from ParseTheoreticalOpeningPrice is passed through to
            // handlers unchanged.
            TheoreticalOpeningPriceObject = theoreticalOpeningPriceObject;
        }
    }

}

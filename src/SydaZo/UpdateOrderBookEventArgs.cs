using System;

namespace SydaZo
{
    /// <summary>
    /// ARgumento do Evento OnUpdateOrderBook
    /// </summary>
    public class UpdateOrderBookEventArgs : EventArgs
    {
        /// <summary>
        /// Objeto UpdateOrderBook
        /// </summary>
        public UpdateOrderBook UpdateOrderBookObject { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="updateOrderBookObject"></param>
        public UpdateOrderBookEventArgs(UpdateOrderBook updateOrderBookObject)
        {
            // Stored as given, with no null check, so handlers receive exactly the UpdateOrderBook
            // instance that was raised.
            UpdateOrderBookObject = updateOrderBookObject;
        }
    }

}

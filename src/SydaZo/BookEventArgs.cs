/*
 * Event argument wrappers: one carries a Book and the other a cancellation message. Each is set
 * through the constructor and can still be replaced afterwards.
 */
using System;

namespace SydaZo
{
    public class BookEventArgs : EventArgs
    {
        public BookEventArgs(Book bookObject)
            : base()
        {
            BookObject = bookObject;
        }

        public Book BookObject
        {
            get;
            set;
        }
    }

    public class CancellationsInOrderBookEventArgs : EventArgs
    {

        /// <summary>
        /// This is the message type whose OfferPrice Book.ProcessCancellationsInOrderBook fills
        /// when the addressed position exists.
        /// </summary>
        public CancellationsInOrderBookEventArgs(CancellationsInOrderBook cancellationsInOrderBookObject) : base()
        {
            CancellationsInOrderBookObject = cancellationsInOrderBookObject;
        }

        public CancellationsInOrderBook CancellationsInOrderBookObject
        {
            get;
            set;
        }
    }
}

/*
 * Event payload wrapping a Minibook; the constructor stores the given object in MinibookObject.
 */
using System;

namespace SydaZo
{
    public class MinibookEventArgs : EventArgs
    {
        public Minibook MinibookObject { get; set; }
        public MinibookEventArgs(Minibook minibookObject) : base()
        {
            MinibookObject = minibookObject;
        }
    }
}

/*
 * Event payload wrapping one News object, which the constructor stores in NewsObject.
 */
using System;

namespace SydaZo
{
    public class NewsEventArgs : EventArgs
    {
        public News NewsObject { get; set; }
        public NewsEventArgs(News newsObject) : base()
        {
            NewsObject = newsObject;
        }
    }
}

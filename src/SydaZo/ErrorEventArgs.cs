/*
 * Event payload that carries an Exception to handlers; the constructor stores it in
 * ExceptionObject unchanged.
 */
using System;

namespace SydaZo
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public ErrorEventArgs(Exception exceptionObject) : base()
        {
            this.ExceptionObject = exceptionObject;
        }
    }
}

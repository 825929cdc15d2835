using System;

namespace SydaZo
{
    /// <summary>
    /// Argumento do Evento de Estado do Papel
    /// </summary>
    public class SymbolStateEventArgs : EventArgs
    {
        /// <summary>
        /// Objeto SymbolState
        /// </summary>
        public SymbolState SymbolStateObject { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="symbolStateObject"></param>
        public SymbolStateEventArgs(SymbolState symbolStateObject)
        {
            // The argument is stored as given, so a null from ParseSymbolState can reach handlers.
            SymbolStateObject = symbolStateObject;
        }
    }

}

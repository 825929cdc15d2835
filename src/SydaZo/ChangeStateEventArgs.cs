using System;
using SydaZo;

namespace SydaZo
{
    /// <summary>
    /// Argumento do Evento de Mudança de Estado
    /// </summary>
    public class ChangeStateEventArgs : EventArgs
    {
        /// <summary>
        /// Both states are recorded so handlers can react to specific transitions, for example
        /// Connected to Disconnected.
        /// </summary>
        public SydaZoRealtimeState OldState { get; set; }
        public SydaZoRealtimeState NewState { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        public ChangeStateEventArgs(SydaZoRealtimeState oldState, SydaZoRealtimeState newState)
        {
            // No check that the states differ; a change to the same state is passed on as is.
            OldState = oldState;
            NewState = newState;
        }
    }
}

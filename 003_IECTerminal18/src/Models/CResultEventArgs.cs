/*
 * Event data that carries a single result string to a handler.
 */
using System;

namespace IECTerminal18.Models
{
    public class CResultEventArgs : EventArgs
    {
        public string Result { get; set; }
    }
}

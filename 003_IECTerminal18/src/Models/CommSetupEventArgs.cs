/*
 * Event data with no payload; raising the event is the whole signal.
 */
using System;

namespace IECTerminal18.Models
{
    public class CommSetupEventArgs: EventArgs
    {
    }
}

/*
 * Carries one state-change notification; Kind says whether State and Message or RecorderState hold
 * the meaningful values.
 */
using System;

namespace IECTerminal18.Models
{
    public class AppStateEventArgs : EventArgs
    {
        public enum Kinds
        {
            AppStatus,
            Recorder,
        }

        public Kinds Kind {get; set;}

        public AppStates State { get; set; }

        public string Message { get; set; }

        public bool RecorderState { get; set; }
    }
}

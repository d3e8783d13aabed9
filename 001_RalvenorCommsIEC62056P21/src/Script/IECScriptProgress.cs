/*
 * Adapts a two-argument callback to IProgress<T1>: each reported value goes to the callback
 * together with the SubProgress object fixed at construction.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
    public class IECScriptProgress<T1, IProgress> : IProgress<T1>
    {
        private readonly Action<T1, IProgress> _Action;

        public IProgress SubProgress { get; private set; }

        public IECScriptProgress(Action<T1, IProgress> action, IProgress subProgress)
        {
            _Action = action;
            SubProgress = subProgress;
        }

        public void Report(T1 value)
        {
            _Action(value, SubProgress);
        }
    }
}

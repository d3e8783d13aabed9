/*
 * Collects I/O trace records raised by the tracer and shows them in a bindable list for the view.
 * The tracer's event handler only enqueues each record and signals a wait handle. A background
 * thread started in the constructor wakes on that signal, drains the queue, and appends a
 * TraceData copy of each record to the list. The printable-format flag is written to the settings
 * property and pushed to the tracer every time it is set.
 */
using Caliburn.Micro;
using IECTerminal18.Models;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Models;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using System.Text;
using System.Linq;
using System.Threading;
using Properties = IECTerminal18.Properties;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(TraceViewModel))]
    public class TraceViewModel : PropertyChangedBase
    {
        #region Fields

        IIECTracer _Tracer;

        ConcurrentQueue<IOTraceData> _TraceDataQueue;
        AutoResetEvent _TraceEvent;
        Thread _TraceThread;

        Dispatcher _Dispatcher;
        IObservableCollection<TraceData> _TraceDataList;

        bool _IsPrintableFormat;

        #endregion Fields

        #region ctor

        [ImportingConstructor]
        public TraceViewModel(IIECTracer tracer)
        {
            _Tracer = tracer;
            _Tracer.IOTraceDataEvent += _Tracer_IOTraceDataEvent;

            // Assigning through the property runs its setter, which also writes the value back to
            // settings and raises a change notification.
            IsPrintableFormat = Properties.Settings.Default.TracePrintableFormat;
            _Tracer.FormatToPrintableString = IsPrintableFormat;

            _Dispatcher = Dispatcher.CurrentDispatcher;

            _TraceDataQueue = new ConcurrentQueue<IOTraceData>();
            _TraceEvent = new AutoResetEvent(false);
            _TraceThread = new Thread(TraceTask);
            // A background thread does not keep the process alive, so the endless loop in
            // TraceTask does not block application exit.
            _TraceThread.IsBackground = true;
            _TraceThread.Start();
        }

        #endregion ctor

        #region Public

        public IObservableCollection<TraceData> TraceDataList
        {
            get
            {
                if(_TraceDataList == null)
                {
                    _TraceDataList = new BindableCollection<TraceData>();
                }

                return _TraceDataList;
            }
        }

        public bool IsPrintableFormat
        {
            get { return _IsPrintableFormat; }
            set
            {
                _IsPrintableFormat = value;
                NotifyOfPropertyChange(nameof(IsPrintableFormat));

                Properties.Settings.Default.TracePrintableFormat = IsPrintableFormat;
                _Tracer.FormatToPrintableString = IsPrintableFormat;
            }
        }

        #endregion Public

        #region Commands

        public void CopyExecute()
        {
            StringBuilder sb = new StringBuilder();

            foreach(TraceData td in TraceDataList)
            {
                if(td.IsSelected)
                {
                    // Each selected entry ends with "\n", including the last one. If nothing is
                    // selected, an empty string is placed on the clipboard.
                    sb.Append(td.ToString() + "\n");
                }
            }

            Clipboard.SetText(sb.ToString());
        }

        public void ClearExecute()
        {
            TraceDataList.Clear();
        }

        #endregion Commands

        #region Private

        delegate void TraceDataDelegate(IOTraceData data);

        /// <summary>
        /// This runs on whichever thread raises the event. It only queues the record and signals,
        /// so the tracer is not held up by list updates.
        /// </summary>
        private void _Tracer_IOTraceDataEvent(object sender, IOTraceDataEventArgs e)
        {
            _TraceDataQueue.Enqueue(e.TraceData);
            // An AutoResetEvent collapses several Set calls into one wake-up. That is why the
            // worker drains the whole queue each time it wakes.
            _TraceEvent.Set();
        }

        private void TraceTask()
        {
            while(true)
            {
                _TraceEvent.WaitOne();

                // A record enqueued after this check sees zero is not lost. Its Set leaves the
                // event signalled, so the next WaitOne returns at once.
                while(_TraceDataQueue.Count > 0)
                {
                    IOTraceData iotd = null;

                    if(_TraceDataQueue.TryDequeue(out iotd))
                    {
                        AddTrace(iotd);
                    }
                }
            }
        }

        private void AddTrace(IOTraceData data)
        {
            TraceData traceData = new TraceData();

            traceData.Direction = data.Direction;
            traceData.Message = data.Message;
            traceData.Source = data.Source;
            traceData.Timestamp = data.Timestamp;

            // This runs on the trace thread, not on the thread that created the view model.
            TraceDataList.Add(traceData);
        }

        #endregion Private
    }
}

/*
 * Turns app status events into status bar text and colours. App state events set the localized
 * state text and message, and give the message a red background in the Error state and a
 * transparent one otherwise. Recorder events switch the recorder label between its on and off
 * texts. At construction the state text comes from the current state and the recorder label starts
 * as off. The message colours stay unset until the first app state event.
 */
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.Models;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(StatusViewModel))]
    public class StatusViewModel : PropertyChangedBase
    {
        private IAppStatus _AppStatus;

        /// <summary>
        /// The error and normal foreground brushes are both black, so only the background marks an
        /// error.
        /// </summary>
        private Brush _ErrorBackColor;
        private Brush _NormalBackColor;
        private Brush _ErrorForeColor;
        private Brush _NormalForeColor;
        private string _StateString;
        private string _Message;
        private Brush _MessageBackColor;
        private Brush _MessageForeColor;
        private string _RecorderState;

        [ImportingConstructor]
        public StatusViewModel(IAppStatus appStatus)
        {
            this._AppStatus = appStatus;
            _AppStatus.AppStateChangedEvent += AppStatusAppStateChangedHandler;
            StateString = GetStateString(_AppStatus.State);
            RecorderState = Properties.Resources.StatusViewModel_RecorderStateOff;
            
            _ErrorBackColor = new SolidColorBrush(Colors.Red);
            _NormalBackColor = new SolidColorBrush(Colors.Transparent);
            _ErrorForeColor = new SolidColorBrush(Colors.Black);
            _NormalForeColor = new SolidColorBrush(Colors.Black);
        }

        void AppStatusAppStateChangedHandler(object sender, AppStateEventArgs e)
        {
            // Events of any other kind are ignored.
            if ( e.Kind == AppStateEventArgs.Kinds.AppStatus)
            {
                StateString = GetStateString(e.State);
                // The message is replaced on every app state event, so a later state with no
                // message clears an earlier error text.
                Message = e.Message;
                if (e.State == AppStates.Error)
                {
                    MessageBackColor = _ErrorBackColor;
                    MessageForeColor = _ErrorForeColor;
                }
                else
                {
                    MessageBackColor = _NormalBackColor;
                    MessageForeColor = _NormalForeColor;
                }
            } 
            else if (e.Kind == AppStateEventArgs.Kinds.Recorder)
            {
                RecorderState = e.RecorderState ? Properties.Resources.StatusViewModel_RecorderStateOn : Properties.Resources.StatusViewModel_RecorderStateOff;
            }
        }

        /// <summary>
        /// Any state not listed falls through to the Ready text.
        /// </summary>
        private string GetStateString(AppStates state)
        {
            switch (state)
            {
                case AppStates.Initializing: return Properties.Resources.AppStatus_StateInitializing;
                case AppStates.Error: return Properties.Resources.AppStatus_StateError;
                case AppStates.Processing: return Properties.Resources.AppStatus_StateProcessing;
                case AppStates.Ready: return Properties.Resources.AppStatus_StateReady;
            }
            return Properties.Resources.AppStatus_StateReady;
        }

        #region properties

        public string StateString
        {
            get { return _StateString; }
            set { _StateString = value; NotifyOfPropertyChange(() => StateString); }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; NotifyOfPropertyChange(() => Message); }
        }
        public Brush MessageBackColor
        {
            get { return _MessageBackColor; }
            set { _MessageBackColor = value; NotifyOfPropertyChange(() => MessageBackColor); }
        }
        public Brush MessageForeColor
        {
            get { return _MessageForeColor; }
            set { _MessageForeColor = value; NotifyOfPropertyChange(() => MessageForeColor); }
        }
        public string RecorderState
        {
            get { return _RecorderState; }
            set { _RecorderState = value; NotifyOfPropertyChange(() => RecorderState); }
        }
        #endregion
    }
}

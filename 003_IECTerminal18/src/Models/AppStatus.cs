/*
 * Holds the application's current state and status message, and raises AppStateChangedEvent
 * whenever they are updated through the Update methods. Each notification has a Kind. State and
 * message updates send AppStatus with State and Message filled in. Recorder updates send Recorder
 * with only RecorderState filled in, so listeners must check Kind before reading the other fields.
 * Setting State or Message directly through the properties raises no event.
 */
using IECTerminal18.Interfaces;
using System;
using System.ComponentModel.Composition;

namespace IECTerminal18.Models
{
    [Export(typeof(IAppStatus))]
    public class AppStatus: IAppStatus
    {
        #region private
        protected AppStates _State;
        protected string _Message;
        #endregion

        public event EventHandler<AppStateEventArgs> AppStateChangedEvent;

        public AppStatus()
        {
            State = AppStates.Initializing;
            // No handler can be attached before the constructor runs, so this initial notification
            // reaches no listener.
            OnAppStateChanged(State, "");
        }

        public string SourceName
        { get { return "Term18"; } }

        protected void OnAppStateChanged(AppStates state, string message)
        {
            if (null != AppStateChangedEvent) // there are listners out there
                AppStateChangedEvent(this, new AppStateEventArgs()
                {
                    Kind = AppStateEventArgs.Kinds.AppStatus,
                    State = state,
                    Message = message
                });
        }

        protected void OnRecorderStateChanged(bool state)
        {
            if (null != AppStateChangedEvent) // there are listners out there
                AppStateChangedEvent(this, new AppStateEventArgs()
                {
                    Kind = AppStateEventArgs.Kinds.Recorder,
                    Message = "",
                    RecorderState = state
                });
        }

        public AppStates State
        {
            get { return _State; }
            set { _State = value; }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
       
        public void UpdateMessage(string message)
        {
            Message = message;
            OnAppStateChanged(State, Message);
        }

        public void UpdateState(AppStates state)
        {
            State = state;
            // The notification carries an empty message, but the stored Message is left unchanged.
            OnAppStateChanged(State, "");
        }

        public void UpdateStateAndMessage(AppStates state, string message)
        {
            State = state;
            Message = message;
            OnAppStateChanged(State, Message);
        }


        /// <summary>
        /// Gets a value indicating whether this instance can execute command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can execute command; otherwise, <c>false</c>.
        /// </value>
        public bool CanExecuteCommand
        {
            get
            {
                // Commands are allowed only in Ready or Error; every other state, including
                // Initializing, blocks them.
                return ((State == AppStates.Ready)
                    || (State == AppStates.Error));
            }
        }


        public void UpdateRecorderState(bool state)
        {
            // The recorder state is not stored here; it is only forwarded to listeners.
            OnRecorderStateChanged(state);
        }
    }
}

/*
 * Declares the application status contract: a current AppStates value, message updates, a
 * command-availability flag and a recorder flag. Changes are announced through
 * AppStateChangedEvent.
 */
using IECTerminal18.Models;
using System;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Interface for the application status management.
    /// </summary>
    public interface IAppStatus
    {
        event EventHandler<AppStateEventArgs> AppStateChangedEvent;

        string SourceName { get; }

        AppStates State { get; }

        void UpdateState(AppStates state);

        void UpdateMessage(string message);

        void UpdateStateAndMessage(AppStates state, string message);

        bool CanExecuteCommand { get; }

        void UpdateRecorderState(bool state);
    }
}

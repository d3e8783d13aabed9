/*
 * Backs a modal input dialog. The window title and default prompt come from resources, and the
 * prompt can be replaced through ScriptMessage. The user's text is kept in InputMessage, and
 * OkExecute closes the dialog with a true result.
 */
using IECTerminal18.Messages;
using IECTerminal18.Services;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(ScriptInputViewModel))]
    public class ScriptInputViewModel : Screen
    {
        private string _ScriptMessage;
        private string _InputMessage;
        private bool _InputBoxIsFocused;

        [ImportingConstructor]
        public ScriptInputViewModel()
        {
            // The prompt starts as the resource text, so a caller that never sets ScriptMessage
            // shows that default.
            _ScriptMessage = Properties.Resources.ScriptInputViewModel_ScriptMessage;
        }

        public string WindowTitle
        {
            get { return Properties.Resources.ScriptInputViewModel_WindowTitle; }
        }

        public string ScriptMessage
        {
            get { return _ScriptMessage; }
            set
            {
                _ScriptMessage = value;
                NotifyOfPropertyChange("ScriptMessage");
            }
        }

        public string InputMessage
        {
            get { return _InputMessage; }
            set
            {
                _InputMessage = value;
                NotifyOfPropertyChange("InputMessage");
            }
        }

        /// <summary>
        /// Raises a change notification on every set, even an unchanged one, so a bound view sees
        /// each assignment of the flag.
        /// </summary>
        public bool InputBoxIsFocused
        {
            get { return _InputBoxIsFocused; }
            set
            {
                _InputBoxIsFocused = value;
                NotifyOfPropertyChange("InputBoxIsFocused");
            }
        }

        /// <summary>
        /// Closes the dialog as confirmed; the caller reads InputMessage once the dialog has closed.
        /// </summary>
        public void OkExecute()
        {
            TryClose(true);
        }
    }
}

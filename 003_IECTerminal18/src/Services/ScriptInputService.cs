/*
 * Supplies user input to running scripts by showing a modal input dialog. GetInput may be called
 * from any thread. It passes the work to the UI dispatcher, waits for the dialog to close, and
 * returns the entered text, or an empty string if nothing came back.
 */
using Caliburn.Micro;
using IECTerminal18.ViewModels;
using System;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Windows;
using System.Windows.Threading;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;

namespace IECTerminal18.Services
{
    [Export(typeof(IIECScriptInput))]
    public class ScriptInputService : IIECScriptInput
    {
        private IWindowManager _WindowManager;

        [ImportingConstructor]
        public ScriptInputService(IWindowManager windowManager)
        {
            _WindowManager = windowManager;
        }

        delegate string GetInputDelegate(string[] parameter);

        public string GetInput(string[] parameter)
        {
            // Dispatcher.Invoke blocks the calling thread until GetInputInvoked returns, so the
            // script waits for the user.
            object input = Application.Current.Dispatcher.Invoke(new GetInputDelegate(this.GetInputInvoked), DispatcherPriority.Input, new object[] { parameter });
            if (input == null)
                return string.Empty;
            return Convert.ToString(input);
        }

       
        public string GetInputInvoked(string[] parameter)
        {
            ScriptInputViewModel model = new ScriptInputViewModel();
            model.InputBoxIsFocused = true;
            // Only the first parameter is shown as the prompt; any further ones are ignored.
            if ((parameter != null) && (parameter.Length > 0))
                model.ScriptMessage = parameter[0];
     
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
           
            // The first application window is taken as the owner, so the dialog centres over it.
            settings.Owner = Application.Current.Windows[0];
            // A cancelled dialog gives no input; a null value becomes an empty string in
            // GetInput.
            if (_WindowManager.ShowDialog(model, null, settings) != true)
                return string.Empty;
            return model.InputMessage;
        }
    }
}

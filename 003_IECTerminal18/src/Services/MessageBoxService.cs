/*
 * Shows modal WPF message boxes for information, for yes/no/cancel questions and for errors, and
 * is exported as IMessageBoxService; only the question box reports back which button the user
 * chose.
 */
using IECTerminal18.Interfaces;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace IECTerminal18.Services
{
    [Export(typeof(IMessageBoxService))]
    public class MessageBoxService: IMessageBoxService
    {
        public void ShowInformationBox(string msg, string caption)
        {
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }

          /// <summary>
        /// Question messagebox
        /// </summary>
        /// <param name="msg">Message text</param>
        /// <param name="caption">Caption</param>
        /// <returns>returns null if Cancel is pressed</returns>
        public bool? ShowQuestionBox(string msg, string caption)
        {
            // Cancel is the default result, and the box also returns it when closed without a
            // button choice.
            MessageBoxResult result = MessageBox.Show(msg, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Cancel)
                return null;

            // The mapping is: Cancel gives null, No gives false, and Yes, the only remaining
            // button, gives true.
            if (result == MessageBoxResult.No)
                return false;

            return true;
        }

        public void ShowErrorBox(string msg, string caption)
        {
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

    }
}

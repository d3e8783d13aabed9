/*
 * Declares message boxes for information, errors and questions; only the question returns a
 * nullable bool.
 */
namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// MessageBox interface.
    /// </summary>
    public interface IMessageBoxService
    {
        void ShowInformationBox(string msg, string caption);
        bool? ShowQuestionBox(string msg, string caption);
        void ShowErrorBox(string msg, string caption);
    }
}

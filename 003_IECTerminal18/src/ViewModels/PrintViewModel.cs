/*
 * Holds the fixed document shown by the print dialog. The menu's print actions set Document before
 * the dialog opens, and the setter notifies the bound view.
 */
using System.ComponentModel.Composition;
using System.Windows.Documents;

using Caliburn.Micro;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(PrintViewModel))]
    public class PrintViewModel : Screen
    {
        private FixedDocument _Document;

        [ImportingConstructor]
        public PrintViewModel()
        {
        }

        public FixedDocument Document
        {
            get
            {
                return _Document;
            }
            set
            {
                _Document = value;
                NotifyOfPropertyChange("Document");
            }
        }
    }
}

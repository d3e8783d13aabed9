using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for DlgProtocolView.xaml
    /// </summary>
    public partial class DlgProtocolView : Window
    {
        public DlgProtocolView()
        {
            InitializeComponent();
        }
    }
}

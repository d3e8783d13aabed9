using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for DlgLogView.xaml
    /// </summary>
    public partial class DlgLogView : Window
    {
        public DlgLogView()
        {
            InitializeComponent();
        }
    }
}

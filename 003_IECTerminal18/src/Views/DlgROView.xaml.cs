using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for DlgROView.xaml
    /// </summary>
    public partial class DlgROView : Window
    {
        public DlgROView()
        {
            InitializeComponent();
        }
    }
}

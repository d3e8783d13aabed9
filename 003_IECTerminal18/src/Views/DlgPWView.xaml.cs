using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for DlgPWView.xaml
    /// </summary>
    public partial class DlgPWView : Window
    {
        public DlgPWView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for DlgCommView.xaml
    /// </summary>
    public partial class DlgCommView : Window
    {
        public DlgCommView()
        {
            InitializeComponent();
        }
    }
}

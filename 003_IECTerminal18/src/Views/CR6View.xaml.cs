using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CR6View.xaml
    /// </summary>
    public partial class CR6View : UserControl
    {
        public CR6View()
        {
            InitializeComponent();
        }
    }
}

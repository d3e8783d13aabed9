using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CR2View.xaml
    /// </summary>
    public partial class CR2View : UserControl
    {
        public CR2View()
        {
            InitializeComponent();
        }
    }
}

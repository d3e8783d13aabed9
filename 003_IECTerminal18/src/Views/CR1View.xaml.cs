using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CR1View.xaml
    /// </summary>
    public partial class CR1View : UserControl
    {
        public CR1View()
        {
            InitializeComponent();
        }
    }
}

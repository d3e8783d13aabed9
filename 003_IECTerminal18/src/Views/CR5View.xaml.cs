using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CR5View.xaml
    /// </summary>
    public partial class CR5View : UserControl
    {
        public CR5View()
        {
            InitializeComponent();
        }
    }
}

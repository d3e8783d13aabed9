using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CR4View.xaml
    /// </summary>
    public partial class CR4View : UserControl
    {
        public CR4View()
        {
            InitializeComponent();
        }
    }
}

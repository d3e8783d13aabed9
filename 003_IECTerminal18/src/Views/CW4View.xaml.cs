using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CW4View.xaml
    /// </summary>
    public partial class CW4View : UserControl
    {
        public CW4View()
        {
            InitializeComponent();
        }
    }
}

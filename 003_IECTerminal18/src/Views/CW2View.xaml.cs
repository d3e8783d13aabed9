using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CW2View.xaml
    /// </summary>
    public partial class CW2View : UserControl
    {
        public CW2View()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CW1View.xaml
    /// </summary>
    public partial class CW1View : UserControl
    {
        public CW1View()
        {
            InitializeComponent();
        }
    }
}

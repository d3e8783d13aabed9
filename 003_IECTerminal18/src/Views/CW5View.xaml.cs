using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CW5View.xaml
    /// </summary>
    public partial class CW5View : UserControl
    {
        public CW5View()
        {
            InitializeComponent();
        }
    }
}

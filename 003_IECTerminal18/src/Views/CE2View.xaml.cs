using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CE2View.xaml
    /// </summary>
    public partial class CE2View : UserControl
    {
        public CE2View()
        {
            InitializeComponent();
        }
    }
}

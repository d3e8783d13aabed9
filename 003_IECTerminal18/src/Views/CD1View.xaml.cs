using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CD1View.xaml
    /// </summary>
    public partial class CD1View : UserControl
    {
        public CD1View()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for CROView.xaml
    /// </summary>
    public partial class CROView : UserControl
    {
        public CROView()
        {
            InitializeComponent();
        }
    }
}

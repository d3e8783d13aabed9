using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for MenuMainView.xaml
    /// </summary>
    public partial class MenuMainView : UserControl
    {
        public MenuMainView()
        {
            InitializeComponent();
        }
    }
}

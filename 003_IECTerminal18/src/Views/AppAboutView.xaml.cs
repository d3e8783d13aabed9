using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for AppAboutView.xaml
    /// </summary>
    public partial class AppAboutView : UserControl
    {
        public AppAboutView()
        {
            InitializeComponent();
        }
    }
}

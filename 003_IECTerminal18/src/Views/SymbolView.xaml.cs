using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for SymbolView.xaml
    /// </summary>
    public partial class SymbolView : Window
    {
        public SymbolView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for ScriptInputView.xaml
    /// </summary>
    public partial class ScriptInputView : Window
    {
        public ScriptInputView()
        {
            InitializeComponent();
        }
    }
}

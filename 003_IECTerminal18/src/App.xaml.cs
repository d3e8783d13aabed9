using System.Windows;

namespace IECTerminal18
{
    /// <summary>
    /// Interaction logic for App.xaml. The bootstrapper declared in its resources starts the
    /// application.
    /// </summary>
    public partial class App : Application
    {
    }
}

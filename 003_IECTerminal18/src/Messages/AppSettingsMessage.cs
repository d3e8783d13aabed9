/*
 * Message naming the settings source it comes from; None is the zero value, so it is the default
 * when Source is never set.
 */
namespace IECTerminal18.Messages
{
    public class AppSettingsMessage
    {
        public enum Sources
        {
            None = 0,
            SetupCommunication = 1,
            SetupProtocol = 2,
            SetupPassword = 3,
            ViewToolbars = 4,
            ConfigurationLoad = 5
        }

        public Sources Source { get; set; }
    }
}

/*
 * Message carrying a configuration file name, which the constructor sets to "Default".
 */
namespace IECTerminal18.Messages
{
    public class AppConfigurationMessage
    {
        public AppConfigurationMessage()
        {
            ConfigurationFileName = "Default";
        }

        public string ConfigurationFileName { get; set; }
    }
}

/*
 * Message naming one of six main menus, numbered from File at zero through Help at five.
 */
namespace IECTerminal18.Messages
{
    public class AppMenuToolbarMessage
    {
        public enum MainMenus
        {
            File = 0,
            View = 1,
            Command = 2,
            Tools = 3,
            Setup = 4,
            Help = 5
        }

        public MainMenus MainMenu { get; set; }
    }
}

/*
 * Edits four password entries held in the application settings through a Caliburn.Micro screen.
 * The constructor builds one IECPassword container from the eight stored setting values, one value
 * and one V value per entry. It then copies each entry's plain text into a bindable string field.
 * The view edits only those strings, and nothing reaches the container or the settings until
 * OkExecute. OkExecute pushes every entry back through the container and writes the container's
 * resulting value pairs into the settings. CancelExecute closes without that step, and because the
 * export is NonShared, each opening starts again from the stored settings.
 */
using System.Windows;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Ralvenor.Comms.IEC62056P21;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// ViewModel für die Passwörter.
    /// </summary>
    [Export(typeof(DlgPWViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DlgPWViewModel : Screen
    {
        /// <summary>
        /// Reference to the shared default settings object; the constructor reads from it and
        /// OkExecute writes to it.
        /// </summary>
        Properties.Settings appSettings = Properties.Settings.Default;
        /// <summary>
        /// Single container for all four entries, created in the constructor and reused by
        /// OkExecute, so it exists before any entry is read or stored.
        /// </summary>
        IECPassword _Password = null;
        /// <summary>
        /// Editable plain-text copies bound to the view; they stay apart from the container until
        /// OK is pressed.
        /// </summary>
        string _PasswordP1; string _PasswordP2; string _PasswordP5; string _PasswordTEA;

        #region Konstruktion
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public DlgPWViewModel()
        {
            // Passwort-Container
            this._Password = new Ralvenor.Comms.IEC62056P21.IECPassword(appSettings.ProtPasswordP1, appSettings.ProtPasswordP1V,
                appSettings.ProtPasswordP2, appSettings.ProtPasswordP2V,
                appSettings.ProtPasswordW5, appSettings.ProtPasswordW5V,
                appSettings.ProtPasswordTEA, appSettings.ProtPasswordTEAV);

            // Seed the editable fields from the container so the dialog opens showing the current
            // entries; the P5 field reads the PW5 slot, whose settings are named W5.
            this._PasswordP1 = this._Password.GetPlainText(Passwords.PW1);
            this._PasswordP2 = this._Password.GetPlainText(Passwords.PW2);
            this._PasswordP5 = this._Password.GetPlainText(Passwords.PW5);
            this._PasswordTEA = this._Password.GetPlainText(Passwords.TEA);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the window titel.
        /// </summary>
        public string WindowTitel { get { return (IECTerminal18.Properties.Resources.DlgPWViewModel_WindowTitle); } }
        /// <summary>
        /// Gets the password P1 header.
        /// </summary>
        public string PasswordP1Header { get { return (IECTerminal18.Properties.Resources.DlgPWViewModel_PasswordP1Header); } }
        /// <summary>
        /// Gets the password P2 header.
        /// </summary>
        public string PasswordP2Header { get { return (IECTerminal18.Properties.Resources.DlgPWViewModel_PasswordP2Header); } }
        /// <summary>
        /// Gets the password P5 header.
        /// </summary>
        public string PasswordP5Header { get { return (IECTerminal18.Properties.Resources.DlgPWViewModel_PasswordW5Header); } }
        /// <summary>
        /// Gets the password T e a header.
        /// </summary>
        public string PasswordTEAHeader { get { return (IECTerminal18.Properties.Resources.DlgPWViewModel_PasswordTEAHeader); } }

        /// <summary>
        /// Gets or sets the password P1.
        /// </summary>
        public string PasswordP1
        {
            get
            {
                return this._PasswordP1;
            }
            set
            {
                this._PasswordP1 = value;
                // The name passed must match the property name exactly, or the bound view does not
                // refresh.
                NotifyOfPropertyChange("PasswordP1");
            }
        }
        /// <summary>
        /// Gets or sets the password P2.
        /// </summary>
        public string PasswordP2
        {
            get
            {
                return this._PasswordP2;
            }
            set
            {
                this._PasswordP2 = value;
                NotifyOfPropertyChange("PasswordP2");
            }
        }
        /// <summary>
        /// Gets or sets the password P5.
        /// </summary>
        public string PasswordP5
        {
            get
            {
                return this._PasswordP5;
            }
            set
            {
                this._PasswordP5 = value;
                NotifyOfPropertyChange("PasswordP5");
            }
        }
        /// <summary>
        /// Gets or sets the password T e a.
        /// </summary>
        public string PasswordTEA
        {
            get
            {
                return this._PasswordTEA;
            }
            set
            {
                this._PasswordTEA = value;
                NotifyOfPropertyChange("PasswordTEA");
            }
        }
        #endregion

        #region DlgSettingsBottomView
        #region OkBUTTON
        /// <summary>
        /// Eingabe übernehmen und schließen
        /// </summary>
        public void OkExecute()
        {
            #region P1
            // A null or empty field is not passed to SetPassword; the slot is instead initialised
            // with two empty strings, which is how an entry gets cleared.
            if (string.IsNullOrEmpty(this.PasswordP1))
                this._Password.InitPassword(Passwords.PW1, string.Empty, string.Empty);
            else
                this._Password.SetPassword(Passwords.PW1, this.PasswordP1);

            // The settings take the container's PasswordP1 and PasswordP1V pair rather than the
            // typed text, the same pair the constructor hands back to IECPassword the next time
            // the dialog opens.
            appSettings.ProtPasswordP1 = this._Password.PasswordP1;
            appSettings.ProtPasswordP1V = this._Password.PasswordP1V;
            #endregion
            #region P2
            if (string.IsNullOrEmpty(this.PasswordP2))
                this._Password.InitPassword(Passwords.PW2, string.Empty, string.Empty);
            else
                this._Password.SetPassword(Passwords.PW2, this.PasswordP2);

            appSettings.ProtPasswordP2 = this._Password.PasswordP2;
            appSettings.ProtPasswordP2V = this._Password.PasswordP2V;
            #endregion
            #region P5
            if (string.IsNullOrEmpty(this.PasswordP5))
                this._Password.InitPassword(Passwords.PW5, string.Empty, string.Empty);
            else
                this._Password.SetPassword(Passwords.PW5, this.PasswordP5);

            // The P5 entry is stored under the W5-named settings and container properties,
            // matching the constructor.
            appSettings.ProtPasswordW5 = this._Password.PasswordW5;
            appSettings.ProtPasswordW5V = this._Password.PasswordW5V;
            #endregion
            #region TEA
            if (string.IsNullOrEmpty(this.PasswordTEA))
                this._Password.InitPassword(Passwords.TEA, string.Empty, string.Empty);
            else
                this._Password.SetPassword(Passwords.TEA, this.PasswordTEA);

            // TEA follows the same clear-or-set rule as the other three slots.
            appSettings.ProtPasswordTEA = this._Password.PasswordTEA;
            appSettings.ProtPasswordTEAV = this._Password.PasswordTEAV;
            #endregion

            // The dialog closes only after all four pairs have been written to the settings.
            base.TryClose();
        }
        #endregion

        #region CancelBUTTON
        /// <summary>
        /// Schließe ohne Änderungen zu übernehmen.
        /// </summary>
        public void CancelExecute()
        {
            // Leaves the container and the settings untouched; the edited strings are dropped with
            // this non-shared instance.
            base.TryClose();
        }
        #endregion
        #endregion
    }
}

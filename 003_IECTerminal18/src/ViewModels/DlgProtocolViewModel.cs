/*
 * Edits the protocol settings: device address, protocol mode, access manufacturer and level,
 * timeouts, frame size and retry count. Setup loads every value from Properties.Settings.Default
 * into bindable properties, and the view edits only those properties. The manufacturer selection
 * drives the access level list: its setter filters the library's access level table to that
 * manufacturer and preselects the first entry. OkExecute runs Accept, which copies the properties
 * back into the settings and then publishes an AppSettingsMessage through the injected event
 * aggregator. DefaultExecute only refills the properties, and CancelExecute discards them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Models;
using IECTerminal18.Messages;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// ViewModel für Protokolleinstellungen
    /// </summary>
    [Export(typeof(DlgProtocolViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DlgProtocolViewModel : Screen
    {
        /// <summary>
        /// Injected through the importing constructor; used only to publish the settings-changed
        /// message.
        /// </summary>
        IEventAggregator _EventAggregator = null;
        /// <summary>
        /// True only while Setup runs; OnAppSettingsChanged publishes nothing while it is set.
        /// </summary>
        bool _IsAppConfigurationMessage = false;
        /// <summary>
        /// Access levels offered in the view; replaced with a freshly filtered array whenever a
        /// manufacturer is assigned.
        /// </summary>
        IList<ProtAccessLevel> _ProtAccessLevelList = default(IList<ProtAccessLevel>);
        ProtAccessManu _SelectedAccessManu = default(ProtAccessManu);
        ProtAccessLevel _SelectedAccessLevel = default(ProtAccessLevel);
        ProtProtocolMode _SelectedProtocolMode = default(ProtProtocolMode);
        /// <summary>
        /// Backing fields for values copied one to one between the settings and the view.
        /// </summary>
        string _ProtDeviceAddress;
        int _ProtReactionTimeMS;
        int _ProtFrameSize;
        int _ProtFirstByteTimeoutMS;
        int _ProtInterByteTimeoutMS;
        int _ProtTriesMax;

        #region Konstruktion
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public DlgProtocolViewModel(IEventAggregator eventAggregator)
        {
            // Keep the aggregator for Accept, then fill every property from the stored settings.
            _EventAggregator = eventAggregator;

            Setup();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string WindowTitle { get { return (IECTerminal18.Properties.Resources.DlgProtocolViewModel_WindowTitle); } }
        #endregion

        #region Setup
        /// <summary>
        /// Setup der Werte.
        /// </summary>
        void Setup()
        {
            // Mark the load phase so assignments made while loading are not treated as user
            // changes.
            this._IsAppConfigurationMessage = true;

            // Setup
            this.ProtAccessLevelList =
                Ralvenor.Comms.IEC62056P21.IEC.AccessLevelList
                .Where(p => (int)p.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer).ToArray();
            // Stored integers are matched against the casted enum values of the library lists;
            // FirstOrDefault yields null when a stored number has no entry.
            this.SelectedProtocolMode = Ralvenor.Comms.IEC62056P21.IEC.ProtocolModeList
                .Where(m => (int)m.ProtocolMode == Properties.Settings.Default.ProtProtocolMode).FirstOrDefault();
            // Assigning the manufacturer also rebuilds ProtAccessLevelList and preselects its
            // first level, overwriting the list set just above.
            this.SelectedAccessManu = Ralvenor.Comms.IEC62056P21.IEC.AccessManuList
                .Where(m => (int)m.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer).FirstOrDefault();
            // Must follow the manufacturer line because it reads SelectedAccessManu. It replaces
            // the setter's first-entry pick with the stored level. Example: stored manufacturer 2
            // and level 3 select the entry whose Manufacturer and AccessLevel cast to 2 and 3, or
            // null if none exists.
            this.SelectedAccessLevel = Ralvenor.Comms.IEC62056P21.IEC.AccessLevelList
                .Where(l => l.Manufacturer == this.SelectedAccessManu.Manufacturer && (int)l.AccessLevel == Properties.Settings.Default.ProtAccessLevel).FirstOrDefault();
            this.ProtDeviceAddress = Properties.Settings.Default.ProtDeviceAddress;
            this.ProtReactionTimeMS = Properties.Settings.Default.ProtReactionTimeMS;
            this.ProtFrameSize = Properties.Settings.Default.ProtFrameSize;
            this.ProtFirstByteTimeoutMS = Properties.Settings.Default.ProtFirstByteTimeoutMS;
            this.ProtInterByteTimeoutMS = Properties.Settings.Default.ProtInterByteTimeoutMS;
            // The retry count is kept under the ComTrialsMax setting; Accept writes it back under
            // the same name.
            this.ProtTriesMax = Properties.Settings.Default.ComTrialsMax;

            // Loading is done; from here on Accept may publish.
            this._IsAppConfigurationMessage = false;
        }
        #endregion

        #region Default
        /// <summary>
        /// Setup der Default-Werte.
        /// </summary>
        void Default()
        {
            // Setup
            this.ProtAccessLevelList = Ralvenor.Comms.IEC62056P21.IEC.AccessLevelList
                .Where(p => p.Manufacturer == AccessManufactures.None).ToArray();
            // Defaults only set the properties; nothing reaches the settings until OK, so pressing
            // Cancel after Default keeps the stored values.
            this.SelectedProtocolMode = Ralvenor.Comms.IEC62056P21.IEC.ProtocolModeList
                .Where(m => m.ProtocolMode == ProtocolModes.ModeA).FirstOrDefault();
            // As in Setup, this setter narrows the level list to the None manufacturer and selects
            // its first entry before the next statement overrides the level.
            this.SelectedAccessManu = Ralvenor.Comms.IEC62056P21.IEC.AccessManuList
                .Where(m => m.Manufacturer == AccessManufactures.None).FirstOrDefault();
            // This picks the first Level_1_NoPW entry from the full AccessLevelList, not from the
            // narrowed list. It replaces the level the manufacturer setter chose.
            this.SelectedAccessLevel = Ralvenor.Comms.IEC62056P21.IEC.AccessLevelList
                .Where(l => l.AccessLevel == AccessLevels.Level_1_NoPW).FirstOrDefault();
            // Fixed fallback values: empty address, 200 ms reaction time, frame size 16, 4000 ms
            // first-byte and 1500 ms inter-byte timeouts, and 3 tries.
            this.ProtDeviceAddress = "";
            this.ProtReactionTimeMS = 200;
            this.ProtFrameSize = 16;
            this.ProtFirstByteTimeoutMS = 4000;
            this.ProtInterByteTimeoutMS = 1500;
            this.ProtTriesMax = 3;
        }
        #endregion

        #region Accept
        /// <summary>
        /// Annehmen
        /// </summary>
        void Accept()
        {
            // Enum values are stored as integers, the form Setup casts back when matching. These
            // member reads need a manufacturer, a level and a mode to be selected; a null
            // selection throws here.
            Properties.Settings.Default.ProtAccessManufacturer = (int)this.SelectedAccessManu.Manufacturer;
            Properties.Settings.Default.ProtAccessLevel = (int)this._SelectedAccessLevel.AccessLevel;
            Properties.Settings.Default.ProtProtocolMode = (int)this.SelectedProtocolMode.ProtocolMode;
            Properties.Settings.Default.ProtDeviceAddress = this.ProtDeviceAddress;
            Properties.Settings.Default.ProtReactionTimeMS = this.ProtReactionTimeMS;
            Properties.Settings.Default.ProtFrameSize = this.ProtFrameSize;
            Properties.Settings.Default.ProtFirstByteTimeoutMS = this.ProtFirstByteTimeoutMS;
            Properties.Settings.Default.ProtInterByteTimeoutMS = this.ProtInterByteTimeoutMS;
            // The retry count goes to ComTrialsMax, the setting Setup read it from.
            Properties.Settings.Default.ComTrialsMax = this.ProtTriesMax;

            // Listeners are notified only after every setting is written, so receivers see the
            // complete set.
            OnAppSettingsChanged();
        }
        #endregion

        #region OnAppSettingsChanged
        /// <summary>
        /// Informiert alle, daß Änderungen an den Settings vorgenommen wurden.
        /// </summary>
        void OnAppSettingsChanged()
        {
            // Skipped while Setup is loading. Accept runs after Setup has reset the flag, so
            // pressing OK publishes the message on the UI thread with SetupProtocol as source.
            if (!this._IsAppConfigurationMessage)
                 // Meldung absenden lassen
                _EventAggregator.PublishOnUIThread(new AppSettingsMessage() { Source = AppSettingsMessage.Sources.SetupProtocol });
        }
        #endregion

        #region Binding-Properties
        /// <summary>
        /// Liste mit den verfügbaren ProtAccessProtocols
        /// </summary>
        public IList<ProtProtocolMode> ProtocolModeList
        {
            // This list and the manufacturer list below come straight from the library's static
            // tables, unfiltered.
            get { return Ralvenor.Comms.IEC62056P21.IEC.ProtocolModeList; }
        }
        /// <summary>
        /// Liste der verfügbaren AccessManufactures
        /// </summary>
        public IList<ProtAccessManu> ProtAccessManuList
        {
            get { return Ralvenor.Comms.IEC62056P21.IEC.AccessManuList; }
        }
        /// <summary>
        /// Gets the prot access level list.
        /// </summary>
        public IList<ProtAccessLevel> ProtAccessLevelList
        {
            get
            {
                return this._ProtAccessLevelList;
            }
            set
            {
                this._ProtAccessLevelList = value;
                // Raised so the level selector rebinds to the newly filtered array.
                NotifyOfPropertyChange("ProtAccessLevelList");
            }
        }
        /// <summary>
        /// Gets or sets the selected access manu.
        /// </summary>
        public ProtAccessManu SelectedAccessManu
        {
            get { return this._SelectedAccessManu; }
            set
            {
                this._SelectedAccessManu = value;
                NotifyOfPropertyChange("SelectedAccessManu");

                // A null manufacturer leaves the level list and the level selection as they were.
                if (value != null)
                {
                    this.ProtAccessLevelList =
                        Ralvenor.Comms.IEC62056P21.IEC.AccessLevelList
                        .Where(p => p.Manufacturer == value.Manufacturer).ToArray();
                    // Preselect the first level of the new manufacturer. An empty filtered array
                    // makes this index throw, so each manufacturer needs at least one level entry.
                    this.SelectedAccessLevel = this.ProtAccessLevelList[0];
                }
            }
        }
        /// <summary>
        /// Gets or sets the selected access level.
        /// </summary>
        /// <value>The selected access level.</value>
        public ProtAccessLevel SelectedAccessLevel
        {
            get { return this._SelectedAccessLevel; }
            // Accept reads the backing field directly, which holds the same value as this
            // property.
            set { this._SelectedAccessLevel = value; NotifyOfPropertyChange("SelectedAccessLevel"); }
        }
        /// <summary>
        /// Gets or sets the selected protocol mode.
        /// </summary>
        /// <value>The selected protocol mode.</value>
        public ProtProtocolMode SelectedProtocolMode
        {
            get { return this._SelectedProtocolMode; }
            set { this._SelectedProtocolMode = value; NotifyOfPropertyChange("SelectedProtocolMode"); }
        }
        /// <summary>
        /// Gets or sets the prot device address.
        /// </summary>
        public string ProtDeviceAddress
        {
            get
            {
                return this._ProtDeviceAddress;
            }
            set
            {
                this._ProtDeviceAddress = value;
                NotifyOfPropertyChange("ProtDeviceAddress");
            }
        }
        /// <summary>
        /// Gets or sets the prot reaction time MS.
        /// </summary>
        public int ProtReactionTimeMS
        {
            get
            {
                return this._ProtReactionTimeMS;
            }
            set
            {
                this._ProtReactionTimeMS = value;
                NotifyOfPropertyChange("ProtReactionTimeMS");
            }
        }
        /// <summary>
        /// Gets or sets the size of the prot frame.
        /// </summary>
        public int ProtFrameSize
        {
            get
            {
                return this._ProtFrameSize;
            }
            set
            {
                this._ProtFrameSize = value;
                NotifyOfPropertyChange("ProtFrameSize");
            }
        }
        /// <summary>
        /// Gets or sets the prot first byte timeout MS.
        /// </summary>
        public int ProtFirstByteTimeoutMS
        {
            get
            {
                return this._ProtFirstByteTimeoutMS;
            }
            set
            {
                this._ProtFirstByteTimeoutMS = value;
                NotifyOfPropertyChange("ProtFirstByteTimeoutMS");
            }
        }
        /// <summary>
        /// Gets or sets the prot inter byte timeout MS.
        /// </summary>
        public int ProtInterByteTimeoutMS
        {
            get
            {
                return this._ProtInterByteTimeoutMS;
            }
            set
            {
                this._ProtInterByteTimeoutMS = value;
                NotifyOfPropertyChange("ProtInterByteTimeoutMS");
            }
        }
        /// <summary>
        /// Gets or sets the prot tries max.
        /// </summary>
        public int ProtTriesMax
        {
            get
            {
                return this._ProtTriesMax;
            }
            set
            {
                this._ProtTriesMax = value;
                NotifyOfPropertyChange("ProtTriesMax");
            }
        }
        #endregion

        #region DlgSettingsBottomView
        #region DefaultBUTTON
        /// <summary>
        /// Default
        /// </summary>
        public void DefaultExecute()
        {
            // Refills the dialog with defaults without closing it or touching the settings.
            Default();
        }
        #endregion

        #region CancelBUTTON
        /// <summary>
        /// Abbrechen
        /// </summary>
        public void CancelExecute()
        {
            // Closes without Accept, so the settings stay as loaded and no message is sent.
            base.TryClose();
        }
        #endregion

        #region OkBUTTON
        /// <summary>
        /// OK
        /// </summary>
        public void OkExecute()
        {
            // Accept comes first so the settings are stored and the message sent before the screen
            // closes.
            Accept();
            base.TryClose();
        }
        #endregion
        #endregion
    }
}

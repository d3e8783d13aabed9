/*
 * Keeps a toolbar's bindable state in step with Properties.Settings.Default. Loading goes from
 * settings to properties: the configuration handler reloads every group, and the settings handler
 * reloads one group. Saving goes the other way: a user edit in a setter is written back to
 * settings. Both handlers raise _IsAppSettingsActive while loading, so the channel, serial, TCP
 * and protocol setters skip their write-back, but the toolbar band, index and visibility setters
 * always write. Command methods fetch other view models through IoC and forward to their execute
 * calls and can-execute flags, which are refreshed when an AppMenuToolbarMessage for the Command
 * menu arrives.
 */
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Models;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// Registered with MEF under its own concrete type, so importers ask for ToolbarViewModel
    /// itself rather than an interface.
    /// </summary>
    [Export(typeof(ToolbarViewModel))]
    public class ToolbarViewModel : PropertyChangedBase, IHandle<AppSettingsMessage>, IHandle<AppConfigurationMessage>, IHandle<AppMenuToolbarMessage>
    {
        /// <summary>
        /// Source of serial port lists: ReloadComPortsAsync builds a fresh list, while ComPorts is
        /// read as it stands by the communication-settings handler.
        /// </summary>
        private ISysCapability _SysCapability;
        private IEventAggregator _EventAggregator;
        /// <summary>
        /// Moved to Initializing at the start of a configuration load and back to Ready once the
        /// port list has been loaded.
        /// </summary>
        private IAppStatus _AppStatus;
        
        // setup channel interface
        private bool _IsAppSettingsActive; // called from  within code not from gui
        private ComChannel _SelectedComChannel;

        private string _ComTcpAddress;
        private int _ComTcpPort;
        private int _ComTcpTimeout;

        /// <summary>
        /// Replaced as a whole on each port reload and never edited in place; the setter raises the
        /// change for the view.
        /// </summary>
        private IList<SerialItem> _SerialItemList;
        private SerialItem _SelectedSerialItem;
        private ComPortType _SelectedComPortType;
        private ComBaudrate _SelectedStartBaudrate;
        private ComBaudrate _SelectedMaxBaudrate;
        private int _ComBdSwitchOffset;

        /// <summary>
        /// Holds only the levels of one manufacturer, so the level chooser never offers levels from
        /// another manufacturer.
        /// </summary>
        private IList<ProtAccessLevel> _ProtAccessLevelList;
        private ProtAccessManu _SelectedAccessManu;
        private ProtAccessLevel _SelectedAccessLevel;
        private ProtProtocolMode _SelectedProtocolMode;
        private string _ProtDeviceAddress;
        private int _ProtReactionTimeMS;
        private int _ProtFrameSize;
        private int _ProtFirstByteTimeoutMS;
        private int _ProtInterByteTimeoutMS;
        private int _ProtTriesMax;

        // --------------------------- toolbar posistioning
        private int _ToolbarChannelBand;
        private int _ToolbarSerialBand;
        private int _ToolbarEthernetBand;
        private int _ToolbarProtocolBand;
        private int _ToolbarCommandBand;

        private int _ToolbarChannelBandIdx;
        private int _ToolbarSerialBandIdx;
        private int _ToolbarEthernetBandIdx;
        private int _ToolbarProtocolBandIdx;
        private int _ToolbarCommandBandIdx;

        // --------------------------- toolbar visibillity
        private bool _ToolbarChannelVisibillity;
        private bool _ToolbarSerialVisibillity;
        private bool _ToolbarEthernetVisibillity;
        private bool _ToolbarProtocolVisibillity;
        private bool _ToolbarCommandVisibillity;

        #region constructor
        /// <summary>
        /// MEF supplies the three services. The constructor runs a full configuration load at once,
        /// so the toolbar shows stored settings as soon as it is created.
        /// </summary>
        [ImportingConstructor]
        public ToolbarViewModel(
            ISysCapability sysCapability, IAppStatus appStatus, IEventAggregator eventAggregator
            )
        {
            _SysCapability = sysCapability;
            _AppStatus = appStatus;

            _EventAggregator = eventAggregator;
            // Subscription comes before the first load so that messages published later reach the
            // handlers below.
            _EventAggregator.Subscribe(this);
            // loading app default at opening
            this.Handle(new AppConfigurationMessage() { ConfigurationFileName = "Default" });

        }
        #endregion

        // --------------------------- core GUI ----------------------------- //
        #region core GUI
        //! configuration changed
        public async void Handle(AppConfigurationMessage message)
        {
            // Marks that values are coming from settings and not from the user. Setters that check
            // this flag then skip writing back, so loading does not overwrite the settings it is
            // reading from.
            _IsAppSettingsActive = true;
            _AppStatus.UpdateState(AppStates.Initializing);

            // Built before the manufacturer is selected, because the SelectedAccessManu setter
            // only rebuilds this list when the flag is clear, and here it is set.
            ProtAccessLevelList = IEC.AccessLevelList
                .Where(p => (int)p.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer)
                .ToArray();

            // FirstOrDefault yields null when no channel carries the stored number. The setter
            // accepts the null and skips its own logic, so the combo box is left empty.
            SelectedComChannel = IEC.ChannelList.Where(c => (int)c.Channel == Properties.Settings.Default.ComChannel).FirstOrDefault();

            ComTcpAddress = Properties.Settings.Default.ComTcpAddress;
            ComTcpPort = Properties.Settings.Default.ComTcpPort;
            ComTcpTimeout = Properties.Settings.Default.ComTcpTimeout;

            // Each lookup matches the stored integer against the enum or value of a list entry; an
            // unmatched value gives null rather than an error.
            SelectedComPortType = IEC.ComPortTypeList.Where(t => (int)t.PortType == Properties.Settings.Default.ComPortType).FirstOrDefault();
            // Start and maximum baud rates come from separate lists, so a rate that appears in
            // only one list resolves only for that selection. For example, a stored start rate
            // missing from BaudrateListStart leaves SelectedStartBaudrate null.
            SelectedStartBaudrate =  IEC.BaudrateListStart.Where(b => b.Baudrate == Properties.Settings.Default.ComStartBaudrate).FirstOrDefault();
            SelectedMaxBaudrate = IEC.BaudrateListMax.Where(b => b.Baudrate == Properties.Settings.Default.ComMaxBaudrate).FirstOrDefault();
            ComBdSwitchOffset = Properties.Settings.Default.ComBdSwitchOffset;

            SelectedProtocolMode = IEC.ProtocolModeList.Where(m => (int)m.ProtocolMode == Properties.Settings.Default.ProtProtocolMode).FirstOrDefault();

            // If the stored manufacturer number matches no entry, SelectedAccessManu becomes null.
            // Reading its Manufacturer inside the level filter then throws as soon as a level is
            // tested, and control passes to the catch.
            try
            {
                SelectedAccessManu = IEC.AccessManuList.Where(m => (int)m.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer).FirstOrDefault();
                SelectedAccessLevel = IEC.AccessLevelList.Where(l => l.Manufacturer == SelectedAccessManu.Manufacturer && (int)l.AccessLevel == Properties.Settings.Default.ProtAccessLevel).FirstOrDefault();
            }
            catch
            {
                // Falls back to the first manufacturer and the first of its levels. The flag is
                // still set, so neither is saved, and the level list is rebuilt here.
                this.SelectedAccessManu = IEC.AccessManuList[0];
                // Rebuilt here because the list built earlier was filtered by the stored
                // manufacturer number, which matched nothing.
                ProtAccessLevelList = IEC.AccessLevelList.Where(p => p.Manufacturer == SelectedAccessManu.Manufacturer).ToArray();
                this.SelectedAccessLevel = ProtAccessLevelList[0];
            }

            ProtDeviceAddress = Properties.Settings.Default.ProtDeviceAddress;
            ProtReactionTimeMS = Properties.Settings.Default.ProtReactionTimeMS;
            ProtFrameSize = Properties.Settings.Default.ProtFrameSize;
            ProtFirstByteTimeoutMS = Properties.Settings.Default.ProtFirstByteTimeoutMS;
            ProtInterByteTimeoutMS = Properties.Settings.Default.ProtInterByteTimeoutMS;
            // The retry limit is read from the setting named ComTrialsMax; ProtTriesMax writes
            // back to that same key.
            ProtTriesMax = Properties.Settings.Default.ComTrialsMax;

            // Visibility comes straight from settings here, even for the serial and ethernet bars.
            // The channel-based switch in SelectedComChannel runs only for user edits.
            ToolbarChannelVisibillity = Properties.Settings.Default.ToolbarChannelVisibillity;
            ToolbarSerialVisibillity = Properties.Settings.Default.ToolbarSerialVisibillity;
            ToolbarEthernetVisibillity = Properties.Settings.Default.ToolbarEthernetVisibillity;
            ToolbarProtocolVisibillity = Properties.Settings.Default.ToolbarProtocolVisibillity;
            ToolbarCommandVisibillity = Properties.Settings.Default.ToolbarCommandVisibillity;

            // The band and index setters ignore the flag, so each assignment below writes the
            // value it just read back into settings, leaving them unchanged.
            ToolbarChannelBand = Properties.Settings.Default.ToolbarChannelBand;
            ToolbarSerialBand = Properties.Settings.Default.ToolbarSerialBand;
            ToolbarEthernetBand = Properties.Settings.Default.ToolbarEthernetBand;
            ToolbarProtocolBand = Properties.Settings.Default.ToolbarProtocolBand;
            ToolbarCommandBand = Properties.Settings.Default.ToolbarCommandBand;

            ToolbarChannelBandIdx = Properties.Settings.Default.ToolbarChannelBandIdx;
            ToolbarSerialBandIdx = Properties.Settings.Default.ToolbarSerialBandIdx;
            ToolbarEthernetBandIdx = Properties.Settings.Default.ToolbarEthernetBandIdx;
            ToolbarProtocolBandIdx = Properties.Settings.Default.ToolbarProtocolBandIdx;
            ToolbarCommandBandIdx = Properties.Settings.Default.ToolbarCommandBandIdx;

            // The flag stays set until this await finishes. Any edit the user makes before the
            // port list arrives is shown, but not written to settings.
            SerialItemList = await _SysCapability.ReloadComPortsAsync();
            // Matched by port name only. If the stored port is no longer present, the selection is
            // null and the stored name is kept, because the setter ignores null.
            SelectedSerialItem = SerialItemList.Where(s => s.PortName == Properties.Settings.Default.ComPort).FirstOrDefault();

            // Ready is reported only after the port list has loaded, and the flag is cleared last,
            // so every assignment above runs without writing back.
            _AppStatus.UpdateState(AppStates.Ready);
            _IsAppSettingsActive = false;
        }

        /// <summary>
        /// Reloads only the group of properties named by message.Source, with the same write-back
        /// suppression as the configuration load. Any other source value changes nothing apart from
        /// toggling the flag.
        /// </summary>
        public void Handle(AppSettingsMessage message)
        {
            _IsAppSettingsActive = true;
            if (message.Source == AppSettingsMessage.Sources.SetupProtocol)
            {
                ProtDeviceAddress = Properties.Settings.Default.ProtDeviceAddress;

                // As in the configuration load, the level list must be filtered before the
                // manufacturer is set, because the manufacturer setter will not rebuild it while
                // the flag is set.
                ProtAccessLevelList = IEC.AccessLevelList
                    .Where(p => (int)p.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer)
                    .ToArray();

                SelectedProtocolMode = IEC.ProtocolModeList.Where(m => (int)m.ProtocolMode == Properties.Settings.Default.ProtProtocolMode).FirstOrDefault();
                SelectedAccessManu = IEC.AccessManuList.Where(m => (int)m.Manufacturer == Properties.Settings.Default.ProtAccessManufacturer).FirstOrDefault();
                // A level is selected only when both its manufacturer and its level number match.
                // If either fails to match, the selection is null.
                SelectedAccessLevel = IEC.AccessLevelList.Where(l => l.Manufacturer == SelectedAccessManu.Manufacturer && (int)l.AccessLevel == Properties.Settings.Default.ProtAccessLevel).FirstOrDefault();

                ProtDeviceAddress = Properties.Settings.Default.ProtDeviceAddress;
                ProtReactionTimeMS = Properties.Settings.Default.ProtReactionTimeMS;
                ProtFrameSize = Properties.Settings.Default.ProtFrameSize;
                ProtFirstByteTimeoutMS = Properties.Settings.Default.ProtFirstByteTimeoutMS;
                ProtInterByteTimeoutMS = Properties.Settings.Default.ProtInterByteTimeoutMS;
                ProtTriesMax = Properties.Settings.Default.ComTrialsMax;

            }
            else if (message.Source == AppSettingsMessage.Sources.SetupCommunication)
            {
                // Looks up the port in the list already held by _SysCapability, without reloading.
                // SerialItemList itself is not replaced, so the selected item may not be an
                // element of the list shown in the view.
                SelectedSerialItem = _SysCapability.ComPorts.Where(s => s.PortName == Properties.Settings.Default.ComPort).FirstOrDefault();
                SelectedComPortType = IEC.ComPortTypeList.Where(t => (int)t.PortType == Properties.Settings.Default.ComPortType).FirstOrDefault();
                SelectedStartBaudrate = IEC.BaudrateListStart.Where(b => b.Baudrate == Properties.Settings.Default.ComStartBaudrate).FirstOrDefault();
                SelectedMaxBaudrate = IEC.BaudrateListMax.Where(b => b.Baudrate == Properties.Settings.Default.ComMaxBaudrate).FirstOrDefault();
                ComBdSwitchOffset = Properties.Settings.Default.ComBdSwitchOffset;

                ComTcpAddress = Properties.Settings.Default.ComTcpAddress;
                ComTcpPort = Properties.Settings.Default.ComTcpPort;
                ComTcpTimeout = Properties.Settings.Default.ComTcpTimeout;
            }
            else if (message.Source == AppSettingsMessage.Sources.ViewToolbars)
            {
                // Only visibility is refreshed; band and index positions are not reread for this
                // source.
                ToolbarChannelVisibillity = Properties.Settings.Default.ToolbarChannelVisibillity;
                ToolbarSerialVisibillity = Properties.Settings.Default.ToolbarSerialVisibillity;
                ToolbarEthernetVisibillity = Properties.Settings.Default.ToolbarEthernetVisibillity;
                ToolbarProtocolVisibillity = Properties.Settings.Default.ToolbarProtocolVisibillity;
                ToolbarCommandVisibillity = Properties.Settings.Default.ToolbarCommandVisibillity;
            }
            // Cleared synchronously, because this handler has no await, unlike the configuration
            // handler.
            _IsAppSettingsActive = false;
        }

        /// <summary>
        /// Messages for any main menu other than Command are ignored.
        /// </summary>
        public void Handle(AppMenuToolbarMessage message)
        {
            if (message.MainMenu == AppMenuToolbarMessage.MainMenus.Command)
            {
                // Tells the view to read each Can guard again. Every guard asks the matching
                // command view model each time it is read, so this is how their enabled state is
                // refreshed. The strings must match the property names exactly.
                NotifyOfPropertyChange("CanR1Command");
                NotifyOfPropertyChange("CanR2Command");
                NotifyOfPropertyChange("CanR4Command");
                NotifyOfPropertyChange("CanR5Command");
                NotifyOfPropertyChange("CanR6Command");
                NotifyOfPropertyChange("CanW1Command");
                NotifyOfPropertyChange("CanW2Command");
                NotifyOfPropertyChange("CanW4Command");
                NotifyOfPropertyChange("CanW5Command");
                NotifyOfPropertyChange("CanE2Command");
                NotifyOfPropertyChange("CanStartScriptCommand");
                NotifyOfPropertyChange("CanStopScriptCommand");
                // AppR2FWVersion has no backing field and its setter raises no change, so this
                // notification is the only way a new value from settings reaches the view.
                NotifyOfPropertyChange("AppR2FWVersion");
            }
        }
        #endregion

        #region Channel

        /// <summary>
        /// Returns the library's channel array directly, so every read gives the same set of
        /// channels from IEC.ChannelList.
        /// </summary>
        public Ralvenor.Comms.IEC62056P21.Models.ComChannel[] ComChannelList
        {
            get
            {
                return IEC.ChannelList;
            }
        }

        public ComChannel SelectedComChannel
        {
            get { return _SelectedComChannel; }
            set
            {
                _SelectedComChannel = value;
                NotifyOfPropertyChange("SelectedComChannel");
                // Null selections and values loaded from settings are not stored. For a user edit,
                // the channel number is saved and the matching connection toolbar is shown.
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComChannel = (int)value.Channel;
                    // Serial shows the serial toolbar and hides the ethernet toolbar; every other
                    // channel does the reverse. The visibility setters save both choices
                    // themselves.
                    if (value.Channel == ComChannels.Serial)
                    {
                        ToolbarSerialVisibillity = true;
                        ToolbarEthernetVisibillity = false;
                    }
                    else
                    {
                        ToolbarSerialVisibillity = false;
                        ToolbarEthernetVisibillity = true;
                    }
                }


            }
        }
        #endregion

        #region setup ethernet COM -> TCP/IP
        /// <summary>
        /// The TCP setters follow one pattern: store the value, notify the view, and write to
        /// settings unless a load is under way. Unlike the selection setters, null or zero values
        /// are written as given.
        /// </summary>
        public string ComTcpAddress
        {
            get { return _ComTcpAddress; }
            set
            {
                _ComTcpAddress = value;
                NotifyOfPropertyChange("ComTcpAddress");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComTcpAddress = value;
                }
            }
        }

        public int ComTcpPort
        {
            get { return _ComTcpPort; }
            set
            {
                _ComTcpPort = value;
                NotifyOfPropertyChange("ComTcpPort");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComTcpPort = value;
                }
            }
        }

        public int ComTcpTimeout
        {
            get { return _ComTcpTimeout; }
            set
            {
                _ComTcpTimeout = value;
                NotifyOfPropertyChange("ComTcpTimeout");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComTcpTimeout = value;
                }
            }
        }
        #endregion


        #region setup serial
        /// <summary>
        /// Both baud-rate lists are passed through from IEC without copying or filtering.
        /// </summary>
        public IList<ComBaudrate> ComStartBaudrateList
        {
            get { return IEC.BaudrateListStart; }
        }

        public IList<ComBaudrate> ComMaxBaudrateList
        {
            get { return IEC.BaudrateListMax; }
        }

        /// <summary>
        /// Shows a wait cursor while the port list is rebuilt, then restores the default cursor.
        /// The current selection is not re-matched against the new list.
        /// </summary>
        public async void RelaodPorts()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Assigned through the property so that the view gets the change notification.
            this.SerialItemList = await _SysCapability.ReloadComPortsAsync();
            Mouse.OverrideCursor = null;
        }

        //! list of all serial port found
        public IList<SerialItem> SerialItemList
        {
            get { return _SerialItemList; }
            set
            {
                _SerialItemList = value;
                NotifyOfPropertyChange("SerialItemList");
            }
        }
        //! all known serial port types
        public IList<ComPortType> ComPortTypeList
        {
            get
            {
                return IEC.ComPortTypeList;
            }
        }
        /// <summary>
        /// The value saved to settings is only the port name. On the next load it is matched again
        /// by name against a freshly loaded list.
        /// </summary>
        public SerialItem SelectedSerialItem
        {
            get { return _SelectedSerialItem; }
            set
            {
                _SelectedSerialItem = value;
                NotifyOfPropertyChange("SelectedSerialItem");
                if (value != null && !_IsAppSettingsActive)
                {
                    // stor only port name - SerialItem(s) will loaded when app starts again
                    Properties.Settings.Default.ComPort = value.PortName;
                }
            }
        }
        public ComPortType SelectedComPortType
        {
            get { return _SelectedComPortType; }
            set
            {
                _SelectedComPortType = value;
                NotifyOfPropertyChange("SelectedComPortType");
                // As with the other selection setters, a null value (a failed lookup or a cleared
                // combo box) is never written, so the previous stored value stays.
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComPortType = (int)value.PortType;
                }
            }
        }
        public ComBaudrate SelectedStartBaudrate
        {
            get { return _SelectedStartBaudrate; }
            set
            {
                _SelectedStartBaudrate = value;
                NotifyOfPropertyChange("SelectedStartBaudrate");
                // The baud rate is stored as its numeric value and matched against
                // BaudrateListStart on load; the maximum rate is kept in the same way.
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComStartBaudrate = value.Baudrate;
                }
            }
        }
        public ComBaudrate SelectedMaxBaudrate
        {
            get { return _SelectedMaxBaudrate; }
            set
            {
                _SelectedMaxBaudrate = value;
                NotifyOfPropertyChange("SelectedMaxBaudrate");
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComMaxBaudrate = value.Baudrate;
                }
            }
        }

        /// <summary>
        /// Stored without any range check; whatever integer the view passes is saved.
        /// </summary>
        public int ComBdSwitchOffset
        {
            get { return _ComBdSwitchOffset; }
            set
            {
                _ComBdSwitchOffset = value;
                NotifyOfPropertyChange("ComBdSwitchOffset");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComBdSwitchOffset = value;
                }
            }
        }
        #endregion


        #region setup protocol
        public IList<ProtProtocolMode> ProtocolModeList
        {
            get { return IEC.ProtocolModeList; }
        }
        public IList<ProtAccessManu> ProtAccessManuList
        {
            get { return IEC.AccessManuList; }
        }
        /// <summary>
        /// Set only by the handlers and by SelectedAccessManu, always as an array filtered to a
        /// single manufacturer.
        /// </summary>
        public IList<ProtAccessLevel> ProtAccessLevelList
        {
            get { return _ProtAccessLevelList; }
            set
            {
                _ProtAccessLevelList = value;
                NotifyOfPropertyChange("ProtAccessLevelList");
            }
        }
        public ProtAccessManu SelectedAccessManu
        {
            get { return _SelectedAccessManu; }
            set
            {
                _SelectedAccessManu = value;
                NotifyOfPropertyChange("SelectedAccessManu");
                // A user change of manufacturer saves it, rebuilds the level list for it, and
                // selects that list's first level. Because the flag is clear, that level is saved
                // too, so the stored manufacturer and level stay consistent.
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtAccessManufacturer = (int)value.Manufacturer;
                    // The list has to be rebuilt before the index below is taken; otherwise
                    // element 0 would come from the previous manufacturer's levels.
                    ProtAccessLevelList = IEC.AccessLevelList
                        .Where(p => p.Manufacturer == value.Manufacturer)
                        .ToArray();

                    // Requires the manufacturer to have at least one level in IEC.AccessLevelList.
                    SelectedAccessLevel = ProtAccessLevelList[0];
                }
            }
        }
        public ProtAccessLevel SelectedAccessLevel
        {
            get { return _SelectedAccessLevel; }
            set
            {
                _SelectedAccessLevel = value;
                NotifyOfPropertyChange("SelectedAccessLevel");
                // Saved only while no load is running, so a level chosen automatically during a
                // load is not written back.
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtAccessLevel = (int)value.AccessLevel;
                }
            }
        }
        public ProtProtocolMode SelectedProtocolMode
        {
            get { return _SelectedProtocolMode; }
            set
            {
                _SelectedProtocolMode = value;
                NotifyOfPropertyChange("SelectedProtocolMode");
                if (value != null && !_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtProtocolMode = (int)value.ProtocolMode;
                }
            }
        }

        /// <summary>
        /// The protocol setters follow the same store, notify and guarded write-back pattern; the
        /// device address string is saved exactly as entered.
        /// </summary>
        public string ProtDeviceAddress
        {
            get { return _ProtDeviceAddress; }
            set
            {
                _ProtDeviceAddress = value;
                NotifyOfPropertyChange("ProtDeviceAddress");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtDeviceAddress = value;
                }
            }
        }

        public int ProtReactionTimeMS
        {
            get { return _ProtReactionTimeMS; }
            set
            {
                _ProtReactionTimeMS = value;
                NotifyOfPropertyChange("ProtReactionTimeMS");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtReactionTimeMS = value;
                }
            }
        }
        public int ProtFrameSize
        {
            get { return _ProtFrameSize; }
            set
            {
                _ProtFrameSize = value;
                NotifyOfPropertyChange("ProtFrameSize");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtFrameSize = value;
                }
            }
        }
        public int ProtFirstByteTimeoutMS
        {
            get { return _ProtFirstByteTimeoutMS; }
            set
            {
                _ProtFirstByteTimeoutMS = value;
                NotifyOfPropertyChange("ProtFirstByteTimeoutMS");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtFirstByteTimeoutMS = value;
                }
            }
        }
        public int ProtInterByteTimeoutMS
        {
            get { return _ProtInterByteTimeoutMS; }
            set
            {
                _ProtInterByteTimeoutMS = value;
                NotifyOfPropertyChange("ProtInterByteTimeoutMS");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ProtInterByteTimeoutMS = value;
                }
            }
        }
        /// <summary>
        /// Shown under the protocol group, but saved to the setting named ComTrialsMax.
        /// </summary>
        public int ProtTriesMax
        {
            get { return _ProtTriesMax; }
            set
            {
                _ProtTriesMax = value;
                NotifyOfPropertyChange("ProtTriesMax");
                if (!_IsAppSettingsActive)
                {
                    Properties.Settings.Default.ComTrialsMax = value;
                }
            }
        }

        #endregion

        #region toolbar postion

        /// <summary>
        /// Band and band-index setters write to settings on every assignment, whether from the view
        /// or from a load. A load therefore stores back the value it has just read.
        /// </summary>
        public int ToolbarChannelBand
        {
            get { return _ToolbarChannelBand; }
            set
            {
                _ToolbarChannelBand = value;
                NotifyOfPropertyChange("ToolbarChannelBand");
                Properties.Settings.Default.ToolbarChannelBand = value;
            }
        }

        public int ToolbarSerialBand
        {
            get { return _ToolbarSerialBand; }
            set
            {
                _ToolbarSerialBand = value;
                NotifyOfPropertyChange("ToolbarSerialBand");
                Properties.Settings.Default.ToolbarSerialBand = value;
            }
        }

        public int ToolbarEthernetBand
        {
            get { return _ToolbarEthernetBand; }
            set
            {
                _ToolbarEthernetBand = value;
                NotifyOfPropertyChange("ToolbarEthernetBand");
                Properties.Settings.Default.ToolbarEthernetBand = value;
            }
        }

        public int ToolbarProtocolBand
        {
            get { return _ToolbarProtocolBand; }
            set
            {
                _ToolbarProtocolBand = value;
                NotifyOfPropertyChange("ToolbarProtocolBand");
                Properties.Settings.Default.ToolbarProtocolBand = value;
            }
        }

        public int ToolbarCommandBand
        {
            get { return _ToolbarCommandBand; }
            set
            {
                _ToolbarCommandBand = value;
                NotifyOfPropertyChange("ToolbarCommandBand");
                Properties.Settings.Default.ToolbarCommandBand = value;
            }
        }

        /// <summary>
        /// The Idx properties keep each toolbar's position within its band, separately from the
        /// band number.
        /// </summary>
        public int ToolbarChannelBandIdx
        {
            get { return _ToolbarChannelBandIdx; }
            set
            {
                _ToolbarChannelBandIdx = value;
                NotifyOfPropertyChange("ToolbarChannelBandIdx");
                Properties.Settings.Default.ToolbarChannelBandIdx = value;
            }
        }

        public int ToolbarSerialBandIdx
        {
            get { return _ToolbarSerialBandIdx; }
            set
            {
                _ToolbarSerialBandIdx = value;
                NotifyOfPropertyChange("ToolbarSerialBandIdx");
                Properties.Settings.Default.ToolbarSerialBandIdx = value;
            }
        }

        public int ToolbarEthernetBandIdx
        {
            get { return _ToolbarEthernetBandIdx; }
            set
            {
                _ToolbarEthernetBandIdx = value;
                NotifyOfPropertyChange("ToolbarEthernetBandIdx");
                Properties.Settings.Default.ToolbarEthernetBandIdx = value;
            }
        }

        public int ToolbarProtocolBandIdx
        {
            get { return _ToolbarProtocolBandIdx; }
            set
            {
                _ToolbarProtocolBandIdx = value;
                NotifyOfPropertyChange("ToolbarProtocolBandIdx");
                Properties.Settings.Default.ToolbarProtocolBandIdx = value;
            }
        }

        public int ToolbarCommandBandIdx
        {
            get { return _ToolbarCommandBandIdx; }
            set
            {
                _ToolbarCommandBandIdx = value;
                NotifyOfPropertyChange("ToolbarCommandBandIdx");
                Properties.Settings.Default.ToolbarCommandBandIdx = value;
            }
        }
        #endregion

        #region toolbar visibillity
        /// <summary>
        /// Visibility setters also write on every assignment. SelectedComChannel relies on this to
        /// save its serial/ethernet choice without writing the settings itself.
        /// </summary>
        public bool ToolbarChannelVisibillity
        {
            get { return _ToolbarChannelVisibillity; }
            set
            {
                _ToolbarChannelVisibillity = value;
                NotifyOfPropertyChange("ToolbarChannelVisibillity");
                Properties.Settings.Default.ToolbarChannelVisibillity = value;
            }
        }

        public bool ToolbarSerialVisibillity
        {
            get { return _ToolbarSerialVisibillity; }
            set
            {
                _ToolbarSerialVisibillity = value;
                NotifyOfPropertyChange("ToolbarSerialVisibillity");
                Properties.Settings.Default.ToolbarSerialVisibillity = value;
            }
        }

        public bool ToolbarEthernetVisibillity
        {
            get { return _ToolbarEthernetVisibillity; }
            set
            {
                _ToolbarEthernetVisibillity = value;
                NotifyOfPropertyChange("ToolbarEthernetVisibillity");
                Properties.Settings.Default.ToolbarEthernetVisibillity = value;
            }
        }

        public bool ToolbarProtocolVisibillity
        {
            get { return _ToolbarProtocolVisibillity; }
            set
            {
                _ToolbarProtocolVisibillity = value;
                NotifyOfPropertyChange("ToolbarProtocolVisibillity");
                Properties.Settings.Default.ToolbarProtocolVisibillity = value;
            }
        }

        public bool ToolbarCommandVisibillity
        {
            get { return _ToolbarCommandVisibillity; }
            set
            {
                _ToolbarCommandVisibillity = value;
                NotifyOfPropertyChange("ToolbarCommandVisibillity");
                Properties.Settings.Default.ToolbarCommandVisibillity = value;
            }
        }
        #endregion

        #region -------------------commands ------------------------- //

        #region Command
        /// <summary>
        /// Readout has no Can guard, so nothing in this class can disable it.
        /// </summary>
        public void ReadoutCommand()
        {
            CROViewModel cro = IoC.Get<CROViewModel>();
            cro.CommandExecute();
        }

        public void R1Command()
        {
            CR1ViewModel cmdR1 = IoC.Get<CR1ViewModel>();
            cmdR1.CommandExecute();
        }

        /// <summary>
        /// Following the Caliburn.Micro convention, a Can property with the same name guards the
        /// matching action. It asks the command view model afresh on each read, and is refreshed
        /// only by the Command menu message.
        /// </summary>
        public bool CanR1Command
        {
            get
            {
                CR1ViewModel cmdR1 = IoC.Get<CR1ViewModel>();
                return cmdR1.CanCommandExecute;
            }
        }

        public void R2Command()
        {
            CR2ViewModel cmdR2 = IoC.Get<CR2ViewModel>();
            cmdR2.CommandExecute();
        }

        public bool CanR2Command
        {
            get
            {
                CR2ViewModel cmdR2 = IoC.Get<CR2ViewModel>();
                return cmdR2.CanCommandExecute;
            }
        }


        public void R4Command()
        {
            CR4ViewModel cmdR4 = IoC.Get<CR4ViewModel>();
            cmdR4.CommandExecute();
        }


        public bool CanR4Command
        {
            get
            {
                CR4ViewModel cmdR4 = IoC.Get<CR4ViewModel>();
                return cmdR4.CanCommandExecute;
            }
        }


        public void R5Command()
        {
            CR5ViewModel cmdR5 = IoC.Get<CR5ViewModel>();
            cmdR5.CommandExecute();
        }


        public bool CanR5Command
        {
            get
            {
                CR5ViewModel cmdR5 = IoC.Get<CR5ViewModel>();
                return cmdR5.CanCommandExecute;
            }

        }

        public void R6Command()
        {
            CR6ViewModel cmdR6 = IoC.Get<CR6ViewModel>();
            cmdR6.CommandExecute();
        }


        public bool CanR6Command
        {
            get
            {
                CR6ViewModel cmdR6 = IoC.Get<CR6ViewModel>();
                return cmdR6.CanCommandExecute;
            }

        }


        public void W1Command()
        {
            CW1ViewModel cmdW1 = IoC.Get<CW1ViewModel>();
            cmdW1.CommandExecute();
        }

        public bool CanW1Command
        {
            get
            {
                CW1ViewModel cmdW1 = IoC.Get<CW1ViewModel>();
                return cmdW1.CanCommandExecute;
            }
        }

        public void W2Command()
        {
            CW2ViewModel cmdW2 = IoC.Get<CW2ViewModel>();
            cmdW2.CommandExecute();
        }


        public bool CanW2Command
        {
            get
            {
                CW2ViewModel cmdW2 = IoC.Get<CW2ViewModel>();
                return cmdW2.CanCommandExecute;
            }

        }

        public void E2Command()
        {
            CE2ViewModel cmdE2 = IoC.Get<CE2ViewModel>();
            cmdE2.CommandExecute();
        }


        public bool CanE2Command
        {
            get
            {
                CE2ViewModel cmdE2 = IoC.Get<CE2ViewModel>();
                return cmdE2.CanCommandExecute;
            }

        }

        public void W4Command()
        {
            CW4ViewModel cmdW4 = IoC.Get<CW4ViewModel>();
            cmdW4.CommandExecute();
        }

        public bool CanW4Command
        {
            get
            {
                CW4ViewModel cmdW4 = IoC.Get<CW4ViewModel>();
                return cmdW4.CanCommandExecute;
            }
        }

        public void W5Command()
        {
            CW5ViewModel cmdW5 = IoC.Get<CW5ViewModel>();
            cmdW5.CommandExecute();
        }

        public bool CanW5Command
        {
            get
            {
                CW5ViewModel cmdW5 = IoC.Get<CW5ViewModel>();
                return cmdW5.CanCommandExecute;
            }
        }

        /// <summary>
        /// Starting and stopping a script both go to ScriptViewModel, which decides through its own
        /// flags whether each is allowed.
        /// </summary>
        public void StartScriptCommand()
        {
            ScriptViewModel script = IoC.Get<ScriptViewModel>();
            script.ScriptExecute();
        }

        public bool CanStartScriptCommand
        {
            get
            {
                ScriptViewModel script = IoC.Get<ScriptViewModel>();
                return script.CanScriptExecute;
            }
        }

        /// <summary>
        /// Its guard is CanStopScriptCommand, which reads CanScriptStopExecute, separately from the
        /// start guard.
        /// </summary>
        public void StopScriptCommand()
        {
            ScriptViewModel script = IoC.Get<ScriptViewModel>();
            script.ScriptStopExecute();
        }

        public bool CanStopScriptCommand
        {
            get
            {
                ScriptViewModel script = IoC.Get<ScriptViewModel>();
                return script.CanScriptStopExecute;
            }
        }

        /// <summary>
        /// Recorder start and stop have no Can guards in this class, so the view leaves them
        /// enabled.
        /// </summary>
        public void StartScriptRecorder()
        {
            ScriptViewModel script = IoC.Get<ScriptViewModel>();
            script.StartScriptRecorder();
        }

        /// <summary>
        /// Passes straight through to settings with no local copy, so every read shows the value
        /// currently in Properties.Settings.Default.
        /// </summary>
        public string AppR2FWVersion
        {
            get
            {
                return Properties.Settings.Default.AppR2FWVersion;
            }
            set
            {
                // No change is raised here; the view picks up the new value only when the Command
                // menu message raises AppR2FWVersion.
                Properties.Settings.Default.AppR2FWVersion = value;
            }
        }

        public void StopScriptRecorder()
        {
            ScriptViewModel script = IoC.Get<ScriptViewModel>();
            script.StopScriptRecorder();
        }

        #endregion

        #endregion
    }
}

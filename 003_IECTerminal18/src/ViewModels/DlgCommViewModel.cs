/*
 * Backs the communication setup dialog. It loads the channel, serial port, port type, baud rates,
 * echo and RTS flags and the TCP endpoint from the application settings into bindable properties,
 * and lets the view edit them. List-backed selections are found by matching the stored number or
 * string against the IEC lists and the system port list. On OK the values are written back and an
 * AppSettingsMessage tagged as coming from communication setup is published on the UI thread.
 * Cancel closes without touching the settings.
 */
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using IECTerminal18.Properties;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Ralvenor.Comms.IEC62056P21 ;
using Ralvenor.Comms.IEC62056P21.Models;

namespace IECTerminal18.ViewModels
{
  /// <summary>
  /// NonShared creation gives every import a new instance, so each time the dialog is opened Setup
  /// reads the current settings instead of showing edits left from an earlier, cancelled session.
  /// </summary>
  [Export(typeof(DlgCommViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
  public class DlgCommViewModel : Screen
  {

    private ISysCapability _SysCapability;
    private IEventAggregator _EventAggregator;


    /// <summary>
    /// While true, OnAppSettingsChanged returns without publishing the settings-changed message.
    /// </summary>
    private bool _IsAppConfigurationMessage;
    private ComChannel _SelectedComChannel;
    private SerialItem _SelectedSerialItem;
    private ComPortType _SelectedComPortType;
    private ComBaudrate _SelectedStartBaudrate;
    private ComBaudrate _SelectedMaxBaudrate;
    private int _ComBdSwitchOffset;
    private bool _ComPortEcho;
    private bool _ComPortRTS;
    private string _ComTcpAddress;
    private int _ComTcpPort;
    private int _ComTcpTimeout;





    [ImportingConstructor()]
    public DlgCommViewModel(ISysCapability sysCapability, IEventAggregator eventAggregator) : base()
    {
      _SysCapability = sysCapability;
      _EventAggregator = eventAggregator;

      // Runs after both dependencies are stored because Setup reads _SysCapability.ComPorts.
      Setup();
    }



    public string WindowTitle
    {
      get { return IECTerminal18.Properties.Resources.DlgCommView_WindowTitle; }
    }



    /// <summary>
    /// Copies the stored settings into the properties. Each list-backed selection uses
    /// FirstOrDefault, so a stored value with no match, such as a port name missing from
    /// _SysCapability.ComPorts, leaves that selection null and its combo box empty.
    /// </summary>
    private void Setup()
    {
      SelectedComChannel = IEC.ChannelList.Where(
                                                    c => (int)c.Channel == Settings.Default.ComChannel
                                                ).FirstOrDefault();

      SelectedSerialItem = _SysCapability.ComPorts.Where(s => s.PortName == Settings.Default.ComPort).FirstOrDefault();

      SelectedComPortType = IEC.ComPortTypeList.Where(t => (int)t.PortType == Settings.Default.ComPortType).FirstOrDefault();


      // Baud rates are matched by value. A stored ComStartBaudrate of 300 selects the entry in
      // BaudrateListStart whose Baudrate is 300.
      SelectedStartBaudrate = IEC.BaudrateListStart.Where(b => b.Baudrate == Settings.Default.ComStartBaudrate).FirstOrDefault();
      SelectedMaxBaudrate = IEC.BaudrateListMax.Where(b => b.Baudrate == Settings.Default.ComMaxBaudrate).FirstOrDefault();


      ComBdSwitchOffset = Settings.Default.ComBdSwitchOffset;
      ComPortEcho = Settings.Default.ComPortEcho;
      ComPortRTS = Settings.Default.ComPortRTS;
      ComTcpAddress = Settings.Default.ComTcpAddress;
      ComTcpPort = Settings.Default.ComTcpPort;
      ComTcpTimeout = Settings.Default.ComTcpTimeout;
    }



    /// <summary>
    /// Resets only the baud rates, switch offset, echo and RTS. Channel, serial port, port type and
    /// TCP values keep their current edits. Nothing reaches Settings.Default until Accept runs.
    /// </summary>
    private void Default()
    {
      SelectedStartBaudrate = IEC.BaudrateListStart.Where(b => b.Baudrate == 300).FirstOrDefault();
      SelectedMaxBaudrate = IEC.BaudrateListMax.Where(b => b.Baudrate == 115200).FirstOrDefault();

      ComBdSwitchOffset = 32;
      ComPortEcho = false;
      ComPortRTS = false;
    }



    /// <summary>
    /// Writes the edited values back to Settings.Default and then announces the change. Channel and
    /// PortType are stored as their int values, matching the casts Setup uses to find them again.
    /// </summary>
    private void Accept()
    {
      Settings.Default.ComChannel = (int)SelectedComChannel.Channel;

      // A null or empty port selection keeps the previously stored ComPort instead of overwriting
      // it.
      if (SelectedSerialItem != null && !string.IsNullOrEmpty(SelectedSerialItem.PortName))
      {
        Settings.Default.ComPort = SelectedSerialItem.PortName;
      }

      Settings.Default.ComPortType = (int)SelectedComPortType.PortType;

      Settings.Default.ComStartBaudrate = SelectedStartBaudrate.Baudrate;
      Settings.Default.ComMaxBaudrate = SelectedMaxBaudrate.Baudrate;

      Settings.Default.ComBdSwitchOffset = ComBdSwitchOffset;
      Settings.Default.ComPortEcho = ComPortEcho;
      Settings.Default.ComPortRTS = ComPortRTS;

      Settings.Default.ComTcpAddress = ComTcpAddress;
      Settings.Default.ComTcpPort = ComTcpPort;
      Settings.Default.ComTcpTimeout = ComTcpTimeout;

      // Called last, so receivers of the message find all the new values already in
      // Settings.Default.
      OnAppSettingsChanged();
    }



    private void OnAppSettingsChanged()
    {
      if (_IsAppConfigurationMessage)
      {
        return;
      }

      var msg = new AppSettingsMessage() { Source = AppSettingsMessage.Sources.SetupCommunication };

      // Publishing on the UI thread lets handlers update bound UI directly.
      _EventAggregator.PublishOnUIThread(msg);
    }



    public ComChannel[] ComChannelList
    {
      get { return IEC.ChannelList; }
    }

    public ComChannel SelectedComChannel
    {
      get { return _SelectedComChannel; }
      set
      {
        _SelectedComChannel = value;
        NotifyOfPropertyChange(() => SelectedComChannel);
      }
    }



    public IList<ComBaudrate> ComStartBaudrateList
    {
      get { return IEC.BaudrateListStart; }
    }

    public IList<ComBaudrate> ComMaxBaudrateList
    {
      get { return IEC.BaudrateListMax; }
    }



    /// <summary>
    /// This is the same list Setup searches, so SelectedSerialItem is an element of it and the view
    /// can show it as selected.
    /// </summary>
    public IList<SerialItem> SerialItemList
    {
      get { return _SysCapability.ComPorts; }
    }



    public IList<ComPortType> ComPortTypeList
    {
      get { return IEC.ComPortTypeList; }
    }
    public SerialItem SelectedSerialItem
    {
      get { return _SelectedSerialItem; }
      set
      {
        _SelectedSerialItem = value;
        NotifyOfPropertyChange(() => SelectedSerialItem);
      }
    }
    public ComPortType SelectedComPortType
    {
      get { return _SelectedComPortType; }
      set
      {
        _SelectedComPortType = value;
        NotifyOfPropertyChange(() => SelectedComPortType);
      }
    }
    public ComBaudrate SelectedStartBaudrate
    {
      get { return _SelectedStartBaudrate; }
      set
      {
        _SelectedStartBaudrate = value;
        NotifyOfPropertyChange(() => SelectedStartBaudrate);
      }
    }
    public ComBaudrate SelectedMaxBaudrate
    {
      get { return _SelectedMaxBaudrate; }
      set
      {
        _SelectedMaxBaudrate = value;
        NotifyOfPropertyChange(() => SelectedMaxBaudrate);
      }
    }



    public int ComBdSwitchOffset
    {
      get { return _ComBdSwitchOffset; }
      set
      {
        _ComBdSwitchOffset = value;
        NotifyOfPropertyChange(() => ComBdSwitchOffset);
      }
    }

    public bool ComPortEcho
    {
      get { return _ComPortEcho; }
      set
      {
        _ComPortEcho = value;
        NotifyOfPropertyChange(() => ComPortEcho);
      }
    }

    public bool ComPortRTS
    {
      get { return _ComPortRTS; }
      set
      {
        _ComPortRTS = value;
        NotifyOfPropertyChange(() => ComPortRTS);
      }
    }



    public string ComTcpAddress
    {
      get { return _ComTcpAddress; }
      set
      {
        _ComTcpAddress = value;
        NotifyOfPropertyChange(() => ComTcpAddress);
      }
    }

    public int ComTcpPort
    {
      get { return _ComTcpPort; }
      set
      {
        _ComTcpPort = value;
        NotifyOfPropertyChange(() => ComTcpPort);
      }
    }

    public int ComTcpTimeout
    {
      get { return this._ComTcpTimeout; }
      set
      {
        this._ComTcpTimeout = value;
        NotifyOfPropertyChange(() => ComTcpTimeout);
      }
    }



    #region Actions



    public void DefaultExecute()
    {
      Default();
    }



    /// <summary>
    /// Closes without calling Accept, so edits are discarded and Settings.Default stays unchanged.
    /// </summary>
    public void CancelExecute()
    {
      TryClose(null);
    }



    /// <summary>
    /// Accept runs before TryClose, so the settings are stored and the message is sent before the
    /// dialog is asked to close.
    /// </summary>
    public void OkExecute()
    {
      Accept();

      TryClose(null);
    }
    #endregion
  }
}

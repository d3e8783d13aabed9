/*
 * Backs the W4 command panel: it loads the W4 inputs and the address and value lists from
 * application settings, writes later changes back, and sends the write request through the IEC
 * service. The constructor attaches the list handlers first and then calls Handle once to load
 * settings, so Handle sets _IsInitializing while it refills the lists to keep the handlers from
 * storing half-loaded lists. A later AppConfigurationMessage reloads everything the same way.
 * Running the command shows the command text and then the answer through DispatchResult, and
 * picking a symbol fills Address and Value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using IECTerminal18.Exceptions;
using IECTerminal18.Interfaces;
using IECTerminal18.Models;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using IECTerminal18.Messages;
using IECTerminal18.Properties;
using Caliburn.Micro;

using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels
{
  [Export(typeof(CW4ViewModel))]
  public class CW4ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
  {
    /// <summary>
    /// Backing field for ProtBlockSize; change it only through the property so the stored setting
    /// stays in step.
    /// </summary>
    private int _ProtBlockSize;

    #region Interface of IObrservableCollection

    /// <summary>
    /// Rewrites the whole stored value list from ValueList after any change: equal items collapse
    /// to one and their Value strings are sorted, e.g. "20", "10", "20" are stored as "10", "20".
    /// Skipped while Handle is loading, because the list is then being rebuilt from this same
    /// setting.
    /// </summary>
    private void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
       if (_IsInitializing)
        return;

      // A fresh collection replaces the stored one instead of being edited, so removed items
      // disappear from the setting too.
      Settings.Default.CW4ValueList = new StringCollection();

      string[] setting = (from s in ValueList
                          group s by s into grp
                          select grp.First().Value
                          into s
                          orderby s
                          select s).ToArray();

      Settings.Default.CW4ValueList.AddRange(setting);
    }

    #endregion

    /// <summary>
    /// Same rule as the value list handler, applied to AddressList and the stored address list.
    /// </summary>
    private void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      Settings.Default.CW4AddressList = new StringCollection();

      string[] setting = (from s in AddressList
                          group s by s into grp
                          select grp.First().Value
                             into s
                             orderby s
                             select s).ToArray();

      Settings.Default.CW4AddressList.AddRange(setting);
    }

    [ImportingConstructor]
    public CW4ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
      : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
    {
      Header = Resources.CW4ViewModel_Header;
      CommandHeader = Resources.CW4ViewModel_CommandHeader;
      AddressHeader = Resources.CW4ViewModel_AddressHeader;
      ValueHeader = Resources.CW4ViewModel_ValueHeader;

      // Subscribing lets a later AppConfigurationMessage reload this panel through Handle.
      _EventAggregator.Subscribe(this);

      AddressList.CollectionChanged += AddressListCollectionChangedHandler;
      ValueList.CollectionChanged += ValueListCollectionChangedHandler;

      // Initial load from settings; it runs after the handlers are attached, which is why Handle
      // suppresses them with _IsInitializing.
      Handle(new AppConfigurationMessage());

      // Passes this instance along with the handler, so the handler can tell its own selections
      // from those raised for other panels.
      _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
    }

    /// <summary>
    /// Clears both lists and refills them from settings, dropping repeated strings and sorting; a
    /// null setting leaves that list empty. The single inputs and the block size are loaded after
    /// the lists.
    /// </summary>
    public void Handle(AppConfigurationMessage message)
    {
      _IsInitializing = true;

      AddressList.Clear();
      ValueList.Clear();

      if (Settings.Default.CW4AddressList != null)
      {
        AddressList.AddRange(Settings.Default.CW4AddressList.Cast<string>().ToList()
          .GroupBy(s => s)
          .Select(grp => new CheckValueItem(grp.First()))
          .OrderBy(s => s).ToList());
      }

      if (Settings.Default.CW4ValueList != null)
      {
        ValueList.AddRange(Settings.Default.CW4ValueList.Cast<string>().ToList()
          .GroupBy(s => s)
          .Select(grp => new CheckValueItem(grp.First()))
          .OrderBy(s => s).ToList());
      }

      Address = Settings.Default.CW4Address;
      Value = Settings.Default.CW4Value;
      SendBreakAtEnd = Settings.Default.CW4Break;
      // The ProtBlockSize setter is not guarded by _IsInitializing, so it writes back the value it
      // has just read.
      ProtBlockSize = Settings.Default.CW4Blocksize;

      _IsInitializing = false;
    }

    /// <summary>
    /// Only a CommandContextException is reported, in an error box; any other exception ends the
    /// command with no message. As an async void method, it returns to its caller at the first
    /// await.
    /// </summary>
    public async override void CommandExecute()
    {
      try
      {
        base.CommandExecute();

        // The command text is shown as the first result line and also passed to the service with
        // the request.
        string cmdCtx = string.Format("W4: {0} ({1})", Address, Value);
        DispatchResult(cmdCtx);

        // A null result writes nothing more after the command line.
        ADataMessage result = await _IECService.W4Async(Address, Value, ProtBlockSize, SendBreakAtEnd, cmdCtx, new Progress<PgData>(OnIECProgress));

        if (result != null)
        {
          switch (result.Answer)
          {
            case ADataMessage.AnswerTypes.Acknowledge:
              // A data answer (Acknowledge) shows the first value it carries; any other answer shows the name of
              // its answer type.
              string resultValue = result.GetFirstValueOrNull();
              DispatchResult(resultValue);
              break;

            default:
              DispatchResult(result.Answer.ToString());
              break;       
          }
        }
      }
      catch (CommandContextException ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW4ViewModel_Header);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Applies a symbol picked in the symbol dialog to Address and Value; a selection whose sender
    /// is not this view model is ignored.
    /// </summary>
    protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
    {
      if (sender != this)
        return;

      try
      {
        // Address is set before Value is worked out, so when Size cannot be converted the new
        // address remains and Value keeps its old text; a negative Size such as "-1" also throws,
        // from the string constructor, and ends the same way.
        Address = _SymbolFileService.BuildSymbolAddress(e);

        // For a Data, Format or AnyData symbol, Size goes into Value as it stands; a Size symbol's Size is read as a
        // byte count and Value becomes two zero digits per byte, e.g. Size "3" gives "000000".
        if (e.SizeKind != SymbolItem.SizeKinds.Size)
          Value = e.Size;
        else
          Value = new string('0', 2 * Convert.ToInt32(e.Size));
      }
      catch (Exception ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW4ViewModel_Header);
      }
    }

    /// <summary>
    /// The W4 address is stored under its own setting, apart from the W5 panel's.
    /// </summary>
    protected override void UpdateAddress(string address)
    {
      Settings.Default.CW4Address = address;
    }

    protected override void UpdateValue(string value)
    {
      Settings.Default.CW4Value = value;
    }

    protected override void UpdateSendBreakAtEnd(bool state)
    {
      Settings.Default.CW4Break = state;
    }

    public string BlockSizeHeader
    {
      get
      {
        return Resources.CW4ViewModel_BlocksizeHeader;
      }
    }

    /// <summary>
    /// Block size passed to W4Async; each set notifies the view and stores the value in settings
    /// immediately.
    /// </summary>
    public int ProtBlockSize
    {
      get { return _ProtBlockSize; }
      set
      {
        _ProtBlockSize = value;
        NotifyOfPropertyChange("ProtBlockSize");
        Settings.Default.CW4Blocksize = value;
      }
    }
  }
}

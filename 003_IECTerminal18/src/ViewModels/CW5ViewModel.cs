/*
 * Backs the W5 command panel: it loads the W5 inputs and the address, value and tag lists from
 * application settings, writes later changes back, and sends the W5 request through the IEC
 * service. The constructor attaches the three list handlers first and then calls Handle once to
 * load settings, so Handle sets _IsInitializing while it refills the lists to keep the handlers
 * from overwriting settings with partial lists. A later AppConfigurationMessage reloads everything
 * the same way. The request carries Address, Value and Tag. ProtBlockSize is loaded and stored in
 * settings but is not part of this request. Picking a symbol fills Address and Value.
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
  [Export(typeof(CW5ViewModel))]
  public class CW5ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
  {
    /// <summary>
    /// Backing field for ProtBlockSize; change it only through the property so the stored setting
    /// stays in step.
    /// </summary>
    private int _ProtBlockSize;

    #region Interface of IObrservableCollection

    /// <summary>
    /// Rewrites the whole stored value list from ValueList after any change: equal items collapse
    /// to one and their Value strings are sorted, e.g. "B", "A", "B" are stored as "A", "B".
    /// Skipped while Handle is loading, because the list is then being rebuilt from this same
    /// setting.
    /// </summary>
    private void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      // A fresh collection replaces the stored one, so items removed from ValueList disappear from
      // the setting too.
      Settings.Default.CW5ValueList = new StringCollection();

      string[] setting = (from s in ValueList
                          group s by s into grp
                          select grp.First().Value
                          into s
                          orderby s
                          select s).ToArray();

      Settings.Default.CW5ValueList.AddRange(setting);
    }

    #endregion

    /// <summary>
    /// Same rule as the value list handler, applied to AddressList and the stored address list.
    /// </summary>
    private void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      Settings.Default.CW5AddressList = new StringCollection();

      string[] setting = (from s in AddressList
                          group s by s into grp
                          select grp.First().Value
                             into s
                             orderby s
                             select s).ToArray();

      Settings.Default.CW5AddressList.AddRange(setting);
    }

    /// <summary>
    /// Same rule again for TagList, so tags typed earlier are kept as a sorted list without
    /// repeats.
    /// </summary>
    private void TagListCollectionChangedhandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      Settings.Default.CW5TagList = new StringCollection();

      string[] setting = (from s in TagList
                          group s by s into grp
                          select grp.First().Value
                             into s
                             orderby s
                             select s).ToArray();

      Settings.Default.CW5TagList.AddRange(setting);
    }

    [ImportingConstructor]
    public CW5ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
      : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
    {
      Header = Resources.CW5ViewModel_Header;
      CommandHeader = Resources.CW5ViewModel_CommandHeader;
      AddressHeader = Resources.CW5ViewModel_AddressHeader;
      ValueHeader = Resources.CW5ViewModel_ValueHeader;

      // Subscribing lets a later AppConfigurationMessage reload this panel through Handle.
      _EventAggregator.Subscribe(this);

      AddressList.CollectionChanged += AddressListCollectionChangedHandler;
      ValueList.CollectionChanged += ValueListCollectionChangedHandler;
      // All three handlers are attached before the initial load below, which is why Handle
      // suppresses them with _IsInitializing.
      TagList.CollectionChanged += TagListCollectionChangedhandler;

      // Initial load of lists and inputs from settings.
      Handle(new AppConfigurationMessage());

      // Passes this instance along with the handler, so the handler can tell its own selections
      // from those raised for other panels.
      _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
    }

    /// <summary>
    /// Clears the three lists and refills them from settings, dropping repeated strings and
    /// sorting; a null setting leaves that list empty. The single inputs follow, and the flag is
    /// reset only after all of them are set.
    /// </summary>
    public void Handle(AppConfigurationMessage message)
    {
      _IsInitializing = true;

      AddressList.Clear();
      ValueList.Clear();
      TagList.Clear();

      if (Settings.Default.CW5AddressList != null)
      {
        AddressList.AddRange(Settings.Default.CW5AddressList.Cast<string>().ToList()
          .GroupBy(s => s)
          .Select(grp => new CheckValueItem(grp.First()))
          .OrderBy(s => s).ToList());
      }

      if (Settings.Default.CW5ValueList != null)
      {
        ValueList.AddRange(Settings.Default.CW5ValueList.Cast<string>().ToList()
          .GroupBy(s => s)
          .Select(grp => new CheckValueItem(grp.First()))
          .OrderBy(s => s).ToList());
      }

      if (Settings.Default.CW5TagList != null)
      {
        TagList.AddRange(Settings.Default.CW5TagList.Cast<string>().ToList()
          .GroupBy(s => s)
          .Select(grp => new CheckValueItem(grp.First()))
          .OrderBy(s => s).ToList());
      }

      Address = Settings.Default.CW5Address;
      Value = Settings.Default.CW5Value;
      SendBreakAtEnd = Settings.Default.CW5Break;
      Tag = Settings.Default.CW5Tag;
      // UsePasswordP5 is loaded from the CW5UsePasswordW5 setting, the same setting
      // UpdateUsePasswordP5 writes.
      UsePasswordP5 = Settings.Default.CW5UsePasswordW5;
      // The ProtBlockSize setter is not guarded by _IsInitializing, so it writes back the value it
      // has just read.
      ProtBlockSize = Settings.Default.CW5Blocksize;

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

        // The command text shows address, value and the Tag input, and is also passed to the
        // service with the request.
        string cmdCtx = string.Format("W5: {0} ({1}) ({2})", Address, Value, Tag);
        DispatchResult(cmdCtx);

        // Progress reports reach OnIECProgress through Progress<T>, which posts them to the
        // synchronization context captured when it is created here.
        ADataMessage result = await _IECService.W5Async(Address, Value, Tag, SendBreakAtEnd, cmdCtx, new Progress<PgData>(OnIECProgress));

        if (result != null)
        {
          switch (result.Answer)
          {
            // A data answer (Acknowledge) shows the first value it carries; any other answer shows the name of
            // its answer type, and a null result adds nothing after the command line.
            case ADataMessage.AnswerTypes.Acknowledge:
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
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW5ViewModel_Header);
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
        // Address is set first, so a failure while working out Value still leaves the new address
        // in place; a negative Size such as "-1" throws from the string constructor and is
        // reported like a conversion error.
        Address = _SymbolFileService.BuildSymbolAddress(e);

        // For a Data, Format or AnyData symbol, Size goes into Value as it stands; for a Size symbol Value becomes two
        // zero digits per byte, e.g. Size "2" gives "0000", and an unconvertible Size leaves Value
        // unchanged.
        if (e.SizeKind != SymbolItem.SizeKinds.Size)
          Value = e.Size;
        else
          Value = new string('0', 2 * Convert.ToInt32(e.Size));
      }
      catch (Exception ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW5ViewModel_Header);
      }
    }

    /// <summary>
    /// The W5 address is stored under its own setting, apart from the W4 panel's.
    /// </summary>
    protected override void UpdateAddress(string address)
    {
      Settings.Default.CW5Address = address;
    }

    protected override void UpdateValue(string value)
    {
      Settings.Default.CW5Value = value;
    }

    protected override void UpdateSendBreakAtEnd(bool state)
    {
      Settings.Default.CW5Break = state;
    }

    /// <summary>
    /// Stores Tag under the W5 tag setting; TagList is kept separately by its collection handler.
    /// </summary>
    protected override void UpdateTag(string tag)
    {
      Settings.Default.CW5Tag = tag;
    }

    /// <summary>
    /// Writes the password flag to CW5UsePasswordW5, the setting Handle reads back into
    /// UsePasswordP5.
    /// </summary>
    protected override void UpdateUsePasswordP5(bool state)
    {
      Settings.Default.CW5UsePasswordW5 = state;
    }

    /// <summary>
    /// Returns the same resource text as the W4 panel's block size label.
    /// </summary>
    public string BlockSizeHeader
    {
      get
      {
        return Resources.CW4ViewModel_BlocksizeHeader;
      }
    }

    /// <summary>
    /// Each set notifies the view and stores the value in the W5 block size setting immediately.
    /// </summary>
    public int ProtBlockSize
    {
      get { return _ProtBlockSize; }
      set 
      { 
        _ProtBlockSize = value;
        NotifyOfPropertyChange("ProtBlockSize");
        Settings.Default.CW5Blocksize = value;
      }
    }
  }
}

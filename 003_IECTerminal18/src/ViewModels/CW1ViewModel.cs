/*
 * Backs a screen that sends a W1 write command through the IEC service, using an address, a value
 * and a break-at-end flag. Handle loads these three inputs and two lists of remembered addresses
 * and values from application settings, both at construction and whenever an
 * AppConfigurationMessage arrives. Edits flow back to settings through the Update overrides and
 * the collection-changed handlers. The _IsInitializing flag is set only while Handle runs and
 * keeps those handlers from writing back half-loaded lists. Choosing a symbol in the shared symbol
 * dialog fills in the address and a zero value sized to that symbol.
 */
namespace IECTerminal18.ViewModels
{
  using System;
  using System.Collections.Specialized;
  using System.Linq;
  using System.ComponentModel.Composition;
  using IECTerminal18.Exceptions;
  using IECTerminal18.Interfaces;
  using IECTerminal18.Messages;
  using IECTerminal18.Models;
  using IECTerminal18.Properties;
  using Caliburn.Micro;
  using Ralvenor.Comms.IEC62056P21;
  using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
  using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
  using Ralvenor.Comms.IEC62056P21.SymFile.Models;

  [Export(typeof(CW1ViewModel))]
  public class CW1ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
  {
    #region Constructor
    [ImportingConstructor]
    public CW1ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
      : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
    {
      Header = Resources.CW1ViewModel_Header;
      CommandHeader = Resources.CW1ViewModel_CommandHeader;
      AddressHeader = Resources.CW1ViewModel_AddressHeader;
      ValueHeader = Resources.CW1ViewModel_ValueHeader;

      _EventAggregator.Subscribe(this);
      AddressList.CollectionChanged += AddressListCollectionChangedHandler;
      ValueList.CollectionChanged += ValueListCollectionChangedHandler;
      // Calling Handle directly gives the screen its stored settings from the start, and the
      // registration below sends symbol selections to OnSymbolSelectedHandler.
      Handle(new AppConfigurationMessage());
      _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
    }

    #endregion Constructor
    #region Event handler

    void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Clear and AddRange in Handle raise this event, and without this guard Clear would replace
      // the stored list with an empty one before Handle reads it back.
      if (_IsInitializing)
        return;

      Settings.Default.CW1ValueList = new StringCollection();
      // The stored list is rebuilt on every change: items are grouped, each group's first Value is
      // kept and the strings are sorted, so a list holding "B" and "A" is saved as "A", "B".
      var query = ValueList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
      Settings.Default.CW1ValueList.AddRange(query);
    }

    void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      Settings.Default.CW1AddressList = new StringCollection();
      // Same rebuild as the value list, written to the address list setting.
      var query = AddressList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
      Settings.Default.CW1AddressList.AddRange(query);
    }

    #endregion Event handler
    #region IHandle<AppConfigurationMessage> Members

    public void Handle(AppConfigurationMessage message)
    {
      _IsInitializing = true;
      AddressList.Clear();
      ValueList.Clear();

      // Stored strings are grouped by text before being wrapped as CheckValueItem, so a saved "A",
      // "A", "B" loads as two items, and a null setting leaves the list empty.
      if (null != Settings.Default.CW1AddressList)
        AddressList.AddRange(Settings.Default.CW1AddressList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
      if (null != Settings.Default.CW1ValueList)
        ValueList.AddRange(Settings.Default.CW1ValueList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());

      // These assignments reach UpdateAddress, UpdateValue and UpdateSendBreakAtEnd, which write
      // the same values straight back to settings.
      Address = Settings.Default.CW1Address;
      Value = Settings.Default.CW1Value;
      SendBreakAtEnd = Settings.Default.CW1Break;
      // The flag is cleared only after the field assignments, so the list handlers stay silent for
      // the whole reload.
      _IsInitializing = false;
    }

    #endregion IHandle<AppConfigurationMessage> Members
    #region Command

    /// <summary>
    /// Shows the summary line first, then awaits the service call and appends its reply as a second
    /// result line.
    /// </summary>
    public override async void CommandExecute()
    {

      base.CommandExecute();

      try
      {
        // For Address "1.8.0" and Value "00FF" the line reads "W1: 1.8.0 (00FF)", and the same
        // text goes to the service with the progress reporter.
        var res = string.Format("W1: {0} ({1})", Address, Value);
        DispatchResult(res);
        var resMsg = await _IECService.W1Async(Address, Value, SendBreakAtEnd, res, new Progress<PgData>(OnIECProgress));
        if (null != resMsg)
        {
          // An acknowledged reply shows its first value, which may be null, any other answer shows
          // the enum name, and a null reply adds nothing.
          if (resMsg.Answer == ADataMessage.AnswerTypes.Acknowledge)
            DispatchResult(resMsg.GetFirstValueOrNull());
          else
            DispatchResult(resMsg.Answer.ToString());
        }
      }
      catch (CommandContextException ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW1ViewModel_Header);
      }
      catch (Exception)
      {
      }
    }

    #endregion Command
    #region Overrides of CBaseViewModel

    protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
    {
      // The dialog service is shared with other view models, so selections raised for another
      // sender are ignored.
      if (sender != this)
        return;

      try
      {
        Address = _SymbolFileService.BuildSymbolAddress(e);
        // The value is filled with two hex zeros per byte, so a Size of "4" gives "00000000"; a
        // non-numeric Size throws, shows the error and leaves Value unchanged.
        Value = new string('0', 2 * Convert.ToInt32(e.Size));
      }
      catch (Exception ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW1ViewModel_Header);
      }
    }

    /// <summary>
    /// Each input is written to its own CW1 setting as soon as it changes.
    /// </summary>
    protected override void UpdateAddress(string address)
    {
      Settings.Default.CW1Address = address;
    }

    protected override void UpdateValue(string value)
    {
      Settings.Default.CW1Value = value;
    }

    protected override void UpdateSendBreakAtEnd(bool state)
    {
      Settings.Default.CW1Break = state;
    }

    #endregion Overrides of CBaseViewModel
  }
}

/*
 * Backs a screen that sends a W2 write command through the IEC service, using an address, a value
 * and a break-at-end flag. Handle fills these inputs and the remembered address and value lists
 * from the CW2 settings, both at construction and on every AppConfigurationMessage, with
 * _IsInitializing set while it runs. Outside that reload, changes to the lists are saved back by
 * the collection-changed handlers, and changes to the inputs are saved by the Update overrides. A
 * symbol picked in the shared symbol dialog sets the address and a value that depends on the
 * symbol's size kind.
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

  [Export(typeof(CW2ViewModel))]
  public class CW2ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
  {
    #region Constructor

    [ImportingConstructor]
    public CW2ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
      : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
    {

      Header = Resources.CW2ViewModel_Header;
      CommandHeader = Resources.CW2ViewModel_CommandHeader;
      AddressHeader = Resources.CW2ViewModel_AddressHeader;
      ValueHeader = Resources.CW2ViewModel_ValueHeader;

      _EventAggregator.Subscribe(this);
      AddressList.CollectionChanged += AddressListCollectionChangedHandler;
      ValueList.CollectionChanged += ValueListCollectionChangedHandler;
      // The first Handle call loads stored settings into the new screen, and registering with the
      // dialog service routes symbol picks to OnSymbolSelectedHandler.
      Handle(new AppConfigurationMessage());
      _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
    }

    #endregion Constructor
    #region Event Handling

    void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Handle clears both lists before reading settings, so without this check the Clear would
      // save an empty list over the stored one.
      if (_IsInitializing)
        return;

      Settings.Default.CW2ValueList = new StringCollection();
      // Replaces the whole stored list on each change, keeping the first Value of each group of
      // items in sorted order.
      var query = ValueList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
      Settings.Default.CW2ValueList.AddRange(query);
    }

    void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_IsInitializing)
        return;

      Settings.Default.CW2AddressList = new StringCollection();
      // Address counterpart of the value list rebuild, saved to CW2AddressList.
      var query = AddressList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
      Settings.Default.CW2AddressList.AddRange(query);
    }
  
    #endregion Event Handling
    #region IHandle<AppConfigurationMessage> Members

    public void Handle(AppConfigurationMessage message)
    {
      _IsInitializing = true;
      AddressList.Clear();
      ValueList.Clear();

      // Repeated stored strings collapse to one CheckValueItem, and a missing setting simply
      // leaves the list empty.
      if (null != Settings.Default.CW2AddressList)
        AddressList.AddRange(Settings.Default.CW2AddressList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
      if (null != Settings.Default.CW2ValueList)
        ValueList.AddRange(Settings.Default.CW2ValueList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());

      Address = Settings.Default.CW2Address;
      Value = Settings.Default.CW2Value;
      SendBreakAtEnd = Settings.Default.CW2Break;
      // The field assignments above run while the flag is still set, so only the list handlers are
      // held back.
      _IsInitializing = false;
    }

    #endregion IHandle<AppConfigurationMessage> Members
    #region Command

    /// <summary>
    /// Shows the request line, awaits the W2 call, then shows either the first value of an
    /// acknowledged reply or the answer name.
    /// </summary>
    public override async void CommandExecute()
    {

      base.CommandExecute();

      try
      {
        // Address "0.0.1" with Value "12" gives "W2: 0.0.1 (12)", which is shown and also passed
        // to the service.
        var res = string.Format("W2: {0} ({1})", Address, Value);
        DispatchResult(res);
        var resMsg = await _IECService.W2Async(Address, Value, SendBreakAtEnd, res, new Progress<PgData>(OnIECProgress));
        if (null != resMsg)
        {
          // A null reply shows nothing further, and an Acknowledge shows GetFirstValueOrNull,
          // which can itself be null.
          if (resMsg.Answer == ADataMessage.AnswerTypes.Acknowledge)
            DispatchResult(resMsg.GetFirstValueOrNull());
          else
            DispatchResult(resMsg.Answer.ToString());
        }
      }
      catch (CommandContextException ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW2ViewModel_Header);
      }
      catch (Exception)
      {
      }
    }
    #endregion Command

    #region Overrides of CBaseViewModel

    protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
    {
      // Selections raised for other view models sharing the dialog service are skipped.
      if (sender != this)
        return;

      try
      {
        Address = _SymbolFileService.BuildSymbolAddress(e);
        // For a Data, Format or AnyData symbol, Size itself becomes the value; only a Size symbol gets two
        // zero characters per byte, for example Size "3" gives "000000".
        if (e.SizeKind != SymbolItem.SizeKinds.Size)
          Value = e.Size;
        else
          Value = new string('0', 2 * Convert.ToInt32(e.Size));
      }
      catch (Exception ex)
      {
        _MsgBoxService.ShowErrorBox(ex.Message, Resources.CW2ViewModel_Header);
      }
    }
    
    /// <summary>
    /// Each input change is stored straight into its CW2 setting.
    /// </summary>
    protected override void UpdateAddress(string address)
    {
      Settings.Default.CW2Address = address;
    }

    protected override void UpdateValue(string value)
    {
      Settings.Default.CW2Value = value;
    }

    protected override void UpdateSendBreakAtEnd(bool state)
    {
      Settings.Default.CW2Break = state;
    }

    #endregion Overrides of CBaseViewModel
  }
}

/*
 * Provides the E2 command page. It keeps an address, a value and a send-break flag, and stores
 * them in the application settings together with de-duplicated, sorted lists of the addresses and
 * values used before. The constructor attaches the list change handlers and then loads everything
 * from settings through Handle. Handle raises _IsInitializing so that reloading does not write
 * back into the settings it is reading, and it runs again whenever an AppConfigurationMessage is
 * published. Choosing a symbol in the symbol dialog fills Address and Value, and CommandExecute
 * sends E2 through the IEC service and reports any answer that is not an acknowledge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using IECTerminal18.Exceptions;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// Exported under its concrete type so MEF can build it with the six services that the base
    /// class receives.
    /// </summary>
    [Export(typeof(CE2ViewModel))]
    public class CE2ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
    {
        #region Constructor

        [ImportingConstructor]
        public CE2ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
            : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
        {
            this.Header = Properties.Resources.CE2ViewModel_Header;
            this.CommandHeader = Properties.Resources.CE2ViewModel_CommandHeader;
            this.AddressHeader = Properties.Resources.CE2ViewModel_AddressHeader;
            this.ValueHeader = Properties.Resources.CE2ViewModel_ValueHeader;

            // Subscribing is what routes published AppConfigurationMessage instances to Handle.
            _EventAggregator.Subscribe(this);
            // The handlers are attached before the first Handle call, so Handle has to set
            // _IsInitializing; without it, each item added while loading would rewrite the stored
            // lists.
            this.AddressList.CollectionChanged += AddressListCollectionChangedHandler;
            this.ValueList.CollectionChanged += ValueListCollectionChangedHandler;

            // Initial load from settings; Handle never reads its message argument, so an empty
            // message is enough.
            this.Handle(new AppConfigurationMessage());
            // Registered after loading; OnSymbolSelectedHandler checks the sender, so it reacts
            // only to selections raised for this instance.
            _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
        }

        #endregion Constructor

        #region Put events

        private void ValueListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this._IsInitializing)
                return;

            // The stored collection is replaced rather than edited, so after each change it holds
            // only the current items. Items are grouped by their own equality, one Value is taken
            // per group, and the values are ordered as strings, e.g. B, A becomes A, B.
            Properties.Settings.Default.CE2ValueList = new System.Collections.Specialized.StringCollection();
            var list = from s in this.ValueList
                       group s by s into grp
                       select grp.First().Value
                       into d
                       orderby d
                       select d;
            Properties.Settings.Default.CE2ValueList.AddRange(list.ToArray());
        }

        private void AddressListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this._IsInitializing)
                return;

            Properties.Settings.Default.CE2AddressList = new System.Collections.Specialized.StringCollection();
            var list = from s in this.AddressList
                       group s by s into grp
                       select grp.First().Value
                       into d
                       orderby d
                       select d;
            Properties.Settings.Default.CE2AddressList.AddRange(list.ToArray());
        }

        #endregion Put events

        #region IHandle<AppConfigurationMessage>

        /// <summary>
        /// Handling of AppConfiguration messages.
        /// </summary>
        /// <param name="message">AppConfiguration message.</param>
        public void Handle(AppConfigurationMessage message)
        {
            // While this is true, both CollectionChanged handlers return early, so clearing and
            // refilling the lists leaves the stored settings untouched.
            this._IsInitializing = true;

            this.AddressList.Clear();
            this.ValueList.Clear();

            if (Properties.Settings.Default.CE2AddressList != null)
            {
                // Duplicate strings from settings collapse into one group each; each string is
                // wrapped in CheckValueItem and sorted by that type's own ordering.
                this.AddressList.AddRange((
                    from s in Properties.Settings.Default.CE2AddressList.Cast<string>().ToList()
                    group s by s into grp
                    select new CheckValueItem(grp.First())
                    into x
                    orderby x
                    select x).ToList());
            }

            if (Properties.Settings.Default.CE2ValueList != null)
            {
                this.ValueList.AddRange((
                    from s in Properties.Settings.Default.CE2ValueList.Cast<string>().ToList()
                    group s by s into grp
                    select new CheckValueItem(grp.First())
                    into x
                    orderby x
                    select x).ToList());
            }

            // Restores the last-used command fields before the flag is cleared.
            this.Address = Properties.Settings.Default.CE2Address;
            this.Value = Properties.Settings.Default.CE2Value;
            this.SendBreakAtEnd = Properties.Settings.Default.CE2Break;

            this._IsInitializing = false;
        }
        #endregion

        #region CommandExecute

        public async override void CommandExecute()
        {
            base.CommandExecute();

            // E.g. Address "0010" and Value "FF" give "E2: 0010 (FF)". This text is written to the
            // result output first and is also passed to the service as the command context.
            string cmdCtx = string.Format("E2: {0} ({1})", this.Address, this.Value);
            this.DispatchResult(cmdCtx);

            try
            {
                var answerMsg = await _IECService.E2Async(this.Address, this.Value, this.SendBreakAtEnd, cmdCtx, new Progress<PgData>(this.OnIECProgress));

                // A null answer or an Acknowledge adds no further output; any other answer type is
                // written by its enum name.
                if (answerMsg != null && answerMsg.Answer != ADataMessage.AnswerTypes.Acknowledge)
                    this.DispatchResult(answerMsg.Answer.ToString());
            }
            catch (CommandContextException ex)
            {
                // A command context failure is shown in an error box titled with the E2 page
                // header.
                _MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CE2ViewModel_Header);
            }
            catch (Exception)
            {
            }

            return;
        }

        #endregion CommandExecute

        protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
        {
            if (sender != this)
                return;

            try
            {
                // If building the address throws, the empty catch leaves both Address and Value
                // unchanged.
                this.Address = _SymbolFileService.BuildSymbolAddress(e);
                // For Data, Format and AnyData symbols the Size text is used as the value to write.
                // A Size symbol's byte count is reformatted as hex by GetValueParamter.
                if (e.SizeKind != SymbolItem.SizeKinds.Size)
                    this.Value = e.Size;
                else
                {
                    this.Value = this.GetValueParamter(e.Size);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a decimal byte count into hex text: below 256 with at least two digits, otherwise
        /// with at least four. E.g. "200" gives "C8" and "300" gives "012C"; text that is not an
        /// int, such as "abc", is returned as it is.
        /// </summary>
        private string GetValueParamter(string valParam)
        {
            int value = -1;
            if (int.TryParse(valParam, out value))
            {
                if (value < 256)
                {
                    return String.Format("{0:X2}", value);
                }
                else
                {
                    return String.Format("{0:X4}", value);
                }
            }
            return valParam;
        }

        protected override void UpdateAddress(string address)
        {
            // Writes to the CE2 settings, which keeps this page's address apart from the CR1
            // page's.
            Properties.Settings.Default.CE2Address = address;
        }

        protected override void UpdateValue(string value)
        {
            // Stores the value in the CE2-specific setting.
            Properties.Settings.Default.CE2Value = value;
        }

        protected override void UpdateSendBreakAtEnd(bool state)
        {
            // Stores the send-break flag in the CE2-specific setting.
            Properties.Settings.Default.CE2Break = state;
        }
    }
}

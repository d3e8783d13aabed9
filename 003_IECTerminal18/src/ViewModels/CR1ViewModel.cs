/*
 * Provides the R1 read page, built like the E2 page. Address, a byte count in Value and a
 * send-break flag are stored in the CR1 settings together with sorted, de-duplicated lists of the
 * addresses and values used before. The page also stores ValueToAddressMappingDict as
 * separator-joined key/value strings, which Handle clears and reloads along with the lists.
 * CanCommandExecute enables the command only when Value parses as an integer. CommandExecute
 * converts Value to an int and sends R1 through the IEC service, which can answer with several
 * messages, and each answer that is not an acknowledge is reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using IECTerminal18.Exceptions;
using IECTerminal18.Helpers;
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
    [Export(typeof(CR1ViewModel))]
    public class CR1ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
    {
        #region Constructor

        [ImportingConstructor]
        public CR1ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
            : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
        {
            this.Header = Properties.Resources.CR1ViewModel_Header;
            this.CommandHeader = Properties.Resources.CR1ViewModel_CommandHeader;
            this.AddressHeader = Properties.Resources.CR1ViewModel_AddressHeader;
            this.ValueHeader = Properties.Resources.CR1ViewModel_ValueHeader;

            // Subscribing routes published AppConfigurationMessage instances to Handle.
            _EventAggregator.Subscribe(this);
            this.AddressList.CollectionChanged += AddressListCollectionChangedHandler;
            this.ValueList.CollectionChanged += ValueListCollectionChangedHandler;

            // Runs after the handlers are attached, so the _IsInitializing flag in Handle keeps
            // the initial load from rewriting the stored lists and mapping.
            this.Handle(new AppConfigurationMessage());
            _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
        }

        #endregion Constructor

        #region Put events
        private void ValueListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this._IsInitializing)
                return;

            // Replaces the stored list with the current values, one per equal group, ordered as
            // strings.
            Properties.Settings.Default.CR1ValueList = new System.Collections.Specialized.StringCollection();
            var list = from s in this.ValueList
                       group s by s into grp
                       select grp.First().Value into d
                       orderby d
                       select d;
            Properties.Settings.Default.CR1ValueList.AddRange(list.ToArray());
        }

        private void AddressListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this._IsInitializing)
                return;

            Properties.Settings.Default.CR1AddressList = new System.Collections.Specialized.StringCollection();
            var list = from s in this.AddressList
                       group s by s into grp
                       select grp.First().Value into d
                       orderby d
                       select d;
            Properties.Settings.Default.CR1AddressList.AddRange(list.ToArray());
        }

        /// <summary>
        /// Rewrites the whole mapping setting from the dictionary, one string per entry, e.g. key
        /// "10" and value "ABC" become "10", the separator, then "ABC". It is skipped while loading
        /// so that Handle's reload cannot overwrite the stored mapping.
        /// </summary>
        protected override void SaveValueToAddressMappingDict()
        {
            if (this._IsInitializing)
                return;

            Properties.Settings.Default.CR1ValueToAddressMapping = new System.Collections.Specialized.StringCollection();
            var list = from x in this.ValueToAddressMappingDict select string.Format("{0}{1}{2}", x.Key, ExtensionMethods.CONST_MAPPING_SEPARATOR, x.Value);
            Properties.Settings.Default.CR1ValueToAddressMapping.AddRange(list.ToArray());
        }

        #endregion Put events


        #region IHandle<AppConfigurationMessage>
        public void Handle(AppConfigurationMessage message)
        {
            this._IsInitializing = true;

            this.AddressList.Clear();
            this.ValueList.Clear();
            // The mapping is cleared along with the lists, so a repeated AppConfigurationMessage
            // reloads the entries instead of appending to them.
            this.ValueToAddressMappingDict.Clear();

            if (Properties.Settings.Default.CR1AddressList != null)
            {
                // Grouping the raw strings drops duplicates before they are wrapped in
                // CheckValueItem and sorted.
                this.AddressList.AddRange((
                    from s in Properties.Settings.Default.CR1AddressList.Cast<string>().ToList()
                    group s by s
                    into grp
                    select new CheckValueItem(grp.First())
                    into x
                    orderby x
                    select x).ToList());
            }

            if (Properties.Settings.Default.CR1ValueList != null)
            {
                this.ValueList.AddRange((
                    from s in Properties.Settings.Default.CR1ValueList.Cast<string>().ToList()
                    group s by s into grp
                    select new CheckValueItem(grp.First())
                    into x
                    orderby x
                    select x).ToList());
            }

            if (Properties.Settings.Default.CR1ValueToAddressMapping != null)
            {
                // Loads the stored mapping strings only when the setting exists.
                this.ValueToAddressMappingDict.AddRange(Properties.Settings.Default.CR1ValueToAddressMapping);
            }

            this.Address = Properties.Settings.Default.CR1Address;
            this.Value = Properties.Settings.Default.CR1Value;
            this.SendBreakAtEnd = Properties.Settings.Default.CR1Break;

            this._IsInitializing = false;
        }
        #endregion

        #region CommandExecute

        public async override void CommandExecute()
        {
            base.CommandExecute();

            // E.g. Address "0010" and Value "16" give "R1: 0010 (16)(Bytes)".
            string cmdCtx = string.Format("R1: {0} ({1})(Bytes)", this.Address, this.Value);
            this.DispatchResult(cmdCtx);

            try
            {
                // Convert.ToInt32 throws on text that is not a number, and such an exception lands
                // in the general catch below. CanCommandExecute demands that int.TryParse succeeds
                // on the same text.
                var answerMsgs = await _IECService.R1Async(this.Address, Convert.ToInt32(this.Value), this.SendBreakAtEnd, 
                                                cmdCtx, new Progress<PgData>(this.OnIECProgress));

                if (answerMsgs != null)
                {
                    // Each returned message is checked separately, so several non-acknowledge
                    // answers produce several result lines.
                    foreach (var msg in answerMsgs)
                    {
                        if (msg.Answer != ADataMessage.AnswerTypes.Acknowledge)
                            this.DispatchResult(msg.Answer.ToString());
                    }
                }
            }
            catch (CommandContextException ex)
            {
                // A command context failure is shown in an error box titled with the R1 page
                // header.
                _MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CR1ViewModel_Header);
            }
            catch (Exception)
            {
            }

            return;
        }

        /// <summary>
        /// Determines whether the command execution of ViewModel is enabled.
        /// </summary>
        /// <returns>True, if the command execution is enabled, otherwise false.</returns>
        public override bool CanCommandExecute
        {
            get
            {
                var conv = 0;
                // All four checks must hold: commands are allowed, Address and Value are not
                // empty, and Value parses as int. E.g. "16" passes while "0x10" or "C8" fail; conv
                // serves only as the required out target.
                return _AppStatus.CanExecuteCommand && !string.IsNullOrEmpty(this.Address) 
                        && !string.IsNullOrEmpty(this.Value) && int.TryParse(this.Value, out conv);
            }
        }
        #endregion CommandExecute

        protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
        {
            // Ignores selections raised for other instances that use the same dialog service.
            if (sender != this)
                return;

            try
            {
                this.Address = _SymbolFileService.BuildSymbolAddress(e);
                // Unlike the E2 page, the symbol's Size text is used unchanged, so a decimal Size
                // still parses in CanCommandExecute.
                this.Value = e.Size;
            }
            catch
            {
            }
        }

        protected override void UpdateAddress(string address)
        {
            // Writes to the CR1 settings, separate from the CE2 page's address.
            Properties.Settings.Default.CR1Address = address;
        }

        protected override void UpdateValue(string value)
        {
            // Stores the byte count text in the CR1-specific setting.
            Properties.Settings.Default.CR1Value = value;
        }

        protected override void UpdateSendBreakAtEnd(bool state)
        {
            // Stores the send-break flag in the CR1-specific setting.
            Properties.Settings.Default.CR1Break = state;
        }
    }
}

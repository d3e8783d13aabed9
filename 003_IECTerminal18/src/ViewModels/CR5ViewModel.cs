/*
 * Backs a view that sends an R5 request with an address, value and tag through the IEC service and
 * shows the progress and the final answer through DispatchResult. The address, value, tag, break
 * and password options come from CR5 application settings, and the Update overrides write edits
 * back to those settings. The address, value and tag history lists are loaded from settings in
 * Handle and saved back whenever they change, with duplicates removed and entries sorted. The
 * _IsInitializing flag, set by Handle and read by the three collection handlers, stops a reload
 * from being saved back while it runs. Symbols picked in the symbol dialog fill in Address and
 * Value.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Caliburn.Micro;
using IECTerminal18.Exceptions;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;

using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels {
    [Export(typeof(CR5ViewModel))]
    public class CR5ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage> {
        /// <summary>
        /// All services are passed to the base class, which exposes them through the
        /// underscore-prefixed members used below.
        /// </summary>
        [ImportingConstructor]
        public CR5ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile) : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile) {
            Header = Properties.Resources.CR5ViewModel_Header;
            CommandHeader = Properties.Resources.CR5ViewModel_CommandHeader;
            AddressHeader = Properties.Resources.CR5ViewModel_AddressHeader;
            ValueHeader = Properties.Resources.CR5ViewModel_ValueHeader;

            // These fields are read again in Handle, which the constructor calls below and which
            // also fills the history lists.
            _Address = Properties.Settings.Default.CR5Address;
            _Value = Properties.Settings.Default.CR5Value;
            _SendBreakAtEnd = Properties.Settings.Default.CR5Break;
            _UsePasswordP5 = Properties.Settings.Default.CR5UsePasswordW5;
            _Tag = Properties.Settings.Default.CR5Tag;

            // Subscribing lets each later AppConfigurationMessage from the aggregator reload the
            // lists and fields.
            _EventAggregator.Subscribe(this);

            // The handlers are attached before Handle runs, but Handle sets _IsInitializing, so
            // the initial load does not write the settings back.
            AddressList.CollectionChanged += AddressListCollectionChangedHandler;
            ValueList.CollectionChanged += ValueListCollectionChangedHandler;
            TagList.CollectionChanged += TagListCollectionChangedhandler;

            Handle(new AppConfigurationMessage());
            // OnSymbolSelectedHandler ignores any selection whose sender is not this instance.
            _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
        }

        /// <summary>
        /// The stored collection is rebuilt from the whole list on every change, so removals are
        /// saved as well as additions.
        /// </summary>
        private void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e) {
            if (_IsInitializing) return;

            Properties.Settings.Default.CR5ValueList = new StringCollection();

            // Grouping on the items themselves collapses only items their own equality treats as
            // equal, keeps one Value per group and sorts the values before storing them.
            var entries = ValueList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Properties.Settings.Default.CR5ValueList.AddRange(entries);
        }
        private void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e) {
            if (_IsInitializing) return;

            Properties.Settings.Default.CR5AddressList = new StringCollection();

            var entries = AddressList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Properties.Settings.Default.CR5AddressList.AddRange(entries);
        }
        private void TagListCollectionChangedhandler(object sender, NotifyCollectionChangedEventArgs e) {
            if (_IsInitializing) return;

            Properties.Settings.Default.CR5TagList = new StringCollection();

            var entries = TagList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Properties.Settings.Default.CR5TagList.AddRange(entries);
        }

        /* Message Handler */
        public void Handle(AppConfigurationMessage message) {
            // Set before the Clear and AddRange calls below so the collection handlers skip their
            // save step.
            _IsInitializing = true;

            // Clearing first means a repeated message replaces the lists rather than appending to
            // them.
            AddressList.Clear();
            ValueList.Clear();
            TagList.Clear();

            if (Properties.Settings.Default.CR5AddressList != null) {
                // Duplicate stored strings are grouped away before each one is wrapped in a
                // CheckValueItem; a null setting leaves the list empty.
                AddressList.AddRange(Properties.Settings.Default.CR5AddressList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }
            if(Properties.Settings.Default.CR5ValueList!=null) {
                ValueList.AddRange(Properties.Settings.Default.CR5ValueList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }
            if(Properties.Settings.Default.CR5TagList != null) {
                TagList.AddRange(Properties.Settings.Default.CR5TagList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }
      
            _Address = Properties.Settings.Default.CR5Address;
            _Value = Properties.Settings.Default.CR5Value;
            _SendBreakAtEnd = Properties.Settings.Default.CR5Break;
            _UsePasswordP5 = Properties.Settings.Default.CR5UsePasswordW5;
            _Tag = Properties.Settings.Default.CR5Tag;
            // The view is told once that the loaded values changed.
            Refresh();

            _IsInitializing = false;
        }

        /* IECService Callbacks */
        protected override void OnIECProgress(PgData p) {
            // A progress value that is not a list of DataSet, including null, reports only the
            // progress message.
            var dataSets = p.Value as System.Collections.Generic.List<DataSet>;
            if (dataSets == null) {
                DispatchResult(p.Message);
                return;
            }
            var sb = new StringBuilder();
            foreach (var dataSet in dataSets) {
                // Every value is followed by " - ", so the three-character tail is cut below:
                // values 12 and 34 become "12 - 34", and an empty list gives an empty line.
                sb.AppendFormat("{0} - ", dataSet.Value);
            }

            if (sb.Length >= 3) sb.Remove(sb.Length - 3, 3);

            DispatchResult(sb.ToString());
        }

        /* Command */
        public override async void CommandExecute() {
            try {
                // The base call can throw CommandContextException, which is reported by the first
                // catch below.
                base.CommandExecute();

                // The same prefix is shown first and also passed to the service with the request.
                var prefix = $"R5: {Address} ({Value}) ({Tag})";
                DispatchResult(prefix);

                var answer = await _IECService.R5Async(Address,
                                                            Value,
                                                            Tag,
                                                            SendBreakAtEnd,
                                                            prefix,
                                                            new Progress<PgData>(OnIECProgress));
                // A reply whose Answer is Acknowledge adds no line, so only Repeat, Error, Terminated and
                // Aborted replies are shown.
                if(answer != null)
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge) {
                        DispatchResult(answer.Answer.ToString());
                    }
            }
            catch (CommandContextException msgEx) {
                // A CommandContextException is shown in an error box titled with this view's
                // header; any other exception is caught without a message.
                _MsgBoxService.ShowErrorBox(msgEx.Message, Properties.Resources.CR5ViewModel_Header);
            }
            catch (Exception) {
            }
        }

        /* Support Methods */
        protected override void OnSymbolSelectedHandler(object sender, SymbolItem e) {
            // The dialog service calls every registered handler, so this check keeps a selection
            // made for another view out of this one.
            if (sender != this)
                return;

            try {
                // An exception from building the address, or from the size conversion below, is
                // reported by the catch block.
                Address = _SymbolFileService.BuildSymbolAddress(e);
                if (e.SizeKind != SymbolItem.SizeKinds.Size) {
                    // For symbols whose kind is not Size, the Size text is used directly as the
                    // value.
                    Value = e.Size;
                }
                else {
                    // A Size symbol's Size is taken as a byte count, and each byte needs
                    // two hex digits, so a size of 4 gives eight zeros; a Size that does not parse
                    // throws and is shown below.
                    Value = new string('0', 2 * Convert.ToInt32(e.Size));
                }
            }
            catch (Exception ex) {
                _MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CR5ViewModel_Header);
            }
        }

        /// <summary>
        /// Each Update override stores one edited value in the CR5 settings that the constructor
        /// and Handle load.
        /// </summary>
        protected override void UpdateAddress(string address) {
            Properties.Settings.Default.CR5Address = address;
        }
        protected override void UpdateValue(string value) {
            Properties.Settings.Default.CR5Value = value;
        }
        protected override void UpdateSendBreakAtEnd(bool state) {
            Properties.Settings.Default.CR5Break = state;
        }
        protected override void UpdateTag(string tag) {
            Properties.Settings.Default.CR5Tag = tag;
        }
        protected override void UpdateUsePasswordP5(bool state) {
            Properties.Settings.Default.CR5UsePasswordW5 = state;
        }
    }
}

/*
 * Drives the R6 command page: it holds an address, value, tag, break flag and password flag for
 * the command, mirrors them and three history lists into the application settings, and sends the
 * command through the IEC service. The constructor loads the saved state by calling Handle, which
 * also runs whenever an AppConfigurationMessage arrives. Handle raises _IsInitializing so the
 * three list handlers do not write back while the lists are rebuilt. CommandExecute shows the
 * request text, awaits R6Async, and turns progress reports and any answer other than Acknowledge
 * into result lines. A symbol picked in the symbol dialog fills Address and Value, and the Update
 * overrides store single values in the settings.
 */
using Caliburn.Micro;
using IECTerminal18.Exceptions;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using IECTerminal18.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// R6 ViewModel
    /// </summary>
    [Export(typeof(CR6ViewModel))]
    public class CR6ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="msgBoxService">IMessageBoxService</param>
        /// <param name="iecService">IIECService</param>
        /// <param name="appStatus">IAppStatus</param>
        /// <param name="eventAggregator">IEventAggregator</param>
        /// <param name="symbolDlgService">ISymbolDialogService</param>
        /// <param name="symbolFile">IIECSymFile</param>
        [ImportingConstructor]
        public CR6ViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFile)
            : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
        {
            // The four header texts are read from the resources.
            Header = Resources.CR6ViewModel_Header;
            CommandHeader = Resources.CR6ViewModel_CommandHeader;
            AddressHeader = Resources.CR6ViewModel_AddressHeader;
            ValueHeader = Resources.CR6ViewModel_ValueHeader;

            // The backing fields are assigned directly, so no property setter runs for these start
            // values.
            _Address = Settings.Default.CR6Address;
            _Value = Settings.Default.CR6Value;
            _SendBreakAtEnd = Settings.Default.CR6Break;
            _UsePasswordP5 = Settings.Default.CR6UsePasswordW5;
            _Tag = Settings.Default.CR6Tag;

            // Subscribing lets the event aggregator deliver AppConfigurationMessage to Handle.
            _EventAggregator.Subscribe(this);
            // The list handlers are attached before Handle runs, and Handle's _IsInitializing flag
            // keeps them from writing to the settings while it refills the lists.
            AddressList.CollectionChanged += AddressListCollectionChangedHandler;
            ValueList.CollectionChanged += ValueListCollectionChangedHandler;
            TagList.CollectionChanged += TagListCollectionChangedhandler;
            // An empty message is enough here, because Handle reads only the settings and never
            // uses its argument.
            Handle(new AppConfigurationMessage());

            // Symbols picked in the dialog reach OnSymbolSelectedHandler through this
            // registration.
            _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
        }

        #region Event Handling

        /// <summary>
        /// CollectionChanged Handler für ValueListe
        /// </summary>
        /// <param name="sender">Message Sender</param>
        /// <param name="e">Message Arguments</param>
        private void ValueListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // While Handle rebuilds the lists, changes must not overwrite the stored list.
            if (_IsInitializing)
            {
                return;
            }

            // Each change replaces the stored collection as a whole. Items are grouped by
            // themselves, the Value of each group's first item is kept, and the texts are sorted.
            // For example, items with Values "b" and "a" are stored as "a", "b".
            Settings.Default.CR6ValueList = new StringCollection();
            string[] result = ValueList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Settings.Default.CR6ValueList.AddRange(result);
        }

        /// <summary>
        /// CollectionChanged Handler für AddressListe
        /// </summary>
        /// <param name="sender">Message Sender</param>
        /// <param name="e">Message Arguments</param>
        private void AddressListCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_IsInitializing)
            {
                return;
            }

            // Same scheme as the value list, applied to the address history.
            Settings.Default.CR6AddressList = new StringCollection();
            string[] result = AddressList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Settings.Default.CR6AddressList.AddRange(result);
        }

        /// <summary>
        /// CollectionChanged Handler für TagListe
        /// </summary>
        /// <param name="sender">Message Sender</param>
        /// <param name="e">Message Arguments</param>
        private void TagListCollectionChangedhandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_IsInitializing)
            {
                return;
            }

            // Same scheme again, for the tag history.
            Settings.Default.CR6TagList = new StringCollection();
            string[] result = TagList.GroupBy(s => s).Select(grp => grp.First().Value).OrderBy(s => s).ToArray();
            Settings.Default.CR6TagList.AddRange(result);
        }

        /// <summary>
        /// Aktualisert Eigenschaften nachdem die Konfiguration geändert wurde
        /// </summary>
        /// <param name="message">AppConfigurationMessage</param>
        public void Handle(AppConfigurationMessage message)
        {
            // Set first so that the Clear and AddRange calls below leave the stored lists
            // untouched.
            _IsInitializing = true;

            AddressList.Clear();
            ValueList.Clear();
            TagList.Clear();

            // A list that is missing from the settings leaves its history empty. Duplicate stored
            // strings fall into one group, so "x", "x", "y" gives two items.
            if (Settings.Default.CR6AddressList != null)
            {
                AddressList.AddRange(Settings.Default.CR6AddressList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }
            if (Settings.Default.CR6ValueList != null)
            {
                ValueList.AddRange(Settings.Default.CR6ValueList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }
            if (Settings.Default.CR6TagList != null)
            {
                TagList.AddRange(Settings.Default.CR6TagList.Cast<string>().ToList().GroupBy(s => s).Select(grp => new CheckValueItem(grp.First())).OrderBy(s => s).ToList());
            }

            // The current values are reloaded from the settings in the same way as in the
            // constructor.
            _Address = Settings.Default.CR6Address;
            _Value = Settings.Default.CR6Value;
            _SendBreakAtEnd = Settings.Default.CR6Break;
            _UsePasswordP5 = Settings.Default.CR6UsePasswordW5;
            _Tag = Settings.Default.CR6Tag;
            // The view is told once that the loaded values changed.
            Refresh();
            // From here on, list changes are written back to the settings again.
            _IsInitializing = false;
        }

        /// <summary>
        /// IEC Ausgabe und Ergebnisanzeige
        /// </summary>
        /// <param name="p">Fortschrittsdaten</param>
        protected override void OnIECProgress(PgData p)
        {
            // Progress without a DataSet list, including a null Value, is shown as its message
            // text.
            if (!(p.Value is List<DataSet> dataSets))
            {
                DispatchResult(p.Message);
            }
            else
            {
                // Data set values are joined with " - ". For example, values 12 and 34 first give
                // "12 - 34 - ", and removing the last three characters leaves "12 - 34".
                StringBuilder sb = new StringBuilder();
                foreach (DataSet dataSet in dataSets)
                {
                    sb.AppendFormat("{0} - ", dataSet.Value);
                }
                // An empty list leaves the builder empty, so nothing is removed and an empty line
                // is dispatched.
                if (sb.Length >= 3)
                {
                    sb.Remove(sb.Length - 3, 3);
                }
                DispatchResult(sb.ToString());
            }
        }

        #endregion Event Handling

        #region Command Execution

        /// <summary>
        /// Kommando ausführen
        /// </summary>
        public override async void CommandExecute()
        {
            base.CommandExecute();
            // The request line is shown before the device is contacted, and the same text is
            // passed on to R6Async.
            string msg = string.Format("R6: {0} ({1}) ({2})", Address, Value, Tag);
            DispatchResult(msg);
            try
            {
                // Progress reports come back through OnIECProgress while the call is awaited.
                Ralvenor.Comms.IEC62056P21.Protocol.Msg.ADataMessage rsp = await _IECService.R6Async(Address, Value, Tag, SendBreakAtEnd, msg, new Progress<PgData>(OnIECProgress));
                // An Acknowledge answer is not displayed.
                if (rsp != null && rsp.Answer != ADataMessage.AnswerTypes.Acknowledge)
                {
                    DispatchResult(rsp.Answer.ToString());
                }
            }
            catch (CommandContextException ex)
            {
                // A CommandContextException is reported in an error box titled with the R6 header.
                _MsgBoxService.ShowErrorBox(ex.Message, Resources.CR6ViewModel_Header);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Symboldialog Okay Handler
        /// </summary>
        /// <param name="sender">Message Sender</param>
        /// <param name="e">Message Argument</param>
        protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
        {
            // Only selections whose sender is this view model are taken.
            if (sender != this)
            {
                return;
            }
            try
            {
                // Address is assigned before Value. If the Size conversion throws, the new address
                // is kept and Value stays as before. Either error is shown in an error box.
                Address = _SymbolFileService.BuildSymbolAddress(e);
                // For any size kind other than Size, Size is taken as the value text as it is.
                if (e.SizeKind != SymbolItem.SizeKinds.Size)
                {
                    Value = e.Size;
                }
                else
                {
                    // For the size kind Size, Size must convert to an integer, and the value
                    // becomes twice that many '0' characters. For example, a Size of 4 gives
                    // "00000000".
                    Value = new string('0', (2 * Convert.ToInt32(e.Size)));
                }
            }
            catch (Exception ex)
            {
                _MsgBoxService.ShowErrorBox(ex.Message, Resources.CR6ViewModel_Header);
            }
        }

        #endregion Command Execution

        #region Settings Aktualisierungen

        /// <summary>
        /// Adresse aktualisieren
        /// </summary>
        /// <param name="address">Adresse</param>
        protected override void UpdateAddress(string address)
        {
            // Stores only the current address, while the address history is kept by its collection
            // handler.
            Settings.Default.CR6Address = address;
        }

        /// <summary>
        /// Wert aktualisieren
        /// </summary>
        /// <param name="value">Wert</param>
        protected override void UpdateValue(string value)
        {
            // Stores only the current value, while the value history is kept by its collection
            // handler.
            Settings.Default.CR6Value = value;
        }

        /// <summary>
        /// Break aktualisieren
        /// </summary>
        /// <param name="state">Break</param>
        protected override void UpdateSendBreakAtEnd(bool state)
        {
            // Stores the break flag that the constructor and Handle read back into
            // _SendBreakAtEnd.
            Settings.Default.CR6Break = state;
        }

        /// <summary>
        /// Tag aktualisieren
        /// </summary>
        /// <param name="tag">Tag</param>
        protected override void UpdateTag(string tag)
        {
            // Stores only the current tag, while the tag history is kept by its collection
            // handler.
            Settings.Default.CR6Tag = tag;
        }

        /// <summary>
        /// Password aktualisieren
        /// </summary>
        /// <param name="state">Password</param>
        protected override void UpdateUsePasswordP5(bool state)
        {
            // The P5 flag is stored under the setting named CR6UsePasswordW5, the same one the
            // constructor and Handle read.
            Settings.Default.CR6UsePasswordW5 = state;
        }

        #endregion Settings Aktualisierungen
    }
}

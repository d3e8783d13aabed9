/*
 * Provides the shared view-model base for the terminal's command views: it keeps the typed
 * Address, Value and Tag, remembers earlier entries in three dropdown lists, and validates the
 * fields through the IEC service. A combo selection copies the chosen entry into its field. Each
 * field setter calls an overridable hook and raises change notifications. CommandExecute then
 * records new entries and an address-to-value pairing, and the persistence hook can save that
 * pairing. Service events from app status and the symbol file drive button state and the tooltip.
 * Protocol progress comes in through OnIECProgress and leaves as a published CommandResultMessage.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.IO;
using Caliburn.Micro;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using IECTerminal18.Models;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// Derived view models supply behaviour through the protected virtual Update hooks,
    /// SaveValueToAddressMappingDict, OnSymbolSelectedHandler and OnIECProgress. This class handles
    /// list bookkeeping, validation and notification.
    /// </summary>
    public class CBaseViewModel : PropertyChangedBase, IDataErrorInfo
    {
        #region Field
        /// <summary>
        /// Services are set only by the six-argument constructor; the parameterless one leaves them
        /// null.
        /// </summary>
        protected IMessageBoxService _MsgBoxService;
        protected IEventAggregator _EventAggregator;
        protected ISymbolDialogService _SymbolDlgService;
        protected IIECSymFile _SymbolFileService;
        protected IIECService _IECService;
        protected IAppStatus _AppStatus;
        protected bool _IsInitializing = false;
        #endregion

        #region Bindable field
        private string _Header;
        private string _CommandHeader;
        private string _AddressHeader;
        private string _ValueHeader;
        /// <summary>
        /// The three dropdown lists start null and are created on first access through their
        /// properties, so code should go through AddressList, ValueList and TagList rather than
        /// these fields.
        /// </summary>
        protected IObservableCollection<CheckValueItem> _AddressList = null;
        private string _ComboAddressText = null;
        private int _SelectedAddressListIndex;
        protected IObservableCollection<CheckValueItem> _ValueList = null;
        private string _ComboValueText = null;
        private int _SelectedValueListIndex;
        /// <summary>
        /// Keys are addresses and values are the last value paired with that address; a selection
        /// in the address combo fills Value from here.
        /// </summary>
        private Dictionary<string, string> _ValueToAddressMappingDict;
        protected IObservableCollection<CheckValueItem> _TagList = null;
        private string _ComboTagText = null;
        private int _SelectedTagListIndex;

        /// <summary>
        /// Derived classes can write these backing fields directly to change a field without
        /// running the Update hooks or raising notifications.
        /// </summary>
        protected string _Address;
        protected string _Value;
        protected string _Tag;
        protected bool _SendBreakAtEnd;
        protected bool _UsePasswordP5;
        #endregion


        #region Constructor
        /// <summary>
        /// Subscribes to nothing and sets no services, so anything that reaches a service
        /// (validation, CanCommandExecute, AddressExecute) needs the other constructor.
        /// </summary>
        public CBaseViewModel()
        {
        }

        public CBaseViewModel(IMessageBoxService msgBoxService, IIECService iecService, IAppStatus appStatus, IEventAggregator eventAggregator, ISymbolDialogService symbolDlgService, IIECSymFile symbolFileService)
        {
            _MsgBoxService = msgBoxService;
            _IECService = iecService;
            _AppStatus = appStatus;
            _EventAggregator = eventAggregator;
            _SymbolDlgService = symbolDlgService;
            _SymbolFileService = symbolFileService;

            // Re-evaluating CanCommandExecute on each app state change keeps the command button's
            // enabled state in step with whether a command may run.
            _AppStatus.AppStateChangedEvent += OnAppStateChanged;
            // A loaded symbol file may change the path shown in the tooltip, so the binding is
            // told to read it again.
            _SymbolFileService.SymbolFileLoadedEvent += SymbolFileLoadedHandler;
        }
        #endregion

        /// <summary>
        /// PublishOnCurrentThread delivers to subscribers synchronously on the caller's thread, so
        /// callers on a worker thread reach the handlers on that thread.
        /// </summary>
        protected void DispatchResult(string message)
        {
            _EventAggregator.PublishOnCurrentThread(new CommandResultMessage() { Result = message });
        }

        protected string SourceName
        {
            get
            {
                return _AppStatus.SourceName;
            }
        }

        #region Private helpers
        /// <summary>
        /// The loaded file name in the event argument is ignored; the tooltip is rebuilt from
        /// settings when read.
        /// </summary>
        private void SymbolFileLoadedHandler(object sender, string e)
        {
            NotifyOfPropertyChange("AddressExecuteTooltip");
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Overrides should call this base method, or the command button stops tracking app state
        /// changes.
        /// </summary>
        protected virtual void OnAppStateChanged(object sender, AppStateEventArgs e)
        {
            NotifyOfPropertyChange("CanCommandExecute");
        }
        #endregion

        #region Bindable
        public string Header
        {
            get { return _Header; }
            set
            {
                _Header = value;
                NotifyOfPropertyChange("Header");
            }
        }

        public string CommandHeader
        {
            get { return _CommandHeader; }
            set
            {
                _CommandHeader = value;
                NotifyOfPropertyChange("CommandHeader");
            }
        }

        public string AddressHeader
        {
            get { return _AddressHeader; }
            set
            {
                _AddressHeader = value;
                NotifyOfPropertyChange("AddressHeader");
            }
        }

        public string ValueHeader
        {
            get { return _ValueHeader; }
            set
            {
                _ValueHeader = value;
                NotifyOfPropertyChange("ValueHeader");
            }
        }

        /// <summary>
        /// Built from settings on every read; AddressExecute also uses it as the path of the symbol
        /// file to load.
        /// </summary>
        public string AddressExecuteTooltip
        {
            get
            {
                return Path.Combine(Properties.Settings.Default.AppSymbolFolder, Properties.Settings.Default.AppSymbolFileName);
            }
        }

        public string LoadSymbolFileHeader
        {
            get { return Properties.Resources.SymbolView_ButtonLoadSymbolFile; }
        }

        public string BreakTooltip
        {
            get { return Properties.Resources.CBaseViewModel_Tooltip_Break; }
        }

        public string MenuHeaderDeleteCurrent
        {
            get { return Properties.Resources.CBaseViewModel_ContextMenu_DeleteCurrent; }
        }
        public string MenuHeaderDeleteAll
        {
            get { return Properties.Resources.CBaseViewModel_ContextMenu_DeleteAll; }
        }

        public IObservableCollection<CheckValueItem> AddressList
        {
            get
            {
                if (_AddressList == null)
                {
                    _AddressList = new BindableCollection<CheckValueItem>();
                }
                return _AddressList;
            }
        }
        public string ComboAddressText
        {
            get { return _ComboAddressText; }
            set
            {
                _ComboAddressText = value;
                NotifyOfPropertyChange("ComboAddressText");
            }
        }

        /// <summary>
        /// A negative index, such as -1 when the combo's selection is cleared, changes only the
        /// stored index. A valid index copies that entry through the Address setter, so the hook,
        /// validation and menu message all run.
        /// </summary>
        public int SelectedAddressListIndex
        {
            get { return _SelectedAddressListIndex; }
            set
            {
                if (value >= 0)
                {
                    Address = AddressList[value].Value;
                    // The combo text is cleared through BeginInvoke so that it runs after the
                    // current selection change has finished on this dispatcher.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => { ComboAddressText = null; }));

                    // Example: with the mapping {"A1" → "V7"}, selecting "A1" also sets Value to
                    // "V7". An address with no mapping leaves Value unchanged.
                    if (ValueToAddressMappingDict.ContainsKey(Address))
                    {
                        Value = ValueToAddressMappingDict[Address];
                    }
                }
                _SelectedAddressListIndex = value;
                NotifyOfPropertyChange("SelectedAddressListIndex");
            }
        }

        public IObservableCollection<CheckValueItem> ValueList
        {
            get
            {
                if (_ValueList == null)
                {
                    _ValueList = new BindableCollection<CheckValueItem>();
                }
                return _ValueList;
            }
        }
        public string ComboValueText
        {
            get { return _ComboValueText; }
            set
            {
                _ComboValueText = value;
                NotifyOfPropertyChange("ComboValueText");
            }
        }

        /// <summary>
        /// Works like SelectedAddressListIndex, but no other field is filled in from the selection.
        /// </summary>
        public int SelectedValueListIndex
        {
            get { return _SelectedValueListIndex; }
            set
            {
                if (value >= 0)
                {
                    Value = ValueList[value].Value;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => { ComboValueText = null; }));
                }
                _SelectedValueListIndex = value;
                NotifyOfPropertyChange("SelectedValueListIndex");
            }
        }

        /// <summary>
        /// Only CommandExecute adds pairs here in the shown code. SaveValueToAddressMappingDict is
        /// the hook for writing them out.
        /// </summary>
        public Dictionary<string, string> ValueToAddressMappingDict
        {
            get 
            {
                if (_ValueToAddressMappingDict == null)
                {
                    _ValueToAddressMappingDict = new Dictionary<string, string>();
                }
                return _ValueToAddressMappingDict;
            }
        }

        public IObservableCollection<CheckValueItem> TagList
        {
            get
            {
                if (_TagList == null)
                {
                    _TagList = new BindableCollection<CheckValueItem>();
                }
                return _TagList;
            }
        }
        public string ComboTagText
        {
            get { return _ComboTagText; }
            set
            {
                _ComboTagText = value;
                NotifyOfPropertyChange("ComboTagText");
            }
        }
        /// <summary>
        /// Same pattern as the value combo: a negative index only stores the index.
        /// </summary>
        public int SelectedTagListIndex
        {
            get { return _SelectedTagListIndex; }
            set
            {
                if (value >= 0)
                {
                    Tag = TagList[value].Value;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => { ComboTagText = null; }));
                }
                _SelectedTagListIndex = value;
                NotifyOfPropertyChange("SelectedTagListIndex");
            }
        }

        //IDataErrorInfo members
        public string Error
        {
            // Null reports no object-level error; validation is per field through the indexer.
            get { return null; }
        }

        /// <summary>
        /// WPF asks for each bound property name. Address, Value and Tag are checked by the IEC
        /// service against the backing fields, and other names get an empty string, meaning no
        /// error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String result = String.Empty;
                if (columnName == "Address")
                {
                    result = _IECService.CheckAddress(_Address);
                }
                else if (columnName == "Value")
                {
                    result = _IECService.CheckValue(_Value);
                }
                else if (columnName == "Tag")
                {
                    result = _IECService.CheckTag(_Tag);
                }
                return result;
            }
        }

        public string Address
        {
            get
            {
                return _Address;
            }

            // The hook runs before the notifications, so an override sees the new value while
            // bindings still show the old one. The menu message is sent through an aggregator
            // resolved from IoC, not the injected one.
            set
            {
                _Address = value;
                UpdateAddress(value);
                NotifyOfPropertyChange("Address");
                // Typing an address can enable or disable the command button, so its state is
                // re-queried on each change.
                NotifyOfPropertyChange("CanCommandExecute");//Address field maybe changed manully,this will effect to the button
                IoC.Get<IEventAggregator>().PublishOnUIThread(new AppMenuToolbarMessage() { MainMenu = AppMenuToolbarMessage.MainMenus.Command });
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }

            // Same order as the Address setter: store, hook, notify, then switch the main menu to
            // the command menu.
            set
            {
                _Value = value;
                UpdateValue(value);
                NotifyOfPropertyChange("Value");
                NotifyOfPropertyChange("CanCommandExecute");
                IoC.Get<IEventAggregator>().PublishOnUIThread(new AppMenuToolbarMessage() { MainMenu = AppMenuToolbarMessage.MainMenus.Command });
            }
        }

        public string Tag
        {
            get
            {
                return _Tag;
            }

            // Unlike Address and Value, a Tag change neither re-queries CanCommandExecute nor
            // publishes a menu message.
            set
            {
                _Tag = value;
                UpdateTag(value);
                NotifyOfPropertyChange("Tag");
            }
        }
        
        public bool SendBreakAtEnd
        {
            get
            {
                return _SendBreakAtEnd;
            }
            // Notification is raised before the hook here, the reverse of the Address and Value
            // setters.
            set
            {
                _SendBreakAtEnd = value;
                NotifyOfPropertyChange("SendBreakAtEnd");
                UpdateSendBreakAtEnd(value);
            }
        }

        public bool UsePasswordP5
        {
            get { return _UsePasswordP5; }
            set 
            { 
                _UsePasswordP5 = value;
                NotifyOfPropertyChange("UsePasswordP5");
                UpdateUsePasswordP5(value);
            }
        }
        #endregion

        /// <summary>
        /// These hooks are empty in the base, so a view that overrides none of them only stores and
        /// notifies.
        /// </summary>
        protected virtual void UpdateValue(string value) { }
        protected virtual void UpdateAddress(string address) { }
        protected virtual void UpdateTag(string tag) { }
        protected virtual void UpdateSendBreakAtEnd(bool state) { }
        protected virtual void UpdateUsePasswordP5(bool state) { }
        /// <summary>
        /// Called by CommandExecute after the dictionary changes; the base class keeps the mapping
        /// in memory only.
        /// </summary>
        protected virtual void SaveValueToAddressMappingDict(){ }
        #region Bindable method
        /// <summary>
        /// If no symbols are loaded (null or empty dictionary), it first tries the file at
        /// AddressExecuteTooltip and stops if that load reports failure. Otherwise, or after a
        /// successful load, it opens the symbol dialog with this view model.
        /// </summary>
        public void AddressExecute()
        {
            if (_SymbolFileService.SymbolDictionary == null || _SymbolFileService.SymbolDictionary.Count == 0)
            {
                if (!_SymbolDlgService.LoadSymbolFile(AddressExecuteTooltip))
                {
                    return;
                }
            }
            _SymbolDlgService.Show(this);
        }

        /// <summary>
        /// Passes an empty path instead of the settings path that AddressExecute uses.
        /// </summary>
        public void LoadSymbolFileExecute()
        {
            _SymbolDlgService.LoadSymbolFile(String.Empty);
        }

        protected virtual void OnSymbolSelectedHandler(object sender, Ralvenor.Comms.IEC62056P21.SymFile.Models.SymbolItem e)
        {
        }
                
        /// <summary>
        /// A progress value that is not a List of DataSet publishes the progress message text. A
        /// list publishes its data set values joined with no separator: sets "12" and "34" give
        /// "1234", and an empty list publishes an empty string.
        /// </summary>
        protected virtual void OnIECProgress(Ralvenor.Comms.IEC62056P21.PgData p)
        {
            List<Ralvenor.Comms.IEC62056P21.Protocol.Msg.DataSet> dataSets = p.Value as List<Ralvenor.Comms.IEC62056P21.Protocol.Msg.DataSet>;
            if (dataSets == null)
            {
                DispatchResult(p.Message);
            }
            else
            {
                StringBuilder result = new StringBuilder();
                foreach (Ralvenor.Comms.IEC62056P21.Protocol.Msg.DataSet dataSet in dataSets)
                {
                    result.Append(dataSet.Value);
                }
                DispatchResult(result.ToString());
            }
        }

        /// <summary>
        /// Entries are added only when not blank and not already present. Contains compares a fresh
        /// CheckValueItem, so duplicates are caught only if CheckValueItem compares by its content.
        /// </summary>
        public virtual void CommandExecute()
        {
            // The flags record whether Address or Value was new, which decides whether the mapping
            // below is written.
            bool addAddr = false, addValue = false;

            //Tag(備註)和Address、Value可以同一時間為null，Address、Value要是以情況則不可為nul(一起為null或不為null)
            if (!String.IsNullOrWhiteSpace(Address) && !(AddressList.Contains(new CheckValueItem(Address))))
            {
                AddressList.Add(new CheckValueItem(Address));
                addAddr = true;
            }

            if (!String.IsNullOrWhiteSpace(Value) && !(ValueList.Contains(new CheckValueItem(Value))))
            {
                ValueList.Add(new CheckValueItem(Value));
                addValue = true;
            }

            // A new tag is listed but never affects the mapping.
            if (!String.IsNullOrWhiteSpace(Tag) && !(TagList.Contains(new CheckValueItem(Tag))))
            {
                TagList.Add(new CheckValueItem(Tag));
            }

            // A mapping is recorded or updated when an address and a value are both given and
            // either of them is new to its list.
            if ((addAddr || addValue) && !String.IsNullOrWhiteSpace(Address) && !String.IsNullOrWhiteSpace(Value))
            {
                //The mapping dict( Address (KEY) vs Value (VALUE) )
                ValueToAddressMappingDict[Address] = Value;
                //Write to file
                SaveValueToAddressMappingDict();
            }
        }

        /// <summary>
        /// Requires both the app-wide permission and a non-empty Address. The check is
        /// IsNullOrEmpty, so a whitespace-only address passes here even though CommandExecute will
        /// not list it.
        /// </summary>
        public virtual bool CanCommandExecute
        {
            get
            {
                return _AppStatus.CanExecuteCommand && !String.IsNullOrEmpty(Address);
            }
        }


        /// <summary>
        /// The parameter picks the list: "A" address, "V" value, "T" tag; anything else does
        /// nothing. The first entry equal to the current text is removed, then the field is blanked
        /// through its setter, so hooks and notifications fire.
        /// </summary>
        public virtual void UserListDeleteCurrent(object param)
        {
            if (param.ToString() == "A")
            {
                CheckValueItem item = AddressList.Where(a => a.Value == Address).FirstOrDefault();
                if (item != null)
                {
                    AddressList.Remove(item);
                }
                Address = "";
            }
            else if (param.ToString() == "V")
            {
                CheckValueItem item = ValueList.Where(a => a.Value == Value).FirstOrDefault();
                if (item != null)
                {
                    ValueList.Remove(item);
                }
                Value = "";
            }
            else if (param.ToString() == "T")
            {
                CheckValueItem item = TagList.Where(a => a.Value == Tag).FirstOrDefault();
                if (item != null)
                {
                    TagList.Remove(item);
                }
                Tag = "";
            }
        }

        /// <summary>
        /// Empties the chosen list and blanks its field through the setter. The value mapping
        /// dictionary is left as it is.
        /// </summary>
        public virtual void UserListDeleteAll(object param)
        {
            if (param.ToString() == "A")
            {
                AddressList.Clear();
                Address = "";
            }
            else if (param.ToString() == "V")
            {
                ValueList.Clear();
                Value = "";
            }
            else if (param.ToString() == "T")
            {
                TagList.Clear();
                Tag = "";
            }
        }

        /// <summary>
        /// Removes only the entries whose checkbox is ticked. The current field text is left
        /// unchanged, even if its entry was removed.
        /// </summary>
        public virtual void DropdownDeleteSelected(object param)
        {
            if (param.ToString() == "A")
            {
                List<CheckValueItem> list = AddressList.Where(a => a.IsChecked == true).ToList();
                if (list != null)
                {
                    AddressList.RemoveRange(list);
                    return;
                }
            }
            else if (param.ToString() == "V")
            {
                List<CheckValueItem> list = ValueList.Where(a => a.IsChecked == true).ToList();
                if (list != null)
                {
                    ValueList.RemoveRange(list);
                    return;
                }
            }
            else if (param.ToString() == "T")
            {
                List<CheckValueItem> list = TagList.Where(a => a.IsChecked == true).ToList();
                if (list != null)
                {
                    TagList.RemoveRange(list);
                }
            }
        }
        #endregion
    }
}

/*
 * Runs two jobs through the IEC service: a dump that reads a number of bytes from an address into
 * a file, and a download that sends a file in one of two formats. Addresses, byte counts, formats,
 * the address and value lists and the file folders and names are all kept in Settings.Default. The
 * constructor and every AppConfigurationMessage go through Handle, which reloads these settings
 * while _IsInitializing stops the list handlers from writing back half-loaded lists. Each job
 * creates its own CancellationTokenSource, which enables the matching cancel command while it
 * exists. Each job's finally block disposes and clears that source and refreshes the Can*
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Models;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using IECTerminal18.Interfaces;
using IECTerminal18.Models;
using System.Data;
using IECTerminal18.Messages;
using IECTerminal18.Exceptions;
using System.Threading;
using IECTerminal18.Properties;
using System.Collections.Specialized;
using System.IO;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels
{
    ///<summary>
    ///View model for the CD1 tab (Dump / Download).
    ///</summary>
    [Export(typeof(CD1ViewModel))]
    public class CD1ViewModel : CBaseViewModel,
                                IHandle<AppConfigurationMessage>
    {
        #region 1. Standard IMembers

        ///<summary>
        ///Object that wraps the application folders. Init online only!
        ///</summary>
        IAppFolder _AppFolder;

        ///<summary>
        ///File dialog object (open/save).
        ///</summary>
        IFileDialogService _DlgService;

        ///<summary>
        ///Application header text.
        ///</summary>
        string _Header2;

        ///<summary>
        ///Command header text.
        ///</summary>
        string _CommandHeader2;
        #endregion

        #region 2. Constructors/Destructors

        ///<summary>
        ///Default constructor.
        ///</summary>
        [ImportingConstructor]
        public CD1ViewModel(IMessageBoxService msgBoxService, 
                            IIECService iecService,
                            IAppStatus appStatus,
                            IEventAggregator eventAggregator,
                            ISymbolDialogService symbolDlgService,
                            IIECSymFile symbolFile,
                            IAppFolder appFolder,
                            IFileDialogService dlgService
                            ) :
                            base( msgBoxService,
                                  iecService,
                                  appStatus,
                                  eventAggregator,
                                  symbolDlgService,
                                  symbolFile
                                 )
        {
            // Both services are stored before Handle runs at the end of the constructor, because
            // Handle sets DumpFilePathName and DownloadFilePathName, whose setters call
            // _AppFolder.ParseFolderFileName.
            _AppFolder = appFolder;
            _DlgService = dlgService;
            Header = Resources.CD1ViewModel_Header;
            CommandHeader = Resources.CD1ViewModel_CommandHeader;
            AddressHeader = Resources.CD1ViewModel_AddressHeader;
            ValueHeader = Resources.CD1ViewModel_ValueHeader;
            Header2 = Resources.CD1ViewModel_Header2;
            CommandHeader2 = Resources.CD1ViewModel_CommandHeader2;
            // Subscribing lets the event aggregator route later AppConfigurationMessage instances
            // to Handle.
            _EventAggregator.Subscribe(this);
            // The handlers are attached before the first Handle call; Handle's own Clear and
            // AddRange are ignored by them through _IsInitializing, so the stored lists are not
            // rewritten while being loaded.
            AddressList.CollectionChanged += new NotifyCollectionChangedEventHandler(AddressListCollectionChangedHandler);
            ValueList.CollectionChanged += new NotifyCollectionChangedEventHandler(ValueListCollectionChangedHandler);
            // The first load of all fields from the settings reuses the configuration handler;
            // Handle reads nothing from the message, so an empty one is enough.
            Handle(new AppConfigurationMessage());
            //Register symbol select event.
            _SymbolDlgService.Register(this, OnSymbolSelectedHandler);
        }
        #endregion

        #region 3. Event Handling

        ///<summary>
        ///What to do if the application state (transient condition) has
        ///changed.
        ///</summary>
        protected override void OnAppStateChanged(object sender, AppStateEventArgs e)
        {
            base.OnAppStateChanged(sender, e);
            // CanCommandExecute2 depends on _AppStatus.CanExecuteCommand, so the view must
            // re-query it whenever the application state changes.
            NotifyOfPropertyChange("CanCommandExecute2");
        }
        #endregion

        #region 4. Command Execute

        ///<summary>
        ///Text at top.
        ///</summary>
        public string Header2
        {
            get { return _Header2; }
            set
            {
                _Header2 = value;
                NotifyOfPropertyChange("Header2");
            }
        }

        ///<summary>
        ///Command header text.
        ///</summary>
        public string CommandHeader2
        {
            get { return _CommandHeader2; }
            set
            {
                _CommandHeader2 = value;
                NotifyOfPropertyChange("CommandHeader2");
            }
        }
        #endregion

        #region 5. Command Settings

        ///<summary>
        ///List of possible dump formats.
        ///</summary>
        public IList<DumpFormatItem> DumpFormatList
        {
            get { return _IECService.DumpFormatList; }
        }

        ///<summary>
        ///Selected dump format.
        ///</summary>
        public DumpFormats SelectedDumpFormatItem
        {
            // The format is stored in the settings as an int and cast back to the enum; a stored
            // number with no matching enum member is returned as an unnamed value rather than
            // rejected.
            get { return (DumpFormats)Settings.Default.CD1DumpFormat; }
            set
            {
                Settings.Default.CD1DumpFormat = (int)value;
                NotifyOfPropertyChange("SelectedDumpFormatItem");
            }
        }

        ///<summary>
        ///List of possible download formats.
        ///</summary>
        public IList<DownloadFormatItem> DownloadFormatList
        {
            get { return _IECService.DownloadFormatList; }
        }

        ///<summary>
        ///Selected download format.
        ///</summary>
        public DownloadFormats SelectedDownloadFormatItem
        {
            get { return (DownloadFormats)Settings.Default.CD1DownloadFormat; }
            set
            {
                Settings.Default.CD1DownloadFormat = (int)value;
                NotifyOfPropertyChange("SelectedDownloadFormatItem");
            }
        }

        ///<summary>
        ///What to do if the value list has changed.
        ///</summary>
        void ValueListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Skipped while Handle is loading the lists, so the settings being read are not
            // replaced midway.
            if (_IsInitializing)
                return;
            // A fresh StringCollection replaces the stored one each time. Items are grouped by the
            // item itself, so duplicates merge only as far as CheckValueItem's equality allows;
            // each group's Value is then sorted with the default string order. Example: values
            // "1002", "1001" are saved as "1001", "1002".
            Settings.Default.CD1ValueList = new StringCollection();
            var newStrings = ValueList.GroupBy(s => s)
                                 .Select(grp => grp.First().Value)
                                 .OrderBy(s => s)
                                 .ToArray();
            Settings.Default.CD1ValueList.AddRange(newStrings);
        }

        ///<summary>
        ///What to do if the address list has changed.
        ///</summary>
        void AddressListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Same guard as the value list: no saving while Handle is repopulating the address
            // list.
            if (_IsInitializing)
                return;
            // Same rebuild as the value list: group, take each group's Value, sort, and replace
            // the stored collection.
            Settings.Default.CD1AddressList = new StringCollection();
            var newStrings = AddressList.GroupBy(s => s)
                                 .Select(grp => grp.First().Value)
                                 .OrderBy(s => s)
                                 .ToArray();
            Settings.Default.CD1AddressList.AddRange(newStrings);
        }

        ///<summary>
        ///What to do when the application configuration changes?
        ///</summary>
        ///<param name="message"> The current configuration parameters.</param>
        public void Handle(AppConfigurationMessage message)
        {
            // Must be set before the lists are cleared, otherwise each change would overwrite the
            // stored lists with partial content.
            _IsInitializing = true;
            AddressList.Clear();
            ValueList.Clear();
            if (Settings.Default.CD1AddressList != null)
            {
                // The stored strings are grouped by exact text, so a string stored twice appears
                // once; each is wrapped in a CheckValueItem and ordered by CheckValueItem's
                // default comparison.
                AddressList.AddRange(Settings.Default.CD1AddressList.Cast<string>().ToList()
                 .GroupBy(s => s)
                 .Select(grp => new CheckValueItem(grp.First()))
                 .OrderBy(s => s)
                 .ToList());
            }
            if (Settings.Default.CD1ValueList != null)
            {
                ValueList.AddRange(Settings.Default.CD1ValueList.Cast<string>().ToList()
                         .GroupBy(s => s)
                         .Select(grp => new CheckValueItem(grp.First()))
                         .OrderBy(s => s)
                         .ToList());
            }
            // Restores the last address and byte count entered on this tab.
            Address = Settings.Default.CD1Address;
            Value = Settings.Default.CD1Value;
            // SendBreakAtEnd is forced on at every load; UpdateSendBreakAtEnd stores nothing, so
            // no other value survives a reload.
            SendBreakAtEnd = true;
            // The combined folder and file name is passed through the setter, which splits it
            // again with ParseFolderFileName and stores the parts, so the property ends up holding
            // only the file-name part.
            DumpFilePathName = Path.GetFullPath(Path.Combine(Settings.Default.AppDumpFolder, Settings.Default.AppDumpFileName));
            DownloadFilePathName = Path.GetFullPath(Path.Combine(Settings.Default.AppDownloadFolder, Settings.Default.AppDownloadFileName));
            // Clearing the flag lets later list edits be saved again.
            _IsInitializing = false;
        }

        ///<summary>
        ///What to do if the command execute is triggered.
        ///</summary>
        public override async void CommandExecute()
        {
            try
            {
                // Created first so CanDumpCancel turns true; the source is cleared again in the
                // finally block.
                _CTSDump = new CancellationTokenSource();
                //Base actions.
                base.CommandExecute();
                // The full path is rebuilt from the stored folder and file name, because
                // DumpFilePathName holds only the file name.
                string FilePathNameApp = Path.GetFullPath(Path.Combine(Settings.Default.AppDumpFolder, Settings.Default.AppDumpFileName));
                // Example: address "1000" and value "64" give "DUMP (<format>): 1000 (64)(Bytes)
                // -> <full path>"; the same text is passed on to the service.
                string result = string.Format("DUMP ({0}): {1} ({2})(Bytes) -> {3}",
                                              SelectedDumpFormatItem.ToString(),
                                              Address,
                                              Value,
                                              FilePathNameApp); //Build result string.
                DispatchResult(result);
                // The cancel button is refreshed before the await. Convert.ToInt32(Value) does not
                // fail when the command was enabled, since CanCommandExecute already required
                // Value to parse as an Int32.
                NotifyOfPropertyChange("CanDumpCancel");
                //Actual command.
                await _IECService.DumpAsyn(FilePathNameApp,
                                           Address,
                                           Convert.ToInt32(Value),
                                           SelectedDumpFormatItem,
                                           result,
                                           new Progress<PgData>(OnIECProgress),
                                           _CTSDump.Token);
            }
            catch (CommandContextException commException)
            {
                // A CommandContextException is shown as an error box titled with the tab header
                // rather than logged as a result line.
                _MsgBoxService.ShowErrorBox(commException.Message, Properties.Resources.CD1ViewModel_Header);
            }
            catch (TaskCanceledException)
            {
                // On cancellation a closing result line is logged; it reads SUCCESS only if the
                // application state is already Ready, otherwise ERROR.
                string result = string.Format("DUMP {0} - {1}", DateTime.Now.ToString(),
                                          _AppStatus.State == AppStates.Ready ? "SUCCESS" : "ERROR"); //Build result string.
                DispatchResult(result);
            }
            finally
            {
                // Runs on every path out of the try, so the source is disposed and nulled, turning
                // CanDumpCancel false, and both dump buttons are re-evaluated.
                if (_CTSDump != null)
                    _CTSDump.Dispose();
                _CTSDump = null;
                NotifyOfPropertyChange("CanCommandExecute");
                NotifyOfPropertyChange("CanDumpCancel");
            }
        }

        ///<summary>
        ///Can the command be executed?
        ///</summary>
        public override bool CanCommandExecute
        {
            get
            {
                // The dump needs an address, a Value that parses as a 32-bit integer, and a dump
                // file name. Example: "64" passes; "0x40", "64.0" or "3000000000" (too large for
                // Int32) keep the command disabled.
                int numericValue;

                //Apply base state to local circumstances. If the text fields are filled in and a
                //number is provided, the command can be executed.
                return _AppStatus.CanExecuteCommand && (!String.IsNullOrEmpty(Address)) && (!String.IsNullOrEmpty(Value)) && Int32.TryParse(Value, out numericValue) && (!String.IsNullOrEmpty(DumpFilePathName));
            }
        }

        ///<summary>
        ///Actual command execute.
        ///</summary>
        public async void CommandExecute2()
        {
            try
            {
                // Same pattern as the dump: the source exists only while the download runs and
                // enables CanDownloadCancel.
                _CTSDownload = new CancellationTokenSource();
                //Base actions.
                base.CommandExecute();
                // Built from the stored download folder and file name, since DownloadFilePathName
                // holds only the file name.
                string FilePathNameApp = Path.GetFullPath(Path.Combine(Settings.Default.AppDownloadFolder, Settings.Default.AppDownloadFileName));
                // Example: "DOWNLOAD (Standard): <full path>"; the text is logged and handed to
                // the service.
                string result = string.Format("DOWNLOAD ({0}): {1}",
                                              SelectedDownloadFormatItem.ToString(),
                                              FilePathNameApp); //Build result string.
                DispatchResult(result);
                NotifyOfPropertyChange("CanDownloadCancel");

                //Actual command.
                if (SelectedDownloadFormatItem == DownloadFormats.Standard)
                {
                    // The Standard format has its own service call.
                    await _IECService.DownloadStandardAsync(FilePathNameApp,
                                                result,
                                                new Progress<PgData>(OnIECProgress),
                                                _CTSDownload.Token);
                }
                else
                {
                    // Every format other than Standard goes to the Vader download.
                    await _IECService.DownloadVaderAsync(FilePathNameApp,
                                               result,
                                               new Progress<PgData>(OnIECProgress),
                                               _CTSDownload.Token);
                }
            }
            catch (CommandContextException commException)
            {
                // Shown as an error box, as for the dump.
                _MsgBoxService.ShowErrorBox(commException.Message, Properties.Resources.CD1ViewModel_Header);
            }
            catch (TaskCanceledException)
            {
                // Same closing line as the dump, reporting SUCCESS only when the state is Ready.
                string result = string.Format("Download {0} - {1}", DateTime.Now.ToString(),
                                          _AppStatus.State == AppStates.Ready ? "SUCCESS" : "ERROR"); //Build result string.
                DispatchResult(result);
            }
            finally
            {
                // Disposes and clears the source on every path so CanDownloadCancel becomes false,
                // then refreshes both download buttons.
                if (_CTSDownload != null)
                    _CTSDownload.Dispose();
                _CTSDownload = null;
                NotifyOfPropertyChange("CanCommandExecute2");
                NotifyOfPropertyChange("CanDownloadCancel");
            }
        }

        ///<summary>
        ///Can the command be executed?
        ///</summary>
        public bool CanCommandExecute2
        {
            // Unlike the dump, the download does not use Address or Value, so only the status and
            // a file name are required.
            get
            {
                //Apply base state to local circumstances. If the file name is filled in,
                //the command can be executed.
                return _AppStatus.CanExecuteCommand && (!String.IsNullOrEmpty(DownloadFilePathName));
            }
        }
        #endregion

        #region 6. IO Parameters

        ///<summary>
        ///What to do if there is a new symbol available.
        ///</summary>
        protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
        {
            // The selection service was registered with this instance as owner; events raised by
            // other views arrive too and are ignored here.
            if (sender != this)
                return; //only the current view should process its own causes.
            // The address comes from the symbol file service and the byte count from the symbol's
            // size, so a dump covers exactly the selected symbol.
            Address = _SymbolFileService.BuildSymbolAddress(e);
            Value = e.Size;
        }

        ///<summary>
        ///Store IO parameters.
        ///</summary>
        protected override void UpdateAddress(string address)
        {
            // Saved under CD1Address so Handle restores it on the next load.
            Settings.Default.CD1Address = address;
        }

        ///<summary>
        ///Store IO parameters.
        ///</summary>
        protected override void UpdateValue(string value)
        {
            // Saved under CD1Value so Handle restores it on the next load.
            Settings.Default.CD1Value = value;
        }

        ///<summary>
        ///Store IO parameters.
        ///</summary>
        protected override void UpdateSendBreakAtEnd(bool state)
        {
        }

        ///<summary>
        ///Path and file name of the dump.
        ///</summary>
        public string DumpFilePathName
        {
            get { return _DumpFilePathName; }
            set
            {
                // An empty value clears only the file name; the stored folder is kept.
                if (String.IsNullOrEmpty(value))
                {
                    Settings.Default.AppDumpFileName = String.Empty;
                }
                else
                {
                    // ParseFolderFileName is given the default dump folder name along with the
                    // chosen path; its two results become the stored folder and file name.
                    var FilePathElements = _AppFolder.ParseFolderFileName(value, _AppFolder.FolderNameDumpFiles);
                    Settings.Default.AppDumpFolder = FilePathElements.Item1;
                    Settings.Default.AppDumpFileName = FilePathElements.Item2;
                }
                // The backing field takes the stored file name, not the value passed in, so the
                // displayed text is the file-name part only.
                _DumpFilePathName = Settings.Default.AppDumpFileName;
                NotifyOfPropertyChange("DumpFilePathName");
                // CanCommandExecute and the tooltip both depend on the file name, so they are
                // refreshed with it.
                NotifyOfPropertyChange("CanCommandExecute");
                NotifyOfPropertyChange("DumpFileNameTooltip");
            }
        }

        ///<summary>
        ///Select the dump path name.
        ///</summary>
        public void SelectDumpPathName()
        {
            string PathName = String.Empty;
            // If no folder is stored or it no longer exists, the default dump folder is used so
            // the dialog opens somewhere valid.
            if (String.IsNullOrEmpty(Settings.Default.AppDumpFolder) || !Directory.Exists(Settings.Default.AppDumpFolder))
                Settings.Default.AppDumpFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameDumpFiles);
            // A save dialog, since the dump writes a new file; it offers three extension filters.
            PathName = _DlgService.SaveFile(Settings.Default.AppDumpFolder,
                                          new Dictionary<string, string>
                                          {
                                            { _AppFolder.FileExtDumpFiles, _AppFolder.FileDesigDumpFiles },
                                            { _AppFolder.FileExtDumpFiles1, _AppFolder.FileDesigDumpFiles1 },
                                            { _AppFolder.FileExtDumpFiles2, _AppFolder.FileDesigDumpFiles2 }
                                          },
                                         Resources.CD1ViewModel_SelectDumpPathName);
            // An empty result (dialog cancelled) leaves the current file name untouched.
            if (String.IsNullOrEmpty(PathName))
                return;
            DumpFilePathName = PathName;
        }

        ///<summary>
        ///Actual full dump file name.
        ///</summary>
        public string DumpFileNameTooltip
        {
            // Combines folder and name without GetFullPath, so a relative folder is shown as
            // stored.
            get { return Path.Combine(Settings.Default.AppDumpFolder, Settings.Default.AppDumpFileName); }
        }

        ///<summary>
        ///Path and file name of the download.
        ///</summary>
        public string DownloadFilePathName
        {
            get { return _DownloadFilePathName; }
            set
            {
                // Mirrors the dump setter: empty clears only the file name.
                if (String.IsNullOrEmpty(value))
                {
                    Settings.Default.AppDownloadFileName = String.Empty;
                }
                else
                {
                    // Split against the default download folder name into folder and file name.
                    var FilePathElements = _AppFolder.ParseFolderFileName(value, _AppFolder.FolderNameDownloadFiles);
                    Settings.Default.AppDownloadFolder = FilePathElements.Item1;
                    Settings.Default.AppDownloadFileName = FilePathElements.Item2;
                }
                // Only the file-name part is kept and shown; the tooltip supplies the full path.
                _DownloadFilePathName = Settings.Default.AppDownloadFileName;
                NotifyOfPropertyChange("DownloadFilePathName");
                // CanCommandExecute2 and the tooltip depend on the file name.
                NotifyOfPropertyChange("CanCommandExecute2");
                NotifyOfPropertyChange("DownloadFileNameTooltip");
            }
        }

        ///<summary>
        ///Select the download path name.
        ///</summary>
        public void SelectDownloadPathName()
        {
            string PathName = String.Empty;
            // Falls back to the default download folder when none is stored or it is missing.
            if (String.IsNullOrEmpty(Settings.Default.AppDownloadFolder) || !Directory.Exists(Settings.Default.AppDownloadFolder))
                Settings.Default.AppDownloadFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameDownloadFiles);
            // An open dialog, since the download reads an existing file; the filters are the same
            // three offered for dumps.
            PathName = _DlgService.OpenFile(Settings.Default.AppDownloadFolder,
                                          new Dictionary<string, string>
                                          {
                                            { _AppFolder.FileExtDumpFiles, _AppFolder.FileDesigDumpFiles },
                                            { _AppFolder.FileExtDumpFiles1, _AppFolder.FileDesigDumpFiles1 },
                                            { _AppFolder.FileExtDumpFiles2, _AppFolder.FileDesigDumpFiles2 }
                                          },
                                         Resources.CD1ViewModel_SelectDownloadPathName);
            // A cancelled dialog leaves the current download file name unchanged.
            if (String.IsNullOrEmpty(PathName))
                return;
            DownloadFilePathName = PathName;
        }

        ///<summary>
        ///Actual full download file name.
        ///</summary>
        public string DownloadFileNameTooltip
        {
            // The full download path as stored, without normalising it.
            get { return Path.Combine(Settings.Default.AppDownloadFolder, Settings.Default.AppDownloadFileName); }
        }
        #endregion

        #region 7. Dump Commands

        ///<summary>
        ///Aborts the progress.
        ///</summary>
        public void DumpCancel()
        {
            // Signals the token handed to DumpAsyn; _CTSDump exists only while a dump runs, which
            // CanDumpCancel reports.
            _CTSDump.Cancel();
        }

        ///<summary>
        ///Is there an ongoing job that can be aborted?
        ///</summary>
        public bool CanDumpCancel
        {
            get
            {
                // True only between the creation of the source in CommandExecute and its clearing
                // in the finally block.
                return _CTSDump != null;
            }
        }
        #endregion

        #region 8. Download Commands

        ///<summary>
        ///Aborts the progress.
        ///</summary>
        public void DownloadCancel()
        {
            // Signals the token handed to the active download call; _CTSDownload exists only while
            // a download runs.
            _CTSDownload.Cancel();
        }

        ///<summary>
        ///Is there an ongoing job that can be aborted?
        ///</summary>
        public bool CanDownloadCancel
        {
            get
            {
                // True only while CommandExecute2 holds a live source.
                return _CTSDownload != null;
            }
        }
        #endregion

        #region 9. Class properties

        ///<summary>
        ///Cancellation token for dump job.
        ///</summary>
        CancellationTokenSource _CTSDump;

        ///<summary>
        ///Cancellation token for download job.
        ///</summary>
        CancellationTokenSource _CTSDownload;

        ///<summary>
        ///Path and file name of the dump.
        ///</summary>
        string _DumpFilePathName;

        ///<summary>
        ///Path and file name of the download.
        ///</summary>
        string _DownloadFilePathName;
        #endregion
    }
}

/*
 * Serves as the main menu and toolbar view model. Each menu action resolves from the IoC container
 * the view model that does the work and calls it, or shows a dialog through the window manager.
 * Toolbar check states are kept both in backing fields and in the application settings, and
 * changing one persists it and publishes an AppSettingsMessage. An AppConfigurationMessage reloads
 * those states from settings, with a guard flag that stops the reload from publishing. An
 * AppMenuToolbarMessage for the Command menu makes bound controls re-read the Can properties,
 * which query the command view models on every read.
 */
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using System.Text;
using Ralvenor.Std.Libraries.Providers.Updator;
using IECTerminal18.Views;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// Exported under its own type so the container builds it through the importing constructor; it
    /// handles two message types delivered by the event aggregator.
    /// </summary>
    [Export(typeof(MenuMainViewModel))]
    public class MenuMainViewModel : PropertyChangedBase,
        IHandle<AppConfigurationMessage>, IHandle<AppMenuToolbarMessage>
    {
        #region declarations
        private IWindowManager _WindowManager;
        private IFileDialogService _FileDlgService;
        private IPrintingService _PrintingService;
        private IMessageBoxService _MsgBoxService;

        private IEventAggregator _EventAggregator;
        private IAppFolder _AppFolder;
        /// <summary>
        /// True only while Handle(AppConfigurationMessage) copies settings into the toolbar
        /// properties. OnAppSettingsChanged returns early while it is set, so a reload of five
        /// toolbar states publishes no AppSettingsMessage instead of five.
        /// </summary>
        private bool _IsAppConfigurationMessage;

        /// <summary>
        /// Backing fields of the ToolbarXxxChecked properties. Writing them directly skips the
        /// change notification, the settings write and the AppSettingsMessage that the property
        /// setters perform.
        /// </summary>
        public bool _ToolbarChannelChecked;
        public bool _ToolbarSerialChecked;
        public bool _ToolbarEthernetChecked;
        public bool _ToolbarProtocolChecked;
        public bool _ToolbarCommandChecked;
        #endregion

        #region methods
        /// <summary>
        /// All six services come from the container; subscribing here lets the aggregator deliver
        /// both handled message types to this instance.
        /// </summary>
        [ImportingConstructor]
        public MenuMainViewModel(IWindowManager windowManager, IFileDialogService fileDlgService,
            IPrintingService printingService, IMessageBoxService msgBoxService, 
            IEventAggregator eventAggregator, IAppFolder appFolder)
        {
            _WindowManager = windowManager;
            _FileDlgService = fileDlgService;
            _PrintingService = printingService;
            _MsgBoxService = msgBoxService;

            _EventAggregator = eventAggregator;
            _EventAggregator.Subscribe(this);

            _AppFolder = appFolder;

            // Calls the handler directly rather than publishing, so the toolbar states are filled
            // from settings as soon as the instance exists. The handler reads only settings, so
            // the file name carried in this message does not change the result.
            Handle(new AppConfigurationMessage() { ConfigurationFileName = "Default" });
        }

        /// <summary>
        /// Copies the five persisted toolbar visibilities into the check properties. Each setter
        /// also writes the value back to settings and asks to publish, so the flag is raised first
        /// and lowered last to suppress those publications.
        /// </summary>
        public void Handle(AppConfigurationMessage message)
        {
            _IsAppConfigurationMessage = true;

            // IEC Terminal Menus bindings
            ToolbarChannelChecked = Properties.Settings.Default.ToolbarChannelVisibillity;
            ToolbarSerialChecked = Properties.Settings.Default.ToolbarSerialVisibillity;
            ToolbarEthernetChecked = Properties.Settings.Default.ToolbarEthernetVisibillity;
            ToolbarProtocolChecked = Properties.Settings.Default.ToolbarProtocolVisibillity;
            ToolbarCommandChecked = Properties.Settings.Default.ToolbarCommandVisibillity;
             _IsAppConfigurationMessage = false;
        }

        public void Handle(AppMenuToolbarMessage message)
        {
            // Only the Command menu triggers a refresh. Raising change notifications for the Can
            // properties makes bound controls call their getters again, because those getters
            // compute their value from the command view models and have no setter that would
            // notify.
            if (message.MainMenu == AppMenuToolbarMessage.MainMenus.Command)
            {
                NotifyOfPropertyChange("CanR1Command");
                NotifyOfPropertyChange("CanR2Command");
                NotifyOfPropertyChange("CanR4Command");
                NotifyOfPropertyChange("CanR5Command");
                NotifyOfPropertyChange("CanR6Command");
                NotifyOfPropertyChange("CanW1Command");
                NotifyOfPropertyChange("CanW2Command");
                NotifyOfPropertyChange("CanW4Command");
                NotifyOfPropertyChange("CanW5Command");
                NotifyOfPropertyChange("CanE2Command");
                NotifyOfPropertyChange("CanStartScriptCommand");
                NotifyOfPropertyChange("CanStopScriptCommand");
            }
        }

        /// <summary>
        /// Single publish point for settings changes made through this menu. It is skipped while
        /// settings are being loaded, and PublishOnUIThread delivers the message to handlers on the
        /// UI thread.
        /// </summary>
        void OnAppSettingsChanged(AppSettingsMessage.Sources source)
        {
            if (_IsAppConfigurationMessage)
                return;

            _EventAggregator.PublishOnUIThread(new AppSettingsMessage() { Source = source });
        }
        #endregion

        #region File Menu state name of Configuration / Symbol / Script File
        /// <summary>
        /// Falls back to the config-files folder under the application folder when the stored
        /// folder is empty or no longer exists. That fallback stays in settings even if the user
        /// then cancels the dialog.
        /// </summary>
        public void AppFileLoadConfig()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.AppConfigurationFolder) ||
                !Directory.Exists(Properties.Settings.Default.AppConfigurationFolder))
                Properties.Settings.Default.AppConfigurationFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameConfigFiles);

            string filename = _FileDlgService.OpenFile(Properties.Settings.Default.AppConfigurationFolder,
                new Dictionary<string, string> { { _AppFolder.FileExtConfigFiles, _AppFolder.FileDesigConfigFiles} }, 
                Properties.Resources.MenuMainViewModel_LoadConfigFileTitle);

            // Cancel pressed
            if (string.IsNullOrEmpty(filename))
                return;

            // Loading happens before the folder and file name are assigned, so afterwards these
            // two settings point at the file just chosen, whatever values the load itself brought
            // in.
            Properties.Settings.Default.LoadFromFile(filename);
            Properties.Settings.Default.AppConfigurationFolder = Path.GetDirectoryName(filename);
            Properties.Settings.Default.AppConfigurationFileName = Path.GetFileName(filename);
        }

        /// <summary>
        /// Mirrors AppFileLoadConfig with a save dialog: the same folder fallback and the same
        /// early return on cancel. The chosen location is recorded only after SaveToFile has
        /// returned.
        /// </summary>
        public void AppFileSaveConfig()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.AppConfigurationFolder) ||
                !Directory.Exists(Properties.Settings.Default.AppConfigurationFolder))
                Properties.Settings.Default.AppConfigurationFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameConfigFiles);

            string filename = _FileDlgService.SaveFile(Properties.Settings.Default.AppConfigurationFolder,
                new Dictionary<string, string> { { _AppFolder.FileExtConfigFiles, _AppFolder.FileDesigConfigFiles } }, 
                Properties.Resources.MenuMainViewModel_SaveConfigFileTitle);

            // Cancel pressed
            if (string.IsNullOrEmpty(filename))
                return;

            Properties.Settings.Default.SaveToFile(filename);
            Properties.Settings.Default.AppConfigurationFolder = Path.GetDirectoryName(filename);
            Properties.Settings.Default.AppConfigurationFileName = Path.GetFileName(filename);
        }

        /// <summary>
        /// Resolves the symbol view model and passes it an empty string as the file name; what that
        /// leads to is decided inside LoadSymbolFile.
        /// </summary>
        public void AppFileLoadSymbolFile()
        {
            var symbolTable = (SymbolViewModel)IoC.GetInstance(typeof(SymbolViewModel), "");
            symbolTable.LoadSymbolFile(string.Empty);
        }

        /// <summary>
        /// The script file actions hold no state of their own; each only forwards to the matching
        /// method of the resolved script view model.
        /// </summary>
        public void AppFileNewScript()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.NewExecute();
        }

        public void AppFileLoadScript()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.LoadExecute();
        }

        public void AppFileSaveScript()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.SaveExecute();
        }

        public void AppFileSaveAsScript()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.SaveAsExecute();
        }

        /// <summary>
        /// Closing goes through the shell's ApplicationClose rather than shutting the application
        /// down here.
        /// </summary>
        public void AppFileClose()
        {
           var shell = (IShell)IoC.GetInstance(typeof(IShell), null);
            shell.ApplicationClose();
        }
        #endregion

        #region File Menu state printing - Script & Result
        /// <summary>
        /// Builds a fixed document from the script editor and its file name, stores it in the print
        /// view model, then shows the print dialog. The dialog is shown for a second resolution of
        /// PrintViewModel, so the Document set above reaches it only when the container returns the
        /// same instance both times.
        /// </summary>
        public void AppFilePrintScript()
        {
            var prnViewModel = (PrintViewModel)IoC.GetInstance(typeof(PrintViewModel), null);
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);

            prnViewModel.Document = _PrintingService.CreateScriptFixedDocument(script.Editor.Editor, 
                script.Editor.DocumentFileName);
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(PrintViewModel), null));
        }

        /// <summary>
        /// Same sequence as AppFilePrintScript, but it uses the result editor and its file name.
        /// </summary>
        public void AppFilePrintResult()
        {
            var prnViewModel = (PrintViewModel)IoC.GetInstance(typeof(PrintViewModel), null);
            var result = (ResultViewModel)IoC.GetInstance(typeof(ResultViewModel), null);

            prnViewModel.Document = _PrintingService.CreateResultFixedDocument(result.Editor.Editor,
                result.Editor.DocumentFileName);
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(PrintViewModel), null));
        }
        #endregion

        #region Setting Menu state
        /// <summary>
        /// The settings dialogs open modally and ShowDialog's result is ignored, so this class does
        /// nothing after a dialog closes.
        /// </summary>
        public void CommunicationExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(DlgCommViewModel), null));
        }

        public void ProtocolExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(DlgProtocolViewModel), null));
        }

        public void PasswordExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(DlgPWViewModel), null));
        }

        public void LoggingExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(DlgLogViewModel), null));
        }

        public void ROFormatExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(DlgROViewModel), null));
        }
        #endregion

        #region Command Menu state Status determine State - VisibleWhen
        /// <summary>
        /// Unlike the other commands, ReadoutCommand has no CanReadoutCommand guard in this class
        /// and is not among the names refreshed on an AppMenuToolbarMessage.
        /// </summary>
        public void ReadoutCommand()
        {
            var cmdReadout = (CROViewModel)IoC.GetInstance(typeof(CROViewModel), null);
            cmdReadout.CommandExecute();
        }

        /// <summary>
        /// Each command pair forwards execution to its command view model and reports that view
        /// model's CanCommandExecute. The guard value is fetched on every read, but bound controls
        /// read it again only after Handle(AppMenuToolbarMessage) raises its change notification.
        /// </summary>
        public void R1Command()
        {
            var cmdR1 = (CR1ViewModel)IoC.GetInstance(typeof(CR1ViewModel), null);
            cmdR1.CommandExecute();
        }

        /// <summary>
        /// Caliburn.Micro treats a Can-prefixed property as the guard of the action method with the
        /// rest of the name, so this value enables or disables R1Command.
        /// </summary>
        public bool CanR1Command
        {
            get
            {
                var cmdR1 = (CR1ViewModel)IoC.GetInstance(typeof(CR1ViewModel), null);
                return cmdR1.CanCommandExecute;
            }
        }

        public void R2Command()
        {
            var cmdR2 = (CR2ViewModel)IoC.GetInstance(typeof(CR2ViewModel), null);
            cmdR2.CommandExecute();
        }

        public bool CanR2Command
        {
            get
            {
                var cmdR2 = (CR2ViewModel)IoC.GetInstance(typeof(CR2ViewModel), null);
                return cmdR2.CanCommandExecute;
            }
        }

        public void R4Command()
        {
            var cmdR4 = (CR4ViewModel)IoC.GetInstance(typeof(CR4ViewModel), null);
            cmdR4.CommandExecute();
        }

        public bool CanR4Command
        {
            get
            {
                var cmdR4 = (CR4ViewModel)IoC.GetInstance(typeof(CR4ViewModel), null);
                return cmdR4.CanCommandExecute;
            }
        }

        public void R5Command()
        {
            var cmdR5 = (CR5ViewModel)IoC.GetInstance(typeof(CR5ViewModel), null);
            cmdR5.CommandExecute();
        }

        public bool CanR5Command
        {
            get
            {
                var cmdR5 = (CR5ViewModel)IoC.GetInstance(typeof(CR5ViewModel), null);
                return cmdR5.CanCommandExecute;
            }
        }

        public void R6Command()
        {
            var cmdR6 = (CR6ViewModel)IoC.GetInstance(typeof(CR6ViewModel), null);
            cmdR6.CommandExecute();
        }

        public bool CanR6Command
        {
            get
            {
                var cmdR6 = (CR6ViewModel)IoC.GetInstance(typeof(CR6ViewModel), null);
                return cmdR6.CanCommandExecute;
            }
        }

        public void W1Command()
        {
            var cmdW1 = (CW1ViewModel)IoC.GetInstance(typeof(CW1ViewModel), null);
            cmdW1.CommandExecute();
        }

        public bool CanW1Command
        {
            get
            {
                var cmdW1 = (CW1ViewModel)IoC.GetInstance(typeof(CW1ViewModel), null);
                return cmdW1.CanCommandExecute;
            }
        }

        public void W2Command()
        {
            var cmdW2 = (CW2ViewModel)IoC.GetInstance(typeof(CW2ViewModel), null);
            cmdW2.CommandExecute();
        }

        public bool CanW2Command
        {
            get
            {
                var cmdW2 = (CW2ViewModel)IoC.GetInstance(typeof(CW2ViewModel), null);
                return cmdW2.CanCommandExecute;
            }
        }

        public void E2Command()
        {
            var cmdE2 = (CE2ViewModel)IoC.GetInstance(typeof(CE2ViewModel), null);
            cmdE2.CommandExecute();
        }

        public bool CanE2Command
        {
            get
            {
                var cmdE2 = (CE2ViewModel)IoC.GetInstance(typeof(CE2ViewModel), null);
                return cmdE2.CanCommandExecute;
            }
        }

        public void W4Command()
        {
            var cmdW4 = (CW4ViewModel)IoC.GetInstance(typeof(CW4ViewModel), null);
            cmdW4.CommandExecute();
        }

        public bool CanW4Command
        {
            get
            {
                var cmdW4 = (CW4ViewModel)IoC.GetInstance(typeof(CW4ViewModel), null);
                return cmdW4.CanCommandExecute;
            }
        }

        public void W5Command()
        {
            var cmdW5 = (CW5ViewModel)IoC.GetInstance(typeof(CW5ViewModel), null);
            cmdW5.CommandExecute();
        }

        public bool CanW5Command
        {
            get
            {
                var cmdW5 = (CW5ViewModel)IoC.GetInstance(typeof(CW5ViewModel), null);
                return cmdW5.CanCommandExecute;
            }
        }

        /// <summary>
        /// Script start and stop follow the same pattern, but their guards ask the script view
        /// model's CanScriptExecute and CanScriptStopExecute.
        /// </summary>
        public void StartScriptCommand()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.ScriptExecute();
        }

        public bool CanStartScriptCommand
        {
            get
            {
                var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
                return script.CanScriptExecute;
            }
        }

        public void StopScriptCommand()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.ScriptStopExecute();
        }

        public bool CanStopScriptCommand
        {
            get
            {
                var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
                return script.CanScriptStopExecute;
            }
        }
        #endregion

        #region Symbol Menu state
        /// <summary>
        /// The recorder actions only forward to the script view model and have no guard properties.
        /// </summary>
        public void StartScriptRecorder()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.StartScriptRecorder();
        }

        public void StopScriptRecorder()
        {
            var script = (ScriptViewModel)IoC.GetInstance(typeof(ScriptViewModel), null);
            script.StopScriptRecorder();
        }

        /// <summary>
        /// Toggles through the property so the change notification fires. Unlike the toolbar
        /// properties, these symbol options are written to settings without publishing an
        /// AppSettingsMessage.
        /// </summary>
        public void R2LoadSymbolExecute()
        {
            AppR2SymbolFileAutoLoad = !AppR2SymbolFileAutoLoad;
        }

        /// <summary>
        /// Has no backing field: the getter reads application settings directly, so it returns
        /// whatever value settings hold at the time of the read.
        /// </summary>
        public bool AppR2SymbolFileAutoLoad
        {
            get { return Properties.Settings.Default.AppR2SymbolFileAutoLoad; }
            set
            {
                Properties.Settings.Default.AppR2SymbolFileAutoLoad = value;
                NotifyOfPropertyChange(() => AppR2SymbolFileAutoLoad);
            }
        }

        public void R2SubVersionExecute()
        {
            AppR2SymbolFileSubVersion = !AppR2SymbolFileSubVersion;
        }

        public bool AppR2SymbolFileSubVersion
        {
            get { return Properties.Settings.Default.AppR2SymbolFileSubVersion; }
            set
            {
                Properties.Settings.Default.AppR2SymbolFileSubVersion = value;
                NotifyOfPropertyChange(() => AppR2SymbolFileSubVersion);
            }
        }
        #endregion

        #region View Menu state
        /// <summary>
        /// The setter order matters. The field and notification update the check mark, the settings
        /// write persists the value, and publishing comes last so handlers of the
        /// AppSettingsMessage read the new value from settings. The setter runs in full even when
        /// the value is unchanged.
        /// </summary>
        public bool ToolbarChannelChecked
        {
            get
            {
                return _ToolbarChannelChecked;
            }
            set
            {
                _ToolbarChannelChecked = value;
                NotifyOfPropertyChange("ToolbarChannelChecked");

                Properties.Settings.Default.ToolbarChannelVisibillity = value;
                OnAppSettingsChanged(AppSettingsMessage.Sources.ViewToolbars);
            }
        }

        public bool ToolbarSerialChecked
        {
            get
            {
                return _ToolbarSerialChecked;
            }
            set
            {
                _ToolbarSerialChecked = value;
                NotifyOfPropertyChange("ToolbarSerialChecked");

                Properties.Settings.Default.ToolbarSerialVisibillity = value;
                OnAppSettingsChanged(AppSettingsMessage.Sources.ViewToolbars);
            }
        }

        public bool ToolbarEthernetChecked
        {
            get
            {
                return _ToolbarEthernetChecked;
            }
            set
            {
                _ToolbarEthernetChecked = value;
                NotifyOfPropertyChange("ToolbarEthernetChecked");

                Properties.Settings.Default.ToolbarEthernetVisibillity = value;
                OnAppSettingsChanged(AppSettingsMessage.Sources.ViewToolbars);
            }
        }

        public bool ToolbarProtocolChecked
        {
            get
            {
                return _ToolbarProtocolChecked;
            }
            set
            {
                _ToolbarProtocolChecked = value;
                NotifyOfPropertyChange("ToolbarProtocolChecked");

                Properties.Settings.Default.ToolbarProtocolVisibillity = value;
                OnAppSettingsChanged(AppSettingsMessage.Sources.ViewToolbars);
            }
        }

        public bool ToolbarCommandChecked
        {
            get
            {
                return _ToolbarCommandChecked;
            }
            set
            {
                _ToolbarCommandChecked = value;
                NotifyOfPropertyChange("ToolbarCommandChecked");

                Properties.Settings.Default.ToolbarCommandVisibillity = value;
                OnAppSettingsChanged(AppSettingsMessage.Sources.ViewToolbars);
            }
        }

        /// <summary>
        /// Each number from 1 to 5 inverts exactly one check property; any other number changes
        /// nothing. For example, 3 with Ethernet checked sets it to false, stores false in settings
        /// and publishes one ViewToolbars message.
        /// </summary>
        public void ToolbarVisibillity(int toolbarNumber)
        {
            if (toolbarNumber == 1) // Channel
                ToolbarChannelChecked = !ToolbarChannelChecked;
            if (toolbarNumber == 2) // Serial
                ToolbarSerialChecked = !ToolbarSerialChecked;
            if (toolbarNumber == 3) // Ethernet
                ToolbarEthernetChecked = !ToolbarEthernetChecked;
            if (toolbarNumber == 4) // Protocol
                ToolbarProtocolChecked = !ToolbarProtocolChecked;
            if (toolbarNumber == 5) // Command
                ToolbarCommandChecked = !ToolbarCommandChecked;
        }
        #endregion

        #region Help Menu state
        public void HelpAboutExecute()
        {
            _WindowManager.ShowDialog(IoC.GetInstance(typeof(AppAboutViewModel), null));
        }

        /// <summary>
        /// A new updater is created on each call from the window manager; opening the web page is
        /// left to it.
        /// </summary>
        public void AppAboutOnWeb()
        {
            var updater = new RalvenorAppUpdator(this._WindowManager);
            updater.OpenWeb();
        }

        /// <summary>
        /// Because the method is async void, no caller awaits it, so exceptions must be handled
        /// inside. The try block covers the update check, the version comparison, the download and
        /// the process start, including failures raised after the await.
        /// </summary>
        public async void AppCheckForUpdate()
        {
            var updater = new RalvenorAppUpdator(this._WindowManager);
            var license = (AppLicense)IoC.GetInstance(typeof(AppLicense), null);

            try
            {
               // The download runs only when the update information was processed and the
               // comparison returns true. A null or false result from CompareToNewVersion ends the
               // method without any message.
               if (updater.ProcessUpdateInfoDefault(license.License, false))
               {
                    var newUpdatorFound = updater.CompareToNewVersion(Assembly.GetExecutingAssembly());
                    if ((newUpdatorFound.HasValue) && (newUpdatorFound.Value))
                    {
                        // The downloaded file path is started as a process before the application
                        // shuts itself down.
                        System.Diagnostics.Process.Start(await updater.Download(null));
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception x)
            {
                // Builds one line per exception along the InnerException chain, outermost first.
                // For example, an outer message "Download failed" wrapping "Connection refused"
                // gives "Download failed\nConnection refused\n".
                StringBuilder errorMessage = new StringBuilder();
                Exception ex = x;
                errorMessage.AppendFormat("{0}\n", ex.Message);
                ex = ex.InnerException;
                while (ex != null)
                {
                    errorMessage.AppendFormat("{0}\n", ex.Message);
                    ex = ex.InnerException;
                }
                _MsgBoxService.ShowErrorBox(errorMessage.ToString(), "IECTerminal18 Update");
            }
        }

        /// <summary>
        /// The script document is looked up in the docs folder under the application folder. A
        /// missing file, or a failure to start it, ends in an error box rather than an exception.
        /// </summary>
        public void AppAboutShowScriptDoc()
        {
            try
            {
                string docFileName = "IEC Terminal Script - Profx.pdf";
                string docFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameDocFiles);

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = Path.Combine(docFolderName, docFileName),
                });
            }
            catch (Exception x)
            {
                _MsgBoxService.ShowErrorBox(x.Message, "IECTerminal18 Show Document");
            }
        }
        #endregion
    }
}

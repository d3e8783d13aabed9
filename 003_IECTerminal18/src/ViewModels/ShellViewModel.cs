/*
 * Drives the main window: it builds the window title, binds window position and size to the
 * application settings, and hands out the child view models. The title combines the assembly
 * company and title, the licensed company, the current configuration name and the last loaded
 * symbol file. It is rebuilt when a symbol file loads or an AppConfigurationMessage arrives. On
 * initialization the symbol file named in the settings is loaded if it exists. Settings are saved
 * to disk when the window is closing.
 */
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using System;
using System.ComponentModel.Composition;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using System.IO;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(IShell))]
    public class ShellViewModel : Screen, IShell, IHandle<AppConfigurationMessage>
    {
        private IEventAggregator _EventAggregator;
        private IIECSymFile _SymbolFile;
        /// <summary>
        /// Keeps the configuration name so a later symbol-file load can rebuild the title without
        /// losing it.
        /// </summary>
        private string _Configuration;
        private string _ApplicationTitle;
        private Properties.Settings _AppSettings = Properties.Settings.Default;

        [ImportingConstructor]
        public ShellViewModel(IEventAggregator eventAggregator, IIECSymFile symbolFile)
        {
            this._EventAggregator = eventAggregator;
            this._SymbolFile = symbolFile;
            _SymbolFile.SymbolFileLoadedEvent += SymbolFileLoadedHandler;
            // The default configuration name stays in the title until a configuration is loaded.
            _Configuration = Properties.Resources.ShellViewModel_ConfigurationDefault;
            // With no symbol file loaded yet, the title shows "none" for the symbol part.
            ApplicationTitle = BuildApplicationTitle(Properties.Resources.ShellViewModel_ConfigurationDefault, string.IsNullOrEmpty(_SymbolFile.LastLoadedSymbolFile) ? "none" : _SymbolFile.LastLoadedSymbolFile);
            eventAggregator.Subscribe(this);
        }


        /// <summary>
        /// The event argument is not used; the name is read again from LastLoadedSymbolFile, with
        /// "none" when it is empty.
        /// </summary>
        private void SymbolFileLoadedHandler(object sender, string e)
        {
            ApplicationTitle = BuildApplicationTitle(_Configuration, string.IsNullOrEmpty(_SymbolFile.LastLoadedSymbolFile) ? "none" : _SymbolFile.LastLoadedSymbolFile);
        }

        /// <summary>
        /// Stores the configuration file name before rebuilding, so later symbol loads show it too.
        /// </summary>
        public void Handle(AppConfigurationMessage message)
        {
            _Configuration = message.ConfigurationFileName;
            ApplicationTitle = BuildApplicationTitle(message.ConfigurationFileName, string.IsNullOrEmpty(_SymbolFile.LastLoadedSymbolFile) ? "none" : _SymbolFile.LastLoadedSymbolFile);
        }

        public string ApplicationTitle
        {
            get { return _ApplicationTitle; }
            set { _ApplicationTitle = value; NotifyOfPropertyChange(() => ApplicationTitle); }
        }

        public double AppPosTop
        {
            // Window geometry is read and written straight to the settings object and persisted
            // only by the Save in OnApplicationClosing.
            get { return IECTerminal18.Properties.Settings.Default.AppPosTop; }
            set { IECTerminal18.Properties.Settings.Default.AppPosTop = value; NotifyOfPropertyChange(() => AppPosTop); }
        }
        public double AppPosLeft
        {
            get { return IECTerminal18.Properties.Settings.Default.AppPosLeft; }
            set { IECTerminal18.Properties.Settings.Default.AppPosLeft = value; NotifyOfPropertyChange(() => AppPosLeft); }
        }
        public double AppWidth
        {
            get { return IECTerminal18.Properties.Settings.Default.AppWidth; }
            set { IECTerminal18.Properties.Settings.Default.AppWidth = value; NotifyOfPropertyChange(() => AppWidth); }
        }
        public double AppHeight
        {
            get { return IECTerminal18.Properties.Settings.Default.AppHeight; }
            set { IECTerminal18.Properties.Settings.Default.AppHeight = value; NotifyOfPropertyChange(() => AppHeight); }
        }

        /// <summary>
        /// Format example: configuration "a.cfg" with no symbol file ends the title with "[Cfg:
        /// a.cfg][Sym: none]". The company and title come from assembly attributes, and the
        /// licensed company comes from the AppLicense resolved from the container.
        /// </summary>
        public string BuildApplicationTitle(string configuration, string symbolFile)
        {
            var titleAttr = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            var companyAttr = (System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute));
            var license = IoC.Get<AppLicense>();
            return String.Format("{0} {1} ({2}: {3}) [Cfg: {4}][Sym: {5}]",
                companyAttr.Company,
                titleAttr.Title,
                Properties.Resources.ShellViewModel_RegisteredFor,
                license.License.LicenseValue.Company,
                configuration,
                symbolFile
                );
        }

        #region Initialize
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Nothing is loaded unless both the symbol folder and the file name are set.
            if (string.IsNullOrEmpty(Properties.Settings.Default.AppSymbolFolder) == true ||
                string.IsNullOrEmpty(Properties.Settings.Default.AppSymbolFileName) == true )
            {
                return;
            }
            // GetFullPath turns a relative stored folder into an absolute path.
            var filepathname = Path.GetFullPath(Path.Combine(Properties.Settings.Default.AppSymbolFolder, Properties.Settings.Default.AppSymbolFileName));
 
            if (File.Exists(filepathname))
            {
                try
                {
                    // Load failures are ignored, so a bad symbol file leaves the title unchanged.
                    _SymbolFile.LoadSymbolList(filepathname);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region views
        /// <summary>
        /// Each getter asks the container again; whether the same instance comes back depends on
        /// its registration.
        /// </summary>
        public object MenuVM { get { return IoC.Get<MenuMainViewModel>(); } }
        public object ToolbarVM { get { return IoC.Get<ToolbarViewModel>(); } }
        public object StatusVM { get { return IoC.Get<StatusViewModel>(); } }
        public object MainVM { get { return IoC.Get<MainViewModel>(); } }
        #endregion

        #region event/command handler

        public void ApplicationClose()
        {
            TryClose();
        }

        /// <summary>
        /// The only place here where the settings, including window geometry and script and symbol
        /// paths, are written to disk.
        /// </summary>
        public void OnApplicationClosing(object param)
        {
            IECTerminal18.Properties.Settings.Default.Save();
        }

        public void OnApplicationClosed(object param)
        {
        }
        #endregion
    }
}

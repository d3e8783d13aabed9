/*
 * Starts the Caliburn.Micro application on a MEF container. The constructor calls Initialize;
 * Caliburn then takes the assemblies from SelectAssemblies and runs Configure. Configure installs
 * a key-binding trigger parser and builds the container from those assemblies' exports plus a
 * shared window manager, event aggregator and the container itself. GetInstance, GetAllInstances
 * and BuildUp route Caliburn's IoC lookups to that container. OnStartup checks the license,
 * prepares ciphering, status, folders, tracing and symbol files in a fixed order, then shows the
 * IShell view. OnUnhandledException reports later errors in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using IECTerminal18.Input;
using IECTerminal18.Interfaces;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using IECTerminal18.Properties;
using System.Windows.Interactivity;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace IECTerminal18
{
    public class MefBootstrapper : BootstrapperBase
    { 
        /// <summary>
        /// Created in Configure; every lookup method dereferences it, so they only work after
        /// Configure has run.
        /// </summary>
        private CompositionContainer container;

        public MefBootstrapper() : base(true)
        {
            this.Initialize();
        }

        //
        // Allow key binding in the XAML files
        //
        protected void KeyBindingSetup()
        {           
            // Kept so trigger texts this parser does not handle still get Caliburn's default
            // behaviour.
            Func<DependencyObject, string, TriggerBase> defaultCreateTrigger = Parser.CreateTrigger;
            // Unhook Caliburn's way
            Parser.CreateTrigger = (target, triggerText) =>
            {
                if (triggerText == null)
                {
                    return defaultCreateTrigger(target, null);
                }

                // Brackets are removed and the rest is split on whitespace: "[Key F5]" gives Key
                // and F5, and "[Gesture Ctrl+S]" gives Gesture and Ctrl+S.
                string[] triggerArgs = triggerText.Replace("[",string.Empty).Replace("]",string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string triggerType = triggerArgs[0];
                switch (triggerType)
                {
                    case "Key":
                        {
                            // Parsed case-insensitively, so f5 and F5 both give Key.F5; an unknown
                            // name makes Enum.Parse throw.
                            Key key = (Key)Enum.Parse(typeof(Key), triggerArgs[1], true);
                            return new Input.KeyTrigger() { Key = key };
                        }
                    case "Gesture":
                        {
                            MultiKeyGestureConverter converter = new MultiKeyGestureConverter();
                            MultiKeyGesture multigesture = (MultiKeyGesture)converter.ConvertFrom(triggerArgs[1]);
                            // Only the modifiers and first key of the first key sequence are used,
                            // so a gesture of several sequences binds just its first step.
                            return new Input.KeyTrigger() { Modifiers = multigesture.KeySequences[0].Modifiers, Key = multigesture.KeySequences[0].Keys[0] }; 
                        }
                    default:
                        // Any other type, such as Event, goes to Caliburn's original parser.
                        return defaultCreateTrigger(target, triggerText);
                }
            }; 
        }

        protected override void Configure()
        {
            //
            // Hook
            //
            this.KeyBindingSetup();
            //
            // Have the container load all exports in the loaded assemblies.
            AggregateCatalog aggregateCatalog = new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>());
            // The catalog holds the exports of every assembly Caliburn collected from
            // SelectAssemblies.
            container = new CompositionContainer(aggregateCatalog);
            //
            // Prepare the batch
            CompositionBatch batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new WindowManager()); // Have the singleton WindowManager avaliable.
            batch.AddExportedValue<IEventAggregator>(new EventAggregator()); // Have the singleton EventAggregator avaliable.
            batch.AddExportedValue(container); // Have the container itself available to any other class for instance in the Main Shell to add a LogFileObserver
            // Registering these instances makes every importer share the same window manager,
            // event aggregator and container.
            container.Compose(batch);
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // An explicit key is used as the contract name; otherwise the MEF contract name of the
            // type is used.
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = this.container.GetExportedValues<object>(contract);

            // With several exports for a contract, the first one returned wins.
            if (exports.Any())
                return exports.First();

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return this.container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        protected override void BuildUp(object instance)
        {
            this.container.SatisfyImportsOnce(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            AppLicense license = (AppLicense)IoC.Get<AppLicense>();
            try
            {
                if (!license.CheckLicense())
                {
                    throw new ApplicationException(Properties.Resources.MefBootstrapper_LicenseNotValid);
                }

                // Initialize all plugins
                IIECCiphering ciph = IoC.Get<IIECCiphering>();
                // Ciphering is set up from the licensed company and functionality, so it needs the
                // license checked first.
                ciph.Initialize(license.License.LicenseValue.Company, license.License.LicenseValue.Functionality.ToString());


                //
                // First the AppStates must be initialized because they will receive messages e.g. from ConfigFile
                //
                IAppStatus appStatus = IoC.Get<IAppStatus>();
                appStatus.UpdateStateAndMessage(AppStates.Initializing, "");

                // Check if IECTerminal18 is started with parameters
                string[] commandLineArgs = Environment.GetCommandLineArgs();

                //
                // Prepare the app envirinment
                //
                // Check and update application folders
                IAppFolder folder = IoC.Get<IAppFolder>();
                // Must precede tracer and symbol file setup, which read folder settings that
                // CheckFolders resolves and terminates with a backslash.
                folder.CheckFolders();

                // Prepare the log file
                if (string.IsNullOrEmpty(Settings.Default.AppLogFileName))
                {
                     // An empty log file name falls back to the default setting before the tracer
                     // receives it.
                     Settings.Default.AppLogFileName = Settings.Default.AppLogFileNameDefault;
                }

                IIECTracer tracer = IoC.Get<IIECTracer>();
                tracer.Setup(
                Settings.Default.AppLogFolder,
                Settings.Default.AppLogFileName,
                Settings.Default.AppLogLevelGUI,
                Settings.Default.AppLogLevelFile,
                Settings.Default.AppLogHidePasswords);

                // Symbolfile folder
                IIECSymFile symFile = IoC.Get<IIECSymFile>();
                symFile.SymbolFileFolder = Settings.Default.AppSymbolFolder;
                
                //
                // 1st let the shell be initialized because it will receive messages s.a. from the configuration loading
                // => therefor configuration loaded must be initialized after the shell
                //
                DisplayRootViewFor<IShell>();
            }
            catch (Exception ex)
            {
                //
                // License not OK => close the application
                //
                throw new ApplicationException(Properties.Resources.MefBootstrapper_LicenseNotValid, ex);
            }

        }

        /// <summary>
        /// Only exports in these four assemblies are composed; the three libraries are loaded by
        /// display name at version 1.0.0.0.
        /// </summary>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return new[]
                   {
                       Assembly.GetExecutingAssembly(),
                       Assembly.Load("DriverIEC, Version = 1.0.0.0, Culture = neutral, PublicKeyToken = null"),
                       Assembly.Load("DriverIECTrace, Version = 1.0.0.0, Culture = neutral, PublicKeyToken = null"),
                       Assembly.Load("RalvenorProvider, Version = 1.0.0.0, Culture = neutral, PublicKeyToken = null"),
                   };
        }

        #region Exception Handling
        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {

            // The base handler runs before the message box is queued on the UI thread.
            base.OnUnhandledException(sender, e);

            Execute.OnUIThread(() =>
            {
                StringBuilder sb = new StringBuilder();
                Exception ex = e.Exception;
                sb.AppendFormat("{0}\n", ex.Message);
                // Walks the inner exception chain so the box lists every message, outermost first,
                // one per line. This shows the real cause when startup errors are rewrapped with
                // the license message.
                while(ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    sb.AppendFormat("{0}\n", ex.Message);
                }

                MessageBox.Show(sb.ToString(), "IECTerminal18", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

            });
        }
        #endregion Exception Handling
    }
}

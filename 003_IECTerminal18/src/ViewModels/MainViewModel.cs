using System.Windows;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// ViewModel für den Programmstart
    /// </summary>
    [Export(typeof(MainViewModel))]
    public class MainViewModel : PropertyChangedBase
    {
        #region Variablen
        /// <summary>
        /// The three services come from the container through the importing constructor.
        /// </summary>
        IECTerminal18.Interfaces.IMessageBoxService _MsgService = default(IECTerminal18.Interfaces.IMessageBoxService);
        IECTerminal18.Interfaces.IFileDialogService _DlgService = default(IECTerminal18.Interfaces.IFileDialogService);
        IECTerminal18.Interfaces.IAppFolder _AppFolder = default(IECTerminal18.Interfaces.IAppFolder);
        GridLength _AppSplitter1;
        GridLength _AppSplitter2;
        GridLength _AppSplitter3;
        string _ResultText;
        #endregion

        #region Konstruktion
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public MainViewModel(Interfaces.IMessageBoxService msgService, Interfaces.IFileDialogService dlgService, Interfaces.IAppFolder appFolder)
        {
            this._MsgService = msgService;
            this._DlgService = dlgService;
            this._AppFolder = appFolder;

            // The splitters start as Auto lengths that carry the stored number. The getters turn
            // them into pixel lengths on first read.
            this._AppSplitter1 = new GridLength(Properties.Settings.Default.AppSplitter1, GridUnitType.Auto);
            this._AppSplitter2 = new GridLength(Properties.Settings.Default.AppSplitter2, GridUnitType.Auto);
            this._AppSplitter3 = new GridLength(Properties.Settings.Default.AppSplitter3, GridUnitType.Auto);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Splitter 1 Row Main
        /// </summary>
        public GridLength AppSplitter1
        {
            get
            {
                // On the first read, the Auto value is replaced by a pixel length taken from the
                // stored setting. Later reads return the cached value.
                if (this._AppSplitter1.IsAuto)
                    this._AppSplitter1 = new GridLength(Properties.Settings.Default.AppSplitter1);
                return _AppSplitter1;
            }
            set
            {
                // Reading through the getter first ensures the cached value is already converted.
                // An unchanged size then skips the write to the settings.
                if (this.AppSplitter1.Value == value.Value) return;

                this._AppSplitter1 = value;
                // Only the number is kept, so the unit type is not persisted; a stored size is
                // always read back as pixels. No change notification is raised.
                Properties.Settings.Default.AppSplitter1 = value.Value;
            }
        }
        /// <summary>
        /// Splitter 2 Columns Result and right Panel
        /// </summary>
        public GridLength AppSplitter2
        {
            get
            {
                if (this._AppSplitter2.IsAuto)
                    this._AppSplitter2 = new GridLength(Properties.Settings.Default.AppSplitter2);
                return _AppSplitter2;
            }
            set
            {
                // Same rule as the first splitter: compare through the getter and skip writing
                // when the size is equal.
                if (this.AppSplitter2.Value == value.Value) return;

                this._AppSplitter2 = value;
                // The column width between the result area and the right panel, stored as a plain
                // number.
                Properties.Settings.Default.AppSplitter2 = value.Value;
            }
        }
        /// <summary>
        /// Splitter 3
        /// </summary>
        public GridLength AppSplitter3
        {
            get
            {
                if (this._AppSplitter3.IsAuto)
                    this._AppSplitter3 = new GridLength(Properties.Settings.Default.AppSplitter3);
                return _AppSplitter3;
            }
            set
            {
                // Same compare-then-store pattern as the other splitters.
                if (this.AppSplitter3.Value == value.Value) return;

                this._AppSplitter3 = value;
                Properties.Settings.Default.AppSplitter3 = value.Value;
            }
        }
        /// <summary>
        /// Gets or sets the result text.
        /// </summary>
        public string ResultText
        {
            get
            {
                return _ResultText;
            }
            set
            {
                _ResultText = value;
                // The result area rebinds on each assignment, including repeated assignment of the
                // same text.
                NotifyOfPropertyChange("ResultText");
            }
        }
        #endregion

        #region Sub-ViewModels (Einzelbefehle)
        /// <summary>
        /// Gets the expnd readout header.
        /// </summary>
        public string ExpndReadoutHeader { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndReadoutHeader); } }
        /// <summary>
        /// Gets the command RO.
        /// </summary>
        public CROViewModel CommandRO { get { return (CROViewModel)Caliburn.Micro.IoC.GetInstance(typeof(CROViewModel), ""); } }


        /// <summary>
        /// Gets the expnd R1W1 header.
        /// </summary>
        public string ExpndR1W1Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndR1W1Header); } }
        /// <summary>
        /// Gets the command R1.
        /// </summary>
        public CR1ViewModel CommandR1 { get { return (CR1ViewModel)Caliburn.Micro.IoC.GetInstance(typeof(CR1ViewModel), ""); } }
        /// <summary>
        /// Gets the command W1.
        /// </summary>
        public object CommandW1 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CW1ViewModel), ""); } }


        /// <summary>
        /// Gets the expnd R2W2E2 header.
        /// </summary>
        public string ExpndR2W2E2Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndR2W2E2Header); } }
        /// <summary>
        /// Gets the command R2.
        /// </summary>
        public object CommandR2 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CR2ViewModel), ""); } }
        /// <summary>
        /// Gets the command W2.
        /// </summary>
        public object CommandW2 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CW2ViewModel), ""); } }
        /// <summary>
        /// Gets the command E2.
        /// </summary>
        public object CommandE2 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CE2ViewModel), ""); } }


        /// <summary>
        /// Gets the expnd R4W4 header.
        /// </summary>
        public string ExpndR4W4Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndR4W4Header); } }
        /// <summary>
        /// Gets the command R4.
        /// </summary>
        public object CommandR4 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CR4ViewModel), ""); } }
        /// <summary>
        /// Gets the command W4.
        /// </summary>
        public object CommandW4 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CW4ViewModel), ""); } }


        /// <summary>
        /// Gets the expnd R5W5 header.
        /// </summary>
        public string ExpndR5W5Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndR5W5Header); } }
        /// <summary>
        /// Gets the command R5.
        /// </summary>
        public CR5ViewModel CommandR5 { get { return (CR5ViewModel)Caliburn.Micro.IoC.GetInstance(typeof(CR5ViewModel), ""); } }
        /// <summary>
        /// Gets the command W5.
        /// </summary>
        public CW5ViewModel CommandW5 { get { return (CW5ViewModel)Caliburn.Micro.IoC.GetInstance(typeof(CW5ViewModel), ""); } }


        /// <summary>
        /// Gets the expnd R6 header.
        /// </summary>
        public string ExpndR6Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndR6Header); } }
        /// <summary>
        /// Gets the command R6.
        /// </summary>
        public object CommandR6 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CR6ViewModel), ""); } }


        /// <summary>
        /// Gets the expnd D1 header.
        /// </summary>
        public string ExpndD1Header { get { return (IECTerminal18.Properties.Resources.MainViewModel_ExpndD1Header); } }
        /// <summary>
        /// Gets the command D1.
        /// </summary>
        public object CommandD1 { get { return Caliburn.Micro.IoC.GetInstance(typeof(CD1ViewModel), ""); } }
        #endregion

        #region Panels

        #region TracePooling
        /// <summary>
        /// Trace
        /// </summary>
        public object TraceVM { get { return Caliburn.Micro.IoC.GetInstance(typeof(TraceViewModel), ""); } }
        #endregion

        #region ScriptPooling
        /// <summary>
        /// Skript
        /// </summary>
        public object ScriptVM { get { return Caliburn.Micro.IoC.GetInstance(typeof(ScriptViewModel), ""); } }
        #endregion

        #region ResultPooling
        /// <summary>
        /// Result
        /// </summary>
        public object ResultVM { get { return Caliburn.Micro.IoC.GetInstance(typeof(ResultViewModel), ""); } }
        #endregion
        #endregion
    }
}

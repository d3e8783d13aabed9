namespace IECTerminal18.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Exceptions;
    using Interfaces;
    using Messages;
    using Models;
    using Ralvenor.Comms.IEC62056P21;
    using Ralvenor.Comms.IEC62056P21.Models;
    using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
    using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;

    /// <summary>
    /// CROViewModel
    /// </summary>
    [Export(typeof(CROViewModel))]
    public class CROViewModel : CBaseViewModel
    {
        /// <summary>
        /// _ModeHeader
        /// </summary>
        private string _ModeHeader;

        /// <summary>
        /// _ProtReadoutModeList
        /// </summary>
        private ProtModeControl[] _ProtReadoutModeList;

        /// <summary>
        /// SelectedProtReadoutMode
        /// </summary>
        private ProtModeControl _SelectedProtReadoutMode;

        /// <summary>
        /// _DeviceID1
        /// </summary>
        private string _DeviceID1;

        /// <summary>
        /// _DeviceID2
        /// </summary>
        private string _DeviceID2;

        /// <summary>
        /// _DeviceFW
        /// </summary>
        private string _DeviceFW;

        /// <summary>
        /// Initializes a new instance of the <see cref="CROViewModel"/> class.
        /// </summary>
        /// <param name="msgBoxService">msgBoxService</param>
        /// <param name="iecService">iecService</param>
        /// <param name="appStatus">appStatus</param>
        /// <param name="eventAggregator">eventAggregator</param>
        /// <param name="symbolDlgService">symbolDlgService</param>
        /// <param name="symbolFile">symbolFile</param>
        [ImportingConstructor]
        public CROViewModel(
            IMessageBoxService msgBoxService,
            IIECService iecService,
            IAppStatus appStatus,
            IEventAggregator eventAggregator,
            ISymbolDialogService symbolDlgService,
            IIECSymFile symbolFile)
            : base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
        {
            this.Header = Properties.Resources.CROViewModel_Header;
            this.CommandHeader = Properties.Resources.CROViewModel_CommandHeader;
            this.ModeHeader = Properties.Resources.CROViewModel_ModeHeader;
            // The first selection is taken from the full mode list and is replaced by the one from
            // the filtered list below. The null check in the setter means a missing match does not
            // overwrite the saved setting.
            this.SelectedProtReadoutMode = IEC.ModeControlList.Where(p => p.Y == Properties.Settings.Default.ProtReadoutMode).FirstOrDefault();

            this._ProtReadoutModeList = IEC.ModeControlList.Where(p => p.ModeControl != ModeControls.HDLC && p.ModeControl != ModeControls.ProgrammingMode).ToArray();
            // Only modes other than HDLC and ProgrammingMode are offered.
            // Re-selecting from this filtered list sets the selection to null when the saved mode
            // is one of the excluded modes or is unknown, so the combo box never shows a mode it
            // does not list.
            this.SelectedProtReadoutMode = this._ProtReadoutModeList.Where(p => p.Y == Properties.Settings.Default.ProtReadoutMode).FirstOrDefault();
        }

        /// <summary>
        /// Gets or sets ModeHeader
        /// </summary>
        public string ModeHeader
        {
            get => this._ModeHeader;
            set
            {
                this._ModeHeader = value;
                this.NotifyOfPropertyChange("ModeHeader");
            }
        }

        /// <summary>
        /// OnIECProgress
        /// </summary>
        /// <param name="p">p</param>
        protected override void OnIECProgress(PgData p)
        {
            // A progress report that carries no DataSet list is treated as a status message and
            // shown as text. A null Message shows as null.
            var dsl = p.Value as System.Collections.Generic.List<DataSet>;
            if (dsl == null)
            {
                this.DispatchResult(p.Message);
                return;
            }

            // CROFormat selects the output layout: 0 is standard, 1 is CSV and 2 is fixed width.
            // Any other value falls back to standard.
            if (Properties.Settings.Default.CROFormat == 0)
            {
                this.DispatchResult(this.FormatROStandard(dsl));
            }
            else if (Properties.Settings.Default.CROFormat == 1)
            {
                this.DispatchResult(this.FormatROCSV(dsl));
            }
            else if (Properties.Settings.Default.CROFormat == 2)
            {
                this.DispatchResult(this.FormatROFixedWidth(dsl));
            }
            else
            {
                this.DispatchResult(this.FormatROStandard(dsl));
            }
        }

        /// <summary>
        /// Format CRO Standard
        /// </summary>
        /// <param name="dsl">DataSet list</param>
        /// <returns>formatted string</returns>
        public string FormatROStandard(System.Collections.Generic.List<DataSet> dsl)
        {
            var sb = new StringBuilder();
            foreach (var ds in dsl)
            {
                sb.Append(ds.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format CRO CSV
        /// </summary>
        /// <param name="dsl">DataSet list</param>
        /// <returns>formatted string</returns>
        public string FormatROCSV(System.Collections.Generic.List<DataSet> dsl)
        {
            var sb = new StringBuilder();
            foreach (var ds in dsl)
            {
                // Every field, including the unit, is followed by the separator. For example, with
                // ";" the output is "1.8.0;123.4;kWh;2.8.0;5.6;kWh;". The trailing separator is
                // removed below.
                sb.AppendFormat("{1}{0}{2}{0}{3}{0}", Properties.Settings.Default.CROCSVSeparator, ds.Address, ds.Value, ds.Unit);
            }

            // Only one character is removed, so a separator longer than one character leaves part
            // of it at the end. An empty list skips this step and returns an empty string.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format CRO Fixed Width
        /// </summary>
        /// <param name="dsl">DataSet list</param>
        /// <returns>formatted string</returns>
        public string FormatROFixedWidth(System.Collections.Generic.List<DataSet> dsl)
        {
            var sb = new StringBuilder();
            // Doubled braces survive the first Format call as literal braces. For example, widths
            // 10, 12 and 5 give "{0,10} {1,12} {2,5}". A positive width right-aligns the field and
            // a negative width left-aligns it.
            var format = string.Format("{{0,{0}}} {{1,{1}}} {{2,{2}}}", Properties.Settings.Default.CROColWidthAddress, Properties.Settings.Default.CROColWidthValue, Properties.Settings.Default.CROCOlWidthUnit);
            var format2 = string.Format("{{0,{0}}} {{1,{1}}}", Properties.Settings.Default.CROColWidthValue, Properties.Settings.Default.CROCOlWidthUnit);
            var index = 0;
            foreach (var ds in dsl)
            {
                // Only the first data set prints its address. Every later one prints only value
                // and unit, with no separator or newline appended between records.
                if (index++ == 0)
                {
                    sb.AppendFormat(format, ds.Address, ds.Value, ds.Unit);
                }
                else
                {
                    sb.AppendFormat(format2, ds.Value, ds.Unit);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Command execute method
        /// </summary>
        public override async void CommandExecute()
        {
            base.CommandExecute();

            // No readout mode is selected when the saved ProtReadoutMode is not in the filtered
            // list; then nothing is sent until the user picks one.
            if (this.SelectedProtReadoutMode == null)
            {
                return;
            }
            var info = $"ROut: Mode = {this.SelectedProtReadoutMode.Y.ToString()}";
            this.DispatchResult(info);

            try
            {
                // Progress<PgData> captures the synchronization context of this UI-thread call, so
                // OnIECProgress runs on the UI thread.
                await this._IECService.ReadoutAsync(this.SelectedProtReadoutMode.Y, info, new Progress<PgData>(this.OnIECProgress));
            }
            catch (CommandContextException ex)
            {
                this._MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CROViewModel_Header);
            }
            catch (Exception)
            {
                // discard exception
            }
        }

        /// <summary>
        /// CanCommandExecute
        /// </summary>
        public override bool CanCommandExecute
        {
            get
            {
                return this._AppStatus.CanExecuteCommand;
            }
        }

        /// <summary>
        /// OnAppStateChanged
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        protected override void OnAppStateChanged(object sender, AppStateEventArgs e)
        {
            base.OnAppStateChanged(sender, e);
            // The Can* guards depend on app state, so the bound buttons are told to re-query them
            // whenever that state changes.
            this.NotifyOfPropertyChange("CanID1CommandExecute");
            this.NotifyOfPropertyChange("CanID2CommandExecute");
            this.NotifyOfPropertyChange("CanID1CommandExecute");
            this.NotifyOfPropertyChange("CanFWCommandExecute");
        }

        /// <summary>
        /// ID1CommandExecute
        /// </summary>
        public async void ID1CommandExecute()
        {
            // A null result means the read failed or threw. In that case the stored identifier is
            // left unchanged.
            var dm = await this.DoFormattedRead("D000", string.Empty);
            if (dm != null)
            {
                this.DeviceID1 = dm.GetFirstValueOrNull();
                this.DispatchResult(this.DeviceID1);
            }
        }

        /// <summary>
        /// CanID1CommandExecute
        /// </summary>
        public virtual bool CanID1CommandExecute
        {
            get
            {
                return this._AppStatus.CanExecuteCommand;
            }
        }

        /// <summary>
        /// ID2CommandExecute
        /// </summary>
        public async void ID2CommandExecute()
        {
            var dm = await this.DoFormattedRead("D001", string.Empty);
            if (dm != null)
            {
                this.DeviceID2 = dm.GetFirstValueOrNull();
                this.DispatchResult(this.DeviceID2);
            }
        }

        /// <summary>
        /// CanID2CommandExecute
        /// </summary>
        public virtual bool CanID2CommandExecute
        {
            get
            {
                return this._AppStatus.CanExecuteCommand;
            }
        }

        /// <summary>
        /// FWCommandExecute
        /// </summary>
        public async void FWCommandExecute()
        {
            var dm = await this.DoFormattedRead("FF01", string.Empty);
            if (dm != null)
            {
                this.DeviceFW = dm.GetFirstValueOrNull();
                this.DispatchResult(this.DeviceFW);
            }
        }

        /// <summary>
        /// CanFWCommandExecute
        /// </summary>
        public virtual bool CanFWCommandExecute
        {
            get
            {
                return this._AppStatus.CanExecuteCommand;
            }
        }

        /// <summary>
        /// DoFormattedRead
        /// </summary>
        /// <param name="code">code to read</param>
        /// <param name="value">parameter</param>
        /// <returns>ADataMessage</returns>
        private async Task<ADataMessage> DoFormattedRead(string code, string value)
        {
            ADataMessage dm = null;

            try
            {
                // The log text names the register read by this call.
                var info = $"R2: {code} ({value})";
                dm = await this._IECService.R2Async(code, value, this.SendBreakAtEnd, info, new Progress<PgData>(this.OnIECProgress));
                // Any answer other than Acknowledge is shown, but the message is still returned so that
                // callers can read whatever values it holds.
                if (dm != null && dm.Answer != ADataMessage.AnswerTypes.Acknowledge)
                {
                    this.DispatchResult(dm.Answer.ToString());
                }
            }
            catch (CommandContextException ex)
            {
                this._MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CROViewModel_Header);
            }
            catch (Exception)
            {
                // discard exception
            }

            return dm;
        }

        /// <summary>
        /// Gets _ProtReadoutModeList
        /// </summary>
        public ProtModeControl[] ProtReadoutModeList
        {
            get
            {
                return this._ProtReadoutModeList;
            }
        }

        /// <summary>
        /// Gets or sets SelectedProtReadoutMode
        /// </summary>
        public ProtModeControl SelectedProtReadoutMode
        {
            get
            {
                return this._SelectedProtReadoutMode;
            }

            set
            {
                this._SelectedProtReadoutMode = value;
                this.NotifyOfPropertyChange("SelectedProtReadoutMode");
                // Only a non-null selection is saved. Clearing the selection keeps the last saved
                // mode.
                if (value != null)
                {
                    Properties.Settings.Default.ProtReadoutMode = value.Y;
                }
            }
        }

        /// <summary>
        /// Gets ID1CommandHeader
        /// </summary>
        public string ID1CommandHeader
        {
            get
            {
                return Properties.Resources.CROViewModel_ID1CommandHeader;
            }
        }

        /// <summary>
        /// Gets ID2CommandHeader
        /// </summary>
        public string ID2CommandHeader
        {
            get
            {
                return Properties.Resources.CROViewModel_ID2CommandHeader;
            }
        }

        /// <summary>
        /// Gets FWCommandHeader
        /// </summary>
        public string FWCommandHeader
        {
            get
            {
                return Properties.Resources.CROViewModel_FWCommandHeader;
            }
        }

        /// <summary>
        /// Gets or sets DeviceID1
        /// </summary>
        public string DeviceID1
        {
            get { return this._DeviceID1; }
            set
            {
                this._DeviceID1 = value;
                this.NotifyOfPropertyChange("DeviceID1");
            }
        }

        /// <summary>
        /// Gets or sets DeviceID2
        /// </summary>
        public string DeviceID2
        {
            get { return this._DeviceID2; }
            set
            {
                this._DeviceID2 = value;
                this.NotifyOfPropertyChange("DeviceID2");
            }
        }

        /// <summary>
        /// Gets or sets _DeviceFW
        /// </summary>
        public string DeviceFW
        {
            get { return this._DeviceFW; }
            set
            {
                this._DeviceFW = value;
                // The firmware version is also kept in the settings, and the main menu is then
                // told to refresh its Command entries. The event aggregator is resolved through
                // IoC rather than taken from the base class.
                Properties.Settings.Default.AppR2FWVersion = value;
                this.NotifyOfPropertyChange("DeviceFW");
                ((IEventAggregator)IoC.GetInstance(typeof(IEventAggregator), string.Empty)).PublishOnUIThread(new AppMenuToolbarMessage() { MainMenu = AppMenuToolbarMessage.MainMenus.Command });
            }
        }
    }
}

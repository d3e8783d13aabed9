/*
 * Edits output options for the R0 readout: the output format, three column widths and a CSV
 * separator. Setup loads the five values from Properties.Settings.Default into bindable properties
 * when the screen is created. The view edits those properties, DefaultExecute refills them with
 * fixed values, and OkExecute copies them back into the settings before closing. Unlike the
 * protocol dialog, no message is published after saving, and CancelExecute closes without writing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// ViewModel für Command R0
    /// </summary>
    [Export(typeof(DlgROViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DlgROViewModel : Screen
    {
        /// <summary>
        /// Format choices, built on the first read of FormatList and kept for the lifetime of this
        /// instance.
        /// </summary>
        List<Tuple<int, string>> _FormatList = null;
        /// <summary>
        /// Holds the Item1 number of the chosen format, not a list index or the display text.
        /// </summary>
        int _SelectedFormat;
        string _CSVSeparator;
        int _ColWidthAddress;
        int _ColWidthValue;
        int _ColWidthUnit;

        #region Konstruktion
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public DlgROViewModel()
        {
            Setup();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string WindowTitle { get { return (IECTerminal18.Properties.Resources.DlgROViewModel_WindowTitle); } }
        #endregion

        #region Setup
        /// <summary>
        /// Setup der Werte.
        /// </summary>
        void Setup()
        {
            // Values go through the properties so each one raises a change notification for the
            // bound view.
            this.SelectedFormat = Properties.Settings.Default.CROFormat;
            this.ColWidthAddress = Properties.Settings.Default.CROColWidthAddress;
            this.ColWidthValue = Properties.Settings.Default.CROColWidthValue;
            // The unit width setting uses the CROCOlWidthUnit name in both Setup and Accept; both
            // places must keep using the same key.
            this.ColWidthUnit = Properties.Settings.Default.CROCOlWidthUnit;
            this.CSVSeparator = Properties.Settings.Default.CROCSVSeparator;
        }
        #endregion

        #region Default
        /// <summary>
        /// Setup der Default-Werte.
        /// </summary>
        void Default()
        {
            // Setup
            this.SelectedFormat = 0;
            // Fallback widths are 16, 16 and 8 with a semicolon separator, and format 0 is the
            // first entry of FormatList. Only the properties change, so pressing Cancel afterwards
            // leaves the settings as they were.
            this.ColWidthAddress = 16;
            this.ColWidthValue = 16;
            this.ColWidthUnit = 8;
            this.CSVSeparator = ";";
        }
        #endregion

        #region Accept
        /// <summary>
        /// Annehmen
        /// </summary>
        void Accept()
        {
            // Write all five values back; this is the only place the dialog changes the settings.
            Properties.Settings.Default.CROFormat = this.SelectedFormat;
            Properties.Settings.Default.CROColWidthAddress = this.ColWidthAddress;
            Properties.Settings.Default.CROColWidthValue = this.ColWidthValue;
            Properties.Settings.Default.CROCOlWidthUnit = this.ColWidthUnit;
            Properties.Settings.Default.CROCSVSeparator = this.CSVSeparator;
        }
        #endregion

        #region Binding-Properties
        /// <summary>
        /// Liste mit den verfügbaren Formaten. Item1=Format-Nummer, Item2=Format-Text
        /// </summary>
        public List<Tuple<int, string>> FormatList
        {
            get
            {
                // Lazy build: the resource texts are read once, on the first get, and later reads
                // return the same list.
                if (_FormatList == null)
                {
                    _FormatList = new List<Tuple<int, string>>();
                    // The numbers 0, 1 and 2 are the values SelectedFormat and the CROFormat
                    // setting hold; choosing the CSV entry, for example, stores 1.
                    _FormatList.Add(new Tuple<int, string>(0,IECTerminal18.Properties.Resources.DlgROViewModel_FormatSTD));
                    _FormatList.Add(new Tuple<int, string>(1, IECTerminal18.Properties.Resources.DlgROViewModel_FormatCSV));
                    _FormatList.Add(new Tuple<int, string>(2, IECTerminal18.Properties.Resources.DlgROViewModel_FormatFIX));
                }

                return (_FormatList);
            }
        }
        /// <summary>
        /// Gets or sets the selected format.
        /// </summary>
        public int SelectedFormat
        {
            get { return this._SelectedFormat; }
            // Notifies by name so the format selector and any bound fields refresh.
            set { this._SelectedFormat = value; NotifyOfPropertyChange("SelectedFormat"); }
        }
        /// <summary>
        /// Gets or sets the CSV separator.
        /// </summary>
        public string CSVSeparator
        {
            get
            {
                return this._CSVSeparator;
            }
            set
            {
                this._CSVSeparator = value;
                NotifyOfPropertyChange("CSVSeparator");
            }
        }
        /// <summary>
        /// Gets or sets the width of the col.
        /// </summary>
        public int ColWidthAddress
        {
            get
            {
                return this._ColWidthAddress;
            }
            set
            {
                this._ColWidthAddress = value;
                NotifyOfPropertyChange("ColWidthAddress");
            }
        }
        /// <summary>
        /// Gets or sets the width of the col.
        /// </summary>
        public int ColWidthValue
        {
            get
            {
                return this._ColWidthValue;
            }
            set
            {
                this._ColWidthValue = value;
                NotifyOfPropertyChange("ColWidthValue");
            }
        }
        /// <summary>
        /// Gets or sets the width of the col.
        /// </summary>
        public int ColWidthUnit
        {
            get
            {
                return this._ColWidthUnit;
            }
            set
            {
                this._ColWidthUnit = value;
                NotifyOfPropertyChange("ColWidthUnit");
            }
        }
        #endregion

        #region DlgSettingsBottomView
        #region DefaultBUTTON
        /// <summary>
        /// Default
        /// </summary>
        public void DefaultExecute()
        {
            Default();
        }
        #endregion

        #region CancelBUTTON
        /// <summary>
        /// Abbrechen
        /// </summary>
        public void CancelExecute()
        {
            // Closes without Accept, discarding the edits held in this non-shared instance.
            base.TryClose();
        }
        #endregion

        #region OkBUTTON
        /// <summary>
        /// OK
        /// </summary>
        public void OkExecute()
        {
            // Store first, then close, so the settings already hold the new values when the dialog
            // goes away.
            Accept();
            base.TryClose();
        }
        #endregion
        #endregion
    }
}

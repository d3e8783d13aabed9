/*
 * Backs the logging options dialog. It loads the password-hiding flag, the GUI and file log level
 * indices, and the log folder and file name from the application settings, and lets the view edit
 * them. On OK it writes them back and reconfigures the tracer with the same values. Log levels are
 * shown as two lazily built lists of four resource strings, and each selected level is held as an
 * index into its list. Cancel closes without touching the settings or the tracer.
 */
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;

namespace IECTerminal18.ViewModels
{
  /// <summary>
  /// NonShared creation gives every import a new instance, so Setup reloads the stored options each
  /// time the dialog is opened.
  /// </summary>
  [Export(typeof(DlgLogViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
  public class DlgLogViewModel : Screen
  {

    private ISysCapability _SysCapability;
    private IEventAggregator _EventAggregator;
    private IAppFolder _AppFolder;
    private IFileDialogService _DialogService;
    private IIECTracer _Tracer;


    private bool _HidePasswords;
    private IList<string> _GUILogLevels;
    private int _SelectGUILevelIndex;
    private IList<string> _FileLogLevels;
    private int _SelectFileLevelIndex;
    private string _LogFileFolder;
    private string _LogFileName;




    [ImportingConstructor()]
    public DlgLogViewModel(ISysCapability sysCapability, IAppFolder appFolder, IEventAggregator eventAggregator, IFileDialogService dialogService,
                            IIECTracer tracer) : base()
    {
      _SysCapability = sysCapability;
      _AppFolder = appFolder;
      _EventAggregator = eventAggregator;
      _DialogService = dialogService;
      _Tracer = tracer;

      Setup();
    }



    public string WindowTitle
    {
      get { return IECTerminal18.Properties.Resources.DlgLogViewModel_WindowTitle; }
    }


    /// <summary>
    /// Level indices are stored and restored as plain ints, so a stored value of 2 selects the
    /// third entry of the level list.
    /// </summary>
    private void Setup()
    {
      HidePasswords = Settings.Default.AppLogHidePasswords;

      SelectGUILevelIndex = Settings.Default.AppLogLevelGUI;
      SelectFileLevelIndex = Settings.Default.AppLogLevelFile;

      LogFileFolder = Settings.Default.AppLogFolder;
      LogFileName = Settings.Default.AppLogFileName;
    }




    /// <summary>
    /// Index 1 selects the second level string in each list. The folder is rebuilt from the
    /// application's log folder name, and the file name comes from the stored default setting.
    /// Nothing is persisted until Accept runs.
    /// </summary>
    private void Default()
    {
      HidePasswords = true;

      SelectGUILevelIndex = 1;
      SelectFileLevelIndex = 1;

      LogFileFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameLogFiles);
      LogFileName = IECTerminal18.Properties.Settings.Default.AppLogFileNameDefault;

    }



    /// <summary>
    /// Persists the values and then passes the same values to _Tracer.Setup, so the tracer uses the
    /// new folder, file name, levels and password flag.
    /// </summary>
    private void Accept()
    {
      IECTerminal18.Properties.Settings.Default.AppLogHidePasswords = HidePasswords;

      IECTerminal18.Properties.Settings.Default.AppLogLevelGUI = SelectGUILevelIndex;
      IECTerminal18.Properties.Settings.Default.AppLogLevelFile = SelectFileLevelIndex;

      IECTerminal18.Properties.Settings.Default.AppLogFolder = LogFileFolder;
      IECTerminal18.Properties.Settings.Default.AppLogFileName = LogFileName;

      _Tracer.Setup(LogFileFolder, LogFileName, SelectGUILevelIndex, SelectFileLevelIndex, HidePasswords);
    }



    public bool HidePasswords
    {
      get { return _HidePasswords; }
      set
      {
        _HidePasswords = value;
        NotifyOfPropertyChange(() => HidePasswords);
      }
    }

    /// <summary>
    /// Built on first access and then reused, so the view binds to one list instance. Its four
    /// entries give valid indices 0 to 3.
    /// </summary>
    public IList<string> GUILogLevels
    {
      get
      {
        if (_GUILogLevels == null)
        {
          _GUILogLevels = new List<string>();

          _GUILogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel0);
          _GUILogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel1);
          _GUILogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel2);
          _GUILogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel3);

        }

        return _GUILogLevels;
      }
    }

    public int SelectGUILevelIndex
    {
      get { return _SelectGUILevelIndex; }
      set
      {
        _SelectGUILevelIndex = value;
        NotifyOfPropertyChange(() => SelectGUILevelIndex);
      }
    }

    /// <summary>
    /// Kept as a separate list instance from GUILogLevels, although it holds the same four strings.
    /// </summary>
    public IList<string> FileLogLevels
    {
      get
      {
        if (_FileLogLevels == null)
        {
          _FileLogLevels = new List<string>();

          _FileLogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel0);
          _FileLogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel1);
          _FileLogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel2);
          _FileLogLevels.Add(IECTerminal18.Properties.Resources.DlgLogViewModel_LogLevel3);

        }

        return _FileLogLevels;
      }
    }

    public int SelectFileLevelIndex
    {
      get { return _SelectFileLevelIndex; }
      set
      {
        _SelectFileLevelIndex = value;
        NotifyOfPropertyChange(() => SelectFileLevelIndex);
      }
    }

    public string LogFileFolder
    {
      get { return _LogFileFolder; }
      set
      {
        _LogFileFolder = value;
        NotifyOfPropertyChange(() => LogFileFolder);
      }
    }

    /// <summary>
    /// A null or empty path from the dialog service leaves the current folder unchanged.
    /// </summary>
    public void SelectLogFolder()
    {
      var path = _DialogService.GetFolderName(LogFileFolder, IECTerminal18.Properties.Resources.DlgLogViewModel_SelectLogFolderTitle);

      if (String.IsNullOrEmpty(path))
      {
        return;
      }

      LogFileFolder = path;
    }

    public string LogFileName
    {
      get { return _LogFileName; }
      set
      {
        // The name is trimmed on every set, so " trace.log " becomes "trace.log" before Accept
        // stores it and passes it to the tracer.
        _LogFileName = value.Trim();
        NotifyOfPropertyChange(() => LogFileName);
      }
    }

    #region Actions



    public void DefaultExecute()
    {
      Default();
    }



    /// <summary>
    /// Closes without calling Accept, so the settings and the tracer keep their previous
    /// configuration.
    /// </summary>
    public void CancelExecute()
    {
      TryClose(null);
    }



    /// <summary>
    /// Accept runs before TryClose, so the settings are saved and the tracer is reconfigured before
    /// the dialog is asked to close.
    /// </summary>
    public void OkExecute()
    {
      Accept();

      TryClose(null);
    }
    #endregion
  }
}

/*
 * Backs the script panel: it edits, loads and saves IEC script files, runs them through the IEC
 * service, and records sent commands into the editor. The editor view model is created lazily on
 * first use, and its save and text-change events come back here. A run switches the app to
 * Processing and turns off Execute and on Stop until it ends. Its header, per-command results and
 * footer go out as CommandResultMessage through the event aggregator. The recorder's text events
 * rewrite or extend the editor text on the UI thread. Load and save paths end up in the
 * application settings.
 */
using Caliburn.Micro;
using IECTerminal18.Exceptions;
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using IECTerminal18.Models;
using IECTerminal18.Properties;
using Ralvenor.Comms.IEC62056P21.Script;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using Ralvenor.Comms.IEC62056P21;
using System.Collections.Generic;

namespace IECTerminal18.ViewModels
{
    [Export(typeof(ScriptViewModel))]
    public class ScriptViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Services come in through the MEF importing constructor and are kept for the object's
        /// lifetime.
        /// </summary>
        private IMessageBoxService _MsgBoxService;
        private IEventAggregator _EventAggregator;
        private IAppStatus _AppStatus;
        private IFileDialogService _DlgService;
        private IAppFolder _AppFolder;
        private IIECScriptRecorder _Recorder;
        private IIECService _IECService;
        private TextEditorViewModel _Editor;
        /// <summary>
        /// Local half of CanScriptExecute; the getter also needs the app status to allow commands.
        /// </summary>
        private bool _CanScriptExecute;
        /// <summary>
        /// True from the start of ScriptExecute until its finally block; EditorTextModifiedHandler
        /// checks it so edits cannot re-enable Execute mid-run.
        /// </summary>
        private bool _IsScriptRunning;

        [ImportingConstructor]
        public ScriptViewModel(IAppStatus appStatus, IMessageBoxService msgBoxService, IEventAggregator eventAggregator, IFileDialogService dlgService, IAppFolder appFolder, IIECService iecService, IIECScriptRecorder recorder, IIECTracer tracer)
        {
            this._AppStatus = appStatus;
            this._MsgBoxService = msgBoxService;
            this._EventAggregator = eventAggregator;
            this._DlgService = dlgService;
            this._AppFolder = appFolder;
            this._IECService = iecService;
            this._Recorder = recorder;
            // App state changes only re-raise CanScriptExecute, whose getter reads the current app
            // status.
            _AppStatus.AppStateChangedEvent += _AppStatus_AppStateChangedEvent;
            _Recorder.TextRecordedEvent += RecorderTextRecordedHandler;
            _EventAggregator.Subscribe(this);
        }

        #region EventHandler
        /// <summary>
        /// The event carries no value that is used here; the handler only makes bindings read
        /// CanScriptExecute again, since its getter depends on _AppStatus.CanExecuteCommand.
        /// </summary>
        private void _AppStatus_AppStateChangedEvent(object sender, AppStateEventArgs e)
        {
            NotifyOfPropertyChange(() => CanScriptExecute);
        }

        /// <summary>
        /// Every run header, command result and footer reaches subscribers through this one
        /// CommandResultMessage publish, on the calling thread.
        /// </summary>
        protected void DispatchResult(string message)
        {
            _EventAggregator.PublishOnCurrentThread(new CommandResultMessage() { Result = message });
        }


        /// <summary>
        /// The document change is routed through Execute.OnUIThread, so the recorder may raise this
        /// event from any thread without touching the editor off the UI thread.
        /// </summary>
        private void RecorderTextRecordedHandler(object sender, RecorderEventArgs e)
        {
            Execute.OnUIThread(() => { UpdateEditorFromRecorder(e); });
        }

        private void UpdateEditorFromRecorder(RecorderEventArgs e)
        {
            // A non-appending event replaces the whole text, for example a fresh recording header;
            // an appending one adds to the end. Appending "A" to "X" gives "XA".
            if (e.IsAppending == false)
            {
                Editor.Document.Text = e.RecordedText;
            }
            else
            {
                Editor.Document.Text += e.RecordedText;
            }

            NotifyOfPropertyChange("ScriptDocument");
        }

        #endregion

        #region properties

        public TextEditorViewModel Editor
        {
            get
            {
                // The editor is created once and cached, so its three event handlers are attached
                // only once.
                if (_Editor == null)
                {
                    // The last argument is an AvalonEdit syntax-highlighting file name.
                    _Editor = new TextEditorViewModel(_MsgBoxService, _DlgService, _AppFolder, "iecscript.xshd");
                    _Editor.SaveCommandEvent += EditorSaveCommandHandler;
                    _Editor.SaveAsCommandEvent += EditorSaveAsCommandHandler;
                    _Editor.TextModifiedEvent += EditorTextModifiedHandler;
                    _Editor.MenuSaveIsVisible = true;
                }
                return _Editor;
            }
        }

        /// <summary>
        /// Any edit turns execution on when the document has text and off when it is empty. While
        /// a script runs, edits leave Execute and Stop as the run set them.
        /// </summary>
        private void EditorTextModifiedHandler(object sender, bool e)
        {
            if (_IsScriptRunning == true)
            {
                return;
            }
            CanScriptExecute = _Editor.Document.TextLength > 0;
        }

        private void EditorSaveCommandHandler(object sender, string e)
        {
            SaveCommandExecute();
        }

        private void EditorSaveAsCommandHandler(object sender, string e)
        {
            SaveAsCommandExecute();
        }

        private void _Script_CommandExecutionResultEvent(object sender, IECScriptResult e)
        {
            DispatchResult(e.Result);
        }

        /// <summary>
        /// Only TextResult progress items whose Value is an IECScriptResult are forwarded; all
        /// other kinds and values are dropped.
        /// </summary>
        private void CommandExecutionResultHandler(PgData e)
        {
            if (e.Kind == PgData.Kinds.TextResult)
            {
                IECScriptResult result;
                if ((result = e.Value as IECScriptResult) != null)
                {
                    DispatchResult(result.Result);
                }
            }
        }

        public string CommandHeader
        {
            get
            {
                return Resources.ScriptViewModel_CommandHeader;
            }
        }

        /// <summary>
        /// Stop gets its own Progress, so any text results from stopping are published like run
        /// results.
        /// </summary>
        public void ScriptStopExecute()
        {
            // Progress<T> posts callbacks to the synchronization context it was created on, so
            // results arrive on the UI thread when this runs there.
            var progress = new Progress<PgData>(CommandExecutionResultHandler);

            _IECService.StopScriptExecution(progress);
        }

        /// <summary>
        /// Async void: the caller does not wait, and the try/catch/finally is the only place where
        /// failures are handled.
        /// </summary>
        public async void ScriptExecute()
        {
            _AppStatus.UpdateState(AppStates.Processing);
            // Setting false also turns Stop on, since CanScriptStopExecute is the inverse of the
            // local flag.
            CanScriptExecute = false;
            _IsScriptRunning = true;

            var filePathname = Editor.DocumentFilePathName;
            try
            {
                // A document never saved runs from a temporary file, which the finally block
                // deletes. A saved document is written first, though SaveCommandExecute writes
                // nothing if the text is unchanged.
                if (string.IsNullOrEmpty(filePathname) == true)
                {
                    filePathname = Editor.GetTemporaryFile();
                }
                else
                {
                    SaveCommandExecute();
                }
                var progress = new Progress<PgData>(CommandExecutionResultHandler);
                // For example, "Start script: <local time> - test.iec"; the same text is passed to
                // the service as the header.
                var headerText = string.Format("Start script: {0} - {1}", DateTime.Now.ToString(), Path.GetFileName(filePathname)) ;

                DispatchResult(headerText);

                // Any exception other than CommandContextException, e.g. from the save before the
                // run, sets the Error state with its message, and the footer reports that state.
                await _IECService.ExecuteScriptAsync(filePathname, headerText, progress);
            }
            catch (CommandContextException ex)
            {
                // A CommandContextException is shown in a dialog but does not change the app
                // state.
                _MsgBoxService.ShowErrorBox(ex.Message, Resources.ScriptViewModel_CommandHeader);
            }
            catch (Exception ex)
            {
                _AppStatus.UpdateStateAndMessage(AppStates.Error, ex.Message);
            }
            finally
            {
                // Cleared before CanScriptExecute is set, so later edits again follow
                // EditorTextModifiedHandler.
                _IsScriptRunning = false;
                // Execute comes back on even when the document is empty, and the app status still
                // gates it.
                CanScriptExecute = true;
                // SUCCESS only when the app state is Ready at this point; Error, Processing or any
                // other state yields ERROR.
                var footerText = string.Format("End script: {0} - {1}", DateTime.Now.ToString(), _AppStatus.State == AppStates.Ready ? "SUCCESS" : "ERROR");

                DispatchResult(footerText);

                try
                {
                    // The editor still has no file path while filePathname is set only when a
                    // temporary file was used, so saved script files are never deleted here.
                    // Delete errors are swallowed.
                    if (string.IsNullOrEmpty(Editor.DocumentFilePathName) == true && string.IsNullOrEmpty(filePathname) == false)
                    {
                        File.Delete(filePathname);
                    }
                }
                catch
                {
                    //ignore
                }
            }
        }

        public bool CanScriptExecute
        {
            // Both conditions must hold. The app status can block execution even when the local
            // flag is true.
            get { return (_AppStatus.CanExecuteCommand && _CanScriptExecute); }
            set
            {
                _CanScriptExecute = value;
                NotifyOfPropertyChange(() => CanScriptExecute);
                NotifyOfPropertyChange(() => CanScriptStopExecute);
                // The toolbar message is published on the UI thread through the container's
                // aggregator; it names the Command main menu.
                IoC.Get<IEventAggregator>().PublishOnUIThread(new AppMenuToolbarMessage() { MainMenu = AppMenuToolbarMessage.MainMenus.Command });
            }
        }

        /// <summary>
        /// Depends only on the local flag, not on the app status, so Stop is enabled throughout a
        /// run.
        /// </summary>
        public bool CanScriptStopExecute => !_CanScriptExecute;

        /// <summary>
        /// Only the file name part of the editor's DocumentFileName is returned.
        /// </summary>
        public string ScriptFileName => Path.GetFileName(Editor.DocumentFileName);

        #endregion

        #region Menu/Toolbar methods

        public void NewExecute()
        {
            NewCommandExecute();
        }

        public void LoadExecute()
        {
            OpenCommandExecute();
            NotifyOfPropertyChange(() => ScriptFileName);
        }

        public void SaveExecute()
        {
            SaveCommandExecute();
        }

        public void SaveAsExecute()
        {
            SaveAsCommandExecute();
            NotifyOfPropertyChange(() => ScriptFileName);
        }

        private void NewCommandExecute()
        {
            // The question box returns a nullable answer: null cancels and leaves everything
            // unchanged, false discards the text, and true saves via Save As first.
            if (Editor.IsTextModified == true)
            {
                var result = _MsgBoxService.ShowQuestionBox(Resources.ScriptViewModel_UnsavedDataText, Resources.ScriptViewModel_SaveFileTitle);

                if (result != null)
                {
                    if (result.Value == true)
                    {
                        // Save As always prompts for a file. If that dialog is cancelled, the text
                        // is still modified and is kept.
                        SaveAsCommandExecute();
                        if (Editor.IsTextModified == true)
                        {
                            return;
                        }
                    }
                    // Clearing the file name makes the next Save prompt for a path and makes a run
                    // use a temporary file.
                    Editor.Document.Text = "";
                    Editor.DocumentFileName = string.Empty;
                    Editor.IsTextModified = false;
                    NotifyOfPropertyChange(() => ScriptFileName);
                }
            }
            else
            {
                Editor.Document.Text = "";
                Editor.DocumentFileName = string.Empty;
                Editor.IsTextModified = false;
                NotifyOfPropertyChange(() => ScriptFileName);
            }
        }

        public bool CanNewCommandExecute
        {
            get { return true; }
        }

        private void OpenCommandExecute()
        {
            // A missing folder, such as one taken from old settings, falls back to the
            // application's script folder.
            if (Directory.Exists(Editor.DocumentFolderName) == false)
            {
                Editor.DocumentFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameScriptFiles);
            }
            // The filter maps the script file extension to its description for the dialog.
            var filter = new Dictionary<string, string> { { _AppFolder.FileExtScriptFiles, _AppFolder.FileDesigScriptFiles } };
            var filepathname = _DlgService.OpenFile(Editor.DocumentFolderName, filter, Resources.TextEditorViewModel_LoadScriptFileTitle);

            // An empty path means the dialog was cancelled; the editor is left as it was.
            if (string.IsNullOrEmpty(filepathname) == true)
            {
                return;
            }
            Editor.DocumentFileName = Path.GetFileName(filepathname);
            Editor.DocumentFolderName = Path.GetDirectoryName(filepathname);
            using (TextReader reader = new StreamReader(filepathname))
            {

                Editor.Document.Text = reader.ReadToEnd();
                NotifyOfPropertyChange("ScriptDocument");
            }
            // Settings hold the last script folder and name; ShellViewModel writes settings to
            // disk when the application closes.
            Settings.Default.AppScriptFolder = Editor.DocumentFolderName;
            Settings.Default.AppScriptFileName = Editor.DocumentFileName;
            // Reset after loading so the new text does not count as an unsaved change.
            Editor.IsTextModified = false;
        }

        public void SaveCommandExecute()
        {
            // An unmodified document is not written at all, so calling this before a run costs
            // nothing when nothing changed.
            if (Editor.IsTextModified == true)
            {
                var filepathname = string.Empty;

                if (Directory.Exists(Editor.DocumentFolderName) == false || string.IsNullOrEmpty(Editor.DocumentFolderName) == true)
                {
                    Editor.DocumentFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameScriptFiles);
                }
                // The dialog appears only for a document with no file name; otherwise the existing
                // path is overwritten.
                if (string.IsNullOrEmpty(Editor.DocumentFileName) == true)
                {
                    var filter = new Dictionary<string, string> { { _AppFolder.FileExtScriptFiles, _AppFolder.FileDesigScriptFiles } };
                    filepathname = _DlgService.SaveFile(Editor.DocumentFolderName, filter, Resources.TextEditorViewModel_SaveScriptFileTitle);
                }
                else
                {
                    filepathname = Editor.DocumentFilePathName;
                }
                // A cancelled dialog returns before writing, so IsTextModified stays true, which
                // the New and recorder flows check.
                if (string.IsNullOrEmpty(filepathname) == true)
                {
                    return;
                }
                // StreamWriter creates or overwrites the file.
                using (TextWriter writer = new StreamWriter(filepathname))
                {
                    writer.Write(Editor.Document.Text);
                }
                Editor.DocumentFileName = Path.GetFileName(filepathname);
                Editor.DocumentFolderName = Path.GetDirectoryName(filepathname);
                Settings.Default.AppScriptFolder = Editor.DocumentFolderName;
                Settings.Default.AppScriptFileName = Editor.DocumentFileName;
                Editor.IsTextModified = false;
            }
        }
        /// <summary>
        /// Unlike SaveCommandExecute, this prompts every time and writes even when the text is
        /// unchanged.
        /// </summary>
        public void SaveAsCommandExecute()
        {
            string filepathname;

            if (Directory.Exists(Editor.DocumentFolderName) == false || string.IsNullOrEmpty(Editor.DocumentFolderName) == true)
            {
                Editor.DocumentFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameScriptFiles);
            }
            {
                var filter = new Dictionary<string, string> { { _AppFolder.FileExtScriptFiles, _AppFolder.FileDesigScriptFiles } };
                filepathname = _DlgService.SaveFile(Editor.DocumentFolderName, filter, Resources.TextEditorViewModel_SaveScriptFileTitle);
            }
            // On cancel nothing is written and the modified flag is left as it was.
            if (string.IsNullOrEmpty(filepathname) == true)
            {
                return;
            }
            using (TextWriter writer = new StreamWriter(filepathname))
            {
                writer.Write(Editor.Document.Text);
            }
            Editor.DocumentFileName = Path.GetFileName(filepathname);
            Editor.DocumentFolderName = Path.GetDirectoryName(filepathname);
            Settings.Default.AppScriptFolder = Editor.DocumentFolderName;
            Settings.Default.AppScriptFileName = Editor.DocumentFileName;
            Editor.IsTextModified = false;
        }




        public void StartScriptRecorder()
        {
            // Same three-way unsaved-text prompt as NewCommandExecute. After a successful save or
            // discard the editor is cleared before recording starts.
            if (Editor.IsTextModified == true)
            {
                var result = _MsgBoxService.ShowQuestionBox(Resources.ScriptViewModel_UnsavedDataText, Resources.ScriptViewModel_SaveFileTitle);

                if (result != null)
                {
                    if (result.Value == true)
                    {
                        // If the Save As dialog is cancelled the text stays modified and recording
                        // does not start.
                        SaveAsCommandExecute();
                        if (Editor.IsTextModified == true)
                        {
                            return;
                        }
                    }
                    Editor.Document.Text = "";
                    Editor.DocumentFileName = string.Empty;
                    Editor.IsTextModified = false;
                    NotifyOfPropertyChange(() => ScriptFileName);
                    _AppStatus.UpdateRecorderState(true);
                    _Recorder.IsRecording = true;
                    // A new recording is created with the assembly version and the AppR2FWVersion
                    // setting.
                    _Recorder.CreateNew(_AppFolder.AssemblyVersion, Settings.Default.AppR2FWVersion);
                }
            }
            else
            {
                // With no unsaved changes the current editor text is not cleared here before
                // recording starts.
                _AppStatus.UpdateRecorderState(true);
                _Recorder.IsRecording = true;
                _Recorder.CreateNew(_AppFolder.AssemblyVersion, Settings.Default.AppR2FWVersion);
            }
        }

        /// <summary>
        /// Recording is only switched off; the text already recorded stays in the editor.
        /// </summary>
        public void StopScriptRecorder()
        {
            _AppStatus.UpdateRecorderState(false);
            _Recorder.IsRecording = false;
        }

        #endregion

    }

}

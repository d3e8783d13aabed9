/*
 * Keeps the result text editor. Each CommandResultMessage result is appended as a new line, and
 * the view then scrolls down. The editor is created on first access, and its save and save-as
 * events are routed to SaveCommandExecute and SaveAsCommandExecute. Both write the text to a file
 * and record its folder and name in the editor and in the application settings.
 */
using IECTerminal18.Interfaces;
using IECTerminal18.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Threading;
using Caliburn.Micro;

namespace IECTerminal18.ViewModels
{

    [Export(typeof(ResultViewModel))]
    public class ResultViewModel : PropertyChangedBase, IHandle<CommandResultMessage>
    {
        private readonly IMessageBoxService _MsgBoxService;
        private readonly IFileDialogService _DlgService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IAppFolder _AppFolder;
        /// <summary>
        /// Created lazily by the Editor getter; go through the property rather than the field so
        /// the editor exists and its event handlers are attached.
        /// </summary>
        private TextEditorViewModel _Editor;

        [ImportingConstructor]
        public ResultViewModel(IMessageBoxService msgBoxService, IFileDialogService dlgService, 
            IEventAggregator eventAggregator, IAppFolder appFolder)
        {
            _MsgBoxService = msgBoxService;
            _DlgService = dlgService;
            _EventAggregator = eventAggregator;
            _AppFolder = appFolder;
            _EventAggregator.Subscribe(this);
        }

        public TextEditorViewModel Editor
        {
            get
            {
                if (_Editor == null)
                {
                    // The editor is built with the result syntax definition name. Subscriptions
                    // happen only in this branch, so repeated reads of Editor never attach a
                    // handler twice.
                    _Editor = new TextEditorViewModel(_MsgBoxService, _DlgService, _AppFolder,  "iecresult.xshd");
                    _Editor.SaveCommandEvent += EditorSaveCommandHandler;
                    _Editor.SaveAsCommandEvent += EditorSaveAsCommandHandler;
                    _Editor.TextModifiedEvent += EditorTextModifiedHandler;
                    _Editor.MenuSaveIsVisible = false;
                }
                return _Editor;
            }
        }

        private void EditorTextModifiedHandler(object sender, bool e)
        {
        }

        private void EditorSaveCommandHandler(object sender, string e)
        {
            SaveCommandExecute(e);
        }

        private void EditorSaveAsCommandHandler(object sender, string e)
        {
            SaveAsCommandExecute(e);
        }

        /// <summary>
        /// Does nothing when the text is unmodified. With no file name yet, a save dialog chooses
        /// one; otherwise the existing path is overwritten without asking. After the first
        /// successful save the file name is set, so later saves go straight to that file.
        /// </summary>
        public void SaveCommandExecute(string text)
        {
            if (Editor.IsTextModified == false)
                return;

            if (string.IsNullOrEmpty(Editor.DocumentFolderName) || 
                !Directory.Exists(Editor.DocumentFolderName))
                Editor.DocumentFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameResultFiles);

            string filename = string.Empty;

            if (string.IsNullOrEmpty(Editor.DocumentFileName))
            {
                filename = _DlgService.SaveFile(Editor.DocumentFolderName,
                       new Dictionary<string, string> { { _AppFolder.FileExtResultFiles, _AppFolder.FileDesigResultFiles} }, 
                       Properties.Resources.TextEditorViewModel_SaveResultFileTitle);
            }
            else
            {
                filename = Editor.DocumentFilePathName;
            }

            // Cancel pressed
            if (string.IsNullOrEmpty(filename))
                return;

            using (TextWriter writer = new StreamWriter(filename))
            {
                // A non-empty text argument is written instead of the editor content; null or
                // empty falls back to the document text.
                if (string.IsNullOrEmpty(text))
                    writer.Write(Editor.Document.Text);
                else
                    writer.Write(text);
            }

            // These updates run only after the writer has been disposed without an exception, so a
            // failed write leaves the file name, the settings and the modified flag as they were.
            Editor.DocumentFileName = Path.GetFileName(filename);
            Editor.DocumentFolderName = Path.GetDirectoryName(filename);

            Properties.Settings.Default.AppResultFolder = Editor.DocumentFolderName;
            Properties.Settings.Default.AppResultFileName = Editor.DocumentFileName;

            Editor.IsTextModified = false;
        }

        /// <summary>
        /// Always asks for a file name, even when the text is unmodified or a file name already
        /// exists; from there on it matches SaveCommandExecute.
        /// </summary>
        public void SaveAsCommandExecute(string text)
        {
            string filename = string.Empty;

            if (string.IsNullOrEmpty(Editor.DocumentFolderName) ||
                !Directory.Exists(Editor.DocumentFolderName))
                Editor.DocumentFolderName = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameResultFiles);

            filename = _DlgService.SaveFile(Editor.DocumentFolderName,
                new Dictionary<string, string> { { _AppFolder.FileExtResultFiles, _AppFolder.FileDesigResultFiles} }, 
                Properties.Resources.TextEditorViewModel_SaveResultFileTitle);

            // Cancel pressed
            if (string.IsNullOrEmpty(filename))
                return;

            using (TextWriter writer = new StreamWriter(filename))
            {
                if (string.IsNullOrEmpty(text))
                    writer.Write(Editor.Document.Text);
                else
                    writer.Write(text);
            }

            Editor.DocumentFileName = Path.GetFileName(filename);
            Editor.DocumentFolderName = Path.GetDirectoryName(filename);

            Properties.Settings.Default.AppResultFolder = Editor.DocumentFolderName;
            Properties.Settings.Default.AppResultFileName = Editor.DocumentFileName;

            Editor.IsTextModified = false;
        }

        public void Handle(CommandResultMessage message)
        {
            // Appends the result plus a newline at the end of the document, but only when the
            // document reports at least one line. It then scrolls to the default line height times
            // the line count, for example 16 × 50 lines gives an offset of 800.
            if (Editor.Document.LineCount > 0)
            {
                Editor.Document.Insert(Editor.Document.Text.Length, message.Result + "\n");

                double scrollHeight = Editor.Editor.TextArea.TextView.DefaultLineHeight
                    * Editor.Document.LineCount;
                Editor.Editor.ScrollToVerticalOffset(scrollHeight);
            }
        }
    }
}

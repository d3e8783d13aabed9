/*
 * Builds an AvalonEdit text editor in code and exposes it, with its document, file location and
 * modified state, for binding. Save and Save As pressed in the editor are not written to disk
 * here; they are forwarded as events that carry the current selection. Text changes set
 * IsTextModified, which raises TextModifiedEvent only when the flag actually flips, and selection
 * changes switch the Save As menu wording. Syntax highlighting comes from an XSHD file read from a
 * Syntax folder beside the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Caliburn.Micro;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Search;
using IECTerminal18.Interfaces;

namespace IECTerminal18.ViewModels
{
	public class TextEditorViewModel : PropertyChangedBase
	{
		private IMessageBoxService _MsgService;
		private IFileDialogService _DlgService;
		private IAppFolder _AppFolder;

		private bool _MenuSaveIsVisible;
		private string _MenuSaveAsHeader;
		private bool _IsTextModified;

		private TextEditor _Editor;
		private IHighlightingDefinition _SyntaxHighlighting;
		private TextDocument _Document;
		private string _DocumentFolderName;
		private string _DocumentFileName;

		public event EventHandler<bool> TextModifiedEvent;
		public event EventHandler<string> SaveCommandEvent;
		public event EventHandler<string> SaveAsCommandEvent;

		/// <summary>
		/// Editor, command bindings, document and search panel are set up before highlighting is
		/// loaded, so a missing syntax file makes StreamReader throw and the constructor fail.
		/// </summary>
		public TextEditorViewModel(IMessageBoxService msgBoxService, IFileDialogService dlgService, IAppFolder appFolder, string syntaxFileName)
		{
			_MsgService = msgBoxService;
			_DlgService = dlgService;
			_AppFolder = appFolder;
			this.Editor = new TextEditor();
			this.Editor.FontFamily = new FontFamily("Consolas");
			this.Editor.FontSize = 13;
			this.Editor.ShowLineNumbers = true;
			this.AddCommandBindings();
			_Document = new TextDocument();
			// The handler is attached before the document reaches the editor, so every later edit,
			// including text loaded into the document, marks it modified.
			_Document.TextChanged += this.ScriptDocumentTextChangedHandler;
			this.Editor.Document = _Document;
			this.Editor.TextArea.SelectionChanged += TextAreaSelectionChangedHandler;
			SearchPanel.Install(this.Editor);
			// The path is the assembly folder plus \Syntax\ plus syntaxFileName, e.g. C:\App with
			// Script.xshd gives C:\App\Syntax\Script.xshd.
			using (TextReader reader = new StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Syntax\\", syntaxFileName)))
			{
				using (XmlTextReader xmlReader = new XmlTextReader(reader))
				{
					// With no resolver, DTDs or external entities named in the file are not
					// fetched.
					xmlReader.XmlResolver = null;
					this.SyntaxHighlighting = HighlightingLoader.Load(xmlReader, HighlightingManager.Instance);
				}
			}
			Editor.SyntaxHighlighting = SyntaxHighlighting;
		}
		private void AddCommandBindings()
		{
			this.Editor.TextArea.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, this.EditorSaveCommandHandler, this.CanEditorSaveCommandHandler));
			RoutedUICommand saveAs = ApplicationCommands.SaveAs;
			// ApplicationCommands.SaveAs is one shared command, so replacing its gestures with
			// Alt+S affects every use of it in the process; clearing first keeps repeated
			// construction from piling up gestures.
			saveAs.InputGestures.Clear();
			saveAs.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt));
			this.Editor.TextArea.CommandBindings.Add(new CommandBinding(saveAs, this.EditorSaveAsCommandHandler, this.CanEditorSaveAsCommandHandler));
		}
		private void EditorSaveCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			// SelectedText is empty when nothing is selected, so subscribers receive an empty
			// string in that case.
			SaveCommandEvent?.Invoke(this, Editor.SelectedText);
		}
		private void CanEditorSaveCommandHandler(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
		private void EditorSaveAsCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			SaveAsCommandEvent?.Invoke(this, Editor.SelectedText);
		}
		private void CanEditorSaveAsCommandHandler(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }
		private void ScriptDocumentTextChangedHandler(object sender, EventArgs e)
		{
			// Repeated edits keep the flag true, so typing ten characters raises TextModifiedEvent
			// once, until something sets IsTextModified back to false.
			this.IsTextModified = true;
			NotifyOfPropertyChange("MenuSaveAsHeader");
		}
		public bool MenuSaveIsVisible
		{
			get
			{
				return _MenuSaveIsVisible;
			}
			set
			{
				_MenuSaveIsVisible = value;
				NotifyOfPropertyChange("MenuSaveIsVisible");
			}
		}
		private void TextAreaSelectionChangedHandler(object sender, EventArgs e)
		{
			// An empty selection shows the plain Save As wording, and any selected text shows the
			// wording for saving the selection.
			if (string.IsNullOrEmpty(this.Editor.SelectedText))
				this.MenuSaveAsHeader = IECTerminal18.Properties.Resources.TextEditorView_AvalonContextMenu_SaveAs;
			else
				this.MenuSaveAsHeader = IECTerminal18.Properties.Resources.TextEditorView_AvalonContextMenu_SaveAsSelected;
		}
		public string MenuSaveAsHeader
		{
			get
			{
				// An empty header falls back to the plain Save As text, so the menu has a label
				// before any selection change.
				if (string.IsNullOrEmpty(_MenuSaveAsHeader))
					this._MenuSaveAsHeader = IECTerminal18.Properties.Resources.TextEditorView_AvalonContextMenu_SaveAs;
				return _MenuSaveAsHeader;
			}
			set
			{
				_MenuSaveAsHeader = value;
				NotifyOfPropertyChange("MenuSaveAsHeader");
			}
		}
		public bool IsTextModified
		{
			get
			{
				return _IsTextModified;
			}
			set
			{
				// Only real transitions notify and raise TextModifiedEvent with the new value.
				if (this._IsTextModified == value) return;
				this._IsTextModified = value;
				NotifyOfPropertyChange("IsTextModified");
				TextModifiedEvent?.Invoke(this, value);
			}
		}

		public TextEditor Editor
		{
			get
			{
				return this._Editor;
			}
			set
			{
				this._Editor = value;
				NotifyOfPropertyChange("Editor");
			}
		}
		public IHighlightingDefinition SyntaxHighlighting
		{
			get
			{
				return this._SyntaxHighlighting;
			}
			set
			{
				this._SyntaxHighlighting = value;
			}
		}
		public TextDocument Document
		{
			get
			{
				return this._Document;
			}
			set
			{
				this._Document = value;
				NotifyOfPropertyChange("Document");
			}
		}
		public string DocumentFolderName
		{
			get
			{
				return this._DocumentFolderName;
			}
			set
			{
				this._DocumentFolderName = value;
				NotifyOfPropertyChange("DocumentFolderName");
			}
		}
		public string DocumentFileName
		{
			get
			{
				return this._DocumentFileName;
			}
			set
			{
				if (this._DocumentFileName == value) return;
				this._DocumentFileName = value;
				NotifyOfPropertyChange("DocumentFileName");
			}
		}
		public string DocumentFilePathName
		{
			get
			{
				// Null unless both folder and file name are set. Otherwise Path.Combine then
				// GetFullPath: C:\scripts with a.txt gives C:\scripts\a.txt, a relative folder
				// resolves against the current directory, and a rooted file name replaces the
				// folder.
				if (string.IsNullOrEmpty(this.DocumentFolderName) || string.IsNullOrEmpty(this.DocumentFileName)) return null;
				return Path.GetFullPath(Path.Combine(this.DocumentFolderName, this.DocumentFileName));
			}
		}
		public string GetTemporaryFile()
		{
			// GetTempFileName creates an empty, uniquely named file, which is then overwritten
			// with the document text; the caller gets the path, and nothing here deletes the file.
			string tempFile = Path.GetTempFileName();
			using (TextWriter writer = new StreamWriter(tempFile, false))
			{
				writer.Write(Document.Text);
			}
			return tempFile;
		}
	}
}

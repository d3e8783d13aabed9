/*
 * Lets the user pick a symbol from a loaded symbol file and hand it to one of several registered
 * view models. Symbol file names come from the keys of the symbol file service's dictionary.
 * Choosing a name copies that file's items into SymbolList and builds a collection view sorted and
 * grouped by ObjectName, then installs on it the filter stored in application settings.
 * Destinations register a header and a handler, Show picks the current destination, and the select
 * actions raise the event with that destination as sender. Closing the window only hides it, so
 * the same instance and its loaded state are kept for the next Show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.ViewModels
{
	[Export(typeof(SymbolViewModel))]
	public class SymbolViewModel : Screen
	{
		private IIECSymFile _SymbolFileService;
		private IFileDialogService _FileDialogService;
		private IAppFolder _AppFolder;
		private Visibility _IsWindowVisible;
		private CBaseViewModel _Sender;
		private IObservableCollection<KeyValuePair<string, CBaseViewModel>> _DestinationList;
		private CBaseViewModel _SelectedDestinationValue;
		private IObservableCollection<string> _SymbolFileList;
		private string _SelectedSymbolItem;
		private IObservableCollection<SymbolItem> _SymbolList;
		private SymbolItem _SelectSymbolItem;
		private ICollectionView _SymbolCollection;

		public event EventHandler<SymbolItem> OnSymbolSelectedEvent;
		/// <summary>
		/// Looks for a delegate equal to handler in the current invocation list; with no
		/// subscribers the event field is null, hence the early false.
		/// </summary>
		public bool IsSymbolSelectedHandlerRegitered(EventHandler<SymbolItem> handler)
		{
			if (OnSymbolSelectedEvent == null) return false;
			var regHandlerItem = OnSymbolSelectedEvent.GetInvocationList().Where(h => h == (Delegate)handler).FirstOrDefault();
			return regHandlerItem != null;
		}

		[ImportingConstructor]
		public SymbolViewModel(IIECSymFile symbolFileService, IFileDialogService fileDialogService, IAppFolder appFolder)
		{
			_SymbolFileService = symbolFileService;
			_FileDialogService = fileDialogService;
			_AppFolder = appFolder;
			_IsWindowVisible = Visibility.Visible;
		}

		public string WindowTitle
		{
			get
			{
				// Joins a localized label with the file name stored in settings, for example
				// "label: Meter.sym"; LoadSymbolFile raises the change notification after each
				// load attempt.
				return IECTerminal18.Properties.Resources.SymbolView_SybolFileLastLoaded + ": " + Properties.Settings.Default.AppSymbolFileName;
			}
		}

		public Visibility IsWindowVisible
		{
			get { return _IsWindowVisible; }
			set
			{
				_IsWindowVisible = value;
				NotifyOfPropertyChange("IsWindowVisible");
			}
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			// Writes the field directly, so no change notification is raised here.
			_IsWindowVisible = Visibility.Visible;
		}

		public void Register(CBaseViewModel viewModel, EventHandler<SymbolItem> symbolSelectedHandler)
		{
			// Destinations are keyed by Header, and a header already listed is ignored entirely,
			// handler included; registering twice subscribes once, and a second view model with
			// the same header is never added.
			var knownSender = DestinationList.Where(v => v.Key == viewModel.Header).Select(v => v.Value).FirstOrDefault();
			if (knownSender == null)
			{
				DestinationList.Add(new KeyValuePair<string, CBaseViewModel>(viewModel.Header, viewModel));
				OnSymbolSelectedEvent += symbolSelectedHandler;
			}
		}

		public void Show(CBaseViewModel sender, bool setVisibility)
		{
			_Sender = sender;
			// The chosen destination becomes the sender that SelectExecute passes to every
			// handler, so a later selection is routed to this caller.
			SelectedDestinationValue = sender;
			if (setVisibility)
				IsWindowVisible = Visibility.Visible;
		}

		public IObservableCollection<KeyValuePair<string, CBaseViewModel>> DestinationList
		{
			get
			{
				if (_DestinationList == null)
				{
					_DestinationList = new BindableCollection<KeyValuePair<string, CBaseViewModel>>();
				}
				return _DestinationList;
			}
		}

		public CBaseViewModel SelectedDestinationValue
		{
			get { return _SelectedDestinationValue; }
			set
			{
				_SelectedDestinationValue = value;
				NotifyOfPropertyChange("SelectedDestinationValue");
			}
		}

		public IObservableCollection<string> SymbolFileList
		{
			get
			{
				if (_SymbolFileList == null)
				{
					_SymbolFileList = new BindableCollection<string>();
					string lastKey = null;
					// Every key is added, and the last one enumerated is the initial selection. With
					// no keys, SelectedSymbolItem is set to null, so no symbol list is looked up.
					foreach (string symFileName in _SymbolFileService.SymbolDictionary.Keys)
					{
						_SymbolFileList.Add(symFileName);
						lastKey = symFileName;
					}
					SelectedSymbolItem = lastKey;
				}
				return _SymbolFileList;
			}
		}

		public string SelectedSymbolItem
		{
			get { return _SelectedSymbolItem; }
			set
			{
				// The equality check skips reloading when the same name is set again;
				// LoadSymbolFile first sets null so that the second assignment passes this check.
				if (_SelectedSymbolItem == value) return;
				_SelectedSymbolItem = value;
				NotifyOfPropertyChange("SelectedSymbolItem");
				if (_SelectedSymbolItem != null)
				{
					// The name is used directly as a key of SymbolDictionary, so it has to match a
					// key the service holds, such as the file name without extension that
					// LoadSymbolFile supplies.
					this.SetupSymbolCollection(_SymbolFileService.SymbolDictionary[value]);
				}
			}
		}

		public bool LoadSymbolFile(string symbolFilePathName)
		{
			string filePathName = string.Empty;
			// An empty or nonexistent path falls back to an open-file dialog; an existing path is
			// loaded as given.
			if (string.IsNullOrEmpty(symbolFilePathName) || !File.Exists(symbolFilePathName))
			{
				// The dialog starts in the stored symbol folder, which is reset to the
				// application's symbol folder when it no longer exists.
				if (!Directory.Exists(Properties.Settings.Default.AppSymbolFolder))
				{
					Properties.Settings.Default.AppSymbolFolder = _AppFolder.BuildFullFolderName(_AppFolder.FolderNameSymbolFiles);
				}
				filePathName = _FileDialogService.OpenFile(
					Properties.Settings.Default.AppSymbolFolder,
					new Dictionary<string, string>() { { _AppFolder.FileExtSymbolFiles, _AppFolder.FileDesigSymbolFiles } },
					IECTerminal18.Properties.Resources.SymbolViewModel_LoadSymbolFileTitle);
				// Cancelling the dialog returns before settings, list or selection are touched.
				if (string.IsNullOrEmpty(filePathName)) return false;
				// Only the dialog route stores the file name that WindowTitle shows; when a path
				// is passed in, the title keeps the previously stored name.
				Properties.Settings.Default.AppSymbolFileName = Path.GetFileName(filePathName);
				Properties.Settings.Default.AppSymbolFolder = Path.GetDirectoryName(filePathName);
			}
			else
			{
				filePathName = symbolFilePathName;
			}

			bool isLoaded = _SymbolFileService.LoadSymbolFile(filePathName);
			if (isLoaded) {
				// For C:\sym\Meter.sym this gives Meter, the name then used as the
				// SymbolDictionary key.
				string symbolFileName =Path.GetFileNameWithoutExtension(filePathName);
				// If the list has never been read it is not built here; its lazy getter fills it
				// later from the service's dictionary keys.
				if (_SymbolFileList != null)
				{
					// The match ignores case, so loading meter.sym after Meter.sym adds no second
					// entry, while the selection below uses the new spelling.
					var knowsymFile = _SymbolFileList.Where(s => s.ToLower() == symbolFileName.ToLower()).FirstOrDefault();
					if (knowsymFile == null)
					{
						SymbolFileList.Add(symbolFileName);
					}
				}
				SelectedSymbolItem = null; // Reset to null to force UI updating
				SelectedSymbolItem = symbolFileName;
			}
			// Runs even when the service finds no symbols in the file; false is then returned, as
			// for a cancelled dialog.
			NotifyOfPropertyChange("WindowTitle");
			return isLoaded;
		}

		public IObservableCollection<SymbolItem> SymbolList
		{
			get
			{
				if (_SymbolList == null)
				{
					_SymbolList = new BindableCollection<SymbolItem>();
				}
				return _SymbolList;
			}
			set
			{
				_SymbolList = value;
				NotifyOfPropertyChange("SymbolList");
			}
		}

		public SymbolItem SelectSymbolItem
		{
			get { return _SelectSymbolItem; }
			set
			{
				_SelectSymbolItem = value;
				NotifyOfPropertyChange("SelectSymbolItem");
			}
		}

		private void SetupSymbolCollection(List<SymbolItem> list)
		{
			this.SymbolList.Clear();
			this.SymbolList.AddRange(list);
			// The view wraps a sequence ordered by ObjectName and is then grouped on the same
			// property, so the groups appear in ObjectName order.
			SymbolCollection = CollectionViewSource.GetDefaultView(SymbolList.OrderBy(s => s.ObjectName));
			PropertyGroupDescription groupDescription = new PropertyGroupDescription("ObjectName");
			SymbolCollection.GroupDescriptions.Add(groupDescription);

			// Each new view starts without a filter, so the stored filter is installed again
			// through the setter.
			SymbolFilter = Properties.Settings.Default.AppSymbolFilter;
		}

		public string SymbolFilter
		{
			get
			{
				return Properties.Settings.Default.AppSymbolFilter;
			}
			set
			{
				Properties.Settings.Default.AppSymbolFilter = value;
				NotifyOfPropertyChange("SymbolFilter");
				// The predicate reads SymbolFilter each time it runs and compares lowercased
				// prefixes. With a dot after the first character, the text before the first dot
				// matches ObjectName and the rest matches ParamName, and * on either side matches
				// anything.
				this.SymbolCollection.Filter = new Predicate<object>((obj) =>
				{
					if (string.IsNullOrEmpty(SymbolFilter)) return true;
					SymbolItem item = obj as SymbolItem;
					if (item == null) return false;
					string pattern = SymbolFilter.ToLower();
					int dotPos = pattern.IndexOf('.');
					// For clock.t an item needs an ObjectName starting with clock and a ParamName
					// starting with t. For clock. the part after the dot is empty rather than *,
					// so the last branch runs and every ParamName passes. *.* passes everything.
					if (dotPos > 0)
					{
						string[] Items = new string[2];
						Items[0] = pattern.Substring(0, dotPos);
						Items[1] = pattern.Substring(dotPos + 1);
						if (Items[0] == "*" && Items[1] == "*") return true;
						if (Items[0] == "*" && Items[1] != "*")
						{
							if (item.ParamName.ToLower().StartsWith(Items[1])) return true;
						}
						else if (Items[0] != "*" && Items[1] == "*")
						{
							if (item.ObjectName.ToLower().StartsWith(Items[0])) return true;
						}
						else if (item.ObjectName.ToLower().StartsWith(Items[0]) && item.ParamName.ToLower().StartsWith(Items[1]))
						{
							return true;
						}
					}
					else
					{
						// Without a dot, or with one only at the start, all dots are removed and
						// the rest is an ObjectName prefix, so .abc behaves as abc and any text
						// starting with * passes everything.
						pattern = pattern.Replace(".", "");
						if (pattern.StartsWith("*")) return true;
						if (item.ObjectName.ToLower().StartsWith(pattern)) return true;
					}
					return false;
				});
			}
		}

		public void ClearSymbolFilter()
		{
			SymbolFilter = string.Empty;
		}

		public ICollectionView SymbolCollection
		{
			get { return _SymbolCollection; }
			set
			{
				_SymbolCollection = value;
				NotifyOfPropertyChange("SymbolCollection");
			}
		}

		public void SelectExecute()
		{
			// Every subscribed handler is called, and the sender argument tells them which
			// destination was picked; SelectSymbolItem is null when nothing has been selected yet.
			OnSymbolSelectedEvent?.Invoke(SelectedDestinationValue, SelectSymbolItem);
		}

		public void SelectExecuteAndClose()
		{
			OnSymbolSelectedEvent?.Invoke(SelectedDestinationValue, SelectSymbolItem);
			IsWindowVisible = Visibility.Collapsed;
		}

		public void OnApplicationClosing(object param)
		{
			var cancelArgs = param as System.ComponentModel.CancelEventArgs;
			if (cancelArgs != null)
			{
				// Cancelling the close and hiding the window keeps this instance alive for reuse.
				cancelArgs.Cancel = true;
			}
			IsWindowVisible = Visibility.Hidden;
		}
		public void OnApplicationClosed(object param)
		{
		}
	}
}

using System;
using System.Linq;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using IECTerminal18.Messages;
using IECTerminal18.Interfaces;
using IECTerminal18.Exceptions;
using Caliburn.Micro;
using System.ComponentModel.Composition;

namespace IECTerminal18.ViewModels
{
	/// <summary>
	/// CR4 (array write) viewmodel class.
	/// </summary>
	[Export(typeof(CR4ViewModel))]
	public class CR4ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
	{
		[ImportingConstructor]
		public CR4ViewModel(
			IMessageBoxService msgBoxService,
			IIECService iecService,
			IAppStatus appStatus,
			IEventAggregator eventAggregator,
			ISymbolDialogService symbolDlgService,
			Ralvenor.Comms.IEC62056P21.SymFile.Interfaces.IIECSymFile symbolFile)
			: base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
		{
			Header = Properties.Resources.CR4ViewModel_Header;
			CommandHeader = Properties.Resources.CR4ViewModel_CommandHeader;
			AddressHeader = Properties.Resources.CR4ViewModel_AddressHeader;
			ValueHeader = Properties.Resources.CR4ViewModel_ValueHeader;

			// Load saved user settings.
			_Address = Properties.Settings.Default.CR4Address;
			_Value = Properties.Settings.Default.CR4Value;
			_SendBreakAtEnd = Properties.Settings.Default.CR4Break;

			// Subscribe event handler for AppConfigurationMessage.
			_EventAggregator.Subscribe(this);

			// Subscribe history list changes.
			AddressList.CollectionChanged += AddressListCollectionChangedHandler;
			// The handlers are attached before Handle runs, and the _IsInitializing flag keeps
			// them from saving during that first load.
			ValueList.CollectionChanged += ValueListCollectionChangedHandler;

			// Load saved user settings.
			Handle(new AppConfigurationMessage());

			// Register symbol file dialog service.
			_SymbolDlgService.Register(this, OnSymbolSelectedHandler);
		}

		/// <summary>
		/// Value列挙オブジェクト変更時のイベントハンドラ。
		/// 
		/// 列挙オブジェクト(ObservableCollection)を保存候補に入れる形だと
		/// staticでないプロパティなのでどうしてもインデックスの影響を受けてしまう。
		/// Saveボタンを作ってSaveしに行くとか、ObservableCollectionを直接保存でなく、
		/// 中に入っている値を配列で保存するといった回避方法を考えたが
		/// この方法が一番工数/コストが低かったため本イベントで設定保存処理を実装している。
		/// </summary>
		private void ValueListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Clearing and refilling the list in Handle raises this event. The flag stops those
			// events from overwriting the saved history with a partly loaded list.
			if (this._IsInitializing)
			{
				return;
			}

			// A fresh StringCollection is assigned rather than the old one edited, so the saved
			// value always matches the current list.
			Properties.Settings.Default.CR4ValueList = new System.Collections.Specialized.StringCollection();
			// The value history is saved without duplicates and in ascending order.
			string[] sc =
				(from s in ValueList
				 group s by s into grp
				 select grp.First().Value into s
				 orderby s ascending
				 select s).ToArray();
			Properties.Settings.Default.CR4ValueList.AddRange(sc);
		}

		/// <summary>
		/// Address列挙オブジェクト変更時のイベントハンドラ。
		/// 
		/// 列挙オブジェクト(ObservableCollection)を保存候補に入れる形だと
		/// staticでないプロパティなのでどうしてもインデックスの影響を受けてしまう。
		/// Saveボタンを作ってSaveしに行くとか、ObservableCollectionを直接保存でなく、
		/// 中に入っている値を配列で保存するといった回避方法を考えたが
		/// この方法が一番工数/コストが低かったため本イベントで設定保存処理を実装している。
		/// </summary>
		private void AddressListCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Same guard as the value handler, so that reloading in Handle never rewrites the
			// saved address history.
			if (this._IsInitializing)
			{
				return;
			}

			Properties.Settings.Default.CR4AddressList = new System.Collections.Specialized.StringCollection();
			// The address history is saved without duplicates and in ascending order.
			string[] sc =
				(from s in AddressList
				 group s by s into grp
				 select grp.First().Value into s
				 orderby s ascending
				 select s).ToArray();
			Properties.Settings.Default.CR4AddressList.AddRange(sc);
		}

		/// <summary>
		/// Message event handler to refresh setting data.
		/// </summary>
		public void Handle(AppConfigurationMessage message)
		{
			// This is set before the lists are cleared, so the collection handlers ignore the
			// reload.
			_IsInitializing = true;
			AddressList.Clear();
			ValueList.Clear();

			// A setting that has never been saved can be null, and the list then stays empty.
			if (Properties.Settings.Default.CR4AddressList != null)
			{
				AddressList.AddRange(
					(from s in Properties.Settings.Default.CR4AddressList.Cast<string>().ToList()
					 group s by s into grp
					 select new Models.CheckValueItem(grp.First()) into s
					 orderby s ascending
					 select s).ToList());
			}

			if (Properties.Settings.Default.CR4ValueList != null)
			{
				ValueList.AddRange(
					(from s in Properties.Settings.Default.CR4ValueList.Cast<string>().ToList()
					 group s by s into grp
					 select new Models.CheckValueItem(grp.First()) into s
					 orderby s ascending
					 select s).ToList());
			}

			// Assigning the backing fields skips the property setters, so the UpdateX overrides
			// are not called for these loaded values.
			_Address = Properties.Settings.Default.CR4Address;
			_Value = Properties.Settings.Default.CR4Value;
			_SendBreakAtEnd = Properties.Settings.Default.CR4Break;
			// The view is told once that the loaded values changed.
			Refresh();
			// This is cleared only after everything is loaded, so later user edits to the lists
			// are saved again.
			_IsInitializing = false;
		}

		/// <summary>
		/// Command execution method.
		/// </summary>
		public async override void CommandExecute()
		{
			try
			{
				base.CommandExecute();

				// This line is shown in the result area before sending, and the same text is
				// passed to the service with the request.
				string s = string.Format("R4: {0} ({1})", Address, Value);
				DispatchResult(s);

				ADataMessage adata = await _IECService.R4Async(Address, Value, SendBreakAtEnd, s, new Progress<Ralvenor.Comms.IEC62056P21.PgData>(OnIECProgress));

				// An Acknowledge answer or a null result adds no answer line to the results.
				if (adata != null && adata.Answer != ADataMessage.AnswerTypes.Acknowledge)
				{
					DispatchResult(adata.Answer.ToString());
				}
			}
			catch (CommandContextException ex)
			{
				// Only CommandContextException reaches the user, and every other exception is
				// swallowed. Because the method is async void, an exception that escaped here
				// would not return to the caller.
				_MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CR4ViewModel_Header);
			}
			catch
			{
			}

		}

		/// <summary>
		/// Select event handler for symbol file item.
		/// </summary>
		protected override void OnSymbolSelectedHandler(object sender, SymbolItem e)
		{
			// Every registered screen is handed the selection, so this screen acts only on
			// selections it raised itself.
			if (sender != this)
			{
				return;
			}

			try
			{
				Address = _SymbolFileService.BuildSymbolAddress(e);

				// For a Size symbol, Size is read as a byte count and filled with two
				// zero hex digits per byte. For example, 4 becomes 00000000.
				if (e.SizeKind == SymbolItem.SizeKinds.Size)
				{
					// A Size that is not numeric throws here. The catch below then shows the error
					// and leaves Value unchanged, although Address is already set.
					Value = new String('0', 2 * Convert.ToInt32(e.Size));
				}
				else
				{
					Value = e.Size;
				}
			}
			catch (Exception ex)
			{
				_MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CR4ViewModel_Header);
			}
		}

		#region IECTerminal18.ViewModels.CBaseViewModel method

		/// <summary>
		/// Update user settings object of Address;
		/// </summary>
		protected override void UpdateAddress(string address)
		{
			// Each input is kept in the user settings as soon as it changes.
			Properties.Settings.Default.CR4Address = address;
		}

		/// <summary>
		/// Update user settings object of Value;
		/// </summary>
		protected override void UpdateValue(string value)
		{
			Properties.Settings.Default.CR4Value = value;
		}

		/// <summary>
		/// Update user settings object of SendBreakAtEnd;
		/// </summary>
		protected override void UpdateSendBreakAtEnd(bool state)
		{
			Properties.Settings.Default.CR4Break = state;
		}

		#endregion
	}
}

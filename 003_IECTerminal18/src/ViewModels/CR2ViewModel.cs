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
	/// CR2 (direct write block) viewmodel class.
	/// </summary>
	[Export(typeof(CR2ViewModel))]
	public class CR2ViewModel : CBaseViewModel, IHandle<AppConfigurationMessage>
	{
		[ImportingConstructor]
		public CR2ViewModel(
			IMessageBoxService msgBoxService,
			IIECService iecService,
			IAppStatus appStatus,
			IEventAggregator eventAggregator,
			ISymbolDialogService symbolDlgService,
			Ralvenor.Comms.IEC62056P21.SymFile.Interfaces.IIECSymFile symbolFile)
			: base(msgBoxService, iecService, appStatus, eventAggregator, symbolDlgService, symbolFile)
		{
			Header = Properties.Resources.CR2ViewModel_Header;
			CommandHeader = Properties.Resources.CR2ViewModel_CommandHeader;
			AddressHeader = Properties.Resources.CR2ViewModel_AddressHeader;
			ValueHeader = Properties.Resources.CR2ViewModel_ValueHeader;

			// Subscribe event handler for AppConfigurationMessage.
			_EventAggregator.Subscribe(this);

			// Subscribe history list changes.
			AddressList.CollectionChanged += AddressListCollectionChangedHandler;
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
			// Clearing and refilling the list in Handle raises this event for every item. The flag
			// stops those events from overwriting the saved history with a partly loaded list.
			if (this._IsInitializing)
			{
				return;
			}

			// A fresh StringCollection is assigned rather than the old one edited, so the saved
			// value always matches the current list.
			Properties.Settings.Default.CR2ValueList = new System.Collections.Specialized.StringCollection();
			// Duplicates are merged by grouping and the values are sorted ascending. For example,
			// B, A, B is saved as A, B.
			string[] sc =
				(from s in ValueList
				 group s by s into grp
				 select grp.First().Value into s
				 orderby s ascending
				 select s).ToArray();
			Properties.Settings.Default.CR2ValueList.AddRange(sc);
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
			// Same guard as the value handler, so that clearing and reloading in Handle never
			// rewrites the saved address history.
			if (this._IsInitializing)
			{
				return;
			}

			Properties.Settings.Default.CR2AddressList = new System.Collections.Specialized.StringCollection();
			// The address history is stored without duplicates and sorted ascending, matching how
			// Handle rebuilds it.
			string[] sc =
				(from s in AddressList
				 group s by s into grp
				 select grp.First().Value into s
				 orderby s ascending
				 select s).ToArray();
			Properties.Settings.Default.CR2AddressList.AddRange(sc);
		}

		/// <summary>
		/// Message event handler to refresh setting data.
		/// </summary>
		public void Handle(AppConfigurationMessage message)
		{
			// This is set before the lists are cleared, so the collection handlers ignore the
			// changes made while reloading.
			_IsInitializing = true;
			AddressList.Clear();
			ValueList.Clear();

			// A setting that has never been saved can be null, and the list then stays empty.
			if (Properties.Settings.Default.CR2AddressList != null)
			{
				// Duplicate saved strings are merged so that each address appears only once in the
				// history.
				AddressList.AddRange(
					(from s in Properties.Settings.Default.CR2AddressList.Cast<string>().ToList()
					 group s by s into grp
					 select new Models.CheckValueItem(grp.First()) into s
					 orderby s ascending
					 select s).ToList());
			}

			if (Properties.Settings.Default.CR2ValueList != null)
			{
				ValueList.AddRange(
					(from s in Properties.Settings.Default.CR2ValueList.Cast<string>().ToList()
					 group s by s into grp
					 select new Models.CheckValueItem(grp.First()) into s
					 orderby s ascending
					 select s).ToList());
			}

			// These go through the properties, unlike CR4, which assigns the backing fields
			// directly.
			Address = Properties.Settings.Default.CR2Address;
			Value = Properties.Settings.Default.CR2Value;
			SendBreakAtEnd = Properties.Settings.Default.CR2Break;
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
				string s = string.Format("R2: {0} ({1})", Address, Value);
				DispatchResult(s);

				// 直接接続領域へのブロック書き込み
				ADataMessage adata = await _IECService.R2Async(Address, Value, SendBreakAtEnd, s, new Progress<Ralvenor.Comms.IEC62056P21.PgData>(OnIECProgress));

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
				_MsgBoxService.ShowErrorBox(ex.Message, Properties.Resources.CR2ViewModel_Header);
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
				// For Data, Format and AnyData symbols, Size is used unchanged as Value. A Size symbol is
				// converted to hex by GetValueParamter.
				if (e.SizeKind != SymbolItem.SizeKinds.Size)
				{
					Value = e.Size;
				}
				else
				{
					Value = GetValueParamter(e.Size);
				}
			}
			catch
			{
				// Nothing trapping.
			}
		}

		/// <summary>
		/// A numeric size is returned as hex, and any other text is returned unchanged.
		/// </summary>
		private string GetValueParamter(string valParam)
		{
			int n;

			// エスケープシーケンスを解釈できないので暫定の回避策。
			// 本来ならもう少しスマートに判断してやるべきだが・・・。
			if (Int32.TryParse(valParam, out n))
			{
				// Values below 256 use two hex digits, for example 10 becomes 0A. Larger values
				// use at least four, for example 300 becomes 012C.
				if (n < 256)
				{
					return string.Format("{0:X2}", n);
				}

				return string.Format("{0:X4}", n);
			}
			else
			{
				return valParam;
			}
		}

		#region IECTerminal18.ViewModels.CBaseViewModel method

		/// <summary>
		/// Update user settings object of Address;
		/// </summary>
		protected override void UpdateAddress(string address)
		{
			// Each input is kept in the user settings as soon as it changes.
			Properties.Settings.Default.CR2Address = address;
		}

		/// <summary>
		/// Update user settings object of Value;
		/// </summary>
		protected override void UpdateValue(string value)
		{
			Properties.Settings.Default.CR2Value = value;
		}

		/// <summary>
		/// Update user settings object of SendBreakAtEnd;
		/// </summary>
		protected override void UpdateSendBreakAtEnd(bool state)
		{
			Properties.Settings.Default.CR2Break = state;
		}

		#endregion
	}
}

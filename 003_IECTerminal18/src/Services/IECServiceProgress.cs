using System;

namespace IECTerminal18.Services
{
	/// <summary>
	/// 액션으로 구성하고 리포트로 실행
	/// </summary>
	public class IECServiceProgress<T1, IProgress> : System.IProgress<T1>
	{
		private readonly Action<T1, IProgress> _Action;
		/// <summary>
		/// Fixed at construction.
		/// </summary>
		public IProgress SubProgress { get; private set; }
		public IECServiceProgress(Action<T1, IProgress> action, IProgress subProgress)
		{
			_Action = action;
			SubProgress = subProgress;
		}

		/// <summary>
		/// Runs synchronously on the caller's thread, unlike System.Progress, so the action sees
		/// each value in order.
		/// </summary>
		public void Report(T1 value)
		{
			_Action(value, SubProgress);
		}
	}
}

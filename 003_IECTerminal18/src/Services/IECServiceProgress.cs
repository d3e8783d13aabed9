/*
 * Turns a two-argument action into an IProgress sink that passes each reported value to it along
 * with a fixed sub-progress object.
 */
using System;

namespace IECTerminal18.Services
{
	/// <summary>
	/// 액션으로 구성하고 리포트로 실행
	/// </summary>
	public class IECServiceProgress<T, TSubProgress> : System.IProgress<T>
	{
		private readonly Action<T, TSubProgress> _Action;
		public TSubProgress SubProgress { get; private set; }
		public IECServiceProgress(Action<T, TSubProgress> action, TSubProgress subProgress)
		{
			_Action = action;
			SubProgress = subProgress;
		}

		public void Report(T value)
		{
			// Runs on the caller's thread; a null action fails here rather than in the
			// constructor.
			_Action(value, SubProgress);
		}
	}
}

using System;


namespace BELRIRA.Core.FSM
{
	/// <summary>
	/// A state in an FSM.
	/// </summary>
	public class FsmState
	{
		/// <summary>
		/// An action to run when the state is entered.
		/// </summary>
		internal Action Enter = DoNothing;

		/// <summary>
		/// An action to run when the state is exited.
		/// </summary>
		internal Action Exit = DoNothing;

		/// <summary>
		/// An action to run the state is 'updated'.
		/// </summary>
		internal Action Update = DoNothing;

		internal FsmState(Action enter = null, Action exit = null, Action update = null)
		{
			Enter = enter ?? DoNothing;
			Exit = exit ?? DoNothing;
			Update = update ?? DoNothing;
		}

		private static void DoNothing()
		{
		}
	}
}

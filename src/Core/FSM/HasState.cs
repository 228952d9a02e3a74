namespace BELRIRA.Core.FSM
{
	/// <summary>
	/// Holds the current and last FSM state for some entity.
	/// </summary>
	public class HasState
	{
		#region Properties

		/// <summary>
		/// The current state the entity is in.
		/// </summary>
		internal FsmState CurrentState
		{
			get;
			private set;
		}

		/// <summary>
		/// The state that the entity was in before its current one.
		/// </summary>
		internal FsmState LastState
		{
			get;
			private set;
		}

		#endregion

		protected HasState()
		{
		}

		/// <summary>
		/// Exits the current state.
		/// </summary>
		internal void Cleanup()
		{
			CurrentState?.Exit();
		}

		/// <summary>
		/// Perform the current state's action in its Update phase.
		/// </summary>
		internal void Update()
		{
			CurrentState?.Update();
		}

		/// <summary>
		/// Changes the current and last states. If the state is different
		///  than the existing, we fire the exit action for the current
		///  state and the entrance action for the new state.
		/// </summary>
		/// <param name="nextState">The next state the entity should be in.</param>
		internal void ChangeState(FsmState nextState)
		{
			if (CurrentState == nextState)
			{
				return;
			}

			CurrentState?.Exit();

			LastState = CurrentState;

			CurrentState = nextState;

			CurrentState?.Enter();
		}
	}
}

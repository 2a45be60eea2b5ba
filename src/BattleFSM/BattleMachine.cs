/*
 * Battle state machine that gives its battle manager to each state it adds, so added states must
 * derive from BaseState, and reports the current state or its type, 0 when none.
 */
using UnityEngine;

namespace BattleFSM
{
	public class BattleMachine : FSMMachine
	{
		private BattleFSMManager _fsmManager;

		public BattleMachine (BattleFSMManager fsmManager)
		{
			_fsmManager = fsmManager;
		}

		public override void AddState (FSMState state)
		{
			base.AddState (state);
			(state as BaseState).battleManager = _fsmManager;
		}

		public int GetCurrentStateType ()
		{
			return (_currState == null) ? 0 : _currState.GetStateType ();
		}

		public FSMState GetCurrentState ()
		{
			return _currState;
		}

		public override int GetStateType ()
		{
			return 0;
		}
	}
}

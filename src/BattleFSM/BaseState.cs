/*
 * Base for battle states: holds the battle manager and logs each concrete state's name on
 * entering.
 */
using UnityEngine;

namespace BattleFSM
{
	public abstract class BaseState : FSMState
	{
		public BattleFSMManager battleManager;

		protected BaseState ()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			Debug.Log ("Enter " + GetType ().Name);
		}

		public override int CheckTransitions ()
		{
			return base.CheckTransitions ();
		}
	}
}

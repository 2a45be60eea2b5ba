/*
 * Shuffles the board by swapping random pairs of active pieces, tweens every moved piece to its
 * new place at the same moment, and returns to IDLE once all tweens have ended.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

namespace BattleFSM
{
	public class ResetPosState : BaseState
	{
		private bool _resetComplete;

		public ResetPosState() : base()
		{

		}

		public override void Enter ()
		{
			base.Enter ();
			_resetComplete = false;
			Sequence seq = DOTween.Sequence ();
			List<int> keys = new List<int> (battleManager.view.activeElfs.Keys);
			// Each pass pairs the last key with a random earlier key and then drops both. With an
			// odd count one piece stays put: 5 pieces make two swaps.
			while(keys.Count > 1)
			{
				int repIdx = keys.Count > 2 ? Utils.RandomRange(0, keys.Count - 1) : 0;
				ElfView self = battleManager.view.GetActiveElfView (keys [keys.Count - 1]);
				ElfView target = battleManager.view.GetActiveElfView (keys [repIdx]);
				battleManager.view.ExchangeElfs (self.elfKey, target.elfKey);
				seq.Insert (0, self.transform.DOLocalMove (BattleView.GetElfPosition (self.elfKey), 0.35f, false));
				seq.Insert (0, target.transform.DOLocalMove (BattleView.GetElfPosition (target.elfKey), 0.35f, false));
				// Removing the last index first leaves repIdx pointing at the same key.
				keys.RemoveAt (keys.Count - 1);
				keys.RemoveAt (repIdx);
			}
			seq.OnComplete (()=>
				{
					_resetComplete = true;
				});

			// With fewer than two pieces nothing is tweened, so completion is set here rather than
			// left to OnComplete.
			if(seq.Duration (true) == 0)
			{
				_resetComplete = true;
			}
		}

		public override void Update ()
		{
			base.Update ();
		}

		public override void Exit ()
		{
			base.Exit ();
		}

		public override int CheckTransitions ()
		{
			if(_resetComplete)
			{
				return BattleConstants.FSMState.IDLE;
			}
			else
			{
				return GetStateType();
			}
		}

		public override int GetStateType()
		{
			return BattleConstants.FSMState.RESET_POS;
		}
	}
}

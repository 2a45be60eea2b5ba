/*
 * Ends a round. In normal mode it adds a bonus for an emptier board, then it saves, sweeps every
 * piece into a vortex and plays the avatar outcome. Two flags gate the exit: _animComplete is set
 * when the sweep sequence ends and _avatarAnimComplete when an avatar animation ends.
 * CheckTransitions goes to VICTORY or FAILURE only once both are set. When the goal is met, or in
 * a bonus battle, the avatar animation starts in Enter. A normal battle that missed the goal
 * instead gets an offer after the sweep to buy the pass with diamonds, possibly through the store,
 * and the answer picks the pass or game-over animation.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

namespace BattleFSM
{
	public class SettleState : BaseState
	{
		private bool _animComplete, _avatarAnimComplete;
		private int _normalModeElfScore;
		private RoundOverView _vortexView;
		private MoneyPassLevelView _moneyPassView;
		private LackDiamondConfirmationView _lackMoneyView;
		private StoreView _storeView;

		public SettleState():base()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			_animComplete = false;
			if(battleManager.levelInfo.mode == BattleConstants.BattleMode.normal)
			{
				_normalModeElfScore = GetRemainElfScore ();
				// Only normal mode gets the remaining-piece bonus, and it is added before SaveData
				// runs.
				battleManager.score += _normalModeElfScore;
			}
			battleManager.SaveData ();
			PlayRoundOverAnim ();
			// A normal battle that missed the goal starts no avatar animation here;
			// OnSettleComplete opens the pay-to-pass offer instead.
			if (battleManager.achieveGoal) {
				PlayPassRoundAnim (()=>{
					_avatarAnimComplete = true;
				});
			} else if(battleManager.battleType == BattleConstants.BattleType.bonus) {
				PlayGameOverAnim (()=>{
					_avatarAnimComplete = true;
				});
			}
		}

		public override void Update ()
		{
			base.Update ();
		}

		public override void Exit ()
		{
			base.Exit ();
			_normalModeElfScore = 0;
			ElfView elf;
			// The loop runs over a copy of the keys, so removals from activeElfs during disposal
			// cannot break it, and ContainsKey skips keys that are already gone. Scale is reset
			// because the sweep shrank each piece to zero.
			List<int> keys = new List<int> (battleManager.view.activeElfs.Keys);
			for(int i = 0, length = keys.Count; i < length; i++)
			{
				if(!battleManager.view.activeElfs.ContainsKey(keys[i]))
					continue;
				elf = battleManager.view.activeElfs [keys [i]];
				elf.transform.localScale = Vector3.one;
				elf.Dispose ();
				battleManager.view.DisposeElfView (elf);
			}
			keys.Clear ();
			keys = null;
			battleManager.view.SetCurrScore (battleManager.score);
			if(_vortexView != null)
			{
				CloseVortexView ();
			}
		}

		public override int CheckTransitions ()
		{
			if(_animComplete && _avatarAnimComplete)
			{
				// achieveGoal is read at transition time, not the value it had in Enter.
				return battleManager.achieveGoal ? BattleConstants.FSMState.VICTORY : BattleConstants.FSMState.FAILURE;
			}
			else
			{
				return GetStateType();
			}
		}

		public override int GetStateType()
		{
			return BattleConstants.FSMState.SETTLE;
		}

		private void ShowMoneyPassLevelView(int money)
		{
			_moneyPassView = viewManager.ShowView<MoneyPassLevelView>("MoneyPassLevelView");
			_moneyPassView.SetMoney (money);
			_moneyPassView.onClose += OnMoneyPassLevelViewClose;
		}

		private void OnMoneyPassLevelViewClose(bool pass)
		{
			_moneyPassView.onClose -= OnMoneyPassLevelViewClose;
			viewManager.CloseView (_moneyPassView.gameObject);
			_moneyPassView = null;
			if(pass)
			{
				// The price covers the gap up to score1. Paying raises the score to exactly score1
				// and updates the best score, and then the pass animation sets the avatar flag.
				int price = GetMoneyByScoreOffset (battleManager.levelInfo.score1 - battleManager.score);
				// With too few diamonds the store opens instead, and closing it brings this offer
				// back with a price worked out again.
				if(dataService.diamond < price)
				{
					_storeView = viewManager.ShowView<StoreView>("StoreView");
					_storeView.onClose += OnStoreViewClose;
					_storeView.transform.SetAsLastSibling ();
				}
				else
				{
					dataService.diamond -= price;
					battleManager.score = battleManager.levelInfo.score1;
					battleManager.view.SetCurrScore (battleManager.score);
					if(battleManager.score > dataService.bestScore)
					{
						dataService.bestScore = battleManager.score;
					}
					PlayPassRoundAnim (()=>{
						_avatarAnimComplete = true;
					});
					SoundManager.GetInstance().PlayVectoryBgMusic();
				}
			}
			else
			{
				// Declining plays the game-over animation, which sets the avatar flag when it
				// ends.
				PlayGameOverAnim (()=>{
					_avatarAnimComplete = true;
				});
			}
		}

		private void OnLackMoneyConfirmationClose(bool willPurchase)
		{
			_lackMoneyView.onClose -= OnLackMoneyConfirmationClose;
			viewManager.CloseView (_lackMoneyView.gameObject);
			_lackMoneyView = null;
			if(willPurchase)
			{
				_storeView = viewManager.ShowView<StoreView>("StoreView");
				_storeView.onClose += OnStoreViewClose;
				_storeView.transform.SetAsLastSibling ();
			}
			else
			{
				// Refusing to buy goes back to the pass offer at the current price.
				int price = GetMoneyByScoreOffset (battleManager.levelInfo.score1 - battleManager.score);
				ShowMoneyPassLevelView (price);
			}
		}

		private void OnStoreViewClose()
		{
			_storeView.onClose -= OnStoreViewClose;
			viewManager.CloseView (_storeView.gameObject);
			_storeView = null;
			int price = GetMoneyByScoreOffset (battleManager.levelInfo.score1 - battleManager.score);
			ShowMoneyPassLevelView(price);
		}

		/// <summary>
		/// Charges 30 for each started block of 50 missing points. For example, 120 points short
		/// gives ceil(2.4) = 3, so the price is 90; a gap of exactly 0 costs 0.
		/// </summary>
		private int GetMoneyByScoreOffset(int scoreOffset)
		{
			return Mathf.CeilToInt (scoreOffset / 50.0f) * 30;
		}

		private int GetRemainElfScore()
		{
			// The bonus shrinks with the square of the pieces left. 5 pieces give 2000 - 20*25 =
			// 1500, and 10 or more pieces give 0 after the clamp.
			int dim = battleManager.view.activeElfs.Count;
			int score = 2000 - 20 * dim * dim;
			if(score < 0)
			{
				score = 0;
			}
			return score;
		}

		private void PlayRoundOverAnim()
		{
			Dictionary<int, ElfView>.Enumerator enumerator = battleManager.view.activeElfs.GetEnumerator (); 
			Transform elfTr;
			int step = 0;

			Vector3 endPos = new Vector3 (287, 422, 0);
			Sequence seq = DOTween.Sequence ();
			// When this sequence ends, OnSettleComplete sets _animComplete and may open the pass
			// offer.
			seq.OnComplete (OnSettleComplete);
			for(; enumerator.MoveNext();)
			{
				elfTr = enumerator.Current.Value.transform;
				// Each piece starts 0.025 s after the one before and shakes while it waits; the
				// first piece has no wait and so no shake.
				float time = step * 0.025f;
				if(time > 0)
				{
					elfTr.DOShakeRotation (time, 20, 20, 90);
				}
				// Y moves linearly while X eases in and out, so each piece curves toward endPos as
				// it shrinks to nothing over 0.35 s.
				seq.Insert (time, elfTr.DOLocalMoveY(endPos.y, 0.35f, false).SetEase (Ease.Linear));
				seq.Insert (time, elfTr.DOLocalMoveX(endPos.x, 0.35f, false).SetEase (Ease.InOutSine));
				seq.Insert (time, elfTr.DOScale (Vector3.zero, 0.35f).SetEase (Ease.Linear));
				step++;
			}
			// Pads the sequence to at least 3 s so the vortex view stays up that long. For
			// example, 40 pieces finish at 39*0.025 + 0.35 = 1.325 s and get 1.675 s of padding.
			if(seq.Duration (true) < 3)
			{
				seq.AppendInterval (3 - seq.Duration (true));
			}
			_vortexView = viewManager.ShowView<RoundOverView> ("RoundOverView");
			SoundManager.GetInstance ().PlayVortexSound ();
			if(battleManager.levelInfo.mode == BattleConstants.BattleMode.normal)
			{
				// Uses the same formula as GetRemainElfScore, computed again for the display.
				int dim = battleManager.view.activeElfs.Keys.Count;
				int score = 2000 - 20 * dim * dim;
				if(score < 0)
				{
					score = 0;
				}
				_vortexView.Show(dim, score);
			}
		}

		private void CloseVortexView()
		{
			viewManager.CloseView (_vortexView.gameObject);
			_vortexView = null;
		}

		private void OnSettleComplete()
		{
			// Closing the view here leaves _vortexView null, so Exit has nothing left to close.
			CloseVortexView ();
			_animComplete = true;
			if(battleManager.battleType == BattleConstants.BattleType.normal && !battleManager.achieveGoal)
			{
				int price = GetMoneyByScoreOffset (battleManager.levelInfo.score1 - battleManager.score);
				ShowMoneyPassLevelView (price);
			}
		}

		/// <summary>
		/// Failure chain: the magicgirl attacks and then shows failure, while the monster reacts,
		/// looks happy and loses its name and level. The magicgirl is then moved to x = -494 before
		/// callback runs.
		/// </summary>
		private void PlayGameOverAnim(Callback callback)
		{
			battleManager.view.magicgirlAvatar.ActSlightAttack (battleManager.view.magicgirlAvatar.ActFailure);
			battleManager.view.monsterAvatar.ActUnderSlightAttack (()=>{
				battleManager.view.monsterAvatar.ActHappy(()=>{
					battleManager.view.monsterAvatar.SetName(string.Empty);
					battleManager.view.monsterAvatar.SetLevel(-1);
					battleManager.view.magicgirlAvatar.transform.localPosition = new Vector3(-494, battleManager.view.magicgirlAvatar.transform.localPosition.y, battleManager.view.magicgirlAvatar.transform.localPosition.z);
					callback ();
				});
			});
		}

		/// <summary>
		/// Pass chain: callback runs after the monster's disappear animation, once it has been
		/// placed at x = 445. Its HP bar is hidden as soon as the disappear animation starts.
		/// </summary>
		private void PlayPassRoundAnim(Callback callback)
		{
			battleManager.view.magicgirlAvatar.ActSlightAttack (battleManager.view.magicgirlAvatar.ActVictory);
			battleManager.view.monsterAvatar.ActUnderSlightAttack (()=>{
				battleManager.view.monsterAvatar.SetName(string.Empty);
				battleManager.view.monsterAvatar.SetLevel(-1);
				battleManager.view.monsterAvatar.ActDisappear(()=>{
					battleManager.view.monsterAvatar.transform.localPosition = new Vector3(445, battleManager.view.monsterAvatar.transform.localPosition.y, battleManager.view.monsterAvatar.transform.localPosition.z);
					callback ();
				});
				battleManager.view.monsterAvatar.SetHpVisible(false);
			});
		}

		public ViewManager viewManager
		{
			get { return ViewManager.GetInstance (); }
		}

		public DataService dataService
		{
			get { return DataService.GetInstance (); }
		}
	}
}

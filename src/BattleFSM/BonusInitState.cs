/*
 * Runs the setup screen before each bonus battle. On entry, the state counts the battle, refreshes
 * the diamond display, shows the select view and reports the level start. The select view sends
 * back rolled mode/HP pairs, a start signal, or a lack-of-money signal that swaps the view for the
 * store until the store closes. Starting writes the last roll into the level info and sets the
 * completion flag, which CheckTransitions turns into a move to the init state.
 */
using UnityEngine;

namespace BattleFSM
{
	public class BonusInitState : BaseState
	{
		/// <summary>
		/// Set only by the start handler and polled by CheckTransitions.
		/// </summary>
		private bool _selectComplete;
		/// <summary>
		/// Latest mode and HP rolled by the select view; these are not reset on Enter, so starting
		/// without a new roll keeps the values from before.
		/// </summary>
		private int _mode;
		private int _hp;
		private BonusBattleSelectView _bonusSelectView;
		private LackDiamondConfirmationView _lackMoneyView;
		private StoreView _storeView;

		public BonusInitState ()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			_selectComplete = false;
			battleManager.view.UpdateDiamondDashBoard ();
			// Counts this battle in the run; the same count labels the analytics events and sets
			// the money bonus in the victory state.
			dataService.continueBattleCount++;
			ShowBonusSelectView ();
			Umeng.GA.StartLevel ("BonusLevel" + dataService.continueBattleCount);
		}

		public override void Update ()
		{
			base.Update ();
		}

		public override void Exit ()
		{
			base.Exit ();
			// The reroll counter resets as the battle begins, as it also does in the failure state
			// before a retry.
			dataService.bonusContinousRandCount = 0;
		}

		public override int CheckTransitions ()
		{
			// Leaves for the init state once the player has started.
			if (_selectComplete)
				return BattleConstants.FSMState.INIT;
			return GetStateType ();
		}

		public override int GetStateType ()
		{
			return BattleConstants.FSMState.BONUS_INIT;
		}

		private void ShowBonusSelectView ()
		{
			_bonusSelectView = viewManager.ShowView<BonusBattleSelectView> ("BonusBattleSelectView");
			_bonusSelectView.onRand += OnBonusBattleRand;
			_bonusSelectView.onStart += OnBonusBattleSelect;
			_bonusSelectView.onLackMoney += OnLackMoney;
		}

		private void CloseBonusSelectView ()
		{
			_bonusSelectView.onRand -= OnBonusBattleRand;
			_bonusSelectView.onStart -= OnBonusBattleSelect;
			_bonusSelectView.onLackMoney -= OnLackMoney;
			viewManager.CloseView (_bonusSelectView.gameObject);
			_bonusSelectView = null;
		}

		private void OnBonusBattleRand (int mode, int hp)
		{
			// Each roll overwrites the previous one, so only the last roll before start is
			// applied.
			_mode = mode;
			_hp = hp;
		}

		private void OnBonusBattleSelect ()
		{
			// The view is unsubscribed and closed before the level info is written.
			CloseBonusSelectView ();
			battleManager.levelInfo.mode = _mode;
			// The rolled HP becomes the level's score1.
			battleManager.levelInfo.score1 = _hp;
			// The step mode is limited to 30 steps and the timing mode to 60 of time; other modes
			// keep their existing limits.
			if (_mode == BattleConstants.BattleMode.step)
				battleManager.levelInfo.step = BattleConstants.BonusBattle.stepLimit;
			if (_mode == BattleConstants.BattleMode.timing) {
				battleManager.levelInfo.time = BattleConstants.BonusBattle.timeLimit;
			}
			_selectComplete = true;
		}

		private void OnLackMoney ()
		{
			// The view is hidden, not closed, so its subscriptions and state survive while the
			// store is open.
			_bonusSelectView.gameObject.SetActive (false);
			ShowStoreView ();
		}

		private void ShowLackMoneyView ()
		{
			_lackMoneyView = viewManager.ShowView<LackDiamondConfirmationView> ("LackDiamondConfirmationView");
			_lackMoneyView.onClose += OnLackMoneyViewClose;
		}

		private void OnLackMoneyViewClose (bool yes)
		{
			_lackMoneyView.onClose -= OnLackMoneyViewClose;
			viewManager.CloseView (_lackMoneyView.gameObject);
			_lackMoneyView = null;
			if (yes) {
				ShowStoreView ();
			} else {
				// Declining restores the hidden select view.
				_bonusSelectView.gameObject.SetActive (true);
			}
		}

		private void ShowStoreView ()
		{
			_storeView = viewManager.ShowView<StoreView> ("StoreView");
			_storeView.onClose += OnStoreViewClose;
			// The handler is taken from the manager singleton; the removal on close names the same
			// handler so it unsubscribes.
			_storeView.onDataUpdate += BattleFSMManager.GetInstance ().view.UpdateDiamondDashBoard;
		}

		private void OnStoreViewClose ()
		{
			_storeView.onClose -= OnStoreViewClose;
			_storeView.onDataUpdate -= BattleFSMManager.GetInstance ().view.UpdateDiamondDashBoard;
			viewManager.CloseView (_storeView.gameObject);
			_storeView = null;
			// Brings back the select view hidden by OnLackMoney.
			_bonusSelectView.gameObject.SetActive (true);
		}

		public ViewManager viewManager {
			get {
				return ViewManager.GetInstance ();
			}
		}

		public DataService dataService {
			get {
				return DataService.GetInstance ();
			}
		}
	}
}

/*
 * Shows the failure screen after a lost bonus battle and reports the loss to Umeng analytics. The
 * state never transitions on its own. Instead, the screen's close handler either returns to the
 * start view or retries with a new bonus battle. A retry can be charged in diamonds, and if the
 * player cannot pay, the store opens instead. The retry charge depends on a per-day retry counter
 * kept in DataService.
 */
using UnityEngine;

namespace BattleFSM
{
	public class BonusFailureState : BaseState
	{
		private BonusFailureView _failureView;
		private LackDiamondConfirmationView _lackMoneyView;
		private StoreView _storeView;

		public BonusFailureState ()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			_failureView = viewManager.ShowView<BonusFailureView> ("BonusFailureView");
			_failureView.onClose += OnFailureClose;
			Umeng.GA.FailLevel ("BonusLevel" + dataService.continueBattleCount);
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
			// Never leaves by itself; the close handler ends the battle by closing views or by
			// starting another bonus battle.
			return GetStateType ();
		}

		public override int GetStateType ()
		{
			return BattleConstants.FSMState.FAILURE;
		}

		private void OnFailureClose (bool quit)
		{
			if (quit) {
				StartView startView = viewManager.ShowView<StartView> ("StartView");
				startView.ScrollEarth (1, 0f);
			} else {
				// On the first retry of a new day, the daily retry counter resets and today's time
				// is stamped.
				if (!Utils.IsSameDay (dataService.lastBonusBattleTime, Utils.currentTimestamp)) {
					dataService.lastBonusBattleTime = Utils.currentTimestamp;
					dataService.continueBonusBattleCount = 0;
				}
				// Retries while the count is 0, 1 or 2 are free. At 3 or more, a diamond shortfall
				// opens the store and returns early, leaving the failure view open and subscribed
				// so the player can choose again.
				if (dataService.continueBonusBattleCount > 2 && dataService.diamond < BattleConstants.BONUS_BATTLE_DOOR_MONEY) {
					ShowStoreView ();
					return;
				}
				dataService.ClearBonusBattleState ();
				if (dataService.continueBonusBattleCount > 2) {
					dataService.diamond -= BattleConstants.BONUS_BATTLE_DOOR_MONEY;
				}
				dataService.bonusContinousRandCount = 0;
				// Incremented after the charge check, so the fourth retry of a day sees 3 and
				// pays.
				dataService.continueBonusBattleCount++;
				GameManager.GetInstance ().EnterBonusBattle ();
			}
			// Every path except the early store return ends here: the handler is unsubscribed, the
			// failure view closes and the battle view closes.
			_failureView.onClose -= OnFailureClose;
			viewManager.CloseView (_failureView.gameObject);
			_failureView = null;
			dataService.ClearBonusBattleState ();
			viewManager.CloseView (battleManager.gameObject);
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
			}
		}

		private void ShowStoreView ()
		{
			_storeView = viewManager.ShowView<StoreView> ("StoreView");
			_storeView.onClose += OnStoreViewClose;
			// Lets purchases refresh the battle's diamond display; the handler is removed again
			// when the store closes.
			_storeView.onDataUpdate += battleManager.view.UpdateDiamondDashBoard;
		}

		private void OnStoreViewClose ()
		{
			_storeView.onClose -= OnStoreViewClose;
			_storeView.onDataUpdate -= battleManager.view.UpdateDiamondDashBoard;
			viewManager.CloseView (_storeView.gameObject);
			_storeView = null;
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

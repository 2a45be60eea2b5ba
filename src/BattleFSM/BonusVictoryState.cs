/*
 * Rewards a won bonus battle. On entry, the state draws one weighted random prize, adds a money
 * bonus for every five battles in the run, stores both with the bonus items, shows them and
 * reports the finish. Closing the gain view opens the result view. Closing that view ends the
 * battle view and either pays every stored bonus item into the inventory and returns to the start
 * view, or starts another bonus battle. The state never transitions itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BattleFSM
{
	public class BonusVictoryState : BaseState
	{
		private BonusGainView _bonusGainView;
		private BonusBattleResultView _resultView;

		public BonusVictoryState ()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			// The prize is drawn and stored with the bonus items before the view shows it.
			KeyValuePair<int, int> item = DrawBonus ();
			_bonusGainView = viewManager.ShowView<BonusGainView> ("BonusGainView");
			_bonusGainView.SetGainItem (item.Key, item.Value);
			// Integer division, so a count of 4 gives 0, 7 gives 100 and 12 gives 200; the floor
			// changes nothing further.
			int money = Mathf.FloorToInt (dataService.continueBattleCount / 5) * 100;
			if (money > 0) {
				_bonusGainView.SetMoney (money);
				// Kept with the prizes, so it is paid when they are taken home.
				dataService.AddBonusItem (Constants.Item.money, money);
			}
			_bonusGainView.onClose += OnBonusGainViewClose;
			Umeng.GA.FinishLevel ("BonusLevel" + dataService.continueBattleCount);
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
			// Stays here; the result view's close handler ends the battle or starts the next one.
			return GetStateType ();
		}

		public override int GetStateType ()
		{
			return BattleConstants.FSMState.VICTORY;
		}

		private KeyValuePair<int, int> DrawBonus ()
		{
			// Roll on a 10000 scale; each band below maps to one prize.
			int randomValue = Utils.RandomRange (0, 10000);
			int item;
			int value = 1;
			// Bands of 3000, 2000 and 1500 give 10, 30 or 50 money, so money takes 6500 of the
			// 10000; for example, a roll of 4200 gives 30.
			if (randomValue < 6500) {
				if (randomValue < 3000) {
					value = 10;
				} else if (randomValue < 5000) {
					value = 30;
				} else if (randomValue < 6500) {
					value = 50;
				}
				item = Constants.Item.money;
			} else if (randomValue < 7500) {
				item = Constants.Item.bottle;
			} else if (randomValue < 8300) {
				item = Constants.Item.fresher;
			} else if (randomValue < 8950) {
				item = Constants.Item.bomb;
			} else if (randomValue < 9450) {
				item = Constants.Item.starsStick;
			} else if (randomValue < 9800) {
				item = Constants.Item.loveStick;
			} else if (randomValue < 9950) {
				item = Constants.Item.angelStick;
			} else {
				item = Constants.Item.kingStick;
			}
			dataService.AddBonusItem (item, value);
			return new KeyValuePair<int, int> (item, value);
		}

		private void OnBonusGainViewClose ()
		{
			_bonusGainView.onClose -= OnBonusGainViewClose;
			viewManager.CloseView (_bonusGainView.gameObject);
			_bonusGainView = null;
			// The result view opens only after the gain view has closed.
			_resultView = viewManager.ShowView<BonusBattleResultView> ("BonusBattleResultView");
			_resultView.onClose += OnBonusResultViewClose;
		}

		private void OnBonusResultViewClose (bool quit)
		{
			_resultView.onClose -= OnBonusResultViewClose;
			viewManager.CloseView (_resultView.gameObject);
			_resultView = null;
			// The battle view closes on both choices.
			viewManager.CloseView (battleManager.gameObject);
			if (quit) {
				StartView startView = viewManager.ShowView<StartView> ("StartView");
				startView.ScrollEarth (1, 0f);
				// Quitting moves each stored bonus item into the inventory; money goes straight
				// into diamonds instead of through AddItem.
				dataService.AddItem (Constants.Item.bomb, dataService.GetBonusItemNum (Constants.Item.bomb));
				dataService.AddItem (Constants.Item.bottle, dataService.GetBonusItemNum (Constants.Item.bottle));
				dataService.AddItem (Constants.Item.fresher, dataService.GetBonusItemNum (Constants.Item.fresher));
				dataService.diamond += dataService.GetBonusItemNum (Constants.Item.money);
				dataService.AddItem (Constants.Item.starsStick, dataService.GetBonusItemNum (Constants.Item.starsStick));
				dataService.AddItem (Constants.Item.loveStick, dataService.GetBonusItemNum (Constants.Item.loveStick));
				dataService.AddItem (Constants.Item.angelStick, dataService.GetBonusItemNum (Constants.Item.angelStick));
				dataService.AddItem (Constants.Item.kingStick, dataService.GetBonusItemNum (Constants.Item.kingStick));
				// Cleared only after the payout, since the counts above are read from it.
				dataService.ClearBonusBattleState ();

			} else {
				// Continuing neither pays out nor clears the stored prizes here.
				GameManager.GetInstance ().EnterBonusBattle ();
			}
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

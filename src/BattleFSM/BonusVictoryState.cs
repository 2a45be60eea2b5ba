using System.Collections.Generic;
using UnityEngine;

namespace BattleFSM
{
	/// <summary>
	/// Shown after a bonus win: draws one prize, then offers quit or another bonus battle.
	/// </summary>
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
			KeyValuePair<int, int> item = DrawBonus ();
			_bonusGainView = viewManager.ShowView<BonusGainView> ("BonusGainView");
			_bonusGainView.SetGainItem (item.Key, item.Value);
			// Integer division: every fifth consecutive battle adds 100, e.g. count 12 gives 2 *
			// 100 = 200, count 4 gives 0.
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
			return GetStateType ();
		}

		public override int GetStateType ()
		{
			return BattleConstants.FSMState.VICTORY;
		}

		/// <summary>
		/// Draws from 0..9999: item 4 at 65% (value 10, 30 or 50), item 3 10%, item 2 8%, item 1
		/// 6.5%, item 5 5%, item 6 3.5%, item 7 1.5%, item 8 0.5%.
		/// </summary>
		private KeyValuePair<int, int> DrawBonus ()
		{
			int randomValue = Utils.RandomRange (0, 10000);
			int item;
			// Every item except 4 is granted as one unit.
			int value = 1;
			if (randomValue < 6500) {
				if (randomValue < 3000) {
					value = 10;
				} else if (randomValue < 5000) {
					value = 30;
				} else if (randomValue < 6500) {
					value = 50;
				}
				item = 4;
			} else if (randomValue < 7500) {
				item = 3;
			} else if (randomValue < 8300) {
				item = 2;
			} else if (randomValue < 8950) {
				item = 1;
			} else if (randomValue < 9450) {
				item = 5;
			} else if (randomValue < 9800) {
				item = 6;
			} else if (randomValue < 9950) {
				item = 7;
			} else {
				item = 8;
			}
			dataService.AddBonusItem (item, value);
			return new KeyValuePair<int, int> (item, value);
		}

		private void OnBonusGainViewClose ()
		{
			_bonusGainView.onClose -= OnBonusGainViewClose;
			viewManager.CloseView (_bonusGainView.gameObject);
			_bonusGainView = null;
			_resultView = viewManager.ShowView<BonusBattleResultView> ("BonusBattleResultView");
			_resultView.onClose += OnBonusResultViewClose;
		}

		private void OnBonusResultViewClose (bool quit)
		{
			_resultView.onClose -= OnBonusResultViewClose;
			viewManager.CloseView (_resultView.gameObject);
			_resultView = null;
			viewManager.CloseView (battleManager.gameObject);
			if (quit) {
				StartView startView = viewManager.ShowView<StartView> ("StartView");
				startView.ScrollEarth (1, 0f);
				// Only on quit are the collected bonus items moved into the normal inventory
				// before the bonus state is cleared.
				dataService.AddItem (1, dataService.GetBonusItemNum (1));
				dataService.AddItem (3, dataService.GetBonusItemNum (3));
				dataService.AddItem (2, dataService.GetBonusItemNum (2));
				dataService.diamond += dataService.GetBonusItemNum (Constants.Item.money);
				dataService.AddItem (5, dataService.GetBonusItemNum (5));
				dataService.AddItem (6, dataService.GetBonusItemNum (6));
				dataService.AddItem (7, dataService.GetBonusItemNum (7));
				dataService.AddItem (8, dataService.GetBonusItemNum (8));
				dataService.ClearBonusBattleState ();

			} else {
				GameManager.GetInstance ().EnterBonueBattle ();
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

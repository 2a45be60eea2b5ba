/*
 * Runs the aiming step between picking an item and using it, as one state of the battle state
 * machine. Enter reads battleManager.usableItem. The fresher submits at once, while the bomb and
 * bottle open the tip view, preselect a random piece and listen for piece clicks. Clicks and the
 * view's callbacks write battleManager.usableItemTarget, and for the bottle they also preview the
 * new colour on the picked piece. Closing the view by confirm, cancel or Escape sets _state, which
 * CheckTransitions turns into USE_ITEM or IDLE. Exit drops the click handler and lowers the picked
 * piece again.
 */
using UnityEngine;
using Spine;
using System;
using System.Collections.Generic;

namespace BattleFSM
{
	/// <summary>
	/// State that lets the player aim a picked item before it is used; the fresher needs no target
	/// and goes straight to submit.
	/// </summary>
	public class PrepareItemState : BaseState
	{
		/// <summary>
		/// Values for _state: WAIT keeps this state, CANCEL leads to IDLE and SUBMIT leads to
		/// USE_ITEM.
		/// </summary>
		public const int STATE_WAIT = 1;
		public const int STATE_CANCEL = 2;
		public const int STATE_SUBMIT = 3;
		private ItemUsingTipView _itemUsingView;
		private int _state;
		/// <summary>
		/// The piece currently aimed at. _selectElfOrigType holds its type from before any bottle
		/// preview, so the type can be put back.
		/// </summary>
		private ElfView _selectedElf;
		private int _selectElfOrigType;

		public PrepareItemState():base()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			this._state = STATE_WAIT;
			// Items not listed here leave _state at WAIT, with no view and no click handler.
			switch(battleManager.usableItem)
			{
			case Constants.Item.bomb:
				ShowItemUsingBoard();
				battleManager.onElfClicked += OnElfClicked;
				break;
			case Constants.Item.fresher:
				_state = STATE_SUBMIT;
				break;
			case Constants.Item.bottle:
				ShowItemUsingBoard();
				battleManager.onElfClicked += OnElfClicked;
				break;
			}
		}

		public override void Update ()
		{
			base.Update ();

			// Escape counts as cancel, the same as closing the view with false.
			if(Input.GetKey(KeyCode.Escape))
			{
				OnItemUsingViewClose(false);
			}
		}

		public override void Exit ()
		{
			base.Exit ();
			// Removing the handler does no harm for the fresher, which never added it.
			battleManager.onElfClicked -= OnElfClicked;
			if(_selectedElf != null)
			{
				// Undoes the raise to order 2 made by OnElfClicked.
				_selectedElf.SetFacadeOrder(-2);
			}
			_selectedElf = null;
			_state = STATE_WAIT;
		}

		public override int CheckTransitions ()
		{
			// Until the view closes, returning this state's own type keeps the machine here.
			if(_state == STATE_SUBMIT)
			{
				return BattleConstants.FSMState.USE_ITEM;
			}
			else if(_state == STATE_CANCEL)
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
			return BattleConstants.FSMState.PREPARE_ITEM;
		}

		private void ShowItemUsingBoard()
		{
			GameObject go = viewManager.ShowView("ItemUsingTipView");
			_itemUsingView = go.GetComponent<ItemUsingTipView>();
			_itemUsingView.onClose += OnItemUsingViewClose;
			_itemUsingView.Show (battleManager.usableItem);
			switch (battleManager.usableItem) 
			{
			case Constants.Item.bomb:
			case Constants.Item.bottle:
			{
				// Takes a random index and walks the dictionary to that entry, then aims at it
				// through OnElfClicked, so the view opens with a target. With no active pieces the
				// loop does nothing.
				int idx = Utils.RandomRange (0, battleManager.view.activeElfs.Count);
				Dictionary<int, ElfView>.Enumerator enumerator = battleManager.view.activeElfs.GetEnumerator ();
				int step = 0;
				while (enumerator.MoveNext ()) {
					if (idx == step++) {
						OnElfClicked (enumerator.Current.Value);
						break;
					}
				}
				break;
			}
			}
			// Only the bottle offers colour choices, so only the bottle listens for onElfSelect.
			if(battleManager.usableItem == Constants.Item.bottle)
			{
				_itemUsingView.onElfSelect += OnElfColorSelect;
			}
		}

		private void OnItemUsingViewClose(bool state)
		{
			// Confirm is ignored and the view stays open until a target is set. The bomb needs a
			// key of 0 or more, and the bottle needs a type above 0.
			if(state)
			{
				switch(battleManager.usableItem)
				{
				case Constants.Item.bomb:
					if(battleManager.usableItemTarget < 0)
						return;
					break;
				case Constants.Item.bottle:
					if(battleManager.usableItemTarget <= 0)
						return;
					break;
				}
				_state = STATE_SUBMIT;
			}
			else
			{
				// Cancel clears the item and the target so later states see no pending item, then
				// refreshes the item panel and the diamond board.
				switch(battleManager.usableItem)
				{
				case Constants.Item.bomb:
					battleManager.usableItem = Constants.Item.none;
					battleManager.usableItemTarget = -1;
					break;
				case Constants.Item.bottle:
					battleManager.usableItem = Constants.Item.none;
					battleManager.usableItemTarget = -1;
					// Cancel puts back the type the bottle preview changed, so the piece shows its
					// colour from before aiming; with no piece picked there is nothing to put back.
					if(_selectedElf != null)
					{
						_selectedElf.elfType = _selectElfOrigType;
						_selectedElf.Idle();
					}
					break;
				}
				battleManager.view.UpdateItemPanelInfo();
				battleManager.view.UpdateDiamondDashBoard();
				this._state = STATE_CANCEL;
			}

			// Reached only when the bottle was confirmed, because cancel has already set
			// usableItem to none.
			if(battleManager.usableItem == Constants.Item.bottle)
			{
				_itemUsingView.onElfSelect -= OnElfColorSelect;
			}
			// Both confirm and cancel reach here, so the view is unhooked and closed and the
			// pointer hidden either way.
			_itemUsingView.onClose -= OnItemUsingViewClose;
			viewManager.CloseView(_itemUsingView.gameObject);
			_itemUsingView = null;
			battleManager.view.pointerAnim.Close ();
		}

		private void OnElfClicked(ElfView elf)
		{
			// Pieces that cannot combine are not valid targets, so clicking them changes nothing.
			if(elf.combinable == false)
				return;

			// Only the aimed piece is raised to order 2; the previous one goes back to -2.
			if(_selectedElf != null)
			{
				_selectedElf.SetFacadeOrder(-2);
			}
			elf.SetFacadeOrder(2);
			if(battleManager.usableItem == Constants.Item.bottle)
			{
				// The original type is stored only on the first pick or when a different piece is
				// picked. Re-clicking the same piece keeps the stored type, because its elfType
				// may already show a previewed colour. Switching pieces restores the old piece
				// first: pick A, preview a colour on it, then pick B, and A returns to its stored
				// type.
				if(_selectedElf == null)
				{
					_selectedElf = elf;
					_selectElfOrigType = elf.elfType;
				}
				if(elf.elfKey != _selectedElf.elfKey)
				{
					_selectedElf.elfType = _selectElfOrigType;
					_selectedElf.Idle();
					_selectedElf = elf;
					_selectElfOrigType = elf.elfType;
				}
				battleManager.view.pointerAnim.Show (elf.transform.localPosition, Constants.Item.bottle);
				// The colour list is built from the original type, not from the previewed one.
				_itemUsingView.ShowSelectableElfColor (_selectElfOrigType);
			}
			else if(battleManager.usableItem == Constants.Item.bomb)
			{
				_selectedElf = elf;
				// For the bomb, the target is the piece's board key.
				battleManager.usableItemTarget = elf.elfKey;
				battleManager.view.pointerAnim.Show (elf.transform.localPosition, Constants.Item.bomb);
			}
		}

		/// <summary>
		/// Picks a type from a fixed cycle after usableItemTarget, or the next one if the piece
		/// already has it; the default case starts from BLUE and GREEN. For example, target RED and
		/// a YELLOW piece give x = YELLOW and y = BLUE, so the result is BLUE.
		/// </summary>
		private void ShowNextTargetElfType()
		{
			int x = -1, y = -1;
			switch(battleManager.usableItemTarget)
			{
			case BattleConstants.ElfType.BLUE: x = BattleConstants.ElfType.GREEN; y = BattleConstants.ElfType.PURPLE; break;
			case BattleConstants.ElfType.GREEN: x = BattleConstants.ElfType.PURPLE; y = BattleConstants.ElfType.RED; break;
			case BattleConstants.ElfType.PURPLE: x = BattleConstants.ElfType.RED; y = BattleConstants.ElfType.YELLOW; break;
			case BattleConstants.ElfType.RED: x = BattleConstants.ElfType.YELLOW; y = BattleConstants.ElfType.BLUE; break;
			case BattleConstants.ElfType.YELLOW: x = BattleConstants.ElfType.BLUE; y = BattleConstants.ElfType.GREEN; break;
			default: x = BattleConstants.ElfType.BLUE; y = BattleConstants.ElfType.GREEN; break;
			}
			battleManager.usableItemTarget = _selectedElf.elfType == x ? y : x;
			_selectedElf.elfType = battleManager.usableItemTarget;
			_selectedElf.Idle ();
		}

		private void OnElfColorSelect(int targetElfType)
		{
			// A colour needs a picked piece; the preselect may have found none.
			if(_selectedElf == null)
				return;

			// Shows the chosen type on the piece at once; cancel puts the stored type back.
			battleManager.usableItemTarget = targetElfType;
			_selectedElf.elfType = battleManager.usableItemTarget;
			_selectedElf.Idle ();
		}

		public ViewManager viewManager
		{
			get { return ViewManager.GetInstance (); }
		}
	}
}

/*
 * Applies the item chosen in the preparing state and picks the next state from it. Enter hands
 * battleManager.usableItem to one handler. Handlers for clearing items fill
 * battleManager.comboElfViews with the pieces to clear, add score for their count and start any
 * effect. Every called handler sets _complete at once, without waiting for effects.
 * CheckTransitions sends clearing items to CLEAN, the fresher to RESET_POS and the bottle to IDLE,
 * and Exit then clears the item and the target. Bonus effects and the magic-stick animation tidy
 * themselves up through Spine Complete events, which may fire after the state has moved on.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;

namespace BattleFSM
{
	public class UseItemState : BaseState
	{
		private bool _complete;
		/// <summary>
		/// Shift added to every bonus effect position, relative to the piece or target position.
		/// </summary>
		private Vector3 elfPosOffset = new Vector3(30, 30, 0);

		public UseItemState():base()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			this._complete = false;
			// Items not listed leave _complete false, which keeps CheckTransitions returning
			// USE_ITEM.
			switch(battleManager.usableItem)
			{
			case Constants.Item.bomb:
				HandleItemBomb();
				break;
			case Constants.Item.fresher:
				HandleItemReset();
				break;
			case Constants.Item.bottle:
				HandleItemBottle();
				break;
				
			//magic
			case Constants.Item.oneStarMagic:
				HandleItemOneStarMagic ();
				break;
			case Constants.Item.vortexMagic:
				HandleItemVortexMagic ();
				break;
			case Constants.Item.crossMagic:
				HandleItemCrossMagic ();
				break;
			}
			// Refreshes the item panel after the handler, which may have used up an item.
			battleManager.view.UpdateItemPanelInfo ();
		}

		public override void Update ()
		{
			base.Update ();
		}

		public override void Exit ()
		{
			base.Exit ();
			battleManager.usableItem = Constants.Item.none;
			battleManager.usableItemTarget = -1;
		}

		public override int CheckTransitions ()
		{
			if(this._complete)
			{
				// Reads usableItem before Exit sets it to none, which picks where to go next.
				switch(battleManager.usableItem)
				{
				case Constants.Item.bomb :
				case Constants.Item.oneStarMagic :
				case Constants.Item.vortexMagic :
				case Constants.Item.crossMagic :
					return BattleConstants.FSMState.CLEAN;
				case Constants.Item.fresher :
					return BattleConstants.FSMState.RESET_POS;
				case Constants.Item.bottle :
					return BattleConstants.FSMState.IDLE;
				default:
					return BattleConstants.FSMState.IDLE;
				}
			}
			return GetStateType();
		}

		public override int GetStateType()
		{
			return BattleConstants.FSMState.USE_ITEM;
		}

		private void HandleItemBomb()
		{
			// Only normal battles take a bomb from stock. Bonus battles skip ConsumeItem and play
			// an effect instead.
			if(this.battleManager.battleType == BattleConstants.BattleType.normal)
			{
				DataService.GetInstance().ConsumeItem(Constants.Item.bomb, 1);
			}
			// The nine offsets cover the 3x3 block centred on the target, with the target itself
			// as {0, 0}.
			List<int[]> offsets = new List<int[]> () {
				new int[]{-1, 1}, new int[]{0, 1}, new int[]{1, 1},
				new int[]{-1, 0}, new int[]{0, 0}, new int[]{1, 0},
				new int[]{-1, -1}, new int[]{0, -1}, new int[]{1, -1}
			};
			AddAssignCleanElfsByPosOffsets (battleManager.usableItemTarget, offsets);
			int count = battleManager.comboElfViews.Count;
			// Score counts only the pieces actually collected, so a blast near the edge or on
			// combination-blocked pieces scores less.
			this.battleManager.score += BattleFSMManager.GetScoreByElfNum (count);
			if(battleManager.battleType == BattleConstants.BattleType.bonus)
			{
				PlayBonusBombEffect(BattleView.GetElfPosition (battleManager.usableItemTarget));
			}
			this._complete = true;
		}

		private void HandleItemReset()
		{
			// Unlike the bomb, the fresher and the bottle call ConsumeItem in every battle type.
			DataService.GetInstance().ConsumeItem(Constants.Item.fresher, 1);
			this.battleManager.view.itemMagicStickAnim.gameObject.SetActive (true);
			this.battleManager.view.itemMagicStickAnim.Reset ();
			this.battleManager.view.itemMagicStickAnim.state.Complete += OnMagicStickComplete;
			// Completes without waiting for the stick animation; OnMagicStickComplete hides it
			// later.
			this._complete = true;
		}

		private void OnMagicStickComplete(Spine.AnimationState state, int trackIndex, int loopCount)
		{
			// Unsubscribes first so the handler runs only once per use.
			this.battleManager.view.itemMagicStickAnim.state.Complete -= OnMagicStickComplete;
			this.battleManager.view.itemMagicStickAnim.gameObject.SetActive (false);
		}

		private void HandleItemBottle()
		{
			DataService.GetInstance().ConsumeItem(Constants.Item.bottle, 1);
			// The bottle's colour was already written to the piece while aiming, so only the stock
			// is reduced here.
			this._complete = true;
		}


		private void HandleItemOneStarMagic()
		{
			// Picks one type at random from the listed values, then collects every active piece of
			// that type plus the target piece.
			AddAssignOneStarCleanElfs (battleManager.usableItemTarget, 
				Utils.RandomEnum<int> ( new int[] {1, 3, 2, 4, 5}));
			int count = battleManager.comboElfViews.Count;
			this.battleManager.score += BattleFSMManager.GetScoreByElfNum (count);
			PlayBonusOneStarEffect();
			this._complete = true;
		}

		private void HandleItemVortexMagic()
		{
			// Twenty-five offsets cover the 5x5 block centred on the target.
			List<int[]> offsets = new List<int[]> () {
				new int[]{-2, 2}, new int[]{-1, 2}, new int[]{0, 2}, new int[]{1, 2}, new int[]{2, 2},
				new int[]{-2, 1}, new int[]{-1, 1}, new int[]{0, 1}, new int[]{1, 1}, new int[]{2, 1},
				new int[]{-2, 0}, new int[]{-1, 0}, new int[]{0, 0}, new int[]{1, 0}, new int[]{2, 0},
				new int[]{-2, -1}, new int[]{-1, -1}, new int[]{0, -1}, new int[]{1, -1}, new int[]{2, -1},
				new int[]{-2, -2}, new int[]{-1, -2}, new int[]{0, -2}, new int[]{1, -2}, new int[]{2, -2}
			};
			AddAssignCleanElfsByPosOffsets (battleManager.usableItemTarget, offsets);
			int count = battleManager.comboElfViews.Count;
			this.battleManager.score += BattleFSMManager.GetScoreByElfNum (count);
			if(battleManager.battleType == BattleConstants.BattleType.bonus)
			{
				PlayBonusBombEffect(BattleView.GetElfPosition (battleManager.usableItemTarget));
			}
			this._complete = true;
		}

		private void HandleItemUltimateMagic()
		{
			// Collects a band three columns wide through the target's column and a band three rows
			// high through its row.
			AddAssignUltimateCleanElfs (battleManager.usableItemTarget);
			int count = battleManager.comboElfViews.Count;
			this.battleManager.score += BattleFSMManager.GetScoreByElfNum (count);
			this._complete = true;
		}

		public void HandleItemCrossMagic()
		{
			// Collects the target's whole column and its whole row.
			AddAssignCrossCleanElfs (battleManager.usableItemTarget);
			int count = battleManager.comboElfViews.Count;
			this.battleManager.score += BattleFSMManager.GetScoreByElfNum (count);

			PlayBonusCrossEffect(BattleView.GetElfPosition (battleManager.usableItemTarget));
			this._complete = true;
		}

		private void AddAssignCleanElfsByPosOffsets(int focusKey, List<int[]> offsets)
		{
			// The board key packs column and row as col*10000+row. For example, key 30005 is column
			// 3, row 5.
			int col = focusKey / BattleConstants.ELF_XY_DIV_NUM;
			int row = focusKey % BattleConstants.ELF_XY_DIV_NUM;
			// Starts from an empty combo list. Each offset is added to the target's cell: for the
			// target at column 3, row 5, the offset {-1, 1} looks up column 2, row 6. Cells with
			// no active piece give null and are skipped. A piece is kept only if it is combinable,
			// except the target, which is kept whenever it is present.
			battleManager.comboElfViews.Clear ();
			ElfView elfView;
			for(int i = 0, length = offsets.Count; i < length; i++)
			{
				elfView = battleManager.view.GetActiveElfView (BattleView.GetElfKey (col + offsets[i][0], row + offsets[i][1]));
				if(elfView != null)
				{
					if(elfView.combinable || elfView.elfKey == focusKey)
					{
						battleManager.comboElfViews.Add (elfView);
					}
				}
			}
		}

		private void AddAssignOneStarCleanElfs(int focusKey, int elfType)
		{
			// Walks every active piece and adds those of elfType, together with the target even
			// when its type differs.
			Dictionary<int, ElfView>.Enumerator enumerator = battleManager.view.activeElfs.GetEnumerator ();
			while(enumerator.MoveNext())
			{
				if(enumerator.Current.Value.elfType != elfType && enumerator.Current.Value.elfKey != focusKey)
				{
					continue;
				}
				battleManager.comboElfViews.Add (enumerator.Current.Value);
			}
		}

		private void AddAssignUltimateCleanElfs(int focusKey)
		{
			int col = focusKey / BattleConstants.ELF_XY_DIV_NUM;
			int row = focusKey % BattleConstants.ELF_XY_DIV_NUM;
			battleManager.comboElfViews.Clear ();
			ElfView elfView;
			// First band: every row, across columns col-1 to col+1.
			for(int i = 0; i < BattleConstants.CellGrid.CAPACITY_HEIGHT; i++)
			{
				for(int j = -1; j < 2; j++)
				{
					elfView = battleManager.view.GetActiveElfView (BattleView.GetElfKey (col + j, i));
					if(elfView != null)
					{
						if(elfView.combinable || elfView.elfKey == focusKey)
						{
							battleManager.comboElfViews.Add (elfView);
						}
					}
				}
			}

			// Second band: every column, across rows row-1 to row+1.
			for(int i = 0; i < BattleConstants.CellGrid.CAPACITY_WIDTH; i++)
			{
				for(int j = -1; j < 2; j++)
				{
					elfView = battleManager.view.GetActiveElfView (BattleView.GetElfKey ( i, row + j));
					if(elfView != null)
					{
						if(elfView.combinable || elfView.elfKey == focusKey)
						{
							battleManager.comboElfViews.Add (elfView);
						}
					}
				}
			}
		}

		private void AddAssignCrossCleanElfs(int focusKey)
		{
			int col = focusKey / BattleConstants.ELF_XY_DIV_NUM;
			int row = focusKey % BattleConstants.ELF_XY_DIV_NUM;
			battleManager.comboElfViews.Clear ();
			ElfView elfView;
			// The column pass covers every row of the target's column, including the target's own
			// cell.
			for(int i = 0; i < BattleConstants.CellGrid.CAPACITY_HEIGHT; i++)
			{
				elfView = battleManager.view.GetActiveElfView (BattleView.GetElfKey (col, i));
				if(elfView != null)
				{
					if(elfView.combinable || elfView.elfKey == focusKey)
					{
						battleManager.comboElfViews.Add (elfView);
					}
				}
			}

			for(int i = 0; i < BattleConstants.CellGrid.CAPACITY_WIDTH; i++)
			{
				// The focused piece was already added with its column.
				if (i == col) continue;
				elfView = battleManager.view.GetActiveElfView (BattleView.GetElfKey (i, row));
				if(elfView != null)
				{
					if(elfView.combinable || elfView.elfKey == focusKey)
					{
						battleManager.comboElfViews.Add (elfView);
					}
				}
			}
		}

		private void PlayBonusBombEffect(Vector3 pos)
		{
			// One blast effect at the target cell, handed back to the view when its animation
			// completes.
			SkeletonAnimation itemEffect;
			itemEffect = battleManager.view.GetBonusItemEffect ();
			itemEffect.AnimationName = "TX_lv";
			itemEffect.Reset ();
			itemEffect.gameObject.SetActive (true);
			itemEffect.transform.localPosition = pos + elfPosOffset;
			AddBonusItemEffectCompleteDispose (itemEffect);
		}

		private void PlayBonusOneStarEffect()
		{
			SkeletonAnimation itemEffect;
			// One ring effect for each collected piece, placed on that piece.
			for(int i = 0, length = battleManager.comboElfViews.Count; i < length; i++)
			{
				itemEffect = battleManager.view.GetBonusItemEffect ();
				itemEffect.transform.localPosition = battleManager.comboElfViews [i].transform.localPosition + elfPosOffset;
				itemEffect.gameObject.SetActive (true);
				itemEffect.AnimationName = "TX_quan";
				itemEffect.Reset ();
				AddBonusItemEffectCompleteDispose (itemEffect);
			}
		}

		private void PlayBonusCrossEffect(Vector3 pos)
		{
			SkeletonAnimation itemEffect;

			// Two beams share one spot. The first is scaled five times taller than wide, and the
			// second five times wider than tall.
			itemEffect = battleManager.view.GetBonusItemEffect ();
			itemEffect.transform.localPosition = pos + elfPosOffset;
			itemEffect.gameObject.SetActive (true);
			itemEffect.AnimationName = "xxs";
			itemEffect.transform.localScale = new Vector3 (100, 500, 100);
			itemEffect.Reset ();
			AddBonusItemEffectCompleteDispose (itemEffect);

			itemEffect = battleManager.view.GetBonusItemEffect ();
			itemEffect.transform.localPosition = pos + elfPosOffset;
			itemEffect.gameObject.SetActive (true);
			itemEffect.AnimationName = "xxs2";
			itemEffect.transform.localScale = new Vector3 (500, 100, 100);
			itemEffect.Reset ();
			AddBonusItemEffectCompleteDispose (itemEffect);
		}

		private void AddBonusItemEffectCompleteDispose(SkeletonAnimation anim)
		{
			// The lambda captures anim, so each effect disposes only itself when its own animation
			// completes.
			anim.state.Complete += ((Spine.AnimationState state, int trackIndex, int loopCount) => {
				battleManager.view.DisposeBonusItemEffect (anim);
			});
		}
	}
}

/*
 * Refills the empty grid cells after a move. It spawns a random elf for each gap and tweens it
 * down to its cell, with all tweens held in one DOTween sequence. When the sequence completes, a
 * flag is set, and CheckTransitions sees it and moves to IDLE. Exit kills the sequence so no
 * tweens outlive the state.
 */
using UnityEngine;
using DG.Tweening;

namespace BattleFSM {
    public class FillState : BaseState {
        /// <summary>
        /// Set only by the sequence's completion callback, and reset on every Enter so a previous
        /// fill cannot trigger an early transition.
        /// </summary>
        private bool _enterComplete;
        private Sequence _seq;
        public FillState() {}

        public override void Enter() {
            base.Enter();
            _enterComplete = false;
            FillEmptyCell();
        }

        public override void Update() {
            base.Update();
        }

        public override void Exit() {
            base.Exit();
            _seq.Kill();
            _seq = null;
        }

        public override int CheckTransitions() {
            if(_enterComplete) {
                return BattleConstants.FSMState.IDLE;
            }
            return GetStateType();
        }

        public override int GetStateType() {
            return BattleConstants.FSMState.FILL;
        }

        private void FillEmptyCell() {
            // The completion callback is attached before any tweens are inserted into the
            // sequence.
            _seq = DOTween.Sequence();
            _seq.OnComplete(OnFillComplete);

            ElfView elfView;
            int emptyCount = 0;
            // Walks each column by its group index and each row from index 0 upward. The cell key
            // is looked up at every position.
            for(int groupIndex = 0; groupIndex < BattleConstants.CellGrid.CAPACITY_WIDTH; groupIndex ++) {
                for(int elfIndex = 0; elfIndex < BattleConstants.CellGrid.CAPACITY_HEIGHT; elfIndex++) {
                    elfView = battleManager.view.GetActiveElfView(BattleView.GetElfKey(groupIndex, elfIndex));

                    // emptyCount counts the consecutive empty cells in the current run of the
                    // column. It restarts at the top of each column and after any occupied cell.
                    if(elfIndex == 0) {
                        emptyCount = 0;
                    }

                    if(elfView != null) {
                        emptyCount = 0;
                    }
                    else {
                        emptyCount++;
                        // The new elf is created with row index 10 + elfIndex, not at its target
                        // row. The tween then brings it to the target cell's y position.
                        elfView = battleManager.view.RandomElf(groupIndex, 10 + elfIndex);
                        // Each gap in a run starts one ELF_FALL_SPEED later than the one before,
                        // and its fall lasts (elfIndex + emptyCount) * 0.5 * ELF_FALL_SPEED.
                        // Example, with rows 0 and 1 empty: row 0 starts at 0 and lasts 0.5 units,
                        // and row 1 starts at 1 unit and lasts 1.5 units.
                        _seq.Insert((emptyCount - 1) * BattleConstants.ELF_FALL_SPEED, elfView.transform.DOLocalMoveY(BattleView.GetElfPosition(groupIndex, elfIndex).y, (elfIndex + emptyCount) * 0.5f * BattleConstants.ELF_FALL_SPEED));
                        // The elf is re-keyed to its target cell straight away, so lookups later
                        // in this loop and in other states find it there while it is still
                        // falling.
                        battleManager.view.ChangeActiveElfKey(elfView, BattleView.GetElfKey(groupIndex, elfIndex));
                    }
                }
            }
        }

        private void OnFillComplete() {
            _enterComplete = true;
        }

    }
}

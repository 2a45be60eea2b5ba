/*
 * Resolves one tap. Enter takes the clicked elf from battleManager, clears the shared combo list
 * and flood-fills outward from that elf through neighbours of the same type. It copies the
 * resulting group into battleManager.comboElfViews. A group of two or more adds
 * GetScoreByElfNum(count) to the score, counts a step, makes every elf look at the tapped one and,
 * in bonus battles, records the tapped elf's key when it is combinable. _checkComboNum carries the
 * group size to CheckTransitions, and Exit puts it back to -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BattleFSM
{
    /// <summary>
    /// Runs after an elf is tapped. It collects the connected group of elves of the tapped type,
    /// scores it, and reports the clean state when the group has two or more elves, otherwise
    /// idle.
    /// </summary>
    public class MatchState : BaseState
    {
        /// <summary>
        /// -1 means no match has run yet. After Enter it holds the group size, which is at least 1
        /// because the tapped elf is always included.
        /// </summary>
        private int _checkComboNum;
        private ElfView _focusElfView;
        /// <summary>
        /// The group being built, keyed by elf key, so membership checks are lookups and no elf is
        /// added twice.
        /// </summary>
        private Dictionary<int, ElfView> _comboElfViews = new Dictionary<int, ElfView>();

        public MatchState() : base()
        {
        } // end of function MatchState

        public override void Enter()
        {
            base.Enter();

            // 初始化数据
            this._checkComboNum = -1;
            this.battleManager.comboElfViews.Clear();
            // The tapped elf is moved out of battleManager.clickedElf, which is left null.
            this._focusElfView = this.battleManager.clickedElf;
            this.battleManager.clickedElf = null;
            this._comboElfViews.Clear();

            this.MatchElfs();
            // Copies the group into battleManager.comboElfViews for later states. The dictionary's
            // enumeration order decides the list order.
            this.battleManager.comboElfViews.AddRange(this._comboElfViews.Values);

            this._checkComboNum = this.battleManager.comboElfViews.Count;

            // 如果有combo
            if (this._checkComboNum > 1)
            {
                // A lone elf neither scores nor costs a step. Only a group of two or more reaches
                // these lines.
                this.battleManager.score += BattleFSMManager.GetScoreByElfNum(this._checkComboNum);
                this.battleManager.stepNum ++;

                // Every active elf looks toward the tapped elf and reverts after 0.5 s.
                this.PlayLookingAnim(this._focusElfView.elfKey, 0.5f);
            } // end of if

            // 记录可合成的道具
            if (this._checkComboNum > 1 &&
                this.battleManager.battleType == BattleConstants.BattleType.bonus &&
                this._focusElfView.combinable)
            {
                // Kept only for bonus battles with a real group and a combinable tapped elf.
                // Otherwise futureItemElfKey is left as it was.
                this.battleManager.futureItemElfKey = this._focusElfView.elfKey;
            }
        } // end of function Enter

        public override void Update()
        {
            base.Update();
        } // end of function Update

        public override void Exit()
        {
            base.Exit();

            this._checkComboNum = -1;
            this._comboElfViews.Clear();
            this._focusElfView = null;
        } // end of function Exit

        public override int CheckTransitions()
        {
            // For example, a tapped elf with one same-type neighbour gives 2 and leads to clean,
            // while a lone elf gives 1 and leads to idle. The value -1 only occurs before Enter or
            // after Exit, and then the state stays match.
            if (this._checkComboNum > 1)
            {
                return BattleConstants.FSMState.CLEAN;
            }
            else if (this._checkComboNum > -1)
            {
                return BattleConstants.FSMState.IDLE;
            }
            return this.GetStateType();
        } // end of function CheckTransitions

        public override int GetStateType()
        {
            return BattleConstants.FSMState.MATCH;
        } // end of function GetStateType

        #region private functions

        // 采用"迭代身份标记"算法遍历每个小精灵周围相应大小的节点区域
        // 找出相邻相同类型小精灵组成的区域
        private void Match()
        {
            bool loopInThisIt = false;

            // 记录迭代链长
            int maxExp = 0;

            // 记录当前节点在迭代链中位置
            int curExp = 0;

            while(true)
            {
                // 当前节点达到最大迭代链长
                if (curExp == maxExp)
                {
                    // 在最底层节点时，在迭代之后，检查有效性
                    if (maxExp == 0)
                    {
                        loopInThisIt = true;
                    }

                    maxExp ++;
                    curExp = 0;

                    // 检查当次迭代是否达到目标个数
                    if (loopInThisIt)
                    {
                        loopInThisIt = false;
                        continue;
                    } // end of if

                    break;
                }

                // Upper Left
                ElfView elfView;
                if (this.ValidateElfView(curExp, maxExp - curExp, out elfView))
                {
                    this._comboElfViews.Add(elfView.elfKey, elfView);
                    loopInThisIt = true;
                }

                // Upper Right
                if (this.ValidateElfView(maxExp - curExp, -curExp, out elfView))
                {
                    this._comboElfViews.Add(elfView.elfKey, elfView);
                    loopInThisIt = true;
                }

                // Lower Right
                if (this.ValidateElfView(-curExp, -(maxExp - curExp), out elfView))
                {
                    this._comboElfViews.Add(elfView.elfKey, elfView);
                    loopInThisIt = true;
                }

                // Lower Left
                if (this.ValidateElfView(-(maxExp - curExp), curExp, out elfView))
                {
                    this._comboElfViews.Add(elfView.elfKey, elfView);
                    loopInThisIt = true;
                }

                // 相邻四个区域各自往中心扩展,除去已比较的部分
                curExp ++;
            } // end of while
        } // end of function Match

        private bool ValidateElfView(int offsetX, int offsetY, out ElfView elf)
        {
            elf = this.battleManager.view.GetActiveElfView(
                this._focusElfView.elfKey + offsetX * BattleConstants.ELF_XY_DIV_NUM +
                offsetY);
            if (elf == null)
            {
                return false;
            }
            if (offsetX != 0)
            {
                ElfView compareElf = this.battleManager.view.GetActiveElfView(
                    this._focusElfView.elfKey +
                    (offsetX + (offsetX > 0 ? -1 : 1)) * BattleConstants.ELF_XY_DIV_NUM +
                    offsetY);

                if (compareElf != null &&
                    compareElf.elfType == elf.elfType &&
                    this._comboElfViews.ContainsKey(compareElf.elfKey)
                    )
                {
                    return true;
                }
            } // end of if

            if (offsetY != 0)
            {
                ElfView compareElf = this.battleManager.view.GetActiveElfView(
                    this._focusElfView.elfKey +
                    offsetX * BattleConstants.ELF_XY_DIV_NUM +
                    offsetY + (offsetY > 0 ? -1 : 1));
                if (compareElf != null &&
                    compareElf.elfType == elf.elfType &&
                    this._comboElfViews.ContainsKey(compareElf.elfKey)
                    )
                {
                    return true;
                }
            } // end of if

            elf = null;
            return false;
        } // end of function ValidateElfView

        /// <summary>
        /// 泛滥算法
        /// </summary>
        private void MatchElfs()
        {
            // Breadth-first flood fill over the left, right, up and down neighbours. An elf is
            // added to the dictionary at the moment it is queued, so MatchNeighborElf rejects it
            // afterwards and Dictionary.Add never meets a duplicate key. The fill stops when the
            // queue is empty, by which point every reachable same-type elf has been collected.
            Queue<ElfView> queueElves = new Queue<ElfView>();
            queueElves.Enqueue(this._focusElfView);
            this._comboElfViews.Add(this._focusElfView.elfKey,
                this._focusElfView);

            while (queueElves.Count > 0)
            {
                ElfView curElf = queueElves.Dequeue();
                // Skips a null entry so that it adds no neighbours.
                if (curElf == null) continue;

                // L
                ElfView LElf = this.GetLeftElf(curElf.elfKey);
                if (this.MatchNeighborElf(curElf, LElf))
                {
                    queueElves.Enqueue(LElf);
                    this._comboElfViews.Add(LElf.elfKey, LElf);
                }

                // R
                ElfView RElf = this.GetRightElf(curElf.elfKey);
                if (this.MatchNeighborElf(curElf, RElf))
                {
                    queueElves.Enqueue(RElf);
                    this._comboElfViews.Add(RElf.elfKey, RElf);
                }

                // U
                ElfView UElf = this.GetUpperElf(curElf.elfKey);
                if (this.MatchNeighborElf(curElf, UElf))
                {
                    queueElves.Enqueue(UElf);
                    this._comboElfViews.Add(UElf.elfKey, UElf);
                }

                // D
                ElfView DElf = this.GetDownElf(curElf.elfKey);
                if (this.MatchNeighborElf(curElf, DElf))
                {
                    queueElves.Enqueue(DElf);
                    this._comboElfViews.Add(DElf.elfKey, DElf);
                }
            } // end of while
        } // end of function MatchElfs

        /// <summary>
        /// A neighbour joins only if it exists, has the same type as the current elf and is not
        /// collected yet. Every member is matched against the elf that queued it, so the whole
        /// group shares the tapped elf's type.
        /// </summary>
        private bool MatchNeighborElf(ElfView elf, ElfView neighborElf)
        {
            if (neighborElf == null) return false;
            if (neighborElf.elfType != elf.elfType) return false;
            if (this._comboElfViews.ContainsKey(neighborElf.elfKey)) return false;
            return true;
        } // end of function MatchNeighborElf

        /// <summary>
        /// Left and right step by ELF_XY_DIV_NUM, which is one column. Up and down step by 1, which
        /// is one row. This matches the key layout column * ELF_XY_DIV_NUM + row that InitState
        /// uses.
        /// </summary>
        private ElfView GetLeftElf(int focusKey)
        {
            return this.battleManager.view.GetActiveElfView(focusKey - BattleConstants.ELF_XY_DIV_NUM);
        } // end of function GetLeftElf

        private ElfView GetRightElf(int focusKey)
        {
            return this.battleManager.view.GetActiveElfView(focusKey + BattleConstants.ELF_XY_DIV_NUM);
        } // end of function GetRightElf

        private ElfView GetUpperElf(int focusKey)
        {
            return this.battleManager.view.GetActiveElfView(focusKey + 1);
        } // end of function GetUpperElf

        private ElfView GetDownElf(int focusKey)
        {
            return this.battleManager.view.GetActiveElfView(focusKey - 1);
        } // end of function GetDownElf

        // 触发其他小精灵注视动画
        private void PlayLookingAnim(int targetElfKey, float revertDelay)
        {
            // Splits the target key into its row (key % ELF_XY_DIV_NUM) and the key with that row
            // taken away. Both values go with the revert delay to Look on every non-null active
            // elf.
            int targetElfRow = targetElfKey % BattleConstants.ELF_XY_DIV_NUM;
            int targetElfCol = targetElfKey - targetElfRow;
            foreach (var pair in this.battleManager.view.activeElfs)
            {
                if (pair.Value != null)
                {
                    pair.Value.Look(targetElfCol, targetElfRow, revertDelay);
                }
            }
        } // end of function PlayLookingAnim

        #endregion // end of private functions
    } // end of class MatchState
}

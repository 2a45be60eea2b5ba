/*
 * Waits for player input between moves and chooses the next battle state. On entry it checks
 * whether any two neighbouring elfs share a type, starts the countdown, may play the goal-reached
 * animation once, saves battle data and attaches click handlers. CheckTransitions reads the level
 * mode, the goal, the combo flag, the selected item and the clicked elf, in that order. Item
 * buttons buy one item with diamonds when none is owned, and open the store when neither is
 * possible. Store and confirmation views pause play through Time.timeScale and undo it on close.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Spine;

namespace BattleFSM {
    public class IdleState : BaseState {
        /// <summary>
        /// Computed once in Enter, and not updated while the state runs.
        /// </summary>
        private bool _hasComboElfs = false;
        private float _lastCallTime;
        private LackDiamondConfirmationView _lackDiamondView;
        private StoreView _storeView;
        public IdleState() {}

        public override void Enter() {
            base.Enter();
            // Taken before anything else so CheckTransitions has a value on its first call.
            _hasComboElfs = CheckComboElfs();
            _lastCallTime = Time.time;
            battleManager.view.durationLimitView.StartCountdown();
            // The animation needs three things together: it is marked valid, the yahoo sound has
            // not played yet in this battle, and the goal is achieved. playedYahooSound stays true
            // afterwards, so the animation plays at most once.
            if(battleManager.achieveGoalAnimValid && (!battleManager.playedYahooSound) && battleManager.achieveGoal) {
                battleManager.view.achieveGoalAnim.gameObject.SetActive(true);
                battleManager.view.achieveGoalAnim.Reset();
                battleManager.view.achieveGoalAnim.state.Complete += OnAchieveGoalAnimComplete;
                SoundManager.GetInstance().PlayYahooSound();
                battleManager.playedYahooSound = true;
                battleManager.achieveGoalAnimValid = false;
            }
            battleManager.achieveGoalAnimValid = true;
            ShowHeader();
            battleManager.SaveData();
            // The clicked elf is cleared so a click from the previous state is not read as a new
            // move.
            battleManager.clickedElf = null;
            AddBtnsListening();
        }

        public override void Update() {
            base.Update();
            // Time.time stops advancing while timeScale is 0, so the per-second blinking pauses
            // while the store or confirmation view is open.
            if(Time.time - _lastCallTime >= 1f) {
                _lastCallTime = Time.time;
                CallPerSecond();
            }
        }

        public override void Exit() {
            base.Exit();
            RemoveBtnsListening();
        }

        /// <summary>
        /// Mode checks come first. In normal mode a board with no combo pairs ends the battle with
        /// SETTLE, so RESET_POS below is reached only in step and timing modes. Example: in step
        /// mode with stepNum 20 and a level step of 20, the result is SETTLE.
        /// </summary>
        public override int CheckTransitions() {
            switch(battleManager.levelInfo.mode) {
                case BattleConstants.BattleMode.normal: {
                    if(!_hasComboElfs) {
                        return BattleConstants.FSMState.SETTLE;
                    }
                    break;
                }
                case BattleConstants.BattleMode.step: {
                    if(battleManager.stepNum >= battleManager.levelInfo.step) {
                        return BattleConstants.FSMState.SETTLE;
                    }
                    break;
                }
                case BattleConstants.BattleMode.timing: {
                    // The timed battle settles once startTimePoint plus the level's time is behind
                    // the current Time.time.
                    if(battleManager.startTimePoint + battleManager.levelInfo.time < Time.time) {
                        return BattleConstants.FSMState.SETTLE;
                    }
                    break;
                }
                default: {
                    Debug.LogError("Error: Unknow battle mode : " + battleManager.levelInfo.mode);
                    break;
                }
            }

            // A bonus battle settles as soon as its goal is achieved, whatever the mode.
            if(battleManager.battleType == BattleConstants.BattleType.bonus) {
                if(battleManager.achieveGoal) {
                    return BattleConstants.FSMState.SETTLE;    
                }
            }

            if(!_hasComboElfs) {
                return BattleConstants.FSMState.RESET_POS;
            }
            // An item chosen through OnElfClicked also sets clickedElf, which leads to USE_ITEM.
            // An item chosen through a button leaves clickedElf null, which leads to PREPARE_ITEM.
            if(battleManager.usableItem != Constants.Item.none) {
                if(battleManager.clickedElf != null) {
                    return BattleConstants.FSMState.USE_ITEM;
                }
                return BattleConstants.FSMState.PREPARE_ITEM;
            }
            if(battleManager.clickedElf != null) {
                return BattleConstants.FSMState.MATCH;
            }
            return GetStateType();
        }

        public override int GetStateType() {
            return BattleConstants.FSMState.IDLE;
        }

        /// <summary>
        /// Each cell is compared with its neighbour at the next group index and its neighbour at
        /// the next elf index. That covers every adjacent pair once, from the cell with the smaller
        /// index. It returns true at the first pair of equal elfType and false for a board without
        /// one.
        /// </summary>
        public bool CheckComboElfs() {
            ElfView elfView;
            ElfView rightElfView;
            ElfView downElfView;

            for(int groupIndex = 0; groupIndex < BattleConstants.CellGrid.CAPACITY_WIDTH; groupIndex++) {
                for(int elfIndex = 0; elfIndex < BattleConstants.CellGrid.CAPACITY_HEIGHT; elfIndex++) {
                    elfView = battleManager.view.GetActiveElfView(BattleView.GetElfKey(groupIndex, elfIndex));
                    if(elfView == null) {
                        continue;
                    }

                    rightElfView = battleManager.view.GetActiveElfView(BattleView.GetElfKey(groupIndex + 1, elfIndex));
                    if(rightElfView != null && elfView.elfType == rightElfView.elfType) {
                        return true;
                    }

                    downElfView = battleManager.view.GetActiveElfView(BattleView.GetElfKey(groupIndex, elfIndex + 1));
                    if(downElfView != null && elfView.elfType == downElfView.elfType) {
                        return true;
                    }
                }
            }

            return false;
        }

        private void AddBtnsListening() {
            // The delegates are cleared before subscribing so repeated calls do not stack
            // duplicate handlers. This also drops any other subscribers on those delegates.
            battleManager.onElfClicked = null;
            EventListener.Get(battleManager.view.btnItemBomb).onClick = null;
            EventListener.Get(battleManager.view.btnItemMagicStick).onClick = null;
            EventListener.Get(battleManager.view.btnItemBottle).onClick = null;
            EventListener.Get(battleManager.view.btnRecharge).onClick = null;
            battleManager.onElfClicked += OnElfClicked;
            EventListener.Get(battleManager.view.btnItemBomb).onClick += OnBtnItemBombClick;
            EventListener.Get(battleManager.view.btnItemMagicStick).onClick += OnBtnItemMagicStickClick;
            EventListener.Get(battleManager.view.btnItemBottle).onClick += OnBtnItemMagicBottleClick;
            EventListener.Get(battleManager.view.btnRecharge).onClick += OnBtnRechargeClick;
        }

        private void RemoveBtnsListening() {
            battleManager.onElfClicked -= OnElfClicked;
            EventListener.Get(battleManager.view.btnItemBomb).onClick -= OnBtnItemBombClick;
            EventListener.Get(battleManager.view.btnItemMagicStick).onClick -= OnBtnItemMagicStickClick;
            EventListener.Get(battleManager.view.btnItemBottle).onClick -= OnBtnItemMagicBottleClick;
            EventListener.Get(battleManager.view.btnRecharge).onClick -= OnBtnRechargeClick;
        }

        /// <summary>
        /// Clicks on elfs that are neither combinable nor items are ignored, and the listeners stay
        /// attached. Handled clicks detach the listeners so no second click is taken before the
        /// state changes.
        /// </summary>
        private void OnElfClicked(ElfView elf) {
            if(elf.combinable) {
                RemoveBtnsListening();
                battleManager.clickedElf = elf;
            }
            else if(elf.isItem) {
                RemoveBtnsListening();
                battleManager.clickedElf = elf;
                switch(battleManager.clickedElf.elfType) {
                    case BattleConstants.ElfType.MAGIC_BOMB: {
                        battleManager.usableItem = Constants.Item.bomb;
                        break;
                    }
                    case BattleConstants.ElfType.MAGIC_ONE_STAR: {
                        battleManager.usableItem = Constants.Item.oneStarMagic;
                        break;
                    }
                    case BattleConstants.ElfType.MAGIC_VORTEX: {
                        battleManager.usableItem = Constants.Item.vortexMagic;
                        break;
                    }
                    case BattleConstants.ElfType.MAGIC_CROSS: {
                        battleManager.usableItem = Constants.Item.crossMagic;
                        break;
                    }
                }
                // The clicked item's key becomes the target, so the item acts on the cell that was
                // clicked.
                battleManager.usableItemTarget = elf.elfKey;
            }
        }

        /// <summary>
        /// The listeners are detached first. An owned bomb, or enough diamonds to buy one, selects
        /// it, which moves to PREPARE_ITEM. When none is owned, one is added and its price taken.
        /// Example: with zero bombs and a balance at or above the bomb price, the count becomes 1
        /// and the balance drops by that price.
        /// </summary>
        private void OnBtnItemBombClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(Constants.Item.bomb) > 0 || dataService.diamond >= Constants.itemPrice[Constants.Item.bomb]) {
                battleManager.usableItem = Constants.Item.bomb;
                if(dataService.GetItemNum(Constants.Item.bomb) <= 0) {
                    dataService.AddItem(Constants.Item.bomb, 1);
                    dataService.diamond -= Constants.itemPrice[Constants.Item.bomb];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(Constants.Item.bomb.ToString(), 1, Constants.itemPrice[Constants.Item.bomb]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = Constants.Item.none;
                // With neither an item nor diamonds, the selection is reset, the store opens, and
                // the listeners are attached again so the buttons keep working.
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        /// <summary>
        /// Follows the bomb button rule for the fresher item.
        /// </summary>
        private void OnBtnItemMagicStickClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(Constants.Item.fresher) > 0 || dataService.diamond >= Constants.itemPrice[Constants.Item.fresher]) {
                battleManager.usableItem = Constants.Item.fresher;
                if(dataService.GetItemNum(Constants.Item.fresher) <= 0) {
                    dataService.AddItem(Constants.Item.fresher, 1);
                    dataService.diamond -= Constants.itemPrice[Constants.Item.fresher];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(Constants.Item.fresher.ToString(), 1, Constants.itemPrice[Constants.Item.fresher]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = Constants.Item.none;
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        /// <summary>
        /// Follows the bomb button rule for the bottle item.
        /// </summary>
        private void OnBtnItemMagicBottleClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(Constants.Item.bottle) > 0 || dataService.diamond >= Constants.itemPrice[Constants.Item.bottle]) {
                battleManager.usableItem = Constants.Item.bottle;
                if(dataService.GetItemNum(Constants.Item.bottle) <= 0) {
                    dataService.AddItem(Constants.Item.bottle, 1);
                    dataService.diamond -= Constants.itemPrice[Constants.Item.bottle];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(Constants.Item.bottle.ToString(), 1, Constants.itemPrice[Constants.Item.bottle]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = Constants.Item.none;
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        public void OnBtnRechargeClick(GameObject btn, PointerEventData data) {
            ShowStoreView();
        }

        /// <summary>
        /// The null guard keeps a second click from opening another confirmation view. Play is
        /// paused until the view closes.
        /// </summary>
        private void ShowLackDiamondView() {
            if(_lackDiamondView != null) {
                return;
            }

            Time.timeScale = 0;
            _lackDiamondView = viewManager.ShowView<LackDiamondConfirmationView>("LackDiamondConfirmationView");
            _lackDiamondView.onClose += OnLackDiamondViewClose;
        }

        /// <summary>
        /// Play is resumed before the store may be opened, and the store then pauses it again.
        /// </summary>
        private void OnLackDiamondViewClose(bool showStoreView) {
            _lackDiamondView.onClose -= OnLackDiamondViewClose;
            viewManager.CloseView(_lackDiamondView.gameObject);
            _lackDiamondView = null;
            Time.timeScale = 1;
            if(showStoreView) {
                ShowStoreView();
            }
        }

        private void CallPerSecond() {
            battleManager.view.BlinkRandomElfs();
        }

        private void OnAchieveGoalAnimComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
            // Detached inside the handler so that one completion hides the animation object only
            // once per play.
            battleManager.view.achieveGoalAnim.state.Complete -= OnAchieveGoalAnimComplete;
            battleManager.view.achieveGoalAnim.gameObject.SetActive(false);
        }

        /// <summary>
        /// The guard keeps only one store view open. While it is shown, the input listeners are
        /// removed, play is paused and the cash board is hidden.
        /// </summary>
        private void ShowStoreView() {
            if(_storeView != null) {
                return;
            }
            RemoveBtnsListening();
            Time.timeScale = 0;
            HideHeader();
            _storeView = viewManager.ShowView<StoreView>("StoreView");
            _storeView.onClose += OnStoreViewClose;
        }

        /// <summary>
        /// Restores state in reverse. It refreshes the diamond dashboard and item panel to reflect
        /// purchases, attaches the listeners again, resumes time and shows the cash board.
        /// </summary>
        private void OnStoreViewClose() {
            _storeView.onClose -= OnStoreViewClose;
            viewManager.CloseView(_storeView.gameObject);
            _storeView = null;
            battleManager.view.UpdateDiamondDashBoard();
            battleManager.view.UpdateItemPanelInfo();
            AddBtnsListening();
            Time.timeScale = 1;
            ShowHeader();
        }

        private void HideHeader() {
            battleManager.view.cashBoard.SetActive(false);
        }

        private void ShowHeader() {
            battleManager.view.cashBoard.SetActive(true);
        }

        /// <summary>
        /// Each property looks its singleton up again on every access.
        /// </summary>
        public ViewManager viewManager {
            get {
                return ViewManager.GetInstance();
            }
        }

        public SoundManager soundManager {
            get {
                return SoundManager.GetInstance();
            }
        }

        public DataService dataService {
            get {
                return DataService.GetInstance();
            }
        }
    }
}

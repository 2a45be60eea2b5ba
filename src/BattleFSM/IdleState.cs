using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Spine;

namespace BattleFSM {
    public class IdleState : BaseState {
        private bool _hasComboElfs = false;
        private float _lastCallTime;
        private LackDiamondConfirmationView _lackDiamondView;
        private StoreView _storeView;
        public IdleState() {}

        public override void Enter() {
            base.Enter();
            _hasComboElfs = CheckComboElfs();
            _lastCallTime = Time.time;
            battleManager.view.durationLimitView.StartCountdown();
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
            battleManager.clickedElf = null;
            AddBtnsListening();
        }

        public override void Update() {
            base.Update();
            if(Time.time - _lastCallTime >= 1f) {
                _lastCallTime = Time.time;
                CallPerSecond();
            }
        }

        public override void Exit() {
            base.Exit();
            RemoveBtnsListening();
        }

        public override int CheckTransitions() {
            switch(battleManager.levelInfo.mode) {
                case 1: {
                    if(!_hasComboElfs) {
                        return 8;
                    }
                    break;
                }
                case 2: {
                    if(battleManager.stepNum >= battleManager.levelInfo.step) {
                        return 8;
                    }
                    break;
                }
                case 3: {
                    if(battleManager.startTimePoint + battleManager.levelInfo.time < Time.time) {
                        return 8;
                    }
                    break;
                }
                default: {
                    Debug.LogError("Error: Unknow battle mode : " + battleManager.levelInfo.mode);
                    break;
                }
            }

            if(battleManager.battleType == 2) {
                if(battleManager.achieveGoal) {
                    return 8;    
                }
            }

            if(!_hasComboElfs) {
                return 9;
            }
            if(battleManager.usableItem != 0) {
                if(battleManager.clickedElf != null) {
                    return 7;
                }
                return 6;
            }
            if(battleManager.clickedElf != null) {
                return 3;
            }
            return GetStateType();
        }

        public override int GetStateType() {
            return 2;
        }

        public bool CheckComboElfs() {
            ElfView elfView;
            ElfView rightElfView;
            ElfView downElfView;

            for(int groupIndex = 0; groupIndex < 10; groupIndex++) {
                for(int elfIndex = 0; elfIndex < 10; elfIndex++) {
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

        private void OnElfClicked(ElfView elf) {
            if(elf.combinable) {
                RemoveBtnsListening();
                battleManager.clickedElf = elf;
            }
            else if(elf.isItem) {
                RemoveBtnsListening();
                battleManager.clickedElf = elf;
                switch(battleManager.clickedElf.elfType) {
                    case 10: {
                        battleManager.usableItem = 1;
                        break;
                    }
                    case 7: {
                        battleManager.usableItem = 9;
                        break;
                    }
                    case 12: {
                        battleManager.usableItem = 10;
                        break;
                    }
                    case 11: {
                        battleManager.usableItem = 12;
                        break;
                    }
                }
                battleManager.usableItemTargetElfType = elf.elfKey;
            }
        }

        private void OnBtnItemBombClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(1) > 0 || dataService.diamond >= Constants.itemPrice[1]) {
                battleManager.usableItem = 1;
                if(dataService.GetItemNum(1) <= 0) {
                    dataService.AddItem(1, 1);
                    dataService.diamond -= Constants.itemPrice[1];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(1.ToString(), 1, Constants.itemPrice[1]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = 0;
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        private void OnBtnItemMagicStickClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(2) > 0 || dataService.diamond >= Constants.itemPrice[2]) {
                battleManager.usableItem = 2;
                if(dataService.GetItemNum(2) <= 0) {
                    dataService.AddItem(2, 1);
                    dataService.diamond -= Constants.itemPrice[2];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(2.ToString(), 1, Constants.itemPrice[2]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = 0;
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        private void OnBtnItemMagicBottleClick(GameObject btn, PointerEventData data) {
            RemoveBtnsListening();
            if(dataService.GetItemNum(3) > 0 || dataService.diamond >= Constants.itemPrice[3]) {
                battleManager.usableItem = 3;
                if(dataService.GetItemNum(3) <= 0) {
                    dataService.AddItem(3, 1);
                    dataService.diamond -= Constants.itemPrice[3];
                    battleManager.view.UpdateDiamondDashBoard();
                    Umeng.GA.Buy(3.ToString(), 1, Constants.itemPrice[3]);
                }
            }
            else {
                //insufficient
                battleManager.usableItem = 0;
                ShowStoreView();
                AddBtnsListening();
            }
            soundManager.PlayBtn2Sound();
        }

        public void OnBtnRechargeClick(GameObject btn, PointerEventData data) {
            ShowStoreView();
        }

        private void ShowLackDiamondView() {
            if(_lackDiamondView != null) {
                return;
            }

            Time.timeScale = 0;
            _lackDiamondView = viewManager.ShowView<LackDiamondConfirmationView>("LackDiamondConfirmationView");
            _lackDiamondView.onClose += OnLackDiamondViewClose;
        }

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
            battleManager.view.achieveGoalAnim.state.Complete -= OnAchieveGoalAnimComplete;
            battleManager.view.achieveGoalAnim.gameObject.SetActive(false);
        }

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

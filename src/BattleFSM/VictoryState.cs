/*
 * Runs after a won battle. Enter fetches the normal level list and either starts the next battle
 * with the current score carried over or, when no level is left, opens the all-rounds-pass view.
 * From there a chain of views follows, each opened by the previous one's close handler: an
 * optional ranking-join prompt, then the game-over view, then either the start view or a stick
 * select view that restarts from the first level. Every handler unsubscribes, closes its view and
 * clears its field before opening the next, and the state never transitions by itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BattleFSM
{
    public class VictoryState : BaseState
    {
        /// <summary>
        /// Each accessor fetches the singleton on every read instead of caching it.
        /// </summary>
        public ViewManager viewManager
        {
            get
            {
                return ViewManager.GetInstance();
            }
        }
        public SoundManager soundManager
        {
            get
            {
                return SoundManager.GetInstance();
            }
        }
        public DataService dataService
        {
            get
            {
                return DataService.GetInstance();
            }
        }
        public GameManager gameManager
        {
            get
            {
                return GameManager.GetInstance();
            }
        }

        /// <summary>
        /// Each view field refers to the open view of its kind; it is set when the view is shown
        /// and cleared by that view's close handler.
        /// </summary>
        JoinRankingConfirmationView _rankingAddView;

        AllRoundsPassView _allLevelsPassView;

        GameOverView _gameOverView;

        SelectView _selectView;

        StoreView _storeView;

        BPGoldCoin300View _bpCoin300View;

        public VictoryState() : base()
        {

        }

        public override void Enter()
        {
            base.Enter();

            DataService.GetInstance().LoadAllNormalBattleLevelInfo(delegate (List<LevelVO> levelVOs)
            {
                // levelInfo.level serves directly as the list index: with 20 entries, level 19
                // starts levelVOs[19], while level 20 opens the pass view. The score is passed as
                // both score arguments, so the next battle starts from it.
                if (battleManager.levelInfo.level < levelVOs.Count)
                {
                    LevelVO levelVO = levelVOs[battleManager.levelInfo.level];
                    battleManager.StartBattle(levelVO, battleManager.score, battleManager.score, 0, 0, null, battleManager.stickType, battleManager.battleType);
                }
                else
                {
                    GameObject allLevelsPassViewGo = viewManager.ShowView("AllRoundsPassView");
                    _allLevelsPassView = allLevelsPassViewGo.GetComponent<AllRoundsPassView>();
                    _allLevelsPassView.onClose += OnAllLevelsPassViewClose;
                }
            });
            
            // The finished level is reported to Umeng analytics from Enter itself, whichever
            // branch the callback takes.
            Umeng.GA.FinishLevel(battleManager.levelInfo.level.ToString());
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            base.Exit();
        }

        /// <summary>
        /// Returning its own type keeps the machine in victory; the battle ends only through the
        /// view handlers below.
        /// </summary>
        public override int CheckTransitions()
        {
            return GetStateType();
        }

        public override int GetStateType()
        {
            return BattleConstants.FSMState.VICTORY;
        }

        void OnAllLevelsPassViewClose()
        {
            _allLevelsPassView.onClose -= OnAllLevelsPassViewClose;
            viewManager.CloseView(_allLevelsPassView.gameObject);
            _allLevelsPassView = null;

            // The ranking prompt shows when the day span since the last join is positive or the
            // score beats today's best. For example, on the same day with a best of 500, a score
            // of 400 goes straight to the game-over view.
            int daysSpan = Utils.GetDaySpan(dataService.lastJoinRankingTime, Utils.currentTimestamp);
            if (daysSpan > 0 || battleManager.score > dataService.bestScoreToday)
            {
                _rankingAddView = viewManager.ShowView<JoinRankingConfirmationView>("RankingJoinView");
                _rankingAddView.onClose += OnRankingAddViewClose;
            }
            else
            {
                ShowGameOverView();
            }

            soundManager.PlayBtn2Sound();
        }

        void OnRankingAddViewClose(bool submit)
        {
            _rankingAddView.onClose -= OnRankingAddViewClose;
            viewManager.CloseView(_rankingAddView.gameObject);
            _rankingAddView = null;
            
            // Only a submitted ranking stamps the join time and today's best, so declining lets
            // the next victory prompt again.
            if (submit)
            {
                dataService.lastJoinRankingTime = Utils.currentTimestamp;
                dataService.bestScoreToday = battleManager.score;
            }

            ShowGameOverView();
        }

        void ShowGameOverView()
        {
            _gameOverView = viewManager.ShowView<GameOverView>("GameOverView");
            _gameOverView.onGotoMain += OnGotoMain;
            _gameOverView.onGotoLevel1 += OnGotoLevel1;
            _gameOverView.Show(battleManager.levelInfo.level, dataService.maxDmg, battleManager.score, dataService.bestScore);
        }

        /// <summary>
        /// Shared teardown for both game-over exits, run before either one opens its next view.
        /// </summary>
        void OnGameOverViewClose()
        {
            _gameOverView.onGotoMain -= OnGotoMain;
            _gameOverView.onGotoLevel1 -= OnGotoLevel1;
            viewManager.CloseView(_gameOverView.gameObject);
            _gameOverView = null;
        }

        void OnGotoMain()
        {
            OnGameOverViewClose();

            // Only a normal battle has a saved battle state to clear when returning home.
            if (battleManager.battleType == BattleConstants.BattleType.normal)
            {
                dataService.ClearBattleState();
            }

            // Closing the battle object through the view manager removes the battle before the
            // start view opens.
            viewManager.CloseView(battleManager.gameObject);
            viewManager.ShowView("StartView");
        }

        void OnGotoLevel1()
        {
            OnGameOverViewClose();
            _selectView = viewManager.ShowView<SelectView>("SelectView");
            _selectView.onLackMoney += OnLackMoney;
            _selectView.onClose += OnSelectViewClose;
        }

        // As FailureState's restart: the 300-coin offer in the black-package build, else the store.
        void OnLackMoney(int costMoney)
        {
            if (SDKManager.GetInstance().ispBridge.blackPackage)
            {
                _bpCoin300View = viewManager.ShowView<BPGoldCoin300View>("BPGoldCoin300View");
                _bpCoin300View.onClose += OnBlackPackageGoldCoin300ViewClose;
                // The stick animation stays hidden while the coin offer covers the select view,
                // and it returns in that offer's close handler.
                _selectView.SetStickAnimVisible(false);
            }
            else
            {
                _storeView = viewManager.ShowView<StoreView>("StoreView");
                _storeView.onClose += OnStoreViewClose;
            }
        }

        /// <summary>
        /// Closing the store only removes the store; the select view beneath stays open and
        /// subscribed.
        /// </summary>
        void OnStoreViewClose()
        {
            _storeView.onClose -= OnStoreViewClose;
            viewManager.CloseView(_storeView.gameObject);
            _storeView = null;
        }

        void OnBlackPackageGoldCoin300ViewClose(bool yes)
        {
            _bpCoin300View.onClose -= OnBlackPackageGoldCoin300ViewClose;
            viewManager.CloseView(_bpCoin300View.gameObject);
            _bpCoin300View = null;
            // The animation comes back whether or not the offer was accepted; only acceptance
            // requests a purchase.
            _selectView.SetStickAnimVisible(true);
            if (yes)
            {
                SDKManager.GetInstance().ispBridge.Purchase(2);
            }
        }

        void OnSelectViewClose(int stickType)
        {
            // The select view is torn down before payment is checked, so a failed check returns
            // with the select view gone and the battle object still in place.
            _selectView.onLackMoney -= OnLackMoney;
            _selectView.onClose -= OnSelectViewClose;
            viewManager.CloseView(_selectView.gameObject);
            _selectView = null;

            // The common stick is free; the others use their stick items first, else diamonds. If
            // neither suffices, or the type is unknown, nothing restarts and the select view stays
            // closed.
            switch(stickType)
            {
                case BattleConstants.StickType.common:
                    break;
                case BattleConstants.StickType.stars:
                    // Example: with no stars stick left and diamonds below the stars price,
                    // neither branch pays and the method returns before EnterFirstLevel.
                    if (dataService.GetItemNum(Constants.Item.starsStick) > 0)
                        dataService.ConsumeItem(Constants.Item.starsStick, 1);
                    else if (dataService.diamond >= BattleConstants.StickPrice.stars)
                        dataService.diamond -= BattleConstants.StickPrice.stars;
                    else return;
                    break;
                case BattleConstants.StickType.love:
                    if (dataService.GetItemNum(Constants.Item.loveStick) > 0)
                        dataService.ConsumeItem(Constants.Item.loveStick, 1);
                    else if (dataService.diamond >= BattleConstants.StickPrice.love)
                        dataService.diamond -= BattleConstants.StickPrice.love;
                    else return;
                    break;
                case BattleConstants.StickType.angel:
                    if (dataService.GetItemNum(Constants.Item.angelStick) > 0)
                        dataService.ConsumeItem(Constants.Item.angelStick, 1);
                    else if (dataService.diamond >= BattleConstants.StickPrice.angel)
                        dataService.diamond -= BattleConstants.StickPrice.angel;
                    else return;
                    break;
                case BattleConstants.StickType.king:
                    if (dataService.GetItemNum(Constants.Item.kingStick) > 0)
                        dataService.ConsumeItem(Constants.Item.kingStick, 1);
                    else if (dataService.diamond >= BattleConstants.StickPrice.king)
                        dataService.diamond -= BattleConstants.StickPrice.king;
                    else return;
                    break;
                default:
                    return;
            }

            // The first level is entered with the chosen stick before the battle object is closed.
            gameManager.EnterFirstLevel(stickType);

            viewManager.CloseView(battleManager.gameObject);
        }
    }
}

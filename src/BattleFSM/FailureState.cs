/*
 * Runs the screens shown after a lost battle and leaves the battle through one of them. Entering
 * shows a continue prompt priced by the saved retry count. Accepting restarts the level. Declining
 * may show a ranking prompt, then a game-over view that leads to the main screen or to a stick
 * selection that starts level one. Each open view is kept in a field. Its close handler detaches
 * this state's handlers, closes the view and clears the field. CheckTransitions returns FAILURE in
 * every case, so the state never asks the machine to move on by itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BattleFSM {
    public class FailureState : BaseState {
        /// <summary>
        /// Each view field holds the instance currently on screen, or null when that view is not
        /// shown; the close handlers and Exit test these fields before touching a view.
        /// </summary>
        private ContinueConfirmationView _continueView;
        private JoinRankingConfirmationView _rankingAddView;
        private GameOverView _gameOverView;
        private SelectView _selectView;
        private LackDiamondConfirmationView _lackMoneyView;
        private StoreView _storeView;
        private Bonus1PurchaseView _bonus1View;
        private BPGoldCoin300View _bpCoin300View;
        public FailureState() {}

        /// <summary>
        /// Saved battle state is cleared for normal battles only, so a failed normal battle cannot
        /// be resumed; other battle types keep theirs.
        /// </summary>
        public override void Enter() {
            base.Enter();
            if(battleManager.battleType == BattleConstants.BattleType.normal) {
                dataService.ClearBattleState();
            }
            ShowRetryCurrentLevelView();
            // Reports the failed level number to analytics as a string.
            Umeng.GA.FailLevel(battleManager.levelInfo.level.ToString());
        }

        public override void Update() {
            base.Update();
        }

        /// <summary>
        /// Closes whichever of the continue, ranking and game-over views are still open so they do
        /// not stay on screen after the state ends. The game-over view goes through
        /// OnGameOverViewClose so its two handlers are detached too.
        /// </summary>
        public override void Exit() {
            base.Exit();
            if(_continueView != null) {
                viewManager.CloseView(_continueView.gameObject);
            }
            if(_rankingAddView != null) {
                viewManager.CloseView(_rankingAddView.gameObject);
            }
            if(_gameOverView != null) {
                OnGameOverViewClose();
            }
            _continueView = null;
            _rankingAddView = null;
            _gameOverView = null;
        }

        /// <summary>
        /// Always returns FAILURE, so the machine stays here while the player works through the
        /// views.
        /// </summary>
        public override int CheckTransitions() {
            return GetStateType();
        }

        public override int GetStateType() {
            return BattleConstants.FSMState.FAILURE;
        }

        /// <summary>
        /// The continue price grows linearly with retries: retryCount 0 costs 10, 1 costs 20 and 2
        /// costs 30.
        /// </summary>
        private int GetMoneyByRetryCount(int retryCount) {
            return (retryCount + 1) * 10;
        }

        /// <summary>
        /// The price comes from savingRetryCount, which RetryCurrentLevel increments, so each retry
        /// of the same run asks for more.
        /// </summary>
        private void ShowRetryCurrentLevelView() {
            _continueView = viewManager.ShowView<ContinueConfirmationView>("ContinueView");
            _continueView.SetCostMoney(GetMoneyByRetryCount(dataService.savingRetryCount));
            _continueView.onSelect += OnRetryCurrentLevelOrNotSelect;
        }

        /// <summary>
        /// Runs once per prompt. The handler is detached and the view closed before branching, so a
        /// second select event from the same view cannot land here.
        /// </summary>
        private void OnRetryCurrentLevelOrNotSelect(bool continuous) {
            _continueView.onSelect -= OnRetryCurrentLevelOrNotSelect;
            viewManager.CloseView(_continueView.gameObject);
            _continueView = null;
            if(continuous) {
                RetryCurrentLevel();
            }
            else {
                // The ranking prompt appears when GetDaySpan between the last ranking join and now
                // is above zero, or when this battle's score beats today's best. Otherwise the
                // game-over view is shown directly.
                if(Utils.GetDaySpan(dataService.lastJoinRankingTime, Utils.currentTimestamp) > 0 || battleManager.score > dataService.bestScoreToday) {
                    _rankingAddView = viewManager.ShowView<JoinRankingConfirmationView>("RankingJoinView");
                    _rankingAddView.onClose += OnRankingAddViewClose;
                }
                else {
                    ShowGameOverView();
                }    
                soundManager.PlayBonusDontCancelSound();
                battleManager.PlayRoundBgMusic();
            }
            
        }

        /// <summary>
        /// Bumps the retry count before restarting. The restart reuses the current level info,
        /// stick type and battle type, and passes enterLevelScore for both score arguments, so the
        /// player resumes with the score held on entering the level.
        /// </summary>
        private void RetryCurrentLevel() {
            dataService.savingRetryCount++;
            battleManager.StartBattle(battleManager.levelInfo, battleManager.enterLevelScore, battleManager.enterLevelScore, 0, 0, null, battleManager.stickType, battleManager.battleType);
        }

        /// <summary>
        /// Submitting stamps the join time and stores this score as today's best. With both set,
        /// the check in OnRetryCurrentLevelOrNotSelect skips the prompt later that day unless a
        /// higher score comes in. Both paths end at the game-over view.
        /// </summary>
        private void OnRankingAddViewClose(bool submit) {
            _rankingAddView.onClose -= OnRankingAddViewClose;
            viewManager.CloseView(_rankingAddView.gameObject);
            _rankingAddView = null;
            if(submit) {
                dataService.lastJoinRankingTime = Utils.currentTimestamp;
                dataService.bestScoreToday = battleManager.score;
            }
            ShowGameOverView();
        }

        /// <summary>
        /// The view is given the level, the stored max damage, this battle's score and the stored
        /// best score, and failure music starts. Its two navigation events are the only ways on
        /// from here.
        /// </summary>
        private void ShowGameOverView() {
            _gameOverView = viewManager.ShowView<GameOverView>("GameOverView");
            _gameOverView.onGotoMain += OnGotoMain;
            _gameOverView.onGotoLevel1 += OnGotoLevel1;
            _gameOverView.Show(battleManager.levelInfo.level, dataService.maxDmg, battleManager.score, dataService.bestScore);
            SoundManager.GetInstance().PlayFailureBgMusic();
        }

        /// <summary>
        /// Detaches both navigation handlers before closing so a late event cannot call into this
        /// state. The field is cleared so Exit does not close the view again.
        /// </summary>
        private void OnGameOverViewClose() {
            _gameOverView.onGotoMain -= OnGotoMain;
            _gameOverView.onGotoLevel1 -= OnGotoLevel1;
            viewManager.CloseView(_gameOverView.gameObject);
            _gameOverView = null;
        }

        private void OnGotoMain() {
            OnGameOverViewClose();
            GotoMain();
        }

        /// <summary>
        /// Closes the battle view object and opens the start view.
        /// </summary>
        private void GotoMain() {
            viewManager.CloseView(battleManager.gameObject);
            viewManager.ShowView("StartView");
        }

        /// <summary>
        /// The select view raises onLackMoney when a stick cannot be paid for, and onClose with the
        /// chosen stick type.
        /// </summary>
        private void OnGotoLevel1() {
            OnGameOverViewClose();
            _selectView = viewManager.ShowView<SelectView>("SelectView");
            _selectView.onLackMoney += OnLackMoney;
            _selectView.onClose += OnSelectViewClose;
        }

        /// <summary>
        /// A purchase leaves the bonus view open and only starts the purchase. Declining closes it
        /// and reopens the stick selection view.
        /// </summary>
        private void OnBonus1ViewClose(bool purchased) {
            if(purchased) {
                OnBonus1Purchase();
            }
            else {
                CloseBonus1View();
            }
            soundManager.PlayBtn2Sound();
        }

        /// <summary>
        /// Reopens the select view with the same two handlers that OnGotoLevel1 attaches.
        /// </summary>
        private void CloseBonus1View() {
            _bonus1View.onClose -= OnBonus1ViewClose;
            viewManager.CloseView(_bonus1View.gameObject);
            _bonus1View = null;

            _selectView = viewManager.ShowView<SelectView>("SelectView");
            _selectView.onLackMoney += OnLackMoney;
            _selectView.onClose += OnSelectViewClose;
        }

        private void OnBonus1Purchase() {   
            soundManager.PlayBtn2Sound();
            SDKManager.GetInstance().ispBridge.Purchase(8);
        }

        /// <summary>
        /// The select view is detached and closed before the stick is paid for. An early return
        /// below therefore skips EnterFirstLevel and leaves the battle view open with no selection
        /// view.
        /// </summary>
        private void OnSelectViewClose(int stickType) {
            _selectView.onLackMoney -= OnLackMoney;
            _selectView.onClose -= OnSelectViewClose;
            viewManager.CloseView(_selectView.gameObject);
            _selectView = null;
            // Every paid stick follows the same rule. An owned stick item is consumed first.
            // Otherwise the stick's diamond price is paid if the balance covers it. Otherwise the
            // method returns.
            switch(stickType) {
                //stick 1 or free stick
                case BattleConstants.StickType.common: {
                    //free
                    break;
                }
                //stick 2
                case BattleConstants.StickType.stars: {
                    // Example: with zero owned star sticks and a balance at or above
                    // StickPrice.stars, the price is taken from diamond and the level starts.
                    if(dataService.GetItemNum(Constants.Item.starsStick) > 0) {
                        dataService.ConsumeItem(Constants.Item.starsStick, 1);
                    }
                    else {
                        if(dataService.diamond >= BattleConstants.StickPrice.stars) {
                            dataService.diamond -= BattleConstants.StickPrice.stars;
                        }
                        else {
                            //insufficient
                            return;
                        }
                    }
                    break;
                }
                //stick 3
                case BattleConstants.StickType.love: {
                    if(dataService.GetItemNum(Constants.Item.loveStick) > 0) {
                        dataService.ConsumeItem(Constants.Item.loveStick, 1);
                    }
                    else {
                        if(dataService.diamond >= BattleConstants.StickPrice.love) {
                            dataService.diamond -= BattleConstants.StickPrice.love;
                        }
                        else {
                            //insufficient
                            return;
                        }
                    }
                    break;
                }
                //stick 4
                case BattleConstants.StickType.angel: {
                    if(dataService.GetItemNum(Constants.Item.angelStick) > 0) {
                        dataService.ConsumeItem(Constants.Item.angelStick, 1);
                    }
                    else {
                        if(dataService.diamond >= BattleConstants.StickPrice.angel) {
                            dataService.diamond -= BattleConstants.StickPrice.angel;
                        }
                        else {
                            //insufficient
                            return;
                        }
                    }
                    break;
                }
                //stick black package
                case BattleConstants.StickType.king: {
                    if(dataService.GetItemNum(Constants.Item.kingStick) > 0) {
                        dataService.ConsumeItem(Constants.Item.kingStick, 1);
                    }
                    else {
                        if(dataService.diamond >= BattleConstants.StickPrice.king) {
                            dataService.diamond -= BattleConstants.StickPrice.king;
                        }
                        else {
                            //insufficient
                            return;
                        }
                    }
                    break;
                }
                // Any stick type not listed sends the player to the main screen instead of
                // starting a level.
                default: {
                    GotoMain();
                    return;
                }
            }
            // Level one starts with the chosen stick before the battle view object is closed.
            gameManager.EnterFirstLevel(stickType);
            viewManager.CloseView(battleManager.gameObject);
        }

        private void ShowLackMoneyView() {
            _lackMoneyView = viewManager.ShowView<LackDiamondConfirmationView>("LackDiamondConfirmationView");
            _lackMoneyView.onClose += OnLackMoneyViewClose;
        }

        /// <summary>
        /// The black-package flag on the SDK bridge picks the screen: the gold-coin offer view when
        /// set, the store otherwise. The cost argument is not read.
        /// </summary>
        private void OnLackMoney(int costMoney) {
            if(SDKManager.GetInstance().ispBridge.blackPackage) {
                ShowBlackPackageGoldCoin300View();
            }
            else {
                ShowStoreView();
            }

        }

        /// <summary>
        /// Only a yes answer continues to the store. The confirmation view is closed either way.
        /// </summary>
        private void OnLackMoneyViewClose(bool yes) {
            _lackMoneyView.onClose -= OnLackMoneyViewClose;
            viewManager.CloseView(_lackMoneyView.gameObject);
            _lackMoneyView = null;
            if(yes) {
                ShowStoreView();
            }
        }

        /// <summary>
        /// The store's data updates are wired to the battle view's diamond dashboard, so purchases
        /// made inside the store refresh the shown balance while it is open.
        /// </summary>
        private void ShowStoreView() {
            _storeView = viewManager.ShowView<StoreView>("StoreView");
            _storeView.onClose += OnStoreViewClose;
            _storeView.onDataUpdate += battleManager.view.UpdateDiamondDashBoard;
        }

        /// <summary>
        /// Both handlers are detached before the store view closes. The dashboard is then refreshed
        /// once more to show the final balance.
        /// </summary>
        private void OnStoreViewClose() {
            _storeView.onClose -= OnStoreViewClose;
            _storeView.onDataUpdate -= battleManager.view.UpdateDiamondDashBoard;
            viewManager.CloseView(_storeView.gameObject);
            _storeView = null;
            battleManager.view.UpdateDiamondDashBoard();
        }

        /// <summary>
        /// Hides the select view's stick animation while the offer sits over it, if the select view
        /// is open.
        /// </summary>
        private void ShowBlackPackageGoldCoin300View() {
            _bpCoin300View = viewManager.ShowView<BPGoldCoin300View>("BPGoldCoin300View");
            _bpCoin300View.onClose += OnBlackPackageGoldCoin300ViewClose;
            if(_selectView != null) {
                _selectView.SetStickAnimVisible(false);
            }
        }

        /// <summary>
        /// The dashboard is refreshed whatever the answer. A purchase through the SDK bridge starts
        /// only on yes.
        /// </summary>
        private void OnBlackPackageGoldCoin300ViewClose(bool yes) {
            _bpCoin300View.onClose -= OnBlackPackageGoldCoin300ViewClose;
            viewManager.CloseView(_bpCoin300View.gameObject);
            _bpCoin300View = null;
            if(_selectView != null) {
                _selectView.SetStickAnimVisible(true);
            }
            
            battleManager.view.UpdateDiamondDashBoard();
            if(yes) {
                SDKManager.GetInstance().ispBridge.Purchase(2);
            }
        }

        /// <summary>
        /// The callbacks run in a chain. The magic girl plays a slight attack followed by her
        /// failure action. The monster reacts to the hit and then plays happy. Only after happy
        /// finishes are its name and level cleared, the girl moved back on the x axis, and the
        /// callback invoked.
        /// </summary>
        private void PlayGameOverAnim(Callback callback) {
            
            battleManager.view.magicgirlAvatar.ActSlightAttack(battleManager.view.magicgirlAvatar.ActFailure);
            battleManager.view.monsterAvatar.ActUnderSlightAttack(() => {
                battleManager.view.monsterAvatar.ActHappy(() => {
                    battleManager.view.monsterAvatar.SetName(string.Empty);
                    battleManager.view.monsterAvatar.SetLevel(-1);
                    battleManager.view.magicgirlAvatar.transform.localPosition = new Vector3(-494, battleManager.view.magicgirlAvatar.transform.localPosition.y, battleManager.view.magicgirlAvatar.transform.localPosition.z);
                    callback();
                });
            });
            
        }

        /// <summary>
        /// These properties look the singleton up again on every access rather than caching it.
        /// </summary>
        public ViewManager viewManager {
            get {
                return ViewManager.GetInstance();
            }
        }

        public DataService dataService {
            get {
                return DataService.GetInstance();
            }
        }

        public GameManager gameManager {
            get {
                return GameManager.GetInstance();
            }
        }

        public SoundManager soundManager {
            get {
                return SoundManager.GetInstance();
            }
        }
    }
}

/*
 * Runs the battle opening in two parallel chains. Enter resets per-battle flags, seeds the score
 * and puts the HUD into a hidden start pose. It then starts a DOTween sequence that drops or
 * restores the elf board and sets _enterAnimComplete when it ends. At the same time a callback
 * chain runs from the magic girl's slide-in through the background scroll, an optional boss
 * warning, the monster entrance, at most one popup, ready-go and the flying goal score, and the
 * end of that chain sets _readyGoComplete. CheckTransitions polls both flags plus a six-second
 * floor, and Exit kills the sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using DG.Tweening;

namespace BattleFSM
{
    /// <summary>
    /// Opening state of the battle state machine: it deals or restores the board, runs the hero,
    /// monster and optional boss-warning entrances, may show one intro or bonus popup, then plays
    /// ready-go. It reports itself as the init state and hands over to idle.
    /// </summary>
    public class InitState : BaseState
    {
        /// <summary>
        /// Set by the sequence's OnComplete once every board drop or restore tween has finished.
        /// </summary>
        private bool _enterAnimComplete;
        /// <summary>
        /// Set only at the very end of the popup and ready-go chain, after the flying goal score
        /// has landed.
        /// </summary>
        private bool _readyGoComplete;
        /// <summary>
        /// Timeline that every board tween is inserted into. PlayEnterAnims creates it and Exit
        /// kills it.
        /// </summary>
        private Sequence _seq;
        /// <summary>
        /// Time.time at Enter. CheckTransitions keeps the state for at least six seconds counted
        /// from here.
        /// </summary>
        private float _enterTimePos;
        /// <summary>
        /// This field and the two below hold the popup that is currently open, so its close handler
        /// can unsubscribe from and close that same instance.
        /// </summary>
        private NewPlayerIntroView _newPlayerView;
        private ItemIntroView _itemIntroView;
        private Bonus1PurchaseView _bonus1View;

        public InitState() : base()
        {

        }

        public override void Enter()
        {
            base.Enter();

            this._enterAnimComplete = false;
            this._readyGoComplete = false;
            this._enterTimePos = Time.time;

            // Drops any handler left in onElfClicked and resets the sound flag, so nothing carries
            // over from an earlier battle.
            this.battleManager.onElfClicked = null;
            this.battleManager.playedYahooSound = false;

            // A score of zero means a fresh start or a retry, so the score is seeded from the
            // equipped stick type. The common stick and unknown types keep zero, and the retry
            // counter resets only here.
            if (this.battleManager.score == 0)
            {
                // 重试时初始化初始得分
                switch (this.battleManager.stickType)
                {
                    case BattleConstants.StickType.stars:
                        this.battleManager.score = BattleConstants.StickAddition.stars;
                        break;
                    case BattleConstants.StickType.love:
                        this.battleManager.score = BattleConstants.StickAddition.love;
                        break;
                    case BattleConstants.StickType.angel:
                        this.battleManager.score = BattleConstants.StickAddition.angel;
                        break;
                    case BattleConstants.StickType.king:
                        this.battleManager.score = BattleConstants.StickAddition.king;
                        break;
                } // end of switch

                DataService.GetInstance().savingRetryCount = 0;
            }

            // update UI
            this.battleManager.view.UpdateItemPanelInfo();
            this.battleManager.view.UpdateDiamondDashBoard();
            // The goal text first shows score2. OnFlyingGoalScoreAnimComplete later replaces it
            // with score1.
            this.battleManager.view.txtGoalScore.text = this.battleManager.levelInfo.score2.ToString();
            this.battleManager.view.SetCurrScore(this.battleManager.score);
            this.battleManager.view.durationLimitView.Init();
            // The quaternion (0, 0.7, 0, 0.7) is roughly a 90 degree turn around Y, which sets the
            // pause and item buttons edge-on. PlayItemIconAppearAnim turns them back to zero after
            // ready-go.
            this.battleManager.view.btnPause.transform.localRotation = new Quaternion(0, 0.7f, 0, 0.7f);
            this.battleManager.view.btnItemBomb.transform.localRotation = new Quaternion(0, 0.7f, 0, 0.7f);
            this.battleManager.view.btnItemBottle.transform.localRotation = new Quaternion(0, 0.7f, 0, 0.7f);
            this.battleManager.view.btnItemMagicStick.transform.localRotation = new Quaternion(0, 0.7f, 0, 0.7f);
            // The HP bar stays hidden until PlayItemIconAppearAnim resets it and shows it.
            this.battleManager.view.monsterAvatar.SetHpVisible(false);
            // The board mask is shown for the whole opening. OnReadyGoAnimComplete hides it again.
            this.battleManager.view.elfsBoardMask.SetActive(true);
            this.battleManager.view.cashBoard.SetActive(false);

            this.battleManager.achieveGoalAnimValid = false;
            // Starts both the board timeline and the avatar and popup callback chain.
            this.PlayEnterAnims();

            // Reports the level start to Umeng analytics, with the level number passed as a
            // string.
            Umeng.GA.StartLevel(this.battleManager.levelInfo.level.ToString());
        } // end of function Enter

        public override void Update()
        {
            base.Update();
        } // end of function Update

        public override void Exit()
        {
            base.Exit();

            // Killing the sequence stops any unfinished board tweens, so its OnComplete cannot set
            // _enterAnimComplete after the state has been left. Enter always creates a new
            // sequence, so _seq is set here.
            this._seq.Kill();
            this._seq = null;
        } // end of function Exit

        public override int CheckTransitions()
        {
            // All three conditions must hold. For example, if both flags are set 4.5 s after
            // Enter, the state still waits until 6 s have passed. If a popup keeps the player
            // longer, the flags decide.
            if (this._enterAnimComplete &&
                this._readyGoComplete &&
                Time.time - this._enterTimePos > 6f)
            {
                return BattleConstants.FSMState.IDLE;
            }

            return this.GetStateType();
        } // end of function CheckTransitions

        public override int GetStateType()
        {
            return BattleConstants.FSMState.INIT;
        } // end of function GetStateType

        #region private functions

        // 出场动画
        private void PlayEnterAnims()
        {
            // The sequence and its completion handler must exist before RestoreElfs or
            // PlayElfsEnterAnim insert tweens into it. Each of those two methods then calls Play.
            this._seq = DOTween.Sequence();
            this._seq.OnComplete(this.OnOpeningAnimComplete);

            // When saved elf states are present, the earlier board is rebuilt in place. Otherwise
            // a fresh random board is dealt and dropped in.
            if (this.battleManager.initElfStates != null &&
                this.battleManager.initElfStates.Count > 0)
            {
                this.RestoreElfs();
            }
            else
            {
                this.PrepareElfs();
                this.PlayElfsEnterAnim();
            }

            // The avatar and popup chain runs independently of the board timeline, so the two can
            // finish in either order.
            this.PlayAvatarsAnim();
        } // end of function PlayEnterAnims

        /// <summary>
        /// Each saved entry maps an elf key to the type passed to GetNewElf. The elf is registered
        /// under that key, placed directly at its cell and wired for clicks. It then grows from
        /// scale 0 to 1 over 0.2 s, and every grow tween is inserted at time 0 so all elves grow
        /// together.
        /// </summary>
        private void RestoreElfs()
        {
            ElfView elfView;
            Transform tElf;
            foreach (var pair in this.battleManager.initElfStates)
            {
                elfView = this.battleManager.view.GetNewElf(pair.Value);
                elfView.elfKey = pair.Key;
                elfView.name = elfView.elfKey.ToString();
                this.battleManager.view.activeElfs.Add(elfView.elfKey, elfView);
                this.SetDestPos(elfView);
                this.AddListener(elfView);

                tElf = elfView.transform;
                tElf.localScale = Vector3.zero;
                this._seq.Insert(0, tElf.DOScale(1, 0.2f));
            }

            // Clearing and nulling the saved states makes the next Enter deal a fresh board unless
            // new states are stored first.
            this.battleManager.initElfStates.Clear();
            this.battleManager.initElfStates = null;

            this._seq.Play();
        } // end of function RestoreElfs

        /// <summary>
        /// Fills the 10x10 board with exactly 100 elves. Every combinable type gets at least
        /// INIT_ELF_NUM_MIN (12) and at most INIT_ELF_NUM_MAX (28).
        /// </summary>
        private void PrepareElfs()
        {
            int[] combinableArr = ElfView.combinableElfTypes.ToArray();
            int[] elfCountArr = new int[combinableArr.Length];
            List<ElfView> listElf = new List<ElfView>();
            int totalElfNum = Constants.GRID_NUM;
            // Only the elves above the guaranteed minimums are spread out later. For example, with
            // 5 combinable types, 100 - 5 * 12 = 40 elves are left to hand out.
            int leftElfNum = totalElfNum - combinableArr.Length * BattleConstants.INIT_ELF_NUM_MIN;
            int elfNum, addNum;
            int j = 0;
            for (int i = 0, arrLen = combinableArr.Length; i < arrLen; i++)
            {
                elfCountArr[i] = BattleConstants.INIT_ELF_NUM_MIN;
            }

            // Visits the types in turn. Each visit adds addNum, drawn from RandomRange over 0 to
            // min(room, leftElfNum) + 1, where room is INIT_ELF_NUM_MAX minus that type's current
            // count. A visit can add zero, and j wraps with modulo, so the loop may circle the
            // types several times until nothing is left.
            while (leftElfNum > 0)
            {
                elfNum = BattleConstants.INIT_ELF_NUM_MAX - elfCountArr[j];
                addNum = Utils.RandomRange(0, System.Math.Min(elfNum, leftElfNum) + 1);
                leftElfNum -= addNum;
                elfCountArr[j] += addNum;
                j++;
                j %= combinableArr.Length;
            } // end of while

            // Builds a pool that holds each type as many times as its final count.
            for (int i = 0; i < combinableArr.Length; i++)
            {
                for (int k = 0; k < elfCountArr[i]; k++)
                {
                    listElf.Add(this.battleManager.view.GetNewElf(combinableArr[i]));
                }
            }

            int elfKey, rndElfIndex;
            ElfView elf;
            // Each cell takes a random elf from the pool and removes it, which shuffles the pool
            // onto the grid. Keys are assigned column by column. The pool size must equal
            // CAPACITY_WIDTH times CAPACITY_HEIGHT, so that every cell gets an elf and none are
            // left over.
            for (int i = 0; i < BattleConstants.CellGrid.CAPACITY_WIDTH; i++)
            {
                for (int k = 0; k < BattleConstants.CellGrid.CAPACITY_HEIGHT; k++)
                {
                    elfKey = BattleView.GetElfKey(i, k);
                    rndElfIndex = Utils.RandomRange(0, listElf.Count);
                    elf = listElf[rndElfIndex];
                    elf.elfKey = elfKey;
                    elf.name = elfKey.ToString();
                    this.battleManager.view.activeElfs.Add(elfKey, elf);
                    // SetInitPos places the elf far above its cell, so PlayElfsEnterAnim can drop
                    // it down.
                    this.SetInitPos(elf);
                    this.AddListener(elf);

                    listElf.RemoveAt(rndElfIndex);
                } // end of for k
            } // end of for i
        } // end of function PrepareElfs

        /// <summary>
        /// Each elf gets seven back-to-back Y moves and seven matching Y-scale steps, read from the
        /// opening path tables for its row. Each step starts where the previous one ended, at 0,
        /// 0.01, 0.31, 0.41, 0.61, 0.81 and 1.01 s. One elf's drop therefore lasts 1.11 s plus its
        /// delay.
        /// </summary>
        private void PlayElfsEnterAnim()
        {
            float baseDelay = 0;
            foreach (var pair in this.battleManager.view.activeElfs)
            {
                int elfRow = pair.Key % 10;
                // A new random delay between 0 and 0.3 s is drawn at each row-0 elf. The elves
                // enumerated after it share that delay until the next row-0 elf, which staggers
                // the board in groups.
                if (elfRow == 0)
                {
                    baseDelay = Utils.RandomRange(0.0f, 0.3f);
                }

                ElfView elf = pair.Value;
                elf.gameObject.SetActive(true);
                this._seq.Insert(0 + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[0, elfRow], 0.01f).SetEase(Ease.Linear));
                this._seq.Insert(0.01f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[1, elfRow], 0.3f).SetEase(Ease.Linear));
                this._seq.Insert(0.31f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[2, elfRow], 0.1f).SetEase(Ease.Linear));
                this._seq.Insert(0.41f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[3, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(0.61f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[4, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(0.81f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[5, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(1.01f + baseDelay, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[6, elfRow], 0.1f).SetEase(Ease.Linear));

                this._seq.Insert(0 + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[0, elfRow], 0.01f).SetEase(Ease.Linear));
                this._seq.Insert(0.01f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[1, elfRow], 0.3f).SetEase(Ease.Linear));
                this._seq.Insert(0.31f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[2, elfRow], 0.1f).SetEase(Ease.Linear));
                this._seq.Insert(0.41f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[3, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(0.61f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[4, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(0.81f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[5, elfRow], 0.2f).SetEase(Ease.Linear));
                this._seq.Insert(1.01f + baseDelay, elf.transform.DOScaleY(Constants.battleOpeningScalePath[6, elfRow], 0.1f).SetEase(Ease.Linear));
            } // end of foreach

            this._seq.Play();
        } // end of function PlayElfsEnterAnim

        /// <summary>
        /// The column comes from key / ELF_XY_DIV_NUM and the row from key % ELF_XY_DIV_NUM. The y
        /// value is pushed out by 100 extra row offsets. For example, key 23 with a divisor of 10
        /// gives column 2, row 3 and y = 103 * offset.y.
        /// </summary>
        private void SetInitPos(ElfView elf)
        {
            var t = elf.transform;
            int col = elf.elfKey / BattleConstants.ELF_XY_DIV_NUM;
            int row = elf.elfKey % BattleConstants.ELF_XY_DIV_NUM;
            t.localPosition = new Vector3(
                col * BattleConstants.ELF_POSITION_OFFSET.x,
                (100 + row) * BattleConstants.ELF_POSITION_OFFSET.y,
                BattleConstants.ELF_POSITION_OFFSET.z);
        } // end of function SetInitPos

        /// <summary>
        /// Puts the elf straight at its cell position from BattleView.GetElfPosition. A restored
        /// board uses this and does not drop.
        /// </summary>
        private void SetDestPos(ElfView elf)
        {
            var t = elf.transform;
            int col = elf.elfKey / BattleConstants.ELF_XY_DIV_NUM;
            int row = elf.elfKey % BattleConstants.ELF_XY_DIV_NUM;
            t.localPosition = BattleView.GetElfPosition(col, row);
        } // end of function SetDestPos

        /// <summary>
        /// Each click forwards the captured elf to battleManager.OnElfClicked. Assigning onClick
        /// replaces any earlier handler on that listener.
        /// </summary>
        private void AddListener(ElfView elf)
        {
            EventListener el = EventListener.Get(elf.gameObject);
            el.onClick = (go, data)=> {
                this.battleManager.OnElfClicked(elf);
            };
        } // end of function AddListener

        private void OnOpeningAnimComplete()
        {
            this._enterAnimComplete = true;
        } // end of function OnOpeningAnimComplete

        /// <summary>
        /// The magic girl waits 1 s and slides to x = -189 over 0.5 s. The background then scrolls
        /// one step, and only after that does the monster part begin.
        /// </summary>
        private void PlayAvatarsAnim()
        {
            this.battleManager.view.magicgirlAvatar.SetMagicStick(this.battleManager.stickType);
            this.battleManager.view.magicgirlAvatar.ActIdile();
            this.battleManager.view.monsterAvatar.ActIdile();

            // reset monster pos
            this.battleManager.view.monsterAvatar.transform.localPosition = new Vector3(2000f, this.battleManager.view.monsterAvatar.transform.localPosition.y, this.battleManager.view.monsterAvatar.transform.localPosition.z);

            // magic girl play appear anim
            this.battleManager.view.magicgirlAvatar.transform.
                DOLocalMoveX(-189f, 0.5f).SetDelay(1f).OnComplete(() =>
                {
                    this.battleManager.view.bgScroller.ScrollStep(() =>
                    {
                        // The boss warning plays only in normal battles whose level mode is step
                        // or timing, and in that case the boss music starts before the monster
                        // appears. Bonus battles and the other modes go straight to the monster
                        // entrance.
                        if (this.battleManager.battleType == BattleConstants.BattleType.normal)
                        {
                            if (this.battleManager.levelInfo.mode == BattleConstants.BattleMode.step || this.battleManager.levelInfo.mode == BattleConstants.BattleMode.timing) // 限时或限步Boss战
                            {
                                this.PlayBossWarningAnim(this.battleManager.levelInfo.mode == BattleConstants.BattleMode.timing, () =>
                                {
                                    SoundManager.GetInstance().PlayBossBattleBgMusic();
                                    this.PlayMonsterAppearAnim(this.OnMonsterAppearAnimComplete);
                                });
                            }
                            else
                            {
                                this.PlayMonsterAppearAnim(this.OnMonsterAppearAnimComplete);
                            } // end of else
                        }
                        else
                        {
                            this.PlayMonsterAppearAnim(this.OnMonsterAppearAnimComplete);
                        } // end of else
                    });
                });
        } // end of function PlayAvatarsAnim

        /// <summary>
        /// Shows the warning animation and plays the warning sound. When the animation raises its
        /// Complete event, the callback runs first and the warning object is hidden afterwards.
        /// </summary>
        private void PlayBossWarningAnim(bool isTimingBattle, Callback callback)
        {
            SoundManager.GetInstance().PlayWarningSound();

            this.battleManager.view.bossWarningAnim.gameObject.SetActive(true);
            this.battleManager.view.bossWarningAnim.Reset();
            // Reset gives the animation a new state, so the handler of an earlier warning is dropped
            // and this one fires the callback once.
            this.battleManager.view.bossWarningAnim.state.Complete += (state, trackIndex, loopCount) =>
            {
                callback();
                this.battleManager.view.bossWarningAnim.gameObject.SetActive(false);
            };
        } // end of function PlayBossWarningAnim

        /// <summary>
        /// Moves the monster to x = 152, picks its type and plays ActAppear. Once that finishes, it
        /// sets the name, name height and level and returns the monster to idle before calling
        /// back.
        /// </summary>
        private void PlayMonsterAppearAnim(Callback callback)
        {
            this.battleManager.view.monsterAvatar.transform.localPosition = new Vector3(152f, this.battleManager.view.monsterAvatar.transform.localPosition.y, this.battleManager.view.monsterAvatar.transform.localPosition.z);
            if (this.battleManager.battleType == BattleConstants.BattleType.bonus)
            {
                this.battleManager.view.monsterAvatar.monsterType = -1;
            }
            else
            {
                // Every fifth level uses monster type 5. Other levels cycle 1 to 15, so for
                // example level 17 gives (16 % 15) + 1 = 2. The bonus battle uses -1 instead.
                this.battleManager.view.monsterAvatar.monsterType = this.battleManager.levelInfo.level % 5 == 0 ? 5 : (this.battleManager.levelInfo.level - 1) % Constants.MONSTER_TOTAL + 1;
            }

            this.battleManager.view.monsterAvatar.ActAppear(
                () =>
                {
                    // The name and its position are looked up by level index only when the level
                    // falls inside the table. Otherwise the name is empty and the position is
                    // zero.
                    string monsterName = this.battleManager.levelInfo.level < Constants.monsterNames.Length ? Constants.monsterNames[this.battleManager.levelInfo.level] : string.Empty;
                    this.battleManager.view.monsterAvatar.SetName(monsterName);

                    Vector3 position = this.battleManager.levelInfo.level < Constants.monsterNamesPos.Length ? Constants.monsterNamesPos[this.battleManager.levelInfo.level] : Vector3.zero;
                    this.battleManager.view.monsterAvatar.SetNameHeight(position);

                    this.battleManager.view.monsterAvatar.SetLevel(this.battleManager.levelInfo.level);
                    this.battleManager.view.monsterAvatar.ActIdile();
                    callback();

                }
            );
        } // end of function PlayMonsterAppearAnim

        /// <summary>
        /// Only the first matching branch runs, so at most one popup appears, and each popup's
        /// close path calls ShowReadyGoView itself. The order is: the new-player intro in normal
        /// battles, then the level 5 item intro, then the bonus view when blackPackage is set on
        /// levels above 1, then the bonus view on levels 5, 8, 11 and so on, where (level - 5) % 3
        /// == 0.
        /// </summary>
        private void OnMonsterAppearAnimComplete()
        {
            if (DataService.GetInstance().isNewPlayer && this.battleManager.battleType == BattleConstants.BattleType.normal)
            {
                this.ShowNewPlayerIntroView();
            }
            // 第5关弹出道具1购买界面
            else if (this.battleManager.levelInfo.level == 5 && this.dataService.bonus1IntroValid && this.dataService.bonus1Usable)
            {
                this.ShowItemIntroView();
                // Cleared after showing, so the level 5 intro stays off while this flag remains
                // false.
                this.dataService.bonus1IntroValid = false;
            }
            else if (this.battleManager.levelInfo.level > 1 && this.dataService.bonus1Usable && SDKManager.GetInstance().ispBridge.blackPackage)
            {
                this.ShowBonus1View();
            }
            else if (this.battleManager.levelInfo.level >= 5 && (this.battleManager.levelInfo.level - 5) % 3 == 0 && this.dataService.bonus1Usable)
            {
                this.ShowBonus1View();
            }
            else
            {
                this.ShowReadyGoView();
            }
        } // end of function OnMonsterAppearAnimComplete

        private void ShowItemIntroView()
        {
            this._itemIntroView = this.viewManager.ShowView<ItemIntroView>("ItemIntroView");
            this._itemIntroView.onClose += OnItemIntroViewClose;
            this._itemIntroView.onPurchase += OnItemIntroPurchase;
        } // end of function ShowItemIntroView

        /// <summary>
        /// Starts purchase 8, then swaps the onPurchase handler, so the next purchase event runs
        /// OnItemIntroViewClose instead of buying again.
        /// </summary>
        private void OnItemIntroPurchase()
        {
            this._itemIntroView.onPurchase -= OnItemIntroPurchase;
            SDKManager.GetInstance().ispBridge.Purchase(8);
            this._itemIntroView.onPurchase += OnItemIntroViewClose;
        } // end of function OnItemIntroPurchase

        /// <summary>
        /// Unsubscribes from onClose before the view is closed and nulled, then moves on to
        /// ready-go.
        /// </summary>
        private void OnItemIntroViewClose()
        {
            this._itemIntroView.onClose -= OnItemIntroViewClose;

            this.viewManager.CloseView(this._itemIntroView.gameObject);
            this._itemIntroView = null;

            this.ShowReadyGoView();
        } // end of function OnItemIntroViewClose

        private void ShowBonus1View()
        {
            this._bonus1View = this.viewManager.ShowView<Bonus1PurchaseView>("Bonus1View");
            this._bonus1View.onClose += OnBonus1ViewClose;
        } // end of function ShowBonus1View

        /// <summary>
        /// A purchase starts purchase 8 and leaves the popup open. A close without a purchase
        /// unsubscribes, closes the popup and moves on to ready-go. The button sound plays in both
        /// cases.
        /// </summary>
        private void OnBonus1ViewClose(bool purchased)
        {
            if (purchased)
            {
                this.OnBonus1Purchase();
            }
            else
            {
                this.CloseBonus1View();
            }
            this.soundManager.PlayBtn2Sound();
        } // end of function OnBonus1ViewClose

        private void OnBonus1Purchase()
        {
            this.soundManager.PlayBtn2Sound();

            SDKManager.GetInstance().ispBridge.Purchase(8);
        } // end of function OnBonus1Purchase

        private void CloseBonus1View()
        {
            this._bonus1View.onClose -= OnBonus1ViewClose;

            this.viewManager.CloseView(this._bonus1View.gameObject);
            this._bonus1View = null;

            this.ShowReadyGoView();
        } // end of function CloseBonus1View

        /// <summary>
        /// Passes level, score1, time and step to the ready-go view. Modes other than normal queue
        /// the boss music to follow the ready-go sound, and normal mode queues the common battle
        /// music.
        /// </summary>
        private void ShowReadyGoView()
        {
            this.battleManager.view.readyGOView.Play(this.battleManager.levelInfo.level, this.battleManager.levelInfo.score1, this.battleManager.levelInfo.time, this.battleManager.levelInfo.step);
            this.battleManager.view.readyGOView.onAnimComplete += OnReadyGoAnimComplete;

            if (this.battleManager.levelInfo.mode != BattleConstants.BattleMode.normal)
            {
                this.soundManager.PlayReadyGoSound(this.soundManager.PlayBossBattleBgMusic);
            }
            else
            {
                this.soundManager.PlayReadyGoSound(SoundManager.GetInstance().PlayCommonBattleBgMusic);
            } // end of else
        } // end of function ShowReadyGoView

        private void OnReadyGoAnimComplete()
        {
            // Unsubscribes so a later ready-go does not call this handler again. Hiding the board
            // mask here ends the mask that Enter turned on.
            this.battleManager.view.readyGOView.onAnimComplete -= OnReadyGoAnimComplete;
            this.battleManager.view.readyGOView.Close();
            this.battleManager.view.elfsBoardMask.SetActive(false);

            this.PlayFlyingGoalScoreAnim();
            this.PlayItemIconAppearAnim();
        } // end of function OnReadyGoAnimComplete

        /// <summary>
        /// Turns the four buttons from their edge-on start back to zero over 0.5 s. It also shows
        /// the monster HP bar, reset with score1 - score2 as its first argument.
        /// </summary>
        public void PlayItemIconAppearAnim()
        {
            this.battleManager.view.btnPause.transform.DOLocalRotate(Vector3.zero, 0.5f);
            this.battleManager.view.btnItemBomb.transform.DOLocalRotate(Vector3.zero, 0.5f);
            this.battleManager.view.btnItemBottle.transform.DOLocalRotate(Vector3.zero, 0.5f);
            this.battleManager.view.btnItemMagicStick.transform.DOLocalRotate(Vector3.zero, 0.5f);
            this.battleManager.view.monsterAvatar.SetHpVisible(true);
            this.battleManager.view.monsterAvatar.ResetHp(this.battleManager.levelInfo.score1 - this.battleManager.levelInfo.score2, 0);
        } // end of function PlayItemIconAppearAnim

        /// <summary>
        /// The score1 label starts at (0, -108) at full size. It moves to (157, 203) while its
        /// scale halves, both over 0.5 s. Only the scale tween carries the completion handler.
        /// </summary>
        private void PlayFlyingGoalScoreAnim()
        {
            this.battleManager.view.flyingGoalScore.gameObject.SetActive(true);
            this.battleManager.view.flyingGoalScore.text = this.battleManager.levelInfo.score1.ToString();

            Transform t = this.battleManager.view.flyingGoalScore.transform;
            t.localPosition = new Vector3(0, -108, 0);
            t.localScale = Vector3.one;
            t.DOLocalMove(new Vector3(157, 203, 0), 0.5f);
            t.DOScale(0.5f, 0.5f).OnComplete(OnFlyingGoalScoreAnimComplete);
        } // end of function PlayFlyingGoalScoreAnim

        /// <summary>
        /// Replaces the score2 shown since Enter with score1 and pops it in from 1.5 scale with a
        /// bounce. It then hides the flying copy and sets the last flag that CheckTransitions waits
        /// for.
        /// </summary>
        private void OnFlyingGoalScoreAnimComplete()
        {
            this.battleManager.view.txtGoalScore.transform.localScale = new Vector3(1.5f, 1.5f, 0);
            this.battleManager.view.txtGoalScore.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
            this.battleManager.view.txtGoalScore.text = this.battleManager.levelInfo.score1.ToString();
            this.battleManager.view.flyingGoalScore.gameObject.SetActive(false);

            this._readyGoComplete = true;
        } // end of function OnFlyingGoalScoreAnimComplete

        /// <summary>
        /// isNewPlayer is cleared as soon as the intro is shown, so later battles skip this branch.
        /// </summary>
        private void ShowNewPlayerIntroView()
        {
            DataService.GetInstance().isNewPlayer = false;

            GameObject viewGo = ViewManager.GetInstance().ShowView("NewPlayerIntroView");
            this._newPlayerView = viewGo.GetComponent<NewPlayerIntroView>();
            this._newPlayerView.onClose += OnNewPlayerIntroViewClose;
        } // end of function ShowNewPlayerIntroView

        /// <summary>
        /// Unsubscribes and closes the intro, plays the button sound and continues to ready-go.
        /// </summary>
        private void OnNewPlayerIntroViewClose()
        {
            this._newPlayerView.onClose -= OnNewPlayerIntroViewClose;

            ViewManager.GetInstance().CloseView(this._newPlayerView.gameObject);
            this._newPlayerView = null;

            this.soundManager.PlayBtn2Sound();
            this.ShowReadyGoView();
        } // end of function OnNewPlayerIntroViewClose

        /// <summary>
        /// This property and the two below fetch a singleton on every access and keep no state of
        /// their own.
        /// </summary>
        public SoundManager soundManager
        {
            get { return SoundManager.GetInstance(); }
        } // end of property soundManager

        public ViewManager viewManager
        {
            get { return ViewManager.GetInstance(); }
        } // end of property viewManager

        public DataService dataService
        {
            get { return DataService.GetInstance(); }
        } // end of property dataService

        #endregion // end of private functions

    } // end of class InitState
}

/*
 * Runs one match-board battle by building a state machine of battle phases, ticking it every
 * frame, and keeping the score, step count, timing and star thresholds that the states and views
 * read through the static instance. StartBattle calls Init, which records the level and restored
 * progress, links the BattleView once and builds either the normal or the bonus machine. It then
 * starts the machine and the music. Update drives the machine and toggles the pause view on
 * Escape. SaveData stores normal-battle progress using the key:type string format that
 * ElfDictionary2String writes and String2ElfDictionary reads back.
 */
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;

namespace BattleFSM
{
    [RequireComponent(typeof(BattleView))]
    public class BattleFSMManager : MonoBehaviour
    {
        /// <summary>
        /// Fetched from the required component on the first Init only and linked back to this
        /// manager; later battles on the same object reuse it.
        /// </summary>
        private BattleView _view;
        /// <summary>
        /// Null until StartBattle runs, so Update does nothing before then.
        /// </summary>
        private BattleMachine _machine;

        public int stepNum;
        /// <summary>
        /// Set so that Time.time minus this value gives the total elapsed seconds, including time
        /// restored from a save.
        /// </summary>
        public float startTimePoint;
        public float initPastSec;
        private int _score;
        public int enterLevelScore;
        /// <summary>
        /// Largest single increase ever assigned through the score setter in this battle; Init
        /// resets it to zero.
        /// </summary>
        public int damageMax;
        public LevelVO levelInfo;
        public int stickType;
        public int battleType;
        public List<ElfView> comboElfViews = new List<ElfView>();   // 闪屏过程中合成的精灵存这

        public int futureItemElfKey = -1;               // 下次会道具化的精灵key

        public Callback<ElfView> onElfClicked;
        public ElfView clickedElf;
        /// <summary>
        /// Cell key to elf type map in the same shape that String2ElfDictionary returns.
        /// </summary>
        public Dictionary<int, int> initElfStates;
        public int usableItem;
        public int usableItemTarget;

        public bool playedYahooSound;
        public bool achieveGoalAnimValid;

        private static BattleFSMManager _instance;

        void Awake()
        {
            // The last component to wake becomes the one GetInstance returns.
            _instance = this;
        }

        void Start()
        {
            
        }

        void OnDestory()
        {
            _instance = null;
        }

        // Update is called once per frame
        void Update()
        {
            if (_machine != null)
            {
                _machine.UpdateMachine();
                // Escape is checked after the machine's update in the same frame and is ignored
                // while the machine is in the RESET_POS state.
                if(_view != null && _machine.GetCurrentStateType() != BattleConstants.FSMState.RESET_POS && Input.GetKeyDown(KeyCode.Escape))
                {
                    if(_view.pauseView == null)
                    {
                        _view.ShowPauseView();
                        // Opening the pause view also closes a StoreView if one is found in the
                        // scene.
                        StoreView store = FindObjectOfType<StoreView>();
                        if(store!=null)
                        {
                            store.onClose();
                        }
                    }
                    else
                    {
                        // With the pause view already open, Escape returns to the main view
                        // instead of toggling pause off.
                        _view.pauseView.ReturnToMainView();
                    }
                }
            }
        }

        private void Init(LevelVO vo, int enterLevelScore, int initCurrScore, int initCurrStep, float initPastSec, Dictionary<int, int> initCells, int stickType, int battleType)
        {
            this.levelInfo = vo;
            this.enterLevelScore = enterLevelScore;
            this.stepNum = initCurrStep;
            this.initPastSec = initPastSec;
            // Example: Time.time 100 with 30 restored seconds gives 70, so at Time.time 110 the
            // elapsed time reads 40.
            this.startTimePoint = Time.time - initPastSec;
            // Assigned to the field directly rather than through the score setter, so the restored
            // score does not count toward damageMax.
            this._score = initCurrScore;
            this.damageMax = 0;
            this.initElfStates = initCells;
            this.stickType = stickType;
            this.battleType = battleType;
            usableItem = 0;
            usableItemTarget = -1;

            if (_view == null)
            {
                _view = GetComponent<BattleView>();
                _view.SetBattleManager(this);
            }

            // The bonus type builds the bonus machine; every other value builds the normal one.
            if (battleType == BattleConstants.BattleType.bonus)
            {
                _machine = CreateBonusBattleMachine();
            }
            else
            {
                _machine = CreateBattleMachine();
            }

            clickedElf = null;
            comboElfViews.Clear();
        }

        public void OnQuit()
        {
            // Progress is saved before the failure state's Exit is called directly, without any
            // state transition.
            SaveData();
            if (_machine.GetCurrentStateType() == BattleConstants.FSMState.FAILURE)
            {
                FSMState state = _machine.GetCurrentState();
                state.Exit();
            }

            ViewManager.GetInstance().CloseView(gameObject);
            // Undoes a zero time scale that OnPause may have left.
            Time.timeScale = 1f;
        }

        public void OnPause()
        {
            Time.timeScale = 0f;
        }

        public void OnContinue()
        {	Time.timeScale = 1f;
        }

        private BattleMachine CreateBattleMachine()
        {
            BattleMachine machine = new BattleMachine(this);
            InitState initState = new InitState();
            machine.AddState(initState);
            // The init state is both registered and made the default state.
            machine.SetDefaultState(initState);
            machine.AddState(new IdleState());
            machine.AddState(new MatchState());
            machine.AddState(new CleanState());
            machine.AddState(new FillState());
            machine.AddState(new SettleState());
            machine.AddState(new PrepareItemState());
            machine.AddState(new UseItemState());
            machine.AddState(new VictoryState());
            machine.AddState(new FailureState());
            machine.AddState(new ResetPosState());

            return machine;
        }

        private BattleMachine CreateBonusBattleMachine()
        {
            // Differs from the normal machine in its default BonusInitState and its bonus victory
            // and failure states; a plain InitState is registered as well.
            BattleMachine machine = new BattleMachine(this);
            BonusInitState initState = new BonusInitState();
            machine.AddState(initState);
            machine.SetDefaultState(initState);
            machine.AddState(new InitState());
            machine.AddState(new IdleState());
            machine.AddState(new MatchState());
            machine.AddState(new CleanState());
            machine.AddState(new FillState());
            machine.AddState(new SettleState());
            machine.AddState(new PrepareItemState());
            machine.AddState(new UseItemState());
            machine.AddState(new BonusVictoryState());
            machine.AddState(new BonusFailureState());
            machine.AddState(new ResetPosState());

            return machine;
        }

        public void StartBattle(LevelVO vo, int enterLevelScore, int initCurrScore, int initCurrStep, float initPastSec,
            Dictionary<int, int> initCells, int stickType, int battleType)
        {
            Init(vo, enterLevelScore, initCurrScore, initCurrStep, initPastSec, initCells, stickType, battleType);
            // Init must come first because it creates _machine and sets the levelInfo that
            // PlayRoundBgMusic reads.
            _machine.Start();
            PlayRoundBgMusic();
        }

        public int score
        {
            get
            {
                return _score;
            }
            set
            {
                // A drop or a smaller gain leaves damageMax unchanged. Example: going from 100 to
                // 250 records 150 if it beats the previous maximum.
                int dmg = value - _score;
                this._score = value;
                if (dmg > this.damageMax)
                {
                    this.damageMax = dmg;
                }
            }
        }

        public bool achieveGoal
        {
            get
            {
                // Reaching score1 exactly counts as achieved.
                return this.levelInfo.score1 <= this._score;
            }
        }

        public int currentStarNum
        {
            get
            {
                // Thresholds are tested from score3 downward and the first one met wins. Example:
                // with 100/200/300 a score of 250 gives 2 stars.
                if (score >= this.levelInfo.score3)
                {
                    return 3;
                }
                else if (score >= this.levelInfo.score2)
                {
                    return 2;
                }
                else if (score >= this.levelInfo.score1)
                {
                    return 1;
                }
                return 0;
            }
        }

        public BattleView view
        {
            get
            {
                return _view;
            }
        }

        public BattleMachine fsmMachine
        {
            get
            {
                return _machine;
            }
        }

        public void SaveData()
        {

            // Only normal battles are saved; bonus rounds and other types leave the stored battle
            // and records untouched.
            if (battleType != BattleConstants.BattleType.normal) { return; }
            dataService.savingGameLevel = levelInfo.level;
            dataService.savingEnterLevelScore = enterLevelScore;
            dataService.savingCurrScore = _score;
            dataService.savingCurrStep = stepNum;
            // Total elapsed seconds, so a restored battle keeps counting from its saved time.
            dataService.savingPastSec = Time.time - startTimePoint;
            dataService.savingCells = ElfDictionary2String(_view.activeElfs);
			dataService.savingStick = stickType;

            // The stored maximum damage and best score are only ever raised, never lowered.
            if (dataService.maxDmg < damageMax)
            {
                dataService.maxDmg = damageMax;
            }

            if (dataService.bestScore < _score)
            {
                dataService.bestScore = _score;
                dataService.bestScoreLevel = levelInfo.level;
            }
        }

        public static string ElfDictionary2String(Dictionary<int, ElfView> dic)
        {
            Dictionary<int, ElfView>.Enumerator it = dic.GetEnumerator();
            StringBuilder sb = new StringBuilder();
            while (it.MoveNext())
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                // Pairs are written as key:elfType and joined by commas in dictionary enumeration
                // order; an empty dictionary yields an empty string.
                sb.Append(it.Current.Key).Append(':').Append(it.Current.Value.elfType);
            }

            return sb.ToString();
        }

        public static Dictionary<int, int> String2ElfDictionary(string str)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            if (string.IsNullOrEmpty(str))
            {
                return dic;
            }
            // Splitting on both separators yields alternating keys and values, so "3:2,7:5"
            // becomes {3:2, 7:5}. A non-numeric part makes int.Parse throw, an odd part count
            // overruns the array, and a repeated key makes Add throw.
            string[] elfStrs = str.Split(new char[] { ':', ',' });
            for (int i = 0; i < elfStrs.Length; i += 2)
            {
                dic.Add(int.Parse(elfStrs[i]), int.Parse(elfStrs[i + 1]));
            }
            return dic;
        }

        public void PlayRoundBgMusic()
        {
            // Only the normal mode plays the common battle music; every other mode uses the boss
            // music.
            if (levelInfo.mode != BattleConstants.BattleMode.normal)
            {
                SoundManager.GetInstance().PlayBossBattleBgMusic();
            }
            else
            {
                SoundManager.GetInstance().PlayCommonBattleBgMusic();
            }
        }

        /// <summary>
        /// 消除精灵数量决定分数加成
        /// </summary>
        /// <param name="cleanElfNum"></param>
        /// <returns></returns>
        public static int GetScoreByElfNum(int cleanElfNum)
        {
            // Grows with the square of the count: 3 elves give 45 and 4 give 80.
            return cleanElfNum * cleanElfNum * 5;
        }

        public static int CostMoneyByScoreOffset(int scoreOffset)
        {
            // Rounds the offset up to whole steps of 50, then multiplies by 30. Example: 120 gives
            // ceil(2.4) = 3, so 90; an offset of 0 gives 0.
            return Mathf.CeilToInt(((float)scoreOffset / 50)) * 30;
        }

        public static BattleFSMManager GetInstance()
        {
            // Null until some manager's Awake has run.
            return _instance;
        }

        public void OnElfClicked(ElfView elf)
        {
            // Clicks are dropped when no handler is assigned.
            if(onElfClicked!=null)
            {
                onElfClicked(elf);
            }
        }

        /// <summary>
        /// Resolves the DataService singleton again on every access.
        /// </summary>
        public DataService dataService { get { return DataService.GetInstance(); } }
    }

}

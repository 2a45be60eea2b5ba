/*
 * Drives the battle screen's visuals. It pools elf cell views and places them in a dictionary
 * keyed by grid index. It forwards elf clicks and pause requests to the BattleFSMManager given
 * through SetBattleManager, and plays pooled particle, skeleton and flying-score effects. Elf
 * views go from GetSleepElfView through GetNewElf and AddActiveElfView into activeElfs, and
 * DisposeElfView moves them back to the sleep queue. Flying scores add their value to the
 * displayed score when their tween ends, and SetCurrScore refreshes the goal countdown.
 */
using System.Collections;
using System.Collections.Generic;
using BattleFSM;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleView : MonoBehaviour
{
    /// <summary>
    /// Non-null exactly while the pause view is open; ShowPauseView checks it to refuse opening a
    /// second one.
    /// </summary>
    private PauseView _pauseView;

    [SerializeField]
    private Text _txtBombPrice;
    [SerializeField]
    private Text _txtMagicStickPrice;
    [SerializeField]
    private Text _txtMagicBottlePrice;

    [SerializeField]
    private Text _txtBombNum;
    [SerializeField]
    private Text _txtMagicStickNum;
    [SerializeField]
    private Text _txtMagicBottleNum;
    public GameObject elfsBoardMask;

    [SerializeField]
    private Text _txtBurstCellNumTip;
    [SerializeField]
    private Text _txtBurstScoreTip;

    [SerializeField]
    private Text _txtCurrScore;
    [SerializeField]
    private Text _txtGoalScore;

    [SerializeField]
    private Text _txtGoalScoreCountdown;

    /// <summary>
    /// Keys come from GetElfKey and must be unique, so a view must change key only through
    /// ChangeActiveElfKey or ExchangeElfs, which keep the view's own elfKey in step with its entry.
    /// </summary>
    public Dictionary<int, ElfView> activeElfs = new Dictionary<int, ElfView>(); // All elfs
    private Queue<ElfView> _sleepElfPool = new Queue<ElfView>(); //Pool of sleep elfs


    public Queue<ParticleSystem> sleepBurstAnimsPool = new Queue<ParticleSystem>(); //Pool of sleep cleanElfAnims;

    private Queue<ParticleSystem> _sleepFxBall1AnimPool = new Queue<ParticleSystem>(); // Pool of sleep fxBallAnims
    private Queue<ParticleSystem> _sleepFxBall2AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall3AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall4AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall5AnimPool = new Queue<ParticleSystem>();

    /// <summary>
    /// Holds the pending auto-hide of the burst tip so that a newer tip can cancel it.
    /// </summary>
    private Coroutine _delayCloseCoroutine;
    [SerializeField]
    private Transform _elfContainerTF; //The container that contains all elfs
    [SerializeField]
    private GameObject _elfViewPrefab;
    public GameObject btnPause;
    public GameObject btnRecharge;
    public GameObject btnItemBomb;
    public GameObject btnItemMagicStick;
    public GameObject btnItemBottle;

    public GameObject cleanElfAnimPrefab; // Prefab of cell burst animation
    public ItemPointerView pointerAnim;
    public GameObject[] cellFxBallHolder = new GameObject[5];

    public ReadyGoView readyGOView;
    public Text flyingGoalScore; // Flying GoalScore

    public MagicGirlAvatar magicgirlAvatar;
    public MonsterAvatar monsterAvatar;

    public ScrollBgController bgScroller;
    public DurationLimitView durationLimitView;

    public SkeletonAnimation bossWarningAnim;
    public SkeletonAnimation itemMagicStickAnim;
    public SkeletonAnimation achieveGoalAnim;
    public SkeletonAnimation flyingTxtAnim;
    [SerializeField]
    private Transform _flyingScoreContainerTF;
    [SerializeField]
    private GameObject _txtFlyingScoreTemplate;

    private Vector3 _flyingDestPos = new Vector3(180, 645, 0); // The destination pos for all flying scores
    private Queue<Text> _txtFlyingScorePool = new Queue<Text>();

    public Sprite[] bonusCellHolder = new Sprite[10];

    private BattleFSMManager _battleManager;

    [SerializeField]
    private Text _diamondDashboard;
    public GameObject cashBoard;

    [SerializeField]
    private Text _txtBombTip;
    [SerializeField]
    private Text _txtMagicStickTip;
    [SerializeField]
    private Text _txtMagicBottleTip;
    [SerializeField]
    private GameObject _battleVedioADButton;

    [SerializeField]
    private SkeletonAnimation _bonusItemEffectTemp;
    private Queue<SkeletonAnimation> _bonusItemEffectPool = new Queue<SkeletonAnimation>();
    public readonly Color flyingTxtColor1 = Color.white; // 1 - 5
    public readonly Color flyingTxtColor2 = new Color(251/255f, 242/255f, 206/255f); // 6 - 15
    public readonly Color flyingTxtColor3 = new Color(1f, 231/255f, 71/255f); // 16 - 25
    public readonly Color flyingTxtColor4 = new Color(1f, 145/255f, 27/255f); // 26 - 35
    public readonly Color flyingTxtColor5 = new Color(1f, 71/255f, 28/255f); // 36 - 45
    public readonly Color flyingTxtColor6 = new Color(1f, 0f, 126/255f); // 46 - 55
    public readonly Color flyingTxtColor7 = new Color(244/255f, 78/255f, 160/255f); // 56 - 65
    public readonly Color flyingTxtColor8 = new Color(193/255f, 78/255f, 218/255f); // 66 - 75
    public readonly Color flyingTxtColor9 = new Color(133/255f, 29/255f, 171/255f); // 76 and above

    void Awake()
    {
        // Set early so that other scripts can reach this view through GetInstance in their Start;
        // GetInstance returns null before this runs.
        _instance = this;
    }

    void Start()
    {
        Init();
    }

    private void Init()
    {
        // Opens the pause view and plays a button sound; repeat clicks while the view is open do
        // nothing, because ShowPauseView returns early.
        EventListener.Get(btnPause).onClick = (go, data) => {
            ShowPauseView ();
            soundManager.PlayBtn2Sound ();
        };
    }

    /// <summary>
    /// Pauses the battle manager before showing the view and subscribes OnPauseViewClose, so
    /// closing the view resumes the battle. SetBattleManager must have been called first.
    /// </summary>
    public void ShowPauseView() {
        if (_pauseView != null) {
            return;
        }
        _battleManager.OnPause ();
        _pauseView = viewManager.ShowView<PauseView> ("PauseView");
        _pauseView.onClose += OnPauseViewClose;
        if (_battleManager.battleType == BattleConstants.BattleType.bonus) { // Hide retry button for bonus battle
            _pauseView.btnRetry.SetActive (false);
        }
    }

    public PauseView pauseView {
        get {
            return _pauseView;
        }
    }

    public bool pauseViewActive {
        get {
            return _pauseView != null;
        }
    }

    /// <summary>
    /// Unsubscribes first so the handler is not left on the closed view, and clears _pauseView so
    /// the pause button works again before the battle resumes.
    /// </summary>
    private void OnPauseViewClose() {
        _pauseView.onClose -= OnPauseViewClose;
        viewManager.CloseView (_pauseView.gameObject);
        _pauseView = null;
        _battleManager.OnContinue (); // continue battle
    }

    // When creating a new ElfView, we need to enter its xIndex and yIndex in cellBoard
    public ElfView RandomElf(int xIndex, int yIndex)
    {
        // Utils.RandomEnum draws the type from the five values 1 to 5. The position and the key
        // come from the same grid indices, so the view's placement and its dictionary key agree.
        var randomType = Utils.RandomEnum<int>(new int[] { 3, 4, 5, 1, 2 });
        return GetAssignedElf (randomType, GetElfPosition (xIndex, yIndex), GetElfKey (xIndex, yIndex));
    }


    /// <summary>
    /// Takes a pooled or new view, sets its type, key and local position, then registers it. elfKey
    /// must not already be in activeElfs, or the Add in AddActiveElfView throws.
    /// </summary>
    public ElfView GetAssignedElf(int elfType, Vector3 pos, int elfKey) {
        ElfView tmpElfView = GetNewElf(elfType);
        tmpElfView.elfKey = elfKey;
        tmpElfView.transform.localPosition = pos;
        AddActiveElfView (tmpElfView);
        return tmpElfView;
    }

    public void AddActiveElfView(ElfView elf) {
        // Shows the view and rebinds its click handler to the current manager before adding it;
        // Dictionary.Add throws on a duplicate key.
        elf.Show ();
        AddElfViewClickHandler (elf);
        activeElfs.Add (elf.elfKey, elf);
        elf.name = elf.elfKey.ToString (); // Just to see the elfKey
    }

    private void AddElfViewClickHandler(ElfView elfView) {
        // The handler is assigned, not added, so views reused from the pool or re-added by
        // ExchangeElfs keep a single click handler.
        EventListener.Get (elfView.gameObject).onClick = (go, data) => {
            _battleManager.OnElfClicked(elfView);
        };
    }

    /// <summary>
    /// For each of the three items, shows the count badge when the player owns at least one and the
    /// price badge when the count is zero or less. Each badge is the parent object of its text.
    /// </summary>
    public void UpdateItemPanelInfo()
    {
        _txtBombPrice.text = Constants.itemPrice[Constants.Item.bomb].ToString();
        _txtMagicStickPrice.text = Constants.itemPrice[Constants.Item.fresher].ToString();
        _txtMagicBottlePrice.text = Constants.itemPrice[Constants.Item.bottle].ToString();

        int itemNum = dataService.GetItemNum(Constants.Item.bomb);
        _txtBombNum.text = itemNum.ToString();
        _txtBombNum.transform.parent.gameObject.SetActive(itemNum > 0);
        _txtBombPrice.transform.parent.gameObject.SetActive(itemNum <= 0);
        itemNum = dataService.GetItemNum(Constants.Item.fresher);
        _txtMagicStickNum.text = itemNum.ToString();
        _txtMagicStickNum.transform.parent.gameObject.SetActive(itemNum > 0);
        _txtMagicStickPrice.transform.parent.gameObject.SetActive(itemNum <= 0);
        itemNum = dataService.GetItemNum(Constants.Item.bottle);
        _txtMagicBottleNum.text = itemNum.ToString();
        _txtMagicBottleNum.transform.parent.gameObject.SetActive(itemNum > 0);
        _txtMagicBottlePrice.transform.parent.gameObject.SetActive(itemNum <= 0);
    }


    public void ShowCleanElfTip(int cellNum, int gainScore)
    {
        _txtBurstCellNumTip.text = cellNum.ToString();
        _txtBurstScoreTip.text = gainScore.ToString();
        // Stops any running hide timer, so an earlier tip cannot hide this one before its own two
        // seconds pass.
        if (_delayCloseCoroutine != null)
        {
            StopCoroutine(_delayCloseCoroutine);
        }
        _delayCloseCoroutine = StartCoroutine(DelayClose(_txtBurstCellNumTip.transform.parent.gameObject, 2.0f)); 
        // The burst tip replaces the bomb and magic stick tips, so only one tip shows at a time.
        _txtBurstCellNumTip.transform.parent.gameObject.SetActive(true);
        _txtBombTip.gameObject.SetActive(false);
        _txtMagicStickTip.gameObject.SetActive(false);
    }

    public Text txtGoalScore
    {
        get
        {
            return _txtGoalScore;
        }
    }

    // When fetch a ElfView from pool, we need to enter its elfType
    public ElfView GetNewElf(int elfType)
    {
        // Resets per-use state that a reused view may still carry: its type, its idle animation
        // and a lastTweenTime of zero.
        ElfView elf = GetSleepElfView ();
        elf.gameObject.SetActive (true);
        elf.elfType = elfType;
        elf.Idle();
        elf.lastTweenTime = 0;
        return elf;
    }

    public ElfView GetSleepElfView()
    {
        ElfView elf = null;
        // Reuses the queue head only when it reports isSleep. Otherwise a new view is made even if
        // the queue is not empty, and the head stays queued for a later call.
        if (_sleepElfPool.Count == 0 || !_sleepElfPool.Peek().isSleep)
        {
            // New views are parented to the elf container with unit scale and are not queued here;
            // DisposeElfView queues them later.
            var go = Instantiate(_elfViewPrefab);
            elf = go.GetComponent<ElfView>();
            elf.transform.SetParent(_elfContainerTF);
            elf.transform.localScale = Vector3.one;
        } 
        else 
        {
            elf = _sleepElfPool.Dequeue();
        }
        return elf;
    }

    /// <summary>
    /// Returns null for a key with no active elf, such as an empty cell.
    /// </summary>
    public ElfView GetActiveElfView(int elfKey) {
        ElfView elf;
        if (activeElfs.TryGetValue (elfKey, out elf)) {
            return elf;
        }
        return null;
    }

    public void ChangeActiveElfKey(ElfView elf, int newKey) {
        // Refuses when the target key is taken, including when newKey equals the current key, and
        // leaves the dictionary unchanged.
        if (activeElfs.ContainsKey (newKey)) {
            Debug.LogError (string.Format ("Cant change elfKey from {0} to {1}, because this key exists elf", elf.elfKey, newKey));
            return;
        }
        activeElfs.Remove (elf.elfKey);
        activeElfs.Add (newKey, elf);
        elf.elfKey = newKey;
        elf.name = elf.elfKey.ToString (); // Just to see the elfKey
    }

    /// <summary>
    /// Swaps the keys of two active views. Both keys must exist, or the indexer throws; positions
    /// are not changed here.
    /// </summary>
    public void ExchangeElfs(int key1, int key2) {
        ElfView elf1 = activeElfs [key1];
        ElfView elf2 = activeElfs [key2];
        // Both entries are removed before either is re-added, because adding elf1 under key2 while
        // elf2 still holds it would throw.
        activeElfs.Remove (key1);
        activeElfs.Remove (key2);
        elf1.elfKey = key2;
        elf2.elfKey = key1;
        // Re-adding also calls Show, rebinds the click handler and renames each view to its new
        // key.
        AddActiveElfView (elf1); 
        AddActiveElfView (elf2); 
    }

    /// <summary>
    /// Moves the view from activeElfs to the sleep queue. GetSleepElfView reuses it only once the
    /// view's isSleep flag is set.
    /// </summary>
    public void DisposeElfView(ElfView elf)
    {
        activeElfs.Remove (elf.elfKey);
        _sleepElfPool.Enqueue(elf);
    }

    /// <summary>
    /// Packs the grid indices into one int. With a divisor of 10, (3, 7) gives 37. yIndex must stay
    /// below ELF_XY_DIV_NUM for the key to be unique and reversible.
    /// </summary>
    public static int GetElfKey(int xIndex, int yIndex) {
        return xIndex * BattleConstants.ELF_XY_DIV_NUM + yIndex;
    }

    public static Vector3 GetElfPosition(int xIndex, int yIndex) {
        return new Vector3 (xIndex * BattleConstants.ELF_POSITION_OFFSET.x, yIndex * BattleConstants.ELF_POSITION_OFFSET.y, BattleConstants.ELF_POSITION_OFFSET.z);
    }

    /// <summary>
    /// Reverses GetElfKey. With a divisor of 10, key 37 gives yIndex 7 and xIndex (37 - 7) / 10 =
    /// 3, which yields the same position as the two-index overload.
    /// </summary>
    public static Vector3 GetElfPosition(int elfKey) {
        int yIndex = elfKey % BattleConstants.ELF_XY_DIV_NUM;
        int xIndex = (elfKey - yIndex) / BattleConstants.ELF_XY_DIV_NUM;
        return new Vector3 (xIndex * BattleConstants.ELF_POSITION_OFFSET.x, yIndex * BattleConstants.ELF_POSITION_OFFSET.y, BattleConstants.ELF_POSITION_OFFSET.z);
    }

    public void BlinkRandomElfs() {
        // Makes two random tries, each with its own delay of up to one second. A try can land on
        // an empty cell, which the null check skips, and both tries can pick the same cell.
        for (var i = 0; i < 2; i ++) {
            var randomX = Utils.RandomRange (0, BattleConstants.CellGrid.CAPACITY_WIDTH);
            var randomY = Utils.RandomRange (0, BattleConstants.CellGrid.CAPACITY_HEIGHT);
            float delay = Utils.RandomRange (0f, 1f);
            ElfView randomElf = GetActiveElfView (GetElfKey (randomX, randomY));
            if (randomElf != null) {
                randomElf.Blink (delay);
            }
        }
    }

    /// <summary>
    /// Returns the queue for cell types 1 to 5 and null for any other type, so callers must handle
    /// null.
    /// </summary>
    public Queue<ParticleSystem> GetSleepFxBallAnimPool(int cellType) {
        switch(cellType) {
            case 1: return _sleepFxBall1AnimPool;
            case 2: return _sleepFxBall2AnimPool;
            case 3: return _sleepFxBall3AnimPool;
            case 4: return _sleepFxBall4AnimPool;
            case 5: return _sleepFxBall5AnimPool; 
        }
        return null;
    }

    public void PlayCleanElfAnim(int type, Vector3 localFrom) {
        // Adds one inactive instance when the pool is empty, so the Dequeue below always succeeds.
        if (sleepBurstAnimsPool.Count == 0)
        {
            var go = Instantiate(cleanElfAnimPrefab);
            var goTransform = go.transform;
            goTransform.SetParent(elfContainerTF);
            goTransform.localScale = Vector3.one;
            go.SetActive(false);
            sleepBurstAnimsPool.Enqueue (go.GetComponent<ParticleSystem> ());
        }
        var cleanElfAnim = sleepBurstAnimsPool.Dequeue();
        cleanElfAnim.gameObject.SetActive(true);
        cleanElfAnim.Play();
        // A fixed offset from the given cell position places the effect; the position is set after
        // Play starts.
        cleanElfAnim.transform.localPosition = localFrom + new Vector3(31.5f,31f,1f);
        StartCoroutine(RecycleElfCleanAnim(cleanElfAnim));
    }

    // Recycle sleep cleanElfAnim obj
    private IEnumerator RecycleElfCleanAnim(ParticleSystem skAnim)
    {
        // Waits for the particle system's duration before hiding it. It then keeps at most five
        // idle instances in the pool and destroys the rest.
        yield return new WaitForSeconds(skAnim.duration);
        skAnim.gameObject.SetActive (false);
        if (sleepBurstAnimsPool.Count < 5) {
            sleepBurstAnimsPool.Enqueue (skAnim);
        } else {
            Destroy (skAnim.gameObject); // Release unused obj
        }
    }


    public Transform elfContainerTF
    {
        get
        {
            return _elfContainerTF;
        }
    }

    public void SetBattleManager(BattleFSMManager manager) {
        _battleManager = manager;
    }

    /// <summary>
    /// Colors the number by its score band, then inserts three tweens and a callback into the
    /// caller's sequence. The caller must play seq.
    /// </summary>
    public void PlayFlyingScoreAnim(int score, Vector3 from, float delay, ref Sequence seq) {
        Text flyingScore = GetIdileFlyingScore ();
        flyingScore.text = score.ToString ();
        // Example: a score of 20 fails the 5 and 15 checks and gets flyingTxtColor3.
        if (score <= 5) {
            flyingScore.color = flyingTxtColor1;
        } else if (score <= 15) {
            flyingScore.color = flyingTxtColor2;
        } else if (score <= 25) {
            flyingScore.color = flyingTxtColor3;
        } else if (score <= 35) {
            flyingScore.color = flyingTxtColor4;
        } else if (score <= 45) {
            flyingScore.color = flyingTxtColor5;
        } else if (score <= 55) {
            flyingScore.color = flyingTxtColor6;
        } else if (score <= 65) {
            flyingScore.color = flyingTxtColor7;
        } else if (score <= 75) {
            flyingScore.color = flyingTxtColor8;
        } else {
            flyingScore.color = flyingTxtColor9;
        }
        var trans = flyingScore.transform;
        trans.localPosition = from;
        trans.localScale = Vector3.zero;
        // Timing from delay d: pops in over 0.2s at d, flies to _flyingDestPos over 0.7s from d +
        // 0.2, shrinks over 0.2s from d + 0.9, and the callback runs at d + 1.1. Duration(true)
        // includes loops.
        float time = delay;
        Tweener tw = trans.DOScale (Vector3.one, 0.2f).SetEase (Ease.InBounce);
        seq.Insert (time, tw);
        time += tw.Duration (true);
        tw = trans.DOLocalMove (_flyingDestPos, 0.7f);
        seq.Insert (time, tw);
        time += tw.Duration (true);
        tw = trans.DOScale (Vector3.zero, 0.2f);
        seq.Insert (time, tw);
        time += tw.Duration (true);
        // The score is added only here, by parsing the current score text, so that text must hold
        // an integer; the total rises as each number arrives.
        seq.InsertCallback (time, () => {
            DisposeFlyingScore (flyingScore);
            SetCurrScore(int.Parse(_txtCurrScore.text) + score);
        });
    }

    /// <summary>
    /// Creates a new text from the template when the pool is empty, so the Dequeue below always
    /// succeeds.
    /// </summary>
    private Text GetIdileFlyingScore() {
        if (_txtFlyingScorePool.Count == 0) {
            var go = Instantiate (_txtFlyingScoreTemplate);
            var goTransform = go.transform;
            goTransform.SetParent (_flyingScoreContainerTF); 
            goTransform.localScale = Vector3.one;
            _txtFlyingScorePool.Enqueue (go.GetComponent<Text>());
        }
        var flyingScore = _txtFlyingScorePool.Dequeue ();
        flyingScore.gameObject.SetActive (true);
        return flyingScore;
    }

    private void DisposeFlyingScore(Text txtFlyingScore) {
        txtFlyingScore.gameObject.SetActive (false);
        // Kills any tweens left on the transform before the text goes back to the pool for reuse.
        txtFlyingScore.transform.DOKill ();
        _txtFlyingScorePool.Enqueue (txtFlyingScore);
    }

    public ViewManager viewManager
    {
        get
        {
            return ViewManager.GetInstance();
        }
    }

    /// <summary>
    /// Also shows how far the score is from the level's score1, clamped at zero: with score1 1000
    /// and score 1200 it shows 0. The countdown is skipped when its text is not assigned.
    /// </summary>
    public void SetCurrScore(int score) {
        _txtCurrScore.text = score.ToString ();
        if (_txtGoalScoreCountdown != null) {
            var goalCountdown = _battleManager.levelInfo.score1 - score;
            if (goalCountdown < 0) {
                goalCountdown = 0;
            }
            _txtGoalScoreCountdown.text = goalCountdown.ToString ();
        }
    }

    /// <summary>
    /// Hides the object after the delay unless StopCoroutine cancels it first.
    /// </summary>
    private System.Collections.IEnumerator DelayClose(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        go.SetActive(false);
    }

    public void UpdateDiamondDashBoard () {
        // Shows the diamond count capped at 99999; any larger value shows as 99999.
        _diamondDashboard.text = (dataService.diamond > 99999 ? 99999 : dataService.diamond).ToString ();
    }


    /// <summary>
    /// Same steps as ShowCleanElfTip: sets the numbers, restarts the two-second hide and hides both
    /// item tips.
    /// </summary>
    public void ShowBurstCellsTip(int cellNum, int gainScore) {
        _txtBurstCellNumTip.text = cellNum.ToString();
        _txtBurstScoreTip.text = gainScore.ToString();
        if (_delayCloseCoroutine != null)
        {
            StopCoroutine(_delayCloseCoroutine);
        }
        _delayCloseCoroutine = StartCoroutine(DelayClose(_txtBurstCellNumTip.transform.parent.gameObject, 2.0f)); 
        _txtBurstCellNumTip.transform.parent.gameObject.SetActive(true);
        _txtBombTip.gameObject.SetActive(false);
        _txtMagicStickTip.gameObject.SetActive(false);
    }

    public void CloseBurstCellsTip() {
        _txtBurstCellNumTip.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each usage tip hides the burst tip and the other usage tip, so only one tip stays visible.
    /// </summary>
    public void ShowBombUsageTip() {
        _txtBurstCellNumTip.transform.parent.gameObject.SetActive(false);
        _txtBombTip.gameObject.SetActive(true);
        _txtMagicStickTip.gameObject.SetActive(false);
    }

    public void CloseBombUsageTip() {
        _txtBombTip.gameObject.SetActive(false);
    }

    public void ShowMagicStickUsageTip() {
        _txtBurstCellNumTip.transform.parent.gameObject.SetActive(false);
        _txtBombTip.gameObject.SetActive(false);
        _txtMagicStickTip.gameObject.SetActive(true);
    }

    public void CloseMagicStickUsageTip() {
        _txtMagicStickTip.gameObject.SetActive(false);
    }

    private DataService dataService {
        get {
            return DataService.GetInstance();
        }
    }

    public void ShowVedioADButton() {
        _battleVedioADButton.SetActive (true);
    }

    public void CloseVedioADButton() {
        _battleVedioADButton.SetActive (false);
    }

    public SoundManager soundManager
    {
        get
        {
            return SoundManager.GetInstance();
        }
    }

    /// <summary>
    /// Returns effects inactive, so the caller must activate and place them. The scale is reset to
    /// 100 on every fetch.
    /// </summary>
    public SkeletonAnimation GetBonusItemEffect () {
        SkeletonAnimation effect;
        if (_bonusItemEffectPool.Count == 0) {
            effect = Instantiate (_bonusItemEffectTemp);
            effect.transform.parent = elfContainerTF;
            effect.gameObject.SetActive (false);
            _bonusItemEffectPool.Enqueue (effect);
        }
        effect = _bonusItemEffectPool.Dequeue ();
        effect.transform.localScale = Vector3.one * 100f;
        return effect;

    }

    /// <summary>
    /// Deactivates the effect and queues it again for GetBonusItemEffect.
    /// </summary>
    public void DisposeBonusItemEffect (SkeletonAnimation anim) {
        anim.gameObject.SetActive (false);
        _bonusItemEffectPool.Enqueue(anim);
    }

    /// <summary>
    /// Set in Awake; GetInstance returns this same reference to every caller.
    /// </summary>
    static BattleView _instance;

    public static BattleView GetInstance()
    {
        return _instance;
    }
}

/*
 * Runs the paid draw that picks the mode and monster HP for a bonus battle. Each draw charges
 * diamonds, rolls a mode and an HP tier, plays a two-step lottery animation and reports the result
 * through onRand. When the animation ends, the result panel appears with retry and start buttons.
 * Their handlers are attached only after a reveal and detached before a new draw or a start, so
 * neither button acts while the lottery plays. Each draw raises a shared counter, which raises the
 * next draw's cost up to a cap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class BonusBattleSelectView : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The first draw starts, and is charged, as soon as the view starts, so onRand must
        // already be set by then.
        RandomBattle();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    private void RandomBattle()
    {
        // The charge uses the count from before this draw increments it, so the retry price shown
        // after the reveal is the price of the following draw.
        DataService.GetInstance().diamond -= GetRandCost();
        BattleFSM.BattleFSMManager.GetInstance().view.UpdateDiamondDashBoard();
        _txtMonsterHp.text = string.Empty;
        // The same mode value picks the reveal clip and which of the two mode flags is shown.
        int modeType = Utils.RandomEnum<int>(BattleConstants.BattleMode.step, BattleConstants.BattleMode.timing);
        int monsterHp = RandomMonsterHp();
        DataService.GetInstance().bonusContinousRandCount++;
        _lottoAnim.gameObject.SetActive(true);
        _lottoAnim.Reset();
        _lottoAnim.skeleton.SetToSetupPose();
        _lottoAnim.state.SetAnimation(0, "CHOUJIANG2", false);
        string secondAnimName = modeType == BattleConstants.BattleMode.timing ? "CHOUJIANG3" : "CHOUJIANG4";
        _lottoAnim.state.AddAnimation(0, secondAnimName, false, 0);
        // The Complete event fires for each finished animation; the handler waits for the mode
        // reveal queued after the draw, then removes itself and shows the result panel.
        _lottoAnim.state.Complete += OnRandomComplete;
        _txtMonsterHp.text = monsterHp.ToString();
        _flagMode1.SetActive(modeType == BattleConstants.BattleMode.step);
        _flagMode2.SetActive(modeType == BattleConstants.BattleMode.timing);
        onRand(modeType, monsterHp);
    }

    /// <summary>
    /// Picks a tier and draws HP within it, times 100, so every value is a multiple of 100; the
    /// tiers start at 9000, 13000 and 17000 and do not overlap.
    /// </summary>
    public int RandomMonsterHp()
    {
        int level = GetMonsterHpLevel();
        switch (level)
        {
            case 1:
                return Utils.RandomRange(90, 121) * 100;
            case 2:
                return Utils.RandomRange(130, 161) * 100;
            case 3:
                return Utils.RandomRange(170, 201) * 100;
        }
        Debug.LogError("Unknow monster hp lvel : " + level);
        return 999999;
    }

    /// <summary>
    /// Odds depend on continueBattleCount, not on the counter that prices a draw. Reading rand as a
    /// percent roll, a count up to 5 gives 70/20/10 percent for tiers 1/2/3, 6 to 9 gives 30/50/20,
    /// and 10 or more gives 10/40/50. For example, rand 75 at count 7 is past 30 but under 80, so
    /// it gives tier 2.
    /// </summary>
    private int GetMonsterHpLevel()
    {
        int rand = Utils.RandomRange(0, 100);
        int bonusCount = DataService.GetInstance().continueBattleCount;
        if (bonusCount <= 5)
        {
            if (rand < 70)
            {
                return 1;
            }
            else if (rand < 90)
            {
                return 2;
            }
            return 3;
        }
        else if (6 <= bonusCount && bonusCount <= 9)
        {
            if (rand < 30)
            {
                return 1;
            }
            else if (rand < 80)
            {
                return 2;
            }
            return 3;
        }
        if (rand < 10)
        {
            return 1;
        }
        else if (rand < 50)
        {
            return 2;
        }
        return 3;
    }

    private void OnRandomComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).next != null)
            return;
        _retryCost.text = GetRandCost().ToString();
        // Every draw subscribes again, so the handler must come off here or the reveal code would
        // run twice on the next draw.
        _lottoAnim.state.Complete -= OnRandomComplete;
        _lottoAnim.gameObject.SetActive(false);
        _resultPanel.SetActive(true);
        _content.SetActive(false);
        _btnRandom.SetActive(true);
        _btnStart.SetActive(true);
        _resultPanelTween.DORestart();
        AddListeners();
    }

    private void AddListeners()
    {
        EventListener.Get(_btnRandom).onClick += OnBtnRandomClick;
        EventListener.Get(_btnStart).onClick += OnBtnStartClick;
    }

    private void RemoveListeners()
    {
        EventListener.Get(_btnRandom).onClick -= OnBtnRandomClick;
        EventListener.Get(_btnStart).onClick -= OnBtnStartClick;
    }

    private void OnBtnRandomClick(GameObject go, PointerEventData data)
    {
        SoundManager.GetInstance().PlayBtn2Sound();
        // With too few diamonds the listeners stay attached, so the player can still start with
        // the current result.
        if (DataService.GetInstance().diamond < GetRandCost())
        {
            onLackMoney();
            return;
        }
        // Detached before drawing because the reveal handler attaches them again.
        RemoveListeners();
        _lottoAnim.gameObject.SetActive(true);
        _resultPanel.SetActive(false);
        RandomBattle();
    }

    private void OnBtnStartClick(GameObject go, PointerEventData data)
    {
        RemoveListeners();
        onStart();
        SoundManager.GetInstance().PlayBtn2Sound();
    }

    public int GetRandCost()
    {
        // Cost grows linearly with the draw count; for example, a count of 2 costs twice
        // BONUS_BATTLE_RAND, unless that exceeds the cap of 300.
        int cost = DataService.GetInstance().bonusContinousRandCount * BattleConstants.BONUS_BATTLE_RAND;
        return cost > 300 ? 300 : cost;
    }

    public DataService dataService
    {
        get
        {
            return DataService.GetInstance();
        }
    }

    public SoundManager soundManager
    {
        get
        {
            return SoundManager.GetInstance();
        }
    }

    public ViewManager viewManager
    {
        get
        {
            return ViewManager.GetInstance();
        }
    }

    [SerializeField]
    private SkeletonAnimation _lottoAnim;
    [SerializeField]
    private GameObject _flagMode1;
    [SerializeField]
    private GameObject _flagMode2;
    [SerializeField]
    private Text _txtMonsterHp;
    [SerializeField]
    private GameObject _btnRandom;
    [SerializeField]
    private GameObject _btnStart;
    [SerializeField]
    private Text _retryCost;
    [SerializeField]
    private GameObject _resultPanel;
    [SerializeField]
    private DOTweenAnimation _resultPanelTween;
    [SerializeField]
    private GameObject _content;

    public Callback<int, int> onRand;
    public Callback onStart;
    public Callback onLackMoney;
}

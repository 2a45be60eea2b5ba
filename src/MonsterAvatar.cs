/*
 * Drives the monster's Spine skeleton and its name, level and health display. Act fills the {0}
 * placeholder of an action template with a prefix chosen from monsterType, then starts that
 * animation. One-shot actions either return to the looping idle or run a caller's callback from
 * the Complete event. Health appears as a slider and a second, trailing bar, both sized by
 * maxValue minus the current value. Start plays the appear action.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Spine;

public class MonsterAvatar : MonoBehaviour
{
    public const string MONSTER_APPEAR  			= "{0}_appear";			//瞪眼
    public const string MONSTER_DISAPPEAR  			= "{0}_disappear";		//飞了
    public const string MONSTER_HAPPY  				= "{0}_happy";      	//开心
    public const string MONSTER_ANGRY  				= "{0}_angry";   		//生气
    public const string MONSTER_IDILE  				= "{0}_idile";      	//待机
    public const string MONSTER_SURPRISE  			= "{0}_surprise";   	//惊吓
    public const string MONSTER_UNDERSLIGHTATTACK  	= "{0}_underattack1";   //被轻击
    public const string MONSTER_UNDERNORMALATTACK  	= "{0}_underattack2";	//被中击
    public const string MONSTER_UNDERHEAVYATTACK  	= "{0}_underattack3";   //重击

    [SerializeField]
    private SkeletonAnimation _animation;

    [SerializeField]
    private Text _monsterName;

    [SerializeField]
    private Text _monsterLv;

    [SerializeField]
    private Slider _hp;

    [SerializeField]
    private RectTransform _hpFollowRT;

    private static MonsterAvatar _instance;

    /// <summary>
    /// Cached full size of the trailing bar; zero means it has not been read yet.
    /// </summary>
    private Vector2 _hpFillSize = Vector2.zero;

    /// <summary>
    /// Selects the animation prefix in Act: -1 is its own case, multiples of 5 use the boss set,
    /// and other values use their own level set.
    /// </summary>
    public int monsterType = 1;

    private void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        ActAppear();
    }

    public void Act(string actionName, bool isLoop)
    {
        // -1 is checked first; after that, 0 and every multiple of 5 map to boss. For example,
        // MONSTER_HAPPY gives lv3_happy for type 3 and boss_happy for type 10.
        if (monsterType == -1)
        {
            _animation.AnimationName = string.Format(actionName, "hongbao");
        }
        else if (monsterType % 5 == 0)
        {
            _animation.AnimationName = string.Format(actionName, "boss");
        }
        else
        {
            _animation.AnimationName = string.Format(actionName, "lv" + monsterType);
        }
        _animation.loop = isLoop;
        _animation.Reset();
    }

    public void ActAppear()
    {
        Act(MONSTER_APPEAR, false);
        _animation.state.Complete += OnActComplete;
    }

    public void ActAppear(Callback callback)
    {
        Act(MONSTER_APPEAR, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActDisappear(Callback callback)
    {
        Act(MONSTER_DISAPPEAR, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActHappy(Callback callback)
    {
        Act(MONSTER_HAPPY, true);
        // The happy loop goes on; the callback runs once, at the end of its first loop.
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { if (loopCount == 1) callback(); };
    }

    public void ActHappy()
    {
        Act(MONSTER_HAPPY, false);
        _animation.state.Complete += OnActComplete;
    }

    public void ActAngry()
    {
        Act(MONSTER_ANGRY, false);
        _animation.state.Complete += OnActComplete;
    }

    public void ActPersistentAngry()
    {
        Act(MONSTER_ANGRY, true);
    }

    public void ActAngry(Callback callback)
    {
        Act(MONSTER_ANGRY, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActIdile()
    {
        Act(MONSTER_IDILE, true);
    }

    public void ActSurprise()
    {
        Act(MONSTER_SURPRISE, false);
        _animation.state.Complete += OnActComplete;
    }

    public void ActSurprise(Callback callback)
    {
        Act(MONSTER_SURPRISE, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActUnderSlightAttack(Callback callback)
    {
        Act(MONSTER_UNDERSLIGHTATTACK, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActUnderNormalAttack(Callback callback)
    {
        Act(MONSTER_UNDERNORMALATTACK, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActUnderHeavyAttack(Callback callback)
    {
        Act(MONSTER_UNDERHEAVYATTACK, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

	public void SetName(string name)
	{
        _monsterName.text = name;
	}

    public void SetNameHeight(Vector3 pos)
    {
        _monsterName.transform.localPosition = pos;
    }

	public void SetLevel(int level)
	{
        // A level of -1 blanks the label. Any other value shows as LV followed by the number, e.g.
        // LV7.
        if (level == -1)
        {
            _monsterLv.text = string.Empty;
        }
        else
        {
		    _monsterLv.text = "LV" + level;
        }
	}

    public Vector2 hpFillSize
    {
        get
        {
            // Read lazily from the trailing bar's sizeDelta on first use. If that size is itself
            // zero, it is read again on each call.
            if (_hpFillSize.Equals(Vector2.zero))
            {
                _hpFillSize = _hpFollowRT.sizeDelta;
            }

            return _hpFillSize;
        }
    }

    /// <summary>
    /// The slider value is the lost amount, maxVal minus currVal. With maxVal 100 and currVal 70,
    /// it tweens to 30 over 0.5 seconds.
    /// </summary>
    public void ResetHp(int maxVal, int currVal)
    {
        _hp.maxValue = maxVal;

        DOTween.To(delegate () { return _hp.value; }, delegate (float x) { _hp.value = x; }, maxVal - currVal, 0.5f)
            .OnComplete(delegate ()
            {
                _hpFollowRT.gameObject.SetActive(true);
                // Width scales with the lost fraction: a bar 200 wide, with 30 lost out of 100,
                // becomes 60 wide.
                _hpFollowRT.sizeDelta = new Vector2(hpFillSize.x * (_hp.maxValue - currVal) / _hp.maxValue, hpFillSize.y);
            });

        // This runs right after the tween is created, so the trailing bar stays hidden until the
        // OnComplete above shows it at its new width.
        _hpFollowRT.gameObject.SetActive(false);
    }

    public void ChangeHp(int currVal)
    {
        // Relies on the maxValue last set by ResetHp.
        DOTween.To(delegate () { return _hp.value; }, delegate (float x) { _hp.value = x; }, _hp.maxValue - currVal, 0.5f);
        float width = hpFillSize.x * (_hp.maxValue - currVal) / _hp.maxValue;
        // The trailing bar waits 0.5 seconds, the slider's tween length, before resizing. A
        // currVal above maxValue would give a negative width, which is clamped to 0. With maxValue
        // 100, currVal 40 and a bar 200 wide, the width is 120.
        _hpFollowRT.DOSizeDelta(new Vector2(width > 0 ? width : 0, hpFillSize.y), 0.5f).SetDelay(0.5f);
    }

    public void SetHpVisible(bool visible)
    {
        _hp.gameObject.SetActive(visible);
    }

    private void OnActComplete(Spine.AnimationState state, int trackIdx, int loopCount)
    {
        ActIdile();
    }

	/// <summary>
	/// Returns the last instance to run Awake, or null before any has.
	/// </summary>
	public static MonsterAvatar GetInstance()
	{
		return _instance;
	}
}

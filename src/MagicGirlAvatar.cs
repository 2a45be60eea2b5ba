/*
 * Drives the player character's Spine skeleton. Each action method plays a named animation through
 * Act, and SetMagicStick stores which stick attachment to show. Act reapplies that stick after
 * every reset, so a stick chosen once carries over to later animations. One-shot actions either
 * run a caller's callback from the animation state's Complete event or, for the happy action, fall
 * back to the looping idle. Awake records the component in a static field that GetInstance
 * returns.
 */
using UnityEngine;
using Spine;

public class MagicGirlAvatar : MonoBehaviour
{
    public const string MAGICGIRL_IDILE             = "monv_idile";
    public const string MAGICGIRL_HAPPY             = "monv_happy";
    public const string MAGICGIRL_SLIGHT_ATTACK     = "monv_attack1";
    public const string MAGICGIRL_NORMAL_ATTACK     = "monv_attack2";
    public const string MAGICGIRL_HEAVY_ATTACK      = "monv_attack3";
    public const string MAGICGIRL_FAILURE           = "monv_lose";
    public const string MAGICGIRL_VICTORY           = "monv_win";

    [SerializeField]
    private SkeletonAnimation _animation;

    private static MagicGirlAvatar _instance;
    /// <summary>
    /// Attachment name for the stick slot. It is null until SetMagicStick gets a known type, and an
    /// unknown type sets it back to null.
    /// </summary>
    private string _stickAttachmentName;
  
    private void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start ()
    {
       
    }

    /// <summary>
    /// An unknown type logs an error and returns before the skeleton is touched. The attachment now
    /// showing stays on screen, but the stored name is cleared for later Act calls.
    /// </summary>
    public void SetMagicStick(int stickType)
    {
        switch (stickType)
        {
            case BattleConstants.StickType.common:
                _stickAttachmentName = "ff (7)";
                break;
            case BattleConstants.StickType.stars:
                _stickAttachmentName = "mofabang (4)";
                break;
            case BattleConstants.StickType.love:
                _stickAttachmentName = "mofabang (1)";
                break;
            case BattleConstants.StickType.angel:
                _stickAttachmentName = "mofabang (3)";
                break;
            case BattleConstants.StickType.king:
                _stickAttachmentName = "mofabang (2)";
                break;
            default:
                Debug.LogError("Unknow stick type: " + stickType);
                _stickAttachmentName = null;
                return;
        }      

        _animation.skeleton.SetAttachment("wuqi", _stickAttachmentName);
    }

    public void Act(string actionName, bool isLoop)
    {
        _animation.AnimationName = actionName;
        _animation.loop = isLoop;
        _animation.Reset();
        _animation.skeleton.SetAttachment("wuqi", _stickAttachmentName);
    }

    public void ActIdile()
    {
        Act(MAGICGIRL_IDILE, true);
    }

    public void ActHappy()
    {
        Act(MAGICGIRL_HAPPY, false);
        _animation.state.Complete += OnActComplete;
    }

    public void ActSlightAttack(Callback callback)
    {
        Act(MAGICGIRL_SLIGHT_ATTACK, false);
        // The caller's callback runs, with no arguments, each time the state raises Complete.
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActNormalAttack(Callback callback)
    {
        Act(MAGICGIRL_NORMAL_ATTACK, false);
        _animation.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActHeavyAttack(Callback callback)
    {
        Act(MAGICGIRL_HEAVY_ATTACK, false);
        _animation.state.Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount) { callback(); };
    }

    public void ActFailure()
    {
        Act(MAGICGIRL_FAILURE, false);
    }

    public void ActVictory()
    {
        Act(MAGICGIRL_VICTORY, true);
    }

	/// <summary>
	/// Returns the component that ran Awake most recently, or null if none has.
	/// </summary>
	public static MagicGirlAvatar GetInstance()
	{
		return _instance;
	}

    private void OnActComplete(Spine.AnimationState state, int trackIdx, int loopCount)
    {
        ActIdile();
    }
}

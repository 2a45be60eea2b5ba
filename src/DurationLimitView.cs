using UnityEngine;
using BattleFSM;
using UnityEngine.UI;

public class DurationLimitView : MonoBehaviour
{
	public BattleFSMManager battleManager { get { return BattleFSMManager.GetInstance (); } }

	/// <summary> 步数图标 </summary>
	[SerializeField]
	GameObject _iconStep;
	/// <summary> 倒计时图标 </summary>
	[SerializeField]
	GameObject _iconTiming;

	/// <summary> 限制条件文本 </summary>
	[SerializeField]
	Text _txt;

	/// <summary> 兔子的动画 </summary>
	[SerializeField]
	SkeletonAnimation _rabbitAnim;

	float _lastTime;

	bool _start;

	void Update ()
	{
		// The label refreshes once per second of scaled game time, and only after StartCountdown
		// has been called; it keeps to whole seconds from the countdown's start, so frame overshoot
		// does not add up and skip a value.
		if (this._start && Time.time - this._lastTime >= 1f) {
			this._lastTime += Mathf.Floor (Time.time - this._lastTime);

			switch (this.battleManager.levelInfo.mode) {
			case BattleConstants.BattleMode.normal:
				// 没有限制条件
				break;
			case BattleConstants.BattleMode.step:
				// 步数
				UpdateView (this.battleManager.levelInfo.step - this.battleManager.stepNum);
				break;
			case BattleConstants.BattleMode.timing:
				// 倒计时
				UpdateView (Mathf.CeilToInt (this.battleManager.levelInfo.time - (Time.time - this.battleManager.startTimePoint)));
				break;
			}
		}
	}

	/// <summary> 初始化各种显示数据 </summary>
	public void Init ()
	{
		switch (this.battleManager.levelInfo.mode) {
		case BattleConstants.BattleMode.normal:
			// 没有限制条件
			this._start = false;
			gameObject.SetActive (false);
			break;
		case BattleConstants.BattleMode.step:
			// 步数
			this.gameObject.SetActive (true);

			this._iconStep.SetActive (true);
			this._iconTiming.SetActive (false);

			UpdateView (this.battleManager.levelInfo.step - this.battleManager.stepNum);
			break;
		case BattleConstants.BattleMode.timing:
			// 倒计时
			this.gameObject.SetActive (true);

			this._iconStep.SetActive (false);
			this._iconTiming.SetActive (true);

			// Before the countdown starts, the value is rounded up from the seconds already
			// elapsed, as the countdown itself does.
			UpdateView (Mathf.CeilToInt (this.battleManager.levelInfo.time - this.battleManager.initPastSec));
			break;
		}
		// The countdown never starts in Init; StartCountdown has to be called separately.
		this._start = false;
	}

	void UpdateView (int limit)
	{
		switch (this.battleManager.levelInfo.mode) {
		case BattleConstants.BattleMode.normal:
			break;
		case BattleConstants.BattleMode.step:
			if (limit < 0) {
				limit = 0;
			}
			this._txt.text = limit.ToString ();
			break;
		case BattleConstants.BattleMode.timing:
			if (limit < 0) {
				limit = 0;
			}

			// Values over 60 show as minutes and seconds, so 125 shows as "2:05", while exactly 60
			// shows as "60".
			this._txt.text = limit > 60 ? string.Format ("{0}:{1}", limit / 60, (limit % 60).ToString ().PadLeft (2, '0')) : limit.ToString ();

			// The rabbit warning plays at 5 and 10 seconds left; each time it plays, a Complete
			// handler is added and later removed by OnRabbitAnimComplete.
			if (limit == 5 || limit == 10) {
				switch (BattleFSMManager.GetInstance ().fsmMachine.GetCurrentStateType ()) {
				case BattleConstants.FSMState.FAILURE:
					break;
				default:
					this._rabbitAnim.gameObject.SetActive (true);
					this._rabbitAnim.Reset ();
					this._rabbitAnim.AnimationName = limit == 5 ? "time1" : "time2";

					this._rabbitAnim.state.Complete += OnRabbitAnimComplete;

					break;
				}
			}
			break;
		}
	}

	public void StartCountdown ()
	{
		if (!this._start) {
			// The start point is set back by initPastSec on the first start only, which keeps
			// elapsed time across a resume.
			this.battleManager.startTimePoint = Time.time - this.battleManager.initPastSec;
			this._lastTime = this.battleManager.startTimePoint;
		}

		this._start = true;
	}

	void OnRabbitAnimComplete (Spine.AnimationState state, int trackIndex, int loopCount)
	{
		this._rabbitAnim.state.Complete -= OnRabbitAnimComplete;

		this._rabbitAnim.gameObject.SetActive (false);
	}
}

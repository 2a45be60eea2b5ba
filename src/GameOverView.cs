/*
 * Shows the end-of-game summary: four numbers count up from 0 to their final values, the frame
 * drops in from below and a monster idle animation plays. Buttons hand control back through
 * onGotoMain and onGotoLevel1. The ranking button hides this panel by scaling it to zero while a
 * ranking view is open, and the panel comes back when that view closes.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class GameOverView : MonoBehaviour
{
	public ViewManager viewManager { get { return ViewManager.GetInstance (); } }
	public SoundManager soundManager { get { return SoundManager.GetInstance (); } }

	/// <summary> 历史最大过关数 </summary>
	[SerializeField]
	Text _currMaxPassLevel;
	/// <summary> 历史最大伤害值 </summary>
	[SerializeField]
	Text _currMaxDmg;
	/// <summary> 当前得分 </summary>
	[SerializeField]
	Text _currScore;
	/// <summary> 历史最大得分 </summary>
	[SerializeField]
	Text _bestScore;
	/// <summary> 背景框Trans </summary>
	[SerializeField]
	public Transform _frameTF;
	/// <summary> 怪物动画 </summary>
	[SerializeField]
	public SkeletonAnimation _monsterAnim;
	/// <summary> 排行按鈕 </summary>
	[SerializeField]
	GameObject _btnRanking;
	/// <summary> 返回主页按鈕 </summary>
	[SerializeField]
	GameObject _btnMain;
	/// <summary> 重新开始按鈕 </summary>
	[SerializeField]
	GameObject _btnContinuous;

	/// <summary> 回调事件（返回主界面） </summary>
	public Callback onGotoMain;

	/// <summary> 回调事件（返回地1关） </summary>
	public Callback onGotoLevel1;

	RankingView _rankingView;

	/// <summary>
	/// Handlers are assigned with = rather than +=, so any earlier click handler on these buttons
	/// is replaced.
	/// </summary>
	void Start ()
	{
		EventListener.Get (_btnRanking).onClick = OnBtnRankingClick;
		EventListener.Get (_btnMain).onClick = (go,data)=>{
			this.onGotoMain ();
			this.soundManager.PlayBtn2Sound();
		};
		EventListener.Get (_btnContinuous).onClick = OnBtnContinueClick;
	}

	/// <summary> 显示 </summary>
	public void Show (int currMaxPassLevel, int currMaxDmg, int currScore, int bestScore)
	{
		// The Z move serves only as a one-second timer that starts after 0.5 s. Each update sets
		// the text to the final value times the elapsed fraction, floored, so a score of 80 reads
		// 40 halfway through.
		Tweener maxPassLevelTweener = this._currMaxPassLevel.transform.DOLocalMoveZ (this._currMaxPassLevel.transform.localPosition.z + 10, 1).SetDelay (0.5f);
		maxPassLevelTweener.OnUpdate (() => {
			this._currMaxPassLevel.text = Mathf.FloorToInt (currMaxPassLevel * maxPassLevelTweener.ElapsedPercentage ()).ToString ();
		});

		Tweener maxDmgTweener = this._currMaxDmg.transform.DOLocalMoveZ (this._currMaxDmg.transform.localPosition.z + 10, 1).SetDelay (0.5f);
		maxDmgTweener.OnUpdate (() => {
			this._currMaxDmg.text = Mathf.FloorToInt (currMaxDmg * maxDmgTweener.ElapsedPercentage ()).ToString ();
		});

		Tweener currScoreTweener = this._currScore.transform.DOLocalMoveZ (this._currScore.transform.localPosition.z + 10, 1).SetDelay (0.5f);
		currScoreTweener.OnUpdate (() => {
			this._currScore.text = Mathf.FloorToInt (currScore * currScoreTweener.ElapsedPercentage ()).ToString ();
		});
		Tweener bestScoreTweener = this._bestScore.transform.DOLocalMoveZ (this._bestScore.transform.localPosition.z + 10, 1).SetDelay (0.5f);
		bestScoreTweener.OnUpdate (() => {
			this._bestScore.text = Mathf.FloorToInt (bestScore * bestScoreTweener.ElapsedPercentage ()).ToString ();
		});

		// The frame starts at y -3000 and eases in to y 83 over 0.5 s.
		this._frameTF.localPosition = new Vector3 (0, -3000f, 0);
		this._frameTF.DOLocalMoveY (83, 0.5f).SetEase (Ease.InExpo);

		this.gameObject.SetActive (true);

		this._monsterAnim.Reset ();
		this._monsterAnim.skeleton.SetToSetupPose ();
		// In normal mode the name is "lv" plus currMaxPassLevel modulo Constants.MONSTER_TOTAL,
		// followed by _idile; other modes use boss_idile.
		this._monsterAnim.AnimationName = string.Format ("{0}_idile", BattleFSM.BattleFSMManager.GetInstance ().levelInfo.mode == BattleConstants.BattleMode.normal ? "lv" + currMaxPassLevel % Constants.MONSTER_TOTAL : "boss");
	}

	void OnBtnRankingClick (GameObject btn, PointerEventData data)
	{
		// Scaling to zero hides the panel while it stays active.
		this.transform.localScale = Vector3.zero;

		var rankingObj = ViewManager.GetInstance ().ShowView ("RankingView");
		this._rankingView = rankingObj.GetComponent<RankingView> ();
		this._rankingView.onClose += OnRankingViewClose;
		this.soundManager.PlayBtn2Sound ();
	}

	void OnRankingViewClose ()
	{
		// Unsubscribing first means a later close event from that ranking view no longer reaches
		// this panel.
		this._rankingView.onClose -= OnRankingViewClose;
		ViewManager.GetInstance ().CloseView (this._rankingView.gameObject);
		this._rankingView = null;

		this.transform.localScale = Vector3.one;
	}

	void OnBtnContinueClick (GameObject go, PointerEventData data)
	{
		this.onGotoLevel1 ();
		this.soundManager.PlayBtn2Sound();
	}

	void Close ()
	{
		this.onGotoMain ();
		this.soundManager.PlayBtn2Sound();
	}
}

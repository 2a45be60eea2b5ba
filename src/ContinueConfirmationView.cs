/*
 * Runs the timed offer to continue a lost level: a dial drains over
 * Constants.CONTINUE_VIEW_KEEPTIME while background music is off and a clock sound plays. The
 * player's choice goes out through onSelect. Paying with diamonds or cancelling ends the offer at
 * once, and running out of time counts as declining. With too few diamonds, game time freezes and
 * the store opens. When the store closes, time resumes and the dial restarts from full rather than
 * from where it paused.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BattleFSM;

public class ContinueConfirmationView : MonoBehaviour
{
	public BattleFSMManager battleManager { get { return BattleFSMManager.GetInstance (); } }
	public DataService dataService { get { return DataService.GetInstance (); } }
	public ViewManager viewManager { get { return ViewManager.GetInstance (); } }
	public SoundManager soundManager { get { return SoundManager.GetInstance (); } }

	/// <summary>
	/// Receives true when the player paid to continue, and false on cancel or timeout; this is the
	/// inverse of Close's argument.
	/// </summary>
	public Callback<bool> onSelect;

	StoreView _storeView;
	LackDiamondConfirmationView _lackDiamondView;

	/// <summary>
	/// 确认按钮
	/// </summary>
	[SerializeField]
	GameObject _btnYes;
	/// <summary>
	/// 取消按钮
	/// </summary>
	[SerializeField]
	GameObject _btnNo;
	/// <summary>
	/// 倒计时图片
	/// </summary>
	[SerializeField]
	Image _countdown;
	/// <summary>
	/// 秒PointerTF
	/// </summary>
	[SerializeField]
	Transform _secPointerTF;
	/// <summary>
	/// 金币text
	/// </summary>
	[SerializeField]
	Text _money;
	void Start ()
	{
		Show ();
	}

	void Show ()
	{
		EventListener.Get (_btnYes).onClick += OnBtnYesClick;
		EventListener.Get (_btnNo).onClick += OnBtnNoClick;

		PlayDialAnim ();

		SoundManager.GetInstance ().SetBgMusicOff ();
		SoundManager.GetInstance ().PlayClockSound ();
	}

	/// <summary> 显示续关所需金钱 </summary>
	public void SetCostMoney (int money)
	{
		_money.text = "x" + money;
	}

	/// <summary> 确认续关 </summary>
	void OnBtnYesClick (GameObject btn, PointerEventData data)
	{
		// The price grows with savingRetryCount: with 2 earlier retries it is 10 * 3 = 30
		// diamonds, and it is deducted only when the balance covers all of it.
		if (this.dataService.diamond >= 10 * (this.dataService.savingRetryCount + 1)) {
			this.dataService.diamond -= 10 * (this.dataService.savingRetryCount + 1);

			Close (false);
		} else {
			// Zeroing the time scale freezes the dial tweens, which run on scaled time by default,
			// so the countdown cannot expire while the store is open.
			OnPauseContinueView ();

			this._storeView = this.viewManager.ShowView<StoreView> ("StoreView");
			this._storeView.onClose += OnStoreViewClose;

			this._storeView.transform.SetAsLastSibling ();
		}

		soundManager.PlayBtn2Sound ();
	}

	/// <summary> 取消续关 </summary>
	void OnBtnNoClick (GameObject btn, PointerEventData data)
	{
		EventListener.Get (_btnNo).onClick -= OnBtnNoClick;

		Close (true);

		soundManager.PlayBtn2Sound ();
	}

	/// <summary> 钻石不足弹框关闭回调 </summary>
	void OnLackDiamondConfirmationClose (bool willPurchaseDiamond)
	{
		this._lackDiamondView.onClose -= OnLackDiamondConfirmationClose;

		this.viewManager.CloseView (this._lackDiamondView.gameObject);
		this._lackDiamondView = null;

		if (willPurchaseDiamond) {
			this._storeView = this.viewManager.ShowView<StoreView> ("StoreView");
			this._storeView.onClose += OnStoreViewClose;

			this._storeView.transform.SetAsLastSibling ();
		} else {
			OnResumeContinueView ();
		}
	}

	void OnStoreViewClose ()
	{
		this._storeView.onClose -= OnStoreViewClose;

		this.viewManager.CloseView (this._storeView.gameObject);
		this._storeView = null;

		OnResumeContinueView ();
	}

	void OnPauseContinueView ()
	{
		Time.timeScale = 0;
	}

	void OnResumeContinueView ()
	{
		Time.timeScale = 1;

		PlayDialAnim ();
	}

	/// <summary> 播放倒计时动画 </summary>
	void PlayDialAnim ()
	{
		// Killing earlier tweens first lets a restart after the store begin cleanly from full fill
		// and zero rotation.
		this._countdown.DOKill ();
		this._countdown.fillAmount = 1;
		// Fill and pointer run for the same duration, so one pointer turn matches the dial
		// emptying; reaching the end counts as declining.
		this._countdown.DOFillAmount (0, Constants.CONTINUE_VIEW_KEEPTIME).OnComplete (() => {
			Close (true);
		});

		this._secPointerTF.DOKill ();
		this._secPointerTF.localRotation = Quaternion.Euler (Vector3.zero);
		this._secPointerTF.DOLocalRotate (new Vector3 (0, 0, -360), Constants.CONTINUE_VIEW_KEEPTIME, RotateMode.FastBeyond360);
	}

	/// <summary> 暂停倒计时动画 </summary>
	public void PauseDialAnim ()
	{
		this._countdown.DOPause ();
		this._secPointerTF.DOPause ();
	}

	/// <summary> 继续倒计时动画 </summary>
	public void ContinueDialAnim ()
	{
		this._countdown.DOPlay ();
		this._secPointerTF.DOPlay ();
	}

	void Close (bool isGameOver)
	{
		this._countdown.DOKill ();

		onSelect (!isGameOver);

		SoundManager.GetInstance ().StopClockSound ();
	}
}

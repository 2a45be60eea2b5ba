/*
 * Drives the login screen. Show subscribes the menu buttons, opens the daily rewards view when the
 * last claim is at least a day old, activates extra items for certain SDK types and starts the
 * login music. Any overlay opened from here removes the button listeners and adds them back when
 * it closes, so the menu ignores clicks in the meantime. Escape either disposes the SDK bridge
 * directly or opens one logout confirmation whose answer quits the app or dismisses it. Start
 * closes this view and opens StartView.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class LoginView : MonoBehaviour {
	[SerializeField]
	private SkeletonAnimation _loginAnim;
	[SerializeField]
	private GameObject _btnStart;
	[SerializeField]
	private GameObject _btnWebsite;

	[SerializeField]
	private GameObject _btnCustomerService;

	[SerializeField]
	private GameObject _btnViewSingin;

	[SerializeField]
	private GameObject _customerService;

	[SerializeField]
	private GameObject _btnCustomerServiceClose;

	[SerializeField]
	private DOTweenAnimation _dotweenAnim;


	[SerializeField]
	private DailyRewardsView _dailyRewardsView;

	[SerializeField]
	private GameObject _btnMoreGameForCT;
	
	private RestoreBattleStateConfirmationView _resumeLevelView;
	private LogoutView _logoutView;

	[SerializeField]
	private GameObject _cmExtraTitle1,_cmExtraTitle2;


	void Start () {
		Show();
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Debug.Log("ISPBridge :" + SDKManager.GetInstance().ispBridge.ispType);
			// For these four SDK types the bridge's Dispose handles leaving; no confirmation view
			// is shown.
			if (SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.DX || 
			   SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CT  ||
			   SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CM3  ||
			   SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CM4 ) {
				SDKManager.GetInstance().ispBridge.Dispose();
			} else {
				// The null check keeps at most one logout view open; OnLogoutViewSelect clears the
				// reference only when the player declines.
				if (_logoutView == null) {
					GameObject go = viewManager.ShowView("LogoutView");
					_logoutView = go.GetComponent<LogoutView>();
					_logoutView.onSelect += OnLogoutViewSelect;
				}
			}
		}
	}

	public void Show() {
		// Listeners are added before the rewards check because ShowDailyRewardsView removes them
		// and the close handler adds them back, leaving exactly one subscription per button.
		AddBtnsListening();

		// A positive day span between the last claim timestamp and now opens the rewards view in
		// sign-in mode.
		if (Utils.GetDaySpan(dataService.lastGainDailyRewardsTimestamp, Utils.currentTimestamp) > 0) {
			ShowDailyRewardsView();
		}

		_loginAnim.Reset();

		// These activations are never undone here, so a later Show call leaves any items already
		// shown still visible.
		if(SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CT) {
			//以下功能为电信特制
			_btnMoreGameForCT.SetActive(true);
		}

		if(SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CM3) {
			//以下功能为CM3u 
			_cmExtraTitle1.SetActive(true);
		}

		if(SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.CM4) {
			//以下功能为CM4
			_cmExtraTitle2.SetActive(true);
		}

		// These two SDK types reuse the same extra titles as CM3 and CM4.
		if(SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.PELNEBEX_ZALLAVEL) {
			_cmExtraTitle1.SetActive(true);
		}

		if(SDKManager.GetInstance().ispBridge.ispType == SDKTYPE.PELNEBEX_TELLARIA) {
			_cmExtraTitle2.SetActive(true);
		}

		soundManager.PlayLoginBgMusic();
	}
	
	private void ShowDailyRewardsView() {
		RemoveBtnsListening();
		
		GameObject go = viewManager.ShowView("DailyRewardsView");
		_dailyRewardsView = go.GetComponent<DailyRewardsView>();
		_dailyRewardsView.onClose += OnDailyRewardsViewClosed;
		// Signin is the automatic daily claim path; the sign-in button uses Review instead, and
		// both paths share OnDailyRewardsViewClosed.
		_dailyRewardsView.Signin();
	}
	
	private void OnDailyRewardsViewClosed() {
		// Unsubscribing before closing stops a later onClose from reaching this handler while
		// _dailyRewardsView is null.
		_dailyRewardsView.onClose -= OnDailyRewardsViewClosed;
		viewManager.CloseView(_dailyRewardsView.gameObject);
		_dailyRewardsView = null;
		
		_loginAnim.Reset();
		AddBtnsListening();
	}
	
	private void AddBtnsListening() 
	{
		EventListener.Get(_btnStart).onClick += OnBtnStartClick;
		EventListener.Get(_btnWebsite).onClick += OnBtnWebsiteClick;
		EventListener.Get(_btnCustomerService).onClick += OnBtnCustomerServiceClick;
		EventListener.Get(_btnViewSingin).onClick += OnBtnViewSigninClick;

		// The more-game handler is attached for every SDK type, but its button is only activated
		// for CT.
		EventListener.Get(_btnMoreGameForCT).onClick += OnBtnMoreGameClick;
	}
	
	private void RemoveBtnsListening() 
	{
		// Removing a handler that is not attached leaves the delegate unchanged, so calling this
		// twice has no effect.
		EventListener.Get(_btnStart).onClick -= OnBtnStartClick;
		EventListener.Get(_btnWebsite).onClick -= OnBtnWebsiteClick;
		EventListener.Get(_btnCustomerService).onClick -= OnBtnCustomerServiceClick;
		EventListener.Get(_btnViewSingin).onClick -= OnBtnViewSigninClick;
		EventListener.Get(_btnMoreGameForCT).onClick -= OnBtnMoreGameClick;
	}
	
	void OnBtnStartClick(GameObject btn, PointerEventData data)
	{
		// Listeners are removed before this view closes so the buttons cannot fire again.
		RemoveBtnsListening();
		
		viewManager.CloseView(gameObject);
		StartView startView = viewManager.ShowView<StartView>("StartView");
		// The new-player bonus is offered only when the bridge reports blackPackage and the bonus
		// is still usable.
		if (SDKManager.GetInstance().ispBridge.blackPackage && dataService.newPlayerBonusUsable) {
			startView.ShowNewPlayerBonus();
		}

		soundManager.PlayBtn2Sound();
	}

	void OnBtnWebsiteClick(GameObject btn, PointerEventData data) {
		Application.OpenURL("http://www.game-studio.example");
		soundManager.PlayBtn2Sound();
	}

	//客服
	void OnBtnCustomerServiceClick(GameObject btn, PointerEventData data) {

		_customerService.SetActive(true);
		// The close handler is attached on each open and removed in OnBtnCustomerServiceClose, so
		// one click closes the panel once.
		EventListener.Get(_btnCustomerServiceClose).onClick += OnBtnCustomerServiceClose;

		// DORestart rewinds the panel tween so it plays from the start on each open.
		_dotweenAnim.DORestart();
		_dotweenAnim.DOPlay();
	
		soundManager.PlayBtn2Sound();
	}

	void OnBtnCustomerServiceClose (GameObject btn, PointerEventData data) {

		EventListener.Get(_btnCustomerServiceClose).onClick -= OnBtnCustomerServiceClose;
		_customerService.SetActive(false);
		soundManager.PlayBtn2Sound();
	}
	
	void OnBtnViewSigninClick(GameObject go, PointerEventData data) {
		RemoveBtnsListening();
		
		// The generic ShowView returns the component directly, unlike the GameObject form used in
		// ShowDailyRewardsView.
		_dailyRewardsView = viewManager.ShowView<DailyRewardsView>("DailyRewardsView");
		_dailyRewardsView.Review();
		_dailyRewardsView.onClose += OnDailyRewardsViewClosed;	
		
		soundManager.PlayBtn2Sound();
	}

	void OnBtnMoreGameClick(GameObject go, PointerEventData data) {
			SDKManager.GetInstance().ispBridge.ShowMoreGame();

	}
	
	private void OnLogoutViewSelect(bool yes) {
		_logoutView.onSelect -= OnLogoutViewSelect;
		if (yes) {
			// Dispose is wrapped so an exception is only logged and Application.Quit still runs.
			try {
				SDKManager.GetInstance().ispBridge.Dispose();
			} catch (System.Exception e) {
				Debug.LogError (e.ToString());
			}
			Application.Quit();
		} else {
			// Declining closes the dialog and clears the reference, letting Escape open a new one.
			viewManager.CloseView(_logoutView.gameObject);
			_logoutView = null;
		}
	}

	public DataService dataService {
		get {
			return DataService.GetInstance();
		}
	}
	
	public ViewManager viewManager {
		get {
			return ViewManager.GetInstance();
		}
	}

	public SoundManager soundManager {
		get {
			return SoundManager.GetInstance();
		}
	}
}

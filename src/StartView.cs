/*
 * Runs the start screen between login and battle: a rotatable earth with a normal-battle face and
 * a reward-battle face, a row of buttons, and purchase offers. Input reaches the handlers through
 * EventListener callbacks that AddListeners attaches. Most handlers that open a modal view call
 * RemoveListeners first, and that view's close handler calls AddListeners again, so the screen
 * ignores input under the overlay. Each open view is held in a field until its close callback
 * unsubscribes, closes it and nulls the field, and Update reads those fields to unwind overlays on
 * Escape. Diamonds, daily reward-battle counts and stick items live in the DataService singleton,
 * reached through the properties at the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections.Generic;
using Umeng;
using DG.Tweening;

public class StartView : MonoBehaviour {
	[SerializeField]
	private HeaderView _headerView;
	[SerializeField]
	private Transform _earthTF;
	/// <summary>
	/// Taken in Start from the first child of _earthTF, so that child must carry the Spine
	/// animation.
	/// </summary>
	private SkeletonAnimation _earthAnim;
	[SerializeField]
	private GameObject _btnStartNormalBattle;
	[SerializeField]
	private GameObject _btnStartBonusBattle;

	[SerializeField]
	private GameObject _btnReturn;
	[SerializeField]
	private GameObject _btnSetting;
	[SerializeField]
	private GameObject _btnMyAccount;
	[SerializeField]
	private GameObject _btnRecharge;
	[SerializeField]
	private GameObject _btnRanking;
	[SerializeField]
	private GameObject _btnCustomService;

	[SerializeField]
	private GameObject _newPlayerRewardsIconWrapper;
	[SerializeField]
	private GameObject _bonus1IconWrapper;
	[SerializeField]
	private GameObject _bonus2IconWrapper;
	[SerializeField]
	private GameObject _btnNewPlayerBonus;
	[SerializeField]
	private GameObject _btnBonus1;
	[SerializeField]
	private GameObject _btnBonus2;

	/// <summary>
	/// Active only while the earth rests on its reward face.
	/// </summary>
	[SerializeField]
	private GameObject _fallingMoney;

	/// <summary>
	/// Played backwards while the earth spins and forwards once it settles; the right-hand tween
	/// does the same.
	/// </summary>
	[SerializeField]
	private DOTweenAnimation _leftIconsTween;
	[SerializeField]
	private DOTweenAnimation _rightIconsTween;

	/// <summary>
	/// Each view field below is non-null only while its view is open; Update reads them to decide
	/// what Escape closes.
	/// </summary>
	private StoreView _storeView;
	private RankingView _rankingView;

	private RestoreBattleStateConfirmationView _resumeLevelView;
	private SelectView _selectView;
	private SettingView _settingView;

	private LackDiamondConfirmationView _lackMoneyView;
	private PackageView _packageView;

	private NewPlayerBonusPurchaseView _newPlayerBonusView;
	private Bonus1PurchaseView _bonus1View;
	private Bonus2PurchaseView _bonus2View;
	private FirstBonusView _firstBonusView;
	private BPGoldCoin300View _bpCoin300View;
	[SerializeField]
	private GameObject _customerService;
	[SerializeField]
	private GameObject _btnCustomerServiceClose;
	[SerializeField]
	private DOTweenAnimation _dotweenAnim;

	[SerializeField]
	private GameObject _freeBonusBattleTxt;
	[SerializeField]
	private GameObject _moneyBonusBattleTxt;
	[SerializeField]
	private Text _freeBonusBattleNum;

	#region MonoBehaviour lifecycle

	void Start () {
		AddListeners ();
		UpdateBonusState ();

		// _earthAnim must be set before OnEarthSceneChange, which resets it and picks clips from
		// the earth's current rotation.
		_earthAnim = _earthTF.GetChild(0).GetComponent<SkeletonAnimation> ();
		OnEarthSceneChange ();

		// The first three reward battles of a day are free: counts 0, 1 and 2 show the free label;
		// from 3 on each costs 50 diamonds. Example: count 1 shows "2/3". A count from an earlier
		// day counts as 0, as the reward button will reset it.
		var count = Utils.IsSameDay (dataService.lastBonusBattleTime, Utils.currentTimestamp) ? dataService.continueBonusBattleCount : 0;
		var free = count <= 2;
		_freeBonusBattleTxt.SetActive (free);
		_moneyBonusBattleTxt.SetActive (!free);
		_freeBonusBattleNum.text = (3 - count) + "/3";
		soundManager.PlayLoginBgMusic ();
	}

	void Update () {
		// Escape closes each overlay checked below, in this order, and then falls through to
		// BackToLoginView, so one press both dismisses overlays and leaves the screen; only an
		// open select view stops that, through the return below.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			// _customerService is the serialized panel itself, so this passes whenever it is
			// assigned, shown or not; the close call then hides it and unsubscribes its close
			// handler.
			if (_customerService != null)
			{
				OnBtnCustomerServiceClose (null, null);
			}
			if (_storeView != null)
				OnStoreViewClose ();
			// A store opened from the header is the header's own; its close handler closes it.
			StoreView headerStoreView = FindObjectOfType<StoreView> ();
			if (headerStoreView != null)
				headerStoreView.onClose ();
			if (_lackMoneyView != null)
				OnLackMoneyViewClose (false);
			if (_bpCoin300View != null)
				OnBlackPackageGoldCoin300ViewClose (false);
			if (_firstBonusView != null)
				OnFirstBonusViewClose (false);
			if (_settingView != null)
				OnSettingViewClose ();
			// The resume prompt is destroyed directly instead of through its select callback, so
			// neither a resumed battle nor the select view follows.
			if (_resumeLevelView != null)
				Destroy (_resumeLevelView.gameObject);
			if (_packageView != null)
				OnPackageViewClose ();
			// With stick selection open, Escape only closes it with stick type 0 and stays on this
			// screen.
			if (_selectView != null) {
				OnSelectViewClose (0);
				return;
			}
			if (_newPlayerBonusView != null) {
				OnNewPlayerBonusViewClose (false);
			}
			if (_bonus1View != null) {
				OnBonus1ViewClose (false);
			}
			if (_bonus2View != null) {
				OnBonus2ViewClose (false);
			}		
			
			BackToLoginView ();
		}
	}
	#endregion

	/// <summary>
	/// Clearing each delegate to null before adding keeps repeated calls from stacking: every close
	/// handler calls this, and without the reset a handler would be added once per open/close cycle
	/// and fire several times per click. The reset also drops any other subscriber on these
	/// listeners.
	/// </summary>
	private void AddListeners () {
		EventListener.Get (_earthTF.gameObject).onDrag = null;
		EventListener.Get (_btnStartNormalBattle).onClick = null;
		EventListener.Get (_btnStartBonusBattle).onClick = null;
		EventListener.Get (_btnMyAccount).onClick = null;
		EventListener.Get (_btnReturn).onClick = null;
		EventListener.Get (_btnSetting).onClick = null;
		EventListener.Get (_btnRecharge).onClick = null;
		EventListener.Get (_btnRanking).onClick = null;
		EventListener.Get (_btnCustomService).onClick = null;
		EventListener.Get (_btnNewPlayerBonus).onClick = null;
		EventListener.Get (_btnBonus1).onClick = null;
		EventListener.Get (_btnBonus2).onClick = null;
		
		EventListener.Get (_earthTF.gameObject).onDrag += OnEarthDrag;
		EventListener.Get (_btnStartNormalBattle).onClick += OnBtnStartBattleClick;
		EventListener.Get (_btnStartBonusBattle).onClick += OnBtnStartBonusClick; 
		EventListener.Get (_btnMyAccount).onClick += OnBtnMyAccountClick;
		EventListener.Get (_btnReturn).onClick += OnBtnReturnClick;
		EventListener.Get (_btnSetting).onClick += OnBtnSettingClick;
		EventListener.Get (_btnRecharge).onClick += OnBtnRechargeClick;
		EventListener.Get (_btnRanking).onClick += OnBtnRankingClick;
		EventListener.Get (_btnCustomService).onClick += OnBtnCustomServiceClick;
		EventListener.Get (_btnNewPlayerBonus).onClick += OnBtnNewPlayerBonusClick;
		EventListener.Get (_btnBonus1).onClick += OnBtnBonus1Click;
		EventListener.Get (_btnBonus2).onClick += OnBtnBonus2Click;
	}

	/// <summary>
	/// Detaches the same handlers so clicks and drags do nothing while a modal is up; removing a
	/// delegate that is not attached changes nothing, so a second call is harmless.
	/// </summary>
	private void RemoveListeners () {
		EventListener.Get (_earthTF.gameObject).onDrag -= OnEarthDrag;
		EventListener.Get (_btnStartNormalBattle).onClick -= OnBtnStartBattleClick;
		EventListener.Get (_btnStartBonusBattle).onClick -= OnBtnStartBonusClick;
		EventListener.Get (_btnMyAccount).onClick -= OnBtnMyAccountClick;
		EventListener.Get (_btnReturn).onClick -= OnBtnReturnClick;
		EventListener.Get (_btnSetting).onClick -= OnBtnSettingClick;
		EventListener.Get (_btnRecharge).onClick -= OnBtnRechargeClick;
		EventListener.Get (_btnRanking).onClick -= OnBtnRankingClick;
		EventListener.Get (_btnCustomService).onClick -= OnBtnCustomServiceClick;
		EventListener.Get (_btnNewPlayerBonus).onClick -= OnBtnNewPlayerBonusClick;
		EventListener.Get (_btnBonus1).onClick -= OnBtnBonus1Click;
		EventListener.Get (_btnBonus2).onClick -= OnBtnBonus2Click;
	}

	/// <summary>
	/// Shows each offer icon only while DataService marks it usable; the purchase-success handlers
	/// call this after clearing the flag.
	/// </summary>
	public void UpdateBonusState() {
		_newPlayerRewardsIconWrapper.SetActive(dataService.newPlayerBonusUsable);
		_bonus1IconWrapper.SetActive(dataService.bonus1Usable);
		_bonus2IconWrapper.SetActive(dataService.bonus2Usable);
	}

	#region Drag Earth

	/// <summary>
	/// Drags whose pointer delta is under 10 units are ignored, as are drags while the earth is
	/// still rotating. Horizontal drags map right to 1 and left to -1; when vertical movement
	/// dominates, down is 1 and up is -1. Example: delta (3, -12) has magnitude about 12.4, x gives
	/// 1, then |y| &gt; |x| and y &lt; 0 keeps 1.
	/// </summary>
	private void OnEarthDrag (GameObject go, PointerEventData data) {
		if (data.delta.magnitude < 10f)
			return;
		if (DG.Tweening.DOTween.IsTweening(_earthTF))
			return;
		int direction = data.delta.x > 0 ? 1 : -1;
		if (Mathf.Abs(data.delta.y) > Mathf.Abs(data.delta.x)) {
			direction = data.delta.y < 0 ? 1 : -1;
		}
		ScrollEarth(direction, 0.5f);
	}

	/// <summary>
	/// Turns the earth half a turn by subtracting 180 * direction degrees from its z angle, so with
	/// two faces either direction lands on the other face. FastBeyond360 makes the tween cover the
	/// full requested amount instead of a shortest path. Both battle buttons drop to y -1000 and
	/// the side icons run backward; OnComplete then calls OnEarthSceneChange, which raises the
	/// matching button and replays the icons.
	/// </summary>
	public void ScrollEarth(int direction, float duration) {

		_earthTF.DOLocalRotate(_earthTF.localEulerAngles - new Vector3 (0,0,180f * direction), duration, RotateMode.FastBeyond360).OnComplete(OnEarthSceneChange);
		_btnStartNormalBattle.transform.DOLocalMoveY (-1000, 0.3f);
		_btnStartBonusBattle.transform.DOLocalMoveY (-1000, 0.3f);

		_leftIconsTween.DOPlayBackwards ();
		_rightIconsTween.DOPlayBackwards ();
	}

	private void OnEarthSceneChange() {
		// Called from Start for the initial face and after each rotation. Example: from z 0,
		// direction 1 targets -180, which reads back as 180 and takes the reward branch; a second
		// turn reads back near 0 or just under 360 and takes the normal branch.
		_earthAnim.Reset ();
		// Rotation near 0 degrees (or just under 360) is the normal-battle face; any other angle, in
		// practice 180, is the reward face.
		float earthAngle = _earthTF.localRotation.eulerAngles.z;
		if (earthAngle < 5f || earthAngle > 355f)
		{
			// Queues a one-shot clip on track 0 with a looping clip after it; the reward branch
			// plays a single clip without a loop.
			_earthAnim.state.SetAnimation (0, "denglu_ditu1", false);
			_earthAnim.state.AddAnimation (0, "denglu_ditu2", true, 0f);
			_btnStartNormalBattle.transform.DOLocalMoveY (-491, 0.3f);
			_fallingMoney.SetActive (false);
		} else {
			_earthAnim.state.SetAnimation (0, "denglu_hongbao1", false);
			_btnStartBonusBattle.transform.DOLocalMoveY (-491 , 0.3f);
			_fallingMoney.SetActive (true);
			// When UseDisposable returns true for this key, the first-time reward prompt opens and
			// input stays detached until OnFirstBonusViewClose.
			if (dataService.UseDisposable ("enterBonusBattleFirstTime")) {
				RemoveListeners ();
				_firstBonusView = viewManager.ShowView<FirstBonusView> ("FirstBonusConfirmationView");
				_firstBonusView.onClose += OnFirstBonusViewClose;
			}
		}

		_leftIconsTween.DOPlayForward ();
		_rightIconsTween.DOPlayForward ();
	}

	/// <summary>
	/// Grants 50 diamonds whatever the answer, then either starts a reward battle through the same
	/// daily reset and cost check as OnBtnStartBonusClick or restores input. On the store path
	/// listeners stay off until OnStoreViewClose re-adds them.
	/// </summary>
	private void OnFirstBonusViewClose(bool yes) {
		_firstBonusView.onClose -= OnFirstBonusViewClose;
		viewManager.CloseView (_firstBonusView.gameObject);
		_firstBonusView = null;

		dataService.diamond += 50;
		_headerView.UpdateData ();

		if (yes) {
			if (!Utils.IsSameDay (dataService.lastBonusBattleTime, Utils.currentTimestamp)) {
				dataService.lastBonusBattleTime = Utils.currentTimestamp;
				dataService.continueBonusBattleCount = 0;
			}
			if (dataService.continueBonusBattleCount > 2 && dataService.diamond < BattleConstants.BONUS_BATTLE_DOOR_MONEY) {
				ShowStoreView();
				return;
			}
			GotoBonusBattle ();
		} else {
			AddListeners ();
		}
	}

	#endregion

	private void OnBtnStartBattleClick(GameObject go, PointerEventData data) {
		RemoveListeners ();

		// A savingCurrScore of 0 leads straight to stick selection; any other value offers to
		// resume first. SetAsLastSibling draws the prompt above its siblings.
		if (dataService.savingCurrScore == 0) {
			_selectView = viewManager.ShowView<SelectView> ("SelectView");
			_selectView.onLackMoney += OnLackMoney;
			_selectView.onClose += OnSelectViewClose;
		} else {
			_resumeLevelView = viewManager.ShowView<RestoreBattleStateConfirmationView> ("ResumeLevelView");
			_resumeLevelView.onSelect += OnResumeLevelConfirmationSelect;
			_resumeLevelView.transform.SetAsLastSibling ();
		}

		soundManager.PlayBtn2Sound ();
	}

	private void OnBtnStartBonusClick(GameObject go, PointerEventData data) {
		RemoveListeners ();
		soundManager.PlayBtn2Sound ();

		// A new day resets the count and stamps the current time, so the first three reward
		// battles of each day skip the charge in GotoBonusBattle.
		if (!Utils.IsSameDay (dataService.lastBonusBattleTime, Utils.currentTimestamp)) {
			dataService.lastBonusBattleTime = Utils.currentTimestamp;
			dataService.continueBonusBattleCount = 0;
		}
		
		// Counts above 2 need BONUS_BATTLE_DOOR_MONEY diamonds; short of that the store opens
		// instead, with input off until it closes. Example: count 3 with too few diamonds opens
		// the store.
		if (dataService.continueBonusBattleCount > 2&&dataService.diamond < BattleConstants.BONUS_BATTLE_DOOR_MONEY) {
			ShowStoreView();
			return;
		}
		GotoBonusBattle ();
	}

	/// <summary>
	/// Charges the entry fee before the increment, so the count checked is the number of reward
	/// battles already started today. Example: count 2 enters free and becomes 3; the next entry at
	/// 3 is charged and becomes 4. This screen closes before GameManager takes over.
	/// </summary>
	private void GotoBonusBattle() {
		dataService.ClearBonusBattleState ();
		if (dataService.continueBonusBattleCount > 2)
			dataService.diamond -= BattleConstants.BONUS_BATTLE_DOOR_MONEY;
		dataService.bonusContinousRandCount = 0;
		dataService.continueBonusBattleCount ++;

		viewManager.CloseView (gameObject);
		gameManager.EnterBonusBattle();
	}
		
	/// <summary>
	/// Hides the select view's stick animation while this prompt is up; OnLackMoneyViewClose shows
	/// it again on the path that does not lead to the store.
	/// </summary>
	private void ShowLackMoneyView() {
		_lackMoneyView = viewManager.ShowView<LackDiamondConfirmationView> ("LackDiamondConfirmationView");
		_lackMoneyView.onClose += OnLackMoneyViewClose;
		
		if (_selectView != null) {
			_selectView.SetStickAnimVisible(false);
		}
	}

	/// <summary>
	/// Raised by the select view when a stick costs more than the player has; the ispBridge
	/// blackPackage flag picks the 300-coin offer over the general store.
	/// </summary>
	private void OnLackMoney(int costMoney) {
		if (SDKManager.GetInstance ().ispBridge.blackPackage) {
			ShowBlackPackageGoldCoin300View ();
		} else {
			ShowStoreView ();
		}
	}
	
	/// <summary>
	/// Yes leads to the store, which keeps listeners off and the stick animation hidden until it
	/// closes; no restores both here.
	/// </summary>
	private void OnLackMoneyViewClose (bool yes) {
		_lackMoneyView.onClose -= OnLackMoneyViewClose;
		viewManager.CloseView (_lackMoneyView.gameObject);
		_lackMoneyView = null;
		
		if (yes) {
			ShowStoreView ();
		} else {
			AddListeners ();
			if (_selectView != null) {
				_selectView.SetStickAnimVisible(true);
			}
		}
	}

	#region Bonus Purchase

	private void OnBtnMyAccountClick(GameObject go, PointerEventData data) {
		RemoveListeners ();
		_packageView = viewManager.ShowView<PackageView> ("PackageView");
		_packageView.onClose += OnPackageViewClose;

		soundManager.PlayBtn2Sound ();
	}

	public void OnPackageViewClose() {
		_packageView.onClose -= OnPackageViewClose;
		viewManager.CloseView (_packageView.gameObject);
		_packageView = null;
		AddListeners ();
	}

	private void OnBtnReturnClick(GameObject go, PointerEventData data) {
		BackToLoginView ();
	}
	
	/// <summary>
	/// Shared by the return button and Escape: detaches input, closes this screen and opens the
	/// login view.
	/// </summary>
	private void BackToLoginView() {
		RemoveListeners ();
		viewManager.CloseView (gameObject);
		viewManager.ShowView ("LoginView");
		soundManager.PlayBtn2Sound ();
	}

	private void OnBtnSettingClick(GameObject go, PointerEventData data) {
		_settingView = viewManager.ShowView<SettingView> ("SettingView");
		_settingView.onClose += OnSettingViewClose;
		RemoveListeners ();
		soundManager.PlayBtn2Sound ();
	}

	private void OnBtnRechargeClick(GameObject go, PointerEventData data) {
		ShowStoreView ();
		soundManager.PlayBtn2Sound ();
	}

	/// <summary>
	/// Opened from recharge, from the select view's lack-money path and from reward-battle entry
	/// without enough diamonds. onDataUpdate refreshes the header while the store stays open.
	/// </summary>
	private void ShowStoreView() {
		RemoveListeners ();
		_storeView = viewManager.ShowView<StoreView> ("StoreView");
		_storeView.onClose += OnStoreViewClose;
		_storeView.onDataUpdate += OnStoreDataUpdate;

		if (_selectView != null) {
			_selectView.SetStickAnimVisible(false);
		}
	}

	/// <summary>
	/// Undoes both subscriptions before closing so a reopened store does not call stale handlers,
	/// then restores input, the stick animation and the header.
	/// </summary>
	private void OnStoreViewClose() {
		_storeView.onClose -= OnStoreViewClose;
		_storeView.onDataUpdate -= OnStoreDataUpdate;
		viewManager.CloseView (_storeView.gameObject);
		_storeView = null;
		AddListeners ();

		if (_selectView != null) {
			_selectView.SetStickAnimVisible(true);
		}
		_headerView.UpdateData ();
	}

	private void ShowBlackPackageGoldCoin300View() {
		RemoveListeners ();
		_bpCoin300View = viewManager.ShowView<BPGoldCoin300View> ("BPGoldCoin300View");
		_bpCoin300View.onClose += OnBlackPackageGoldCoin300ViewClose;

		if (_selectView != null) {
			_selectView.SetStickAnimVisible(false);
		}
	}

	/// <summary>
	/// The offer closes and the header refreshes on either answer; only yes then starts purchase 2
	/// through the bridge.
	/// </summary>
	private void OnBlackPackageGoldCoin300ViewClose(bool yes) {
		_bpCoin300View.onClose -= OnBlackPackageGoldCoin300ViewClose;
		viewManager.CloseView (_bpCoin300View.gameObject);
		_bpCoin300View = null;
		AddListeners ();
		
		if (_selectView != null) {
			_selectView.SetStickAnimVisible(true);
		}
		_headerView.UpdateData ();

		if (yes) {
			SDKManager.GetInstance ().ispBridge.Purchase (2);
		}
	}
	
	#endregion

	private void OnSettingViewClose() {
		_settingView.onClose -= OnSettingViewClose;
		viewManager.CloseView (_settingView.gameObject);
		_settingView = null;
		AddListeners ();
		soundManager.PlayBtn2Sound ();
	}

	private void OnStoreDataUpdate() {
		_headerView.UpdateData ();
	}

	private void OnBtnRankingClick (GameObject go, PointerEventData data)
	{
		RemoveListeners ();
		_rankingView = viewManager.ShowView<RankingView> ("RankingView");
		_rankingView.onClose += OnRankingViewClose;
		soundManager.PlayBtn2Sound ();
	}

	/// <summary>
	/// The customer-service panel is a child object rather than a view opened through viewManager.
	/// Its close handler is added on each open and removed on close, so one stays attached per
	/// cycle. DORestart(false) rewinds the serialized tween so it replays from its start each time.
	/// </summary>
	private void OnBtnCustomServiceClick (GameObject go, PointerEventData data)
	{
		_customerService.SetActive (true);
		EventListener.Get (_btnCustomerServiceClose).onClick += OnBtnCustomerServiceClose;
		_dotweenAnim.DORestart (false);
		_dotweenAnim.DOPlay ();
		soundManager.PlayBtn2Sound ();
	}

	private void OnBtnCustomerServiceClose (GameObject btn, PointerEventData data)
	{
		EventListener.Get (_btnCustomerServiceClose).onClick -= OnBtnCustomerServiceClose;
		_customerService.SetActive (false);
		soundManager.PlayBtn2Sound ();
	}

	private void OnRankingViewClose ()
	{
		_rankingView.onClose -= OnRankingViewClose;
		viewManager.CloseView (_rankingView.gameObject);
		_rankingView = null;
		AddListeners ();
		_headerView.UpdateData ();
	}

	/// <summary>
	/// Receives the chosen stick type, or 0 from Escape. A type matching no case re-enables input
	/// and stays here. For paid sticks an owned item is spent first, then diamonds at the stick
	/// price; with neither it returns without entering a battle. Example: no stars sticks and
	/// diamonds at least the stars price deducts that price and enters the first level.
	/// </summary>
	private void OnSelectViewClose(int stickType)
	{
		_selectView.onLackMoney -= OnLackMoney;
		_selectView.onClose -= OnSelectViewClose;
		viewManager.CloseView (_selectView.gameObject);
		_selectView = null;

		int itemId = 0, price = 0;

		switch (stickType)
		{
		default:
			AddListeners();
			return;
		case BattleConstants.StickType.common:
			itemId = Constants.Item.commonStick;
			break;
		case BattleConstants.StickType.stars:
			if (dataService.GetItemNum(Constants.Item.starsStick) > 0)
			{
				dataService.ConsumeItem(Constants.Item.starsStick, 1);
			}
			else if (dataService.diamond >= BattleConstants.StickPrice.stars)
			{
				dataService.diamond -= BattleConstants.StickPrice.stars;
			}
			else
			{
				return;
			}
			itemId = Constants.Item.starsStick;
			price = BattleConstants.StickPrice.stars;
			break;
		case BattleConstants.StickType.love:
			if (dataService.GetItemNum(Constants.Item.loveStick) > 0)
			{
				dataService.ConsumeItem(Constants.Item.loveStick, 1);
			}
			else if (dataService.diamond >= BattleConstants.StickPrice.love)
			{
				dataService.diamond -= BattleConstants.StickPrice.love;
			}
			else
			{
				return;
			}
			itemId = Constants.Item.loveStick;
			price = BattleConstants.StickPrice.love;
			break;
		case BattleConstants.StickType.angel:
			if (dataService.GetItemNum(Constants.Item.angelStick) > 0)
			{
				dataService.ConsumeItem(Constants.Item.angelStick, 1);
			}
			else if (dataService.diamond >= BattleConstants.StickPrice.angel)
			{
				dataService.diamond -= BattleConstants.StickPrice.angel;
			}
			else
			{
				return;
			}
			itemId = Constants.Item.angelStick;
			price = BattleConstants.StickPrice.angel;
			break;
		case BattleConstants.StickType.king:
			if (dataService.GetItemNum(Constants.Item.kingStick) > 0)
			{
				dataService.ConsumeItem(Constants.Item.kingStick, 1);
			}
			else if (dataService.diamond >= BattleConstants.StickPrice.king)
			{
				dataService.diamond -= BattleConstants.StickPrice.king;
			}
			else
			{
				return;
			}
			itemId = Constants.Item.kingStick;
			price = BattleConstants.StickPrice.king;
			break;
		}

		// The battle starts before this screen closes. GA.Buy records the stick with Umeng
		// analytics when itemId is nonzero; price stays 0 for the common stick and is the list
		// price for paid sticks even when an owned item was spent instead of diamonds.
		gameManager.EnterFirstLevel(stickType);
		viewManager.CloseView (gameObject);

		if (itemId != 0)
			GA.Buy (itemId.ToString(), 1, price);

	}

	/// <summary>
	/// Declining opens stick selection wired the same way as in OnBtnStartBattleClick; input is
	/// still detached from that click.
	/// </summary>
	private void OnResumeLevelConfirmationSelect (bool resume) {
		_resumeLevelView.onSelect -= OnResumeLevelConfirmationSelect;
		viewManager.CloseView (_resumeLevelView.gameObject);
		_resumeLevelView = null;

		if (resume) {
			ResumeSavingLevel();
		} else {
			_selectView = viewManager.ShowView<SelectView> ("SelectView");
			_selectView.onLackMoney += OnLackMoney;
			_selectView.onClose += OnSelectViewClose;
		}
	}

	/// <summary>
	/// Loads level data through a callback; savingGameLevel is 1-based, so level 3 selects
	/// levelVOs[2]. The screen closes only inside the callback, after the battle starts.
	/// </summary>
	private void ResumeSavingLevel() {
		dataService.LoadAllNormalBattleLevelInfo (delegate(List<LevelVO> levelVOs) {
			gameManager.EnterBattle(levelVOs [dataService.savingGameLevel - 1]);
			viewManager.CloseView (gameObject);
		});
	}
		
	#region Bonus Specials

	private void OnBtnNewPlayerBonusClick(GameObject go, PointerEventData data ) {
		ShowNewPlayerBonus ();
	}

	/// <summary>
	/// Unlike the store or settings openers, the offer views leave the screen's listeners attached.
	/// </summary>
	public void ShowNewPlayerBonus()
	{
		_newPlayerBonusView = viewManager.ShowView<NewPlayerBonusPurchaseView> ("NewPlayerBonusView");
		_newPlayerBonusView.onClose += OnNewPlayerBonusViewClose;
	}
	
	/// <summary>
	/// A purchase starts the platform payment and keeps the view open for
	/// OnNewPlayerBonusPurchaseSuccess to close; any other answer closes it now.
	/// </summary>
	private void OnNewPlayerBonusViewClose(bool purchased) {
		if (purchased) {
			OnNewPlayerBonusPurchase();
		}
		else {
			CloseNewPlayerBonusView();
		}
		soundManager.PlayBtn2Sound ();
	}
	
	private void OnNewPlayerBonusPurchase() {
		soundManager.PlayBtn2Sound ();
		SDKManager.GetInstance ().ispBridge.Purchase (7);
	}
	
	/// <summary>
	/// Clears the usable flag so the icon stays hidden, then closes the offer view, which must
	/// still be open because CloseNewPlayerBonusView dereferences it.
	/// </summary>
	public void OnNewPlayerBonusPurchaseSuccess() {
		dataService.newPlayerBonusUsable = false;
		UpdateBonusState ();
		CloseNewPlayerBonusView();

		_newPlayerRewardsIconWrapper.SetActive (false);
	}
	
	private void CloseNewPlayerBonusView() {
		_newPlayerBonusView.onClose -= OnNewPlayerBonusViewClose;
		viewManager.CloseView (_newPlayerBonusView.gameObject);
		_newPlayerBonusView = null;
		_headerView.UpdateData();
	}

	private void OnBtnBonus1Click(GameObject go, PointerEventData data ) {
		ShowBonus1View ();
	}
	
	public void ShowBonus1View()
	{
		_bonus1View = viewManager.ShowView<Bonus1PurchaseView> ("Bonus1View");
		_bonus1View.onClose += OnBonus1ViewClose;
	}

	/// <summary>
	/// Opens the offer, then replays its entrance: kills the view's own content tween so the two do
	/// not fight, scales the content from zero to one over 0.5 s after delay, and keeps the
	/// purchase button hidden until that finishes.
	/// </summary>
	public void ShowBonus1View(float delay) {
		ShowBonus1View ();
		_bonus1View.SetBtnPurchaseVisible (false);
		var contentTF = _bonus1View.contentTween.transform;
		_bonus1View.contentTween.DOKill ();
		contentTF.localScale = Vector3.zero;
		contentTF.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutExpo).SetDelay(delay).OnComplete(() => {
			_bonus1View.SetBtnPurchaseVisible (true);
		});
	}
	
	private void OnBonus1ViewClose(bool purchased) {
		if (purchased) {
			OnBonus1Purchase();
		}
		else {
			CloseBonus1View();
		}
		soundManager.PlayBtn2Sound ();
	}
	
	private void CloseBonus1View() {
		_bonus1View.onClose -= OnBonus1ViewClose;
		viewManager.CloseView (_bonus1View.gameObject);
		_bonus1View = null;
		_headerView.UpdateData();
	}
	
	private void OnBonus1Purchase() {
		soundManager.PlayBtn2Sound ();
		SDKManager.GetInstance ().ispBridge.Purchase (8);
	}
	
	/// <summary>
	/// Same sequence as the new-player success handler: clear the flag, refresh icons, then close
	/// the view, which must still be open.
	/// </summary>
	public void OnBonus1PurchaseSuccess() {
		dataService.bonus1Usable = false;
		UpdateBonusState ();
		CloseBonus1View ();

		_bonus1IconWrapper.SetActive (false);
	}

	/// <summary>
	/// Bonus 2 has no public opener; the button handler opens the view directly.
	/// </summary>
	private void OnBtnBonus2Click(GameObject go, PointerEventData data ) {
		_bonus2View = viewManager.ShowView<Bonus2PurchaseView> ("Bonus2View");
		_bonus2View.onClose += OnBonus2ViewClose;
	}
	
	private void OnBonus2ViewClose(bool purchased) {
		if (purchased) {
			OnBonus2Purchase();
		}
		else {
			CloseBonus2View();
		}
		soundManager.PlayBtn2Sound ();
	}
	
	private void CloseBonus2View() {
		_bonus2View.onClose -= OnBonus2ViewClose;
		viewManager.CloseView (_bonus2View.gameObject);
		_bonus2View = null;
		_headerView.UpdateData();
	}
	
	private void OnBonus2Purchase() {
		soundManager.PlayBtn2Sound ();
		SDKManager.GetInstance ().ispBridge.Purchase (6);
	}
	
	public void OnBonus2PurchaseSuccess() {
		dataService.bonus2Usable = false;
		UpdateBonusState ();
		CloseBonus2View ();

		_bonus2IconWrapper.SetActive (false);
	}

	public void OnNewPlayerBonusViewShow()
	{
		soundManager.PlayBtn2Sound ();
	}

	public void OnBonus1ViewShow()
	{
		soundManager.PlayBtn2Sound ();
	}

	public void OnBonus2ViewShow(){
		soundManager.PlayBtn2Sound ();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Each access fetches the singleton again; none is cached in a field.
	/// </summary>
	public ViewManager viewManager {
		get {
			return ViewManager.GetInstance ();
		}
	}
		
	public SoundManager soundManager {
		get {
			return SoundManager.GetInstance ();
		}
	}

	public DataService dataService {
		get {
			return DataService.GetInstance ();
		}
	}

	public GameManager gameManager {
		get {
			return GameManager.GetInstance ();
		}
	}

	#endregion
}

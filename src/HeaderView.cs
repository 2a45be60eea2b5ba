/*
 * Shows the player's diamond count in a header label and opens the store from a recharge button. A
 * recharge click detaches its own handler, opens the store view, keeps a reference to it and
 * subscribes to its onClose. Closing the store unsubscribes, closes the view, refreshes the count
 * and reattaches the button handler, so the store cannot be opened twice at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeaderView : MonoBehaviour {
	[SerializeField]
	private Text _diamond;
	[SerializeField]
	private GameObject _btnRecharge;
	private StoreView _storeView;
	public bool canShowStoreView = true;
	
	void Start () {
		EventListener.Get(_btnRecharge).onClick += OnBtnRechargeClick;
		UpdateData();
	}
	
	public void UpdateData() {
		// Counts above 99999 are clamped for display, so 123456 shows as 99999.
		_diamond.text = (dataService.diamond > 99999 ? 99999 : dataService.diamond).ToString();
	}

	void OnBtnWeldaroWebsiteClick(GameObject btn, PointerEventData data) {
		Application.OpenURL("http://www.game-studio.example");
		soundManager.PlayBtn2Sound();
	}
	
	void OnBtnRechargeClick(GameObject btn, PointerEventData data) {
		// When canShowStoreView is false the click is ignored and the handler stays attached, so a
		// later click can still open the store.
		if (!canShowStoreView) return;

		// Detaching first makes further clicks do nothing until OnStoreViewClose attaches the
		// handler again.
		EventListener.Get(_btnRecharge).onClick -= OnBtnRechargeClick;

		GameObject go = viewManager.ShowView("StoreView");
		_storeView = go.GetComponent<StoreView>();
		_storeView.onClose += OnStoreViewClose;

		soundManager.PlayBtn2Sound();
	}
	
	void OnStoreViewClose() {
		_storeView.onClose -= OnStoreViewClose;

		viewManager.CloseView(_storeView.gameObject);
		_storeView = null;
		// Refreshes the label so it reflects any diamond change made while the store was open.
		UpdateData();
		
		EventListener.Get(_btnRecharge).onClick += OnBtnRechargeClick;
	}
	
	public DataService dataService {
		get {
			return DataService.GetInstance();
		}
	}

	public SoundManager soundManager {
		get {
			return SoundManager.GetInstance();
		}
	}
	
	public ViewManager viewManager {
		get {
			return ViewManager.GetInstance();
		}
	}
}

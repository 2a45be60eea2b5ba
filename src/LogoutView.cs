/*
 * Exit confirmation that reports the player's choice through onSelect, where true means quit. With
 * blackPackage set the outcomes are swapped: Yes calls Purchase with INDEX_GAME_EXIT and reports
 * false, while No reports true. Each button handler detaches itself, so each button reports at
 * most once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LogoutView : MonoBehaviour {
	[SerializeField]
	private GameObject _btnYes;
	[SerializeField]
	private GameObject _btnNo;
	[SerializeField]
	private GameObject _blackPackageTxt;
	/// <summary>
	/// Must be assigned before a button is clicked; invoking a delegate with no subscribers throws
	/// a NullReferenceException.
	/// </summary>
	public Callback<bool> onSelect;
	
	void Start () {
		EventListener.Get(_btnYes).onClick += OnBtnYesClick;
		EventListener.Get(_btnNo).onClick += OnBtnNoClick;
		// The extra text appears only for blackPackage builds, matching the swapped button
		// outcomes.
		_blackPackageTxt.SetActive(SDKManager.GetInstance().ispBridge.blackPackage);
	}
	
	private void OnBtnYesClick(GameObject btn, PointerEventData data) {
		EventListener.Get(_btnYes).onClick -= OnBtnYesClick;
		if (SDKManager.GetInstance().ispBridge.blackPackage) {
			SDKManager.GetInstance().ispBridge.Purchase(NPIndex.INDEX_GAME_EXIT);
			onSelect(false);
		} else {
			onSelect(true);
		}
	}
	
	private void OnBtnNoClick(GameObject btn, PointerEventData data) {
		EventListener.Get(_btnNo).onClick -= OnBtnNoClick;
		if (SDKManager.GetInstance().ispBridge.blackPackage) {
			onSelect(true);
		} else {
			onSelect(false);
		}
	}
}

/*
 * Confirms paying to pass a level: SetMoney shows the cost, and either button unsubscribes both
 * listeners before reporting the choice through onClose.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class MoneyPassLevelView : MonoBehaviour
{
	/// <summary> 确定按钮 </summary>
	[SerializeField]
	GameObject _btnYes;
	/// <summary> 取消按钮 </summary>
	[SerializeField]
	GameObject _btnNo;
	/// <summary> 升级花费的金币 </summary>
	[SerializeField]
	Text _costMoney;

	/// <summary> 自定义关闭事件 </summary>
	public Callback<bool> onClose;

	void Start ()
	{
		AddListeners ();
	}

	void Update ()
	{
	}

	void AddListeners ()
	{
		EventListener.Get (this._btnYes).onClick += OnBtnYesClick;
		EventListener.Get (this._btnNo).onClick += OnBtnNoClick;
	}

	void RemoveListeners ()
	{
		EventListener.Get (this._btnYes).onClick -= OnBtnYesClick;
		EventListener.Get (this._btnNo).onClick -= OnBtnNoClick;
	}

	void OnBtnYesClick (GameObject go, PointerEventData data)
	{
		// Removing both listeners first means a second click cannot call onClose again.
		RemoveListeners ();

		onClose (true);
	}

	void OnBtnNoClick (GameObject go, PointerEventData data)
	{
		RemoveListeners ();

		onClose (false);
	}

	public void SetMoney (int money)
	{
		// The cost is shown as a plain number, without the x prefix that ContinueConfirmationView
		// uses.
		this._costMoney.text = money.ToString ();
	}
}

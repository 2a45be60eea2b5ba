/*
 * Offers an item for purchase and reports the choice through onPurchase or onClose, playing the
 * button sound after either callback. Which label shows depends on the SDK bridge's blackPackage
 * flag: _txtGain when it is set, _txtBuy otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ItemIntroView : MonoBehaviour
{
	[SerializeField]
	GameObject _btnPurchase;
	[SerializeField]
	GameObject _btnCancel;
	[SerializeField]
	GameObject _txtBuy;
	[SerializeField]
	GameObject _txtGain;

	public Callback onPurchase;
	public Callback onClose;

	void Start ()
	{
		AddListeners ();

		bool blackPackage = SDKManager.GetInstance ().ispBridge.blackPackage;

		this._txtBuy.SetActive (!blackPackage);
		this._txtGain.SetActive (blackPackage);
	}

	void Update ()
	{
	}

	void AddListeners ()
	{
		// Listeners are added with +=, so they pair with RemoveListeners, which uses -= on the
		// same handlers.
		EventListener.Get (this._btnPurchase).onClick += OnBtnPurchaseClick;
		EventListener.Get (this._btnCancel).onClick += OnBtnCancelClick;
	}

	void RemoveListeners ()
	{
		EventListener.Get (this._btnPurchase).onClick -= OnBtnPurchaseClick;
		EventListener.Get (this._btnCancel).onClick -= OnBtnCancelClick;
	}

	void OnBtnPurchaseClick (GameObject go, PointerEventData data)
	{
		onPurchase.Invoke ();

		PlayClickSound ();
	}

	void OnBtnCancelClick (GameObject go, PointerEventData data)
	{
		onClose.Invoke ();

		PlayClickSound ();
	}

	public void PlayClickSound ()
	{
		SoundManager.GetInstance ().PlayBtn2Sound ();
	}
}

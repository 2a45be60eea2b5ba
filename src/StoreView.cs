/*
 * Shows the diamond store and sends purchases through the platform purchase bridge. Start wires
 * five buttons to diamond amounts, and OnBtnPurchaseDiamond maps each amount to a product number
 * from 1 to 5 for ISPBridge.Purchase. When a payment completes, the static OnPurchaseMoneyComplete
 * credits DataService for that type, reports the payment to Umeng, notifies any StartView about
 * bonus packs, and refreshes any open StoreView. The file also declares the shared Callback
 * delegates.
 */
using EventSystems = UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// The no-argument Callback types onClose and onDataUpdate below; the generic forms carry one to
/// three typed arguments.
/// </summary>
public delegate void Callback();
public delegate void Callback<T>(T arg);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

public class StoreView : MonoBehaviour {

	/// <summary>
	/// Header bar that UpdateData refreshes; Init clears its canShowStoreView flag.
	/// </summary>
	[SerializeField]
	private HeaderView _headerView;
	[SerializeField]
	private GameObject _btnClose;
    /// <summary>
    /// Buttons for the 60, 300, 500, 1000 and 8888 diamond packs, in that order.
    /// </summary>
    [SerializeField]
    private GameObject _btnPurchaseType1;
    [SerializeField]
    private GameObject _btnPurchaseType2;
    [SerializeField]
    private GameObject _btnPurchaseType3;
    [SerializeField]
    private GameObject _btnPurchaseType4;
    [SerializeField]
    private GameObject _btnPurchaseType5;

    /// <summary>
    /// The close button calls this without a null check, so it must be assigned before the first
    /// close click.
    /// </summary>
    public Callback onClose;
	public Callback onDataUpdate;


    private ISPBridge _ispBridge;
	
	private void Start() {
		Init();
	}
	
    private void Update() {

	}
	
	/// <summary>
	/// Each purchase button passes its diamond amount rather than a product number, so the mapping
	/// stays in one place. Purchase handlers are assigned with =, which replaces any earlier
	/// onClick. The close handler is added with += so that OnBtnReturnClick can remove it.
	/// </summary>
	private void Init() {
        EventListener.Get(_btnPurchaseType1).onClick = (GameObject go, EventSystems.PointerEventData data) => {
            OnBtnPurchaseDiamond(60);
            soundManager.PlayBtn2Sound();
        };

        EventListener.Get(_btnPurchaseType2).onClick = (GameObject go, EventSystems.PointerEventData data) => {
            OnBtnPurchaseDiamond(300);
            soundManager.PlayBtn2Sound();
        };

        EventListener.Get(_btnPurchaseType3).onClick = (GameObject go, EventSystems.PointerEventData data) => {
            OnBtnPurchaseDiamond(500);
            soundManager.PlayBtn2Sound();
        };

        EventListener.Get(_btnPurchaseType4).onClick = (GameObject go, EventSystems.PointerEventData data) => {
            OnBtnPurchaseDiamond(1000);
            soundManager.PlayBtn2Sound();
        };

        EventListener.Get(_btnPurchaseType5).onClick = (GameObject go, EventSystems.PointerEventData data) => {
            OnBtnPurchaseDiamond(8888);
            soundManager.PlayBtn2Sound();
        };

        EventListener.Get(_btnClose).onClick += OnBtnReturnClick;

		_headerView.canShowStoreView = false;
	}
	
	/// <summary>
	/// Called after each completed payment; refreshes the header, then raises onDataUpdate if
	/// anyone subscribed.
	/// </summary>
	public void UpdateData() {
		_headerView.UpdateData();
		
		if (onDataUpdate != null) {
			onDataUpdate();
		}
    }

	/// <summary>
	/// Only whole units are exchanged. For example, with 100 points per unit, 250 points requests 2
	/// units through integer division. Below one unit, text prompt 2 is shown instead and nothing
	/// is exchanged.
	/// </summary>
	public void ExchangeDiamondBySupportPoints()
	{
		if (dataService.supportPoints < Constants.EXCHANGE_SUPPORTPOINTS_PER_UNIT)
		{
			GameManager.GetInstance().ShowTextPrompt(2);
			return;
		}
		dataService.ExchangeDiamondBySupportPoints(dataService.supportPoints / Constants.EXCHANGE_SUPPORTPOINTS_PER_UNIT);
	}

    /// <summary>
    /// Maps a pack's diamond amount to its product number; for example, 500 becomes Purchase(3).
    /// Any other amount is only logged. Diamonds are credited in OnPurchaseMoneyComplete, not here.
    /// </summary>
    public void OnBtnPurchaseDiamond(int purchaseType) {
        switch(purchaseType)
        {
            case 60:
                SDKManager.GetInstance().ispBridge.Purchase(1);
                break;
            case 300:
                SDKManager.GetInstance().ispBridge.Purchase(2);
                break;
            case 500:
                SDKManager.GetInstance().ispBridge.Purchase(3);
                break;
            case 1000:
                SDKManager.GetInstance().ispBridge.Purchase(4);
                break;
            case 8888:
                SDKManager.GetInstance().ispBridge.Purchase(5);
                break;
            default:
                Debug.LogError("Unknow purchase type " + purchaseType);
                break;
        }
    }

    /// <summary>
    /// Types 1 to 5 match the product numbers from OnBtnPurchaseDiamond and add 60, 300, 500, 1000
    /// or 8888 diamonds. Types 6 to 8 grant bonus packs through DataService. Every known type is
    /// also reported to Umeng.
    /// </summary>
    public static void OnPurchaseMoneyComplete(int moneyType)
    {
        DataService dataService = DataService.GetInstance();
        // Looked up once; it is null when no StartView exists, which is why cases 6 to 8 check it.
        StartView startView = GameObject.FindObjectOfType<StartView>();
        switch (moneyType)
        {
            case 1:
                dataService.diamond += 60;
                Umeng.GA.Pay(2, Constants.UMENG_PAYSOURCE, 60);
                break;
            case 2:
                dataService.diamond += 300;
                Umeng.GA.Pay(8, Constants.UMENG_PAYSOURCE, 300);
                break;
            case 3:
                dataService.diamond += 500;
                Umeng.GA.Pay(10, Constants.UMENG_PAYSOURCE, 500);
                break;
            case 4:
                dataService.diamond += 1000;
                Umeng.GA.Pay(15, Constants.UMENG_PAYSOURCE, 1000);
                break;
            case 5:
                dataService.diamond += 8888;
                Umeng.GA.Pay(20, Constants.UMENG_PAYSOURCE, 8888);
                break;
            case 6:
                dataService.GainBonus2();
                if (startView != null) {
                    startView.OnBonus2PurchaseSuccess();
                }
                Umeng.GA.Pay(0.1, Constants.UMENG_PAYSOURCE, 20);
                break;
            case 7:
                dataService.GainNewPlayerBonus();
                if (startView != null) {
                    startView.OnNewPlayerBonusPurchaseSuccess();
                }
                Umeng.GA.Pay(1, Constants.UMENG_PAYSOURCE, 88);
                break;
            case 8:
                dataService.GainBonus1();
                if (startView != null) {
                    startView.OnBonus1PurchaseSuccess();
                }
                Umeng.GA.Pay(16, Constants.UMENG_PAYSOURCE, 8888);
                break;
            default:
                Debug.LogError("Unknow money type " + moneyType);
                break;
        }

        Debug.Log("OnPurchaseMoneyComplete " + moneyType);

        // Runs for every type, including unknown ones, so an open store always re-reads its data.
        StoreView storeView = GameObject.FindObjectOfType<StoreView>();
        if (storeView != null)
        {
            storeView.UpdateData();
        }
    }

    static private int ProductId2Type(string product) {
		return 0;
	}
	
	static private void OnIAPSuccessful(string product) {
		DataService.GetInstance().diamond += ProductId2Type(product);

		StoreView storeView = GameObject.FindObjectOfType<StoreView>();
		if(storeView != null) {
			storeView.UpdateData();
		}
	}
	
	/// <summary>
	/// Detaches itself before calling onClose, so repeated clicks cannot call onClose twice; the
	/// sound plays after onClose returns.
	/// </summary>
	private void OnBtnReturnClick(GameObject btn, EventSystems.PointerEventData data) {
        EventListener.Get(_btnClose).onClick -= OnBtnReturnClick;
        onClose();
        soundManager.PlayBtn2Sound();
    }

    public void HideHeaderView() {
		_headerView.gameObject.SetActive(false);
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

    public ISPBridge ispBridge
    {
        get
        {
            return SDKManager.GetInstance().ispBridge;
        }
    }
}

/*
 * Shows a purchase dialog with a purchase button and a close button. Start attaches both handlers
 * and shows the buy or gain label according to the SDK bridge's blackPackage flag. A purchase
 * click calls onClose(true) and keeps the handlers. A close click first unhooks both handlers and
 * then calls onClose(false). Both clicks then play the button sound. onClose must be set before
 * the first click because it is invoked directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Bonus2PurchaseView : MonoBehaviour {
    [SerializeField]
    private GameObject _btnPurchase;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _txtBuy;
    [SerializeField]
    private GameObject _txtGain;
    public Callback<bool> onClose;

    void Start() {
        AddListeners();
        // A true blackPkg shows _txtGain and hides _txtBuy. A false one does the reverse, so
        // exactly one label is visible.
        bool blackPkg = SDKManager.GetInstance().ispBridge.blackPackage;
        _txtBuy.SetActive(!blackPkg);
        _txtGain.SetActive(blackPkg);
    }

    void Update() {

    }

    #region 帮助方法
    /// <summary>
    /// 添加监听
    /// </summary>
    private void AddListeners() {
        EventListener.Get(_btnPurchase).onClick += OnBtnPurchaseClick;
        EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
    }

    /// <summary>
    /// 移除监听
    /// </summary>
    private void RemoveListeners() {
        EventListener.Get(_btnPurchase).onClick -= OnBtnPurchaseClick;
        EventListener.Get(_btnClose).onClick -= OnBtnCloseClick;
    }

    /// <summary>
    /// 获取SoundManager实例
    /// </summary>
    public SoundManager soundManager {
        get {
            return SoundManager.GetInstance();
        }
    }
    #endregion


    #region 事件处理

    /// <summary>
    /// 点击购买按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnPurchaseClick(GameObject go, PointerEventData data) {
        // The listeners are not removed here, so further purchase clicks call onClose(true) again.
        onClose(true);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 点击关闭按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        // Handlers are removed before notifying, so only one close is reported even if the button
        // is pressed again.
        RemoveListeners();
        onClose(false);
        soundManager.PlayBtn2Sound();
    }
    #endregion
}

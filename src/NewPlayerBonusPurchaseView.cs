/*
 * Shows a purchase dialog for the new-player bonus. Start hooks the purchase and close buttons and
 * chooses the buy or gain label from the SDK bridge's blackPackage flag. A purchase click reports
 * true through onClose and leaves the handlers attached. A close click unhooks both handlers and
 * then reports false. Both play the button sound afterward, and both require onClose to be
 * assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NewPlayerBonusPurchaseView : MonoBehaviour {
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
        // The flag makes exactly one label visible: gain when true, buy when false.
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
        // No handlers are removed on this path, so the dialog keeps reacting to clicks.
        onClose(true);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 点击关闭按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        // Unhooking precedes the callback so that a second close click reports nothing.
        RemoveListeners();
        onClose(false);
        soundManager.PlayBtn2Sound();
    }
    #endregion
}

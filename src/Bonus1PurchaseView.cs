/*
 * Shows a purchase dialog. On Start it hooks the purchase and close buttons and picks which label
 * to show from the SDK bridge's blackPackage flag. Each button reports through onClose, passing
 * true for purchase and false for close, then plays the button sound. Only the close path unhooks
 * the handlers, so after a purchase click the buttons still respond. onClose is called without a
 * null check, so it must be assigned before any click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class Bonus1PurchaseView : MonoBehaviour {
    [SerializeField]
    private GameObject _btnPurchase;
    [SerializeField]
    private GameObject _btnClose;
    public DOTweenAnimation contentTween;
    [SerializeField]
    private GameObject _txtBuy;
    [SerializeField]
    private GameObject _txtGain;
    public Callback<bool> onClose;

    void Start() {
        AddListeners();
        // Exactly one of the two labels is active: _txtGain when blackPkg is true, _txtBuy
        // otherwise.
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
        // The caller is notified before the sound plays, and the listeners stay attached on this
        // path.
        onClose(true);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 点击关闭按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        // Unhooking first means a repeated click on a closing dialog does not call onClose a
        // second time.
        RemoveListeners();
        onClose(false);
        soundManager.PlayBtn2Sound();
    }
    #endregion

    #region 公共方法
    /// <summary>
    /// 设置“购买”按钮可视状态
    /// </summary>
    /// <param name="visible">true为显示，false为不显示</param>
    public void SetBtnPurchaseVisible(bool visible) {
        // Hiding the button leaves its click handler registered. Showing it again needs no
        // re-hooking.
        _btnPurchase.gameObject.SetActive(visible);
    }
    #endregion
}

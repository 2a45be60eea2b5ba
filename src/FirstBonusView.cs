/*
 * Shows a yes/no dialog. Start hooks both buttons. Whichever button is clicked first unhooks both
 * handlers, reports the choice through onClose (true for yes, false for no) and plays the button
 * sound. That allows only one answer per Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FirstBonusView : MonoBehaviour {
    [SerializeField]
    private GameObject _btnYes;
    [SerializeField]
    private GameObject _btnNo;
    public Callback<bool> onClose;

    void Start() {
        EventListener.Get(_btnYes).onClick += OnBtnYesClick;
        EventListener.Get(_btnNo).onClick += OnBtnNoClick;
    }

    /// <summary>
    /// 点击是按钮时处理
    /// </summary>
    /// <param name="btn">被监听的对象</param>
    private void OnBtnYesClick(GameObject btn, PointerEventData data) {
        // Both handlers are removed before onClose runs, so the other button can no longer produce
        // a second answer.
        EventListener.Get(_btnYes).onClick -= OnBtnYesClick;
        EventListener.Get(_btnNo).onClick -= OnBtnNoClick;
        onClose(true);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 点击否按钮时处理
    /// </summary>
    /// <param name="btn">被监听的对象</param>
    private void OnBtnNoClick(GameObject btn, PointerEventData data) {
        // Mirrors the yes path: both handlers go first, so the choice is reported once.
        EventListener.Get(_btnYes).onClick -= OnBtnYesClick;
        EventListener.Get(_btnNo).onClick -= OnBtnNoClick;
        onClose(false);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 获取SoundManager实例
    /// </summary>
    public SoundManager soundManager {
        get {
            return SoundManager.GetInstance();
        }
    }
}

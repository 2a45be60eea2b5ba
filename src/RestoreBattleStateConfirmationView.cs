using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Asks whether to resume the saved level. onSelect receives true for yes, false for no.
/// </summary>
public class RestoreBattleStateConfirmationView : MonoBehaviour {
    [SerializeField]
    private GameObject _btnYes;
    [SerializeField]
    private GameObject _btnNo;
    public Callback<bool> onSelect;

    void Start() {
        EventListener.Get(_btnYes).onClick += OnBtnYesClick;
        EventListener.Get(_btnNo).onClick += OnBtnNoClick;
    }

    private void OnBtnYesClick(GameObject btn, PointerEventData data) {
        EventListener.Get(_btnYes).onClick -= OnBtnYesClick;
        EventListener.Get(_btnNo).onClick -= OnBtnNoClick;
        onSelect(true);
        SoundManager.GetInstance().PlayBtn2Sound();
    }

    private void OnBtnNoClick(GameObject btn, PointerEventData data) {
        EventListener.Get(_btnYes).onClick -= OnBtnYesClick;
        EventListener.Get(_btnNo).onClick -= OnBtnNoClick;
        onSelect(false);
        SoundManager.GetInstance().PlayBtn2Sound();
    }
}

/*
 * Shows the settings panel. Init writes the app version into every _versions label and chooses one
 * of three tips from the SDK bridge's ispType. It also binds the close, music and sound buttons.
 * The handlers are assigned with "=", which replaces any delegate already on those listeners. The
 * music and sound buttons toggle SoundManager state and then call UpdateView, so the off flags are
 * read back from SoundManager. Closing calls onClose without a sound and without unbinding.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingView : MonoBehaviour {
    [SerializeField]
    private Text[] _versions;
    [SerializeField]
    private GameObject _btnMusic;
    [SerializeField]
    private GameObject _musicOffFlag;
    [SerializeField]
    private GameObject _btnSound;
    [SerializeField]
    private GameObject _soundOffFlag;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _generationTip;
    [SerializeField]
    private GameObject _ctTip;
    [SerializeField]
    private GameObject _mmTip;
    public Callback onClose;

    void Start() {
        Init();
    }

    void Update() {

    }

    private void Init() {
        EventListener.Get(_btnClose).onClick = OnBtnCloseClick;
        EventListener.Get(_btnMusic).onClick = OnBtnMusicClick;
        EventListener.Get(_btnSound).onClick = OnBtnSoundClick;
        for (int i = 0; i < _versions.Length; i++) {
            _versions[i].text = Application.version;
        }
        int ispType = SDKManager.GetInstance().ispBridge.ispType;
        // Exactly one tip is active: _ctTip for SDKTYPE.CT, _mmTip for 9, 10 or 11, and
        // _generationTip for any other value.
        _generationTip.SetActive(ispType != SDKTYPE.CT && ispType != 9 && ispType != 10 && ispType != 11);
        _ctTip.SetActive(ispType == SDKTYPE.CT);
        _mmTip.SetActive(ispType == 9 || ispType == 10 || ispType == 11);
        UpdateView();
    }

    private void UpdateView() {
        // Each off flag is shown when the matching SoundManager container is inactive.
        _musicOffFlag.SetActive(!soundManager.isMusicOn);
        _soundOffFlag.SetActive(!soundManager.isSoundEffectsOn);
    }

    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        onClose();
    }

    private void OnBtnMusicClick(GameObject go, PointerEventData data) {
        // Toggling comes before the click sound, and PlayBtn2Sound checks the effects switch. As a
        // result, turning effects off mutes this click and turning them on plays it.
        soundManager.ToggleMusic();
        UpdateView();
        soundManager.PlayBtn2Sound();
    }

    private void OnBtnSoundClick(GameObject go, PointerEventData data) {
        // The effects container is toggled first, so when effects are turned off the click sound
        // that follows does not play.
        soundManager.ToggleSoundEffects();
        UpdateView();
        soundManager.PlayBtn2Sound();
    }

    public SoundManager soundManager {
        get {
            return SoundManager.GetInstance();
        }
    }
}

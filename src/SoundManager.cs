/*
 * Acts as a scene-wide audio hub. Awake stores the instance in a static field, and GetInstance
 * returns it to callers such as the views. Music and sound effects are switched on and off by
 * activating two container objects. Every music and effect method checks its container's
 * activeSelf first, so a request made while a container is off does nothing. Selecting a music
 * track only sets the matching Toggle's isOn to true. A separate master switch sets
 * AudioListener.volume and is independent of both containers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour {
    [SerializeField]
    private GameObject _musicContainer;
    [SerializeField]
    private Toggle _loginBgMusic;
    [SerializeField]
    private Toggle _commonBattleBgMusic;
    [SerializeField]
    private Toggle _bossBattleBgMusic;
    [SerializeField]
    private Toggle _bossWarningBgMusic;
    [SerializeField]
    private Toggle _vectoryBgMusic;
    [SerializeField]
    private Toggle _failureBgMusic;
    [SerializeField]
    private Toggle _bgMusicOff;
    [SerializeField]
    private GameObject _soundEffectsContainer;
    [SerializeField]
    private AudioSource _readyGoSound;
    [SerializeField]
    private AudioSource _burstCellSound;
    [SerializeField]
    private AudioSource _goodSound;
    [SerializeField]
    private AudioSource _greatSound;
    [SerializeField]
    private AudioSource _perfectSound;
    [SerializeField]
    private AudioSource _unbelievableSound;
    [SerializeField]
    private AudioSource _yahooSound;
    [SerializeField]
    private AudioSource _warningSound;
    [SerializeField]
    private AudioSource _vortexSound;
    [SerializeField]
    private AudioSource _bombSound;
    [SerializeField]
    private AudioSource _clockSound;
    [SerializeField]
    private AudioSource _btnSound1;
    [SerializeField]
    private AudioSource _btnSound2;
    [SerializeField]
    private AudioSource _goodluck;
    [SerializeField]
    private AudioSource _bonusOnceMore;
    [SerializeField]
    private AudioSource _bonusDontCancel;

    /// <summary>
    /// GetInstance returns null before Awake runs. If several managers exist, the last one to wake
    /// replaces the earlier one.
    /// </summary>
    private static SoundManager _instance;

    #region 播放背景音乐
    private void Awake() {
        _instance = this;
    }

    /// <summary>
    /// 播放登录界面背景音乐
    /// </summary>
    public void PlayLoginBgMusic() {
        // While music is off, the request is dropped rather than stored.
        if (_musicContainer.activeSelf) {
            _loginBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 播放常规战斗背景音乐
    /// </summary>
    public void PlayCommonBattleBgMusic() {
        if (_musicContainer.activeSelf) {
            _commonBattleBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 播放BOSS战背景音乐
    /// </summary>
    public void PlayBossBattleBgMusic() {
        if (_musicContainer.activeSelf) {
            _bossBattleBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 播放BOSS警告背景音乐
    /// </summary>
    public void PlayBossWarningBgMusic() {
        if (_musicContainer.activeSelf) {
            _bossWarningBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 播放胜利划过关背景音乐
    /// </summary>
    public void PlayVectoryBgMusic() {
        if (_musicContainer.activeSelf) {
            _vectoryBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 播放失败未过关背景音乐
    /// </summary>
    public void PlayFailureBgMusic() {
        if (_musicContainer.activeSelf) {
            _failureBgMusic.isOn = true;
        }
    }

    /// <summary>
    /// 关闭背景音乐
    /// </summary>
    public void SetBgMusicOff() {
        // There is no container check here, so turning the off toggle on works even while music is
        // disabled.
        _bgMusicOff.isOn = true;
    }
    #endregion

    #region 播放音效
    /// <summary>
    /// 播放Ready go音效（倒计时）并添加播放完毕的回调
    /// </summary>
    /// <param name="callback">回调</param>
    public void PlayReadyGoSound(Callback callback) {
        // The callback is scheduled only when effects are on. With effects off, neither the sound
        // nor the callback happens.
        if (_soundEffectsContainer.activeSelf) {
            _readyGoSound.Play();
            StartCoroutine(OnSoundEnd(_readyGoSound, callback));
        }
    }

    /// <summary>
    /// Waits the clip's length in scaled time before calling back. A 2.5 s clip calls back about
    /// 2.5 s after Play. With Time.timeScale at 0 the wait does not advance, and the coroutine
    /// stops if this object is deactivated.
    /// </summary>
    private IEnumerator OnSoundEnd(AudioSource audio, Callback callback) {
        yield return new WaitForSeconds(audio.clip.length);
        callback();
    }

    /// <summary>
    /// 播放Burst cells音效（拍碎泡泡）
    /// </summary>
    public void PlayBurstCellsSound() {
        if (_soundEffectsContainer.activeSelf)
            _burstCellSound.Play();
    }

    /// <summary>
    /// 播放good音效
    /// </summary>
    public void PlayGoodSound() {
        if (_soundEffectsContainer.activeSelf) {
            _goodSound.Play();
        }
    }

    /// <summary>
    /// 播放great音效
    /// </summary>
    public void PlayGreatSound() {
        if (_soundEffectsContainer.activeSelf) {
            _greatSound.Play();
        }
    }

    /// <summary>
    /// 播放perfect音效
    /// </summary>
    public void PlayPerfectSound() {
        if (_soundEffectsContainer.activeSelf) {
            _perfectSound.Play();
        }
    }

    /// <summary>
    /// 播放unbelievable音效
    /// </summary>
    public void PlayUnbelievableSound() {
        if (_soundEffectsContainer.activeSelf) {
            _unbelievableSound.Play();
        }
    }

    /// <summary>
    /// 播放yahoo音效
    /// </summary>
    public void PlayYahooSound() {
        if (_soundEffectsContainer.activeSelf) {
            _yahooSound.Play();
        }
    }

    /// <summary>
    /// 播放Boss警告音效
    /// </summary>
    public void PlayWarningSound() {
        if (_soundEffectsContainer.activeSelf)
            _warningSound.Play();
    }

    /// <summary>
    /// 播放Boss技能-漩涡音效
    /// </summary>
    public void PlayVortexSound() {
        if (_soundEffectsContainer.activeSelf) {
            _vortexSound.Play();
        }
    }

    /// <summary>
    /// 播放Boss技能-炸弹音效
    /// </summary>
    public void PlayBombSound() {
        if (_soundEffectsContainer.activeSelf) {
            _bombSound.Play();
        }
    }

    /// <summary>
    /// 播放Boss技能-闹钟音效
    /// </summary>
    public void PlayClockSound() {
        if (_soundEffectsContainer.activeSelf) {
            _clockSound.Play();
        }
    }

    /// <summary>
    /// 停止闹钟音效
    /// </summary>
    public void StopClockSound() {
        // Stopping is gated by the same switch as playing.
        if (_soundEffectsContainer.activeSelf) {
            _clockSound.Stop();
        }
    }
    #endregion

    #region 声音开启/关闭
    /// <summary>
    /// 开启声音
    /// </summary>
    public void SetSoundOn() {
        // Sets the master volume. The container switches and the Play* checks are unaffected.
        AudioListener.volume = 1;
    }

    /// <summary>
    /// 关闭声音
    /// </summary>
    public void SetSoundOff() {
        AudioListener.volume = 0;
    }

    /// <summary>
    /// 切换背景音乐开关
    /// </summary>
    /// <returns>true为开启，false为关闭</returns>
    public bool ToggleMusic() {
        // Flips the container and returns the new state. For example, an active container becomes
        // inactive and the method returns false.
        _musicContainer.SetActive(!_musicContainer.activeSelf);
        return _musicContainer.activeSelf;
    }

    /// <summary>
    /// 获取背景音乐开关状态
    /// </summary>
    /// <returns>true为开启，false为关闭</returns>
    public bool isMusicOn {
        get {
            return _musicContainer.activeSelf;
        }
    }

    /// <summary>
    /// 切换音效开关
    /// </summary>
    /// <returns>true为开启，false为关闭</returns>
    public bool ToggleSoundEffects() {
        _soundEffectsContainer.SetActive(!_soundEffectsContainer.activeSelf);
        return _soundEffectsContainer.activeSelf;
    }

    /// <summary>
    /// 获取音效开关状态
    /// </summary>
    public bool isSoundEffectsOn {
        get {
            return _soundEffectsContainer.activeSelf;
        }
    }

    /// <summary>
    /// 获取声音开关状态
    /// </summary>
    /// <returns>true为开启，false为关闭</returns>
    public bool isSoundOn {
        get {
            // Any volume above zero counts as on. SetSoundOn and SetSoundOff only ever set 1 or 0.
            return AudioListener.volume > 0;
        }
    }
    #endregion



    /// <summary>
    /// 播放按钮1点击音效（开始游戏）
    /// </summary>
    public void PlayBtn1Sound() {
        if (_soundEffectsContainer.activeSelf) {
            _btnSound1.Play();
        }
    }

    /// <summary>
    /// 播放按钮2点击音效（其他按钮）
    /// </summary>
    public void PlayBtn2Sound() {
        // The views in this program play this sound on their button clicks, so it too is silent
        // while effects are off.
        if (_soundEffectsContainer.activeSelf) {
            _btnSound2.Play();
        }
    }

    /// <summary>
    /// 播放good luck音效
    /// </summary>
    public void PlayGoodLuckSound() {
        if (_soundEffectsContainer.activeSelf) {
            _goodluck.Play();
        }
    }

    /// <summary>
    /// 播放bonus once more音效
    /// </summary>
    public void PlayBonusOnceMoreSound() {
        if (_soundEffectsContainer.activeSelf) {
            _bonusOnceMore.Play();
        }
    }

    /// <summary>
    /// 播放bonus don't cancel音效
    /// </summary>
    public void PlayBonusDontCancelSound() {
        if (_soundEffectsContainer.activeSelf) {
            _bonusDontCancel.Play();
        }
    }

    /// <summary>
    /// 获取SoundManager唯一实例
    /// </summary>
    /// <returns>唯一实例</returns>
    public static SoundManager GetInstance() {
        return _instance;
    }
}

/*
 * Shows the stick selection panel. Start hooks seven buttons, may preselect a random stick, and
 * then calls UpdateData to draw the state. Each banner click stores a stick type in
 * _selectedStickType and redraws, so the flags, price, bonus text and animation always follow that
 * one field. The start button checks whether the chosen stick is available, either as an owned
 * item or by having enough diamonds. If neither holds it calls onLackMoney with the price.
 * Otherwise it calls onClose with the type, and the close button calls onClose(-1).
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectView : MonoBehaviour {

    public Callback<int> onLackMoney;
    public Callback<int> onClose;
    [SerializeField]
    private GameObject _btnStart;
    [SerializeField]
    private GameObject _btnBanner1;
    [SerializeField]
    private GameObject _selectFlag1;
    [SerializeField]
    private GameObject _btnBanner2;
    [SerializeField]
    private GameObject _selectFlag2;
    [SerializeField]
    private Text _stick2UsableNum;
    [SerializeField]
    private GameObject _btnBanner3;
    [SerializeField]
    private GameObject _selectFlag3;
    [SerializeField]
    private Text _stick3UsableNum;
    [SerializeField]
    private GameObject _btnBanner4;
    [SerializeField]
    private GameObject _selectFlag4;
    [SerializeField]
    private Text _stick4UsableNum;
    [SerializeField]
    private GameObject _btnBanner5;
    [SerializeField]
    private GameObject _selectFlag5;
    [SerializeField]
    private Text _stick5UsableNum;
    [SerializeField]
    private Text _price;
    [SerializeField]
    private Text _addition;
    [SerializeField]
    private SkeletonAnimation _stickAnim;
    [SerializeField]
    private GameObject _btnClose;

    /// <summary>
    /// Holds one of the five BattleConstants.StickType values. Every handler and UpdateData branch
    /// reads this field.
    /// </summary>
    private int _selectedStickType = BattleConstants.StickType.common;     //1 basic 2 stick1 3 stick2 4 stick3 5 stick4

    void Start() {
        AddListeners();
        // The random preselection happens only when both the blackPackage flag and
        // newPlayerBonusUsable are true. Otherwise the panel opens on the common stick.
        if (SDKManager.GetInstance().ispBridge.blackPackage && dataService.newPlayerBonusUsable) {
            _selectedStickType = Utils.RandomEnum(BattleConstants.StickType.common, BattleConstants.StickType.stars, BattleConstants.StickType.love, BattleConstants.StickType.angel, BattleConstants.StickType.king);
        }
        // This must run after the selection so the flags, price and animation match the chosen
        // type.
        UpdateData();
    }

    void Update() {

    }

    /// <summary>
    /// 释放资源
    /// </summary>
    private void Destory() {
        RemoveListeners();
    }

    #region 帮助方法

    /// <summary>
    /// 添加监听
    /// </summary>
    private void AddListeners() {
        // Banner order maps to types as 1 common, 2 stars, 3 love, 4 angel, 5 king. The same order
        // is used for the flags and count labels.
        EventListener.Get(_btnStart).onClick += OnBtnStartClick;
        EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
        EventListener.Get(_btnBanner1).onClick += OnBanner1Select;
        EventListener.Get(_btnBanner2).onClick += OnBanner2Select;
        EventListener.Get(_btnBanner3).onClick += OnBanner3Select;
        EventListener.Get(_btnBanner4).onClick += OnBanner4Select;
        EventListener.Get(_btnBanner5).onClick += OnBanner5Select;
    }

    /// <summary>
    /// 移除监听
    /// </summary>
    private void RemoveListeners() {
        EventListener.Get(_btnStart).onClick -= OnBtnStartClick;
        EventListener.Get(_btnClose).onClick -= OnBtnCloseClick;
        EventListener.Get(_btnBanner1).onClick -= OnBanner1Select;
        EventListener.Get(_btnBanner2).onClick -= OnBanner2Select;
        EventListener.Get(_btnBanner3).onClick -= OnBanner3Select;
        EventListener.Get(_btnBanner4).onClick -= OnBanner4Select;
        EventListener.Get(_btnBanner5).onClick -= OnBanner5Select;
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    private void UpdateData() {
        // Each count badge is the label's parent object and appears only when the owned count is
        // above zero. For example, 0 love sticks hides the third badge, while 2 shows it with "2".
        _stick2UsableNum.text = dataService.GetItemNum(Constants.Item.starsStick).ToString();
        _stick2UsableNum.transform.parent.gameObject.SetActive(dataService.GetItemNum(Constants.Item.starsStick) > 0);
        _stick3UsableNum.text = dataService.GetItemNum(Constants.Item.loveStick).ToString();
        _stick3UsableNum.transform.parent.gameObject.SetActive(dataService.GetItemNum(Constants.Item.loveStick) > 0);
        _stick4UsableNum.text = dataService.GetItemNum(Constants.Item.angelStick).ToString();
        _stick4UsableNum.transform.parent.gameObject.SetActive(dataService.GetItemNum(Constants.Item.angelStick) > 0);
        _stick5UsableNum.text = dataService.GetItemNum(Constants.Item.kingStick).ToString();
        _stick5UsableNum.transform.parent.gameObject.SetActive(dataService.GetItemNum(Constants.Item.kingStick) > 0);

        // All flags are cleared first, so at most one stays on after the switch below.
        _selectFlag1.SetActive(false);
        _selectFlag2.SetActive(false);
        _selectFlag3.SetActive(false);
        _selectFlag4.SetActive(false);
        _selectFlag5.SetActive(false);
        // The common stick shows 0 for price and bonus. The others take both values from
        // BattleConstants. Animation names do not follow banner order: stars uses mo3 and love
        // uses mo2. A value outside the five cases leaves every flag off and the price text
        // unchanged.
        switch (_selectedStickType) {
            case BattleConstants.StickType.common:
                _selectFlag1.SetActive(true);
                _price.text = "0";
                _addition.text = "0";
                _stickAnim.AnimationName = "mo1";
                _stickAnim.Reset();
                break;
            case BattleConstants.StickType.stars:
                _selectFlag2.SetActive(true);
                _price.text = BattleConstants.StickPrice.stars.ToString();
                _addition.text = BattleConstants.StickAddition.stars.ToString();
                _stickAnim.AnimationName = "mo3";
                _stickAnim.Reset();
                break;
            case BattleConstants.StickType.love:
                _selectFlag3.SetActive(true);
                _price.text = BattleConstants.StickPrice.love.ToString();
                _addition.text = BattleConstants.StickAddition.love.ToString();
                _stickAnim.AnimationName = "mo2";
                _stickAnim.Reset();
                break;
            case BattleConstants.StickType.angel:
                _selectFlag4.SetActive(true);
                _price.text = BattleConstants.StickPrice.angel.ToString();
                _addition.text = BattleConstants.StickAddition.angel.ToString();
                _stickAnim.AnimationName = "mo4";
                _stickAnim.Reset();
                break;
            case BattleConstants.StickType.king:
                _selectFlag5.SetActive(true);
                _price.text = BattleConstants.StickPrice.king.ToString();
                _addition.text = BattleConstants.StickAddition.king.ToString();
                _stickAnim.AnimationName = "mo5";
                _stickAnim.Reset();
                break;
        }
    }

    /// <summary>
    /// 获取SoundManager实例
    /// </summary>
    public SoundManager soundManager {
        get {
            return SoundManager.GetInstance();
        }
    }
    /// <summary>
    /// 获取数据服务实例
    /// </summary>
    public DataService dataService {
        get {
            return DataService.GetInstance();
        }
    }
    #endregion

    #region 事件处理
    /// <summary>
    /// 点击开始按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnStartClick(GameObject go, PointerEventData data) {
        // A paid stick is blocked only when the player owns none of it and also has fewer diamonds
        // than its price. For example, 0 stars sticks and fewer diamonds than the stars price
        // leads to onLackMoney(price) and a return without onClose or sound. Owning at least one
        // passes whatever the diamond balance is. Nothing is deducted here.
        switch (_selectedStickType) {
            // The common stick needs no check and always proceeds to onClose.
            case BattleConstants.StickType.common:
                break;
            case BattleConstants.StickType.stars:
                if (dataService.GetItemNum(Constants.Item.starsStick) < 1 && dataService.diamond < BattleConstants.StickPrice.stars) {
                    onLackMoney(BattleConstants.StickPrice.stars);
                    return;
                }
                break;
            case BattleConstants.StickType.love:
                if (dataService.GetItemNum(Constants.Item.loveStick) < 1 && dataService.diamond < BattleConstants.StickPrice.love) {
                    onLackMoney(BattleConstants.StickPrice.love);
                    return;
                }
                break;
            case BattleConstants.StickType.angel:
                if (dataService.GetItemNum(Constants.Item.angelStick) < 1 && dataService.diamond < BattleConstants.StickPrice.angel) {
                    onLackMoney(BattleConstants.StickPrice.angel);
                    return;
                }
                break;
            case BattleConstants.StickType.king:
                if (dataService.GetItemNum(Constants.Item.kingStick) < 1 && dataService.diamond < BattleConstants.StickPrice.king) {
                    onLackMoney(BattleConstants.StickPrice.king);
                    return;
                }
                break;
        }
        // The handlers stay attached after this call, so a later click can report again.
        onClose(_selectedStickType);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 点击关闭按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        // -1 is used for the close button.
        onClose(-1);
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 选中第一种弹射器
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBanner1Select(GameObject go, PointerEventData data) {
        _selectedStickType = BattleConstants.StickType.common;
        UpdateData();
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// 选中第二种弹射器
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBanner2Select(GameObject go, PointerEventData data) {
        // Unlike banner 1, banners 2 to 5 play the sound before updating. The order has no effect
        // on the result.
        soundManager.PlayBtn2Sound();
        _selectedStickType = BattleConstants.StickType.stars;
        UpdateData();
    }

    /// <summary>
    /// 选中第三种弹射器
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBanner3Select(GameObject go, PointerEventData data) {
        soundManager.PlayBtn2Sound();
        _selectedStickType = BattleConstants.StickType.love;
        UpdateData();
    }

    /// <summary>
    /// 选中第四种弹射器
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBanner4Select(GameObject go, PointerEventData data) {
        soundManager.PlayBtn2Sound();
        _selectedStickType = BattleConstants.StickType.angel;
        UpdateData();
    }

    /// <summary>
    /// 选中第五种弹射器
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBanner5Select(GameObject go, PointerEventData data) {
        soundManager.PlayBtn2Sound();
        _selectedStickType = BattleConstants.StickType.king;
        UpdateData();
    }
    #endregion


    #region 公共方法
    /// <summary>
    /// 设置弹射器的可视状态
    /// </summary>
    /// <param name="visible">true为显示，false为不显示</param>
    public void SetStickAnimVisible(bool visible) {
        // Only the animation object is toggled. The selection and the other UI are untouched.
        _stickAnim.gameObject.SetActive(visible);
    }
    #endregion

}

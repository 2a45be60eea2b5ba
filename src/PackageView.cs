/*
 * Shows an inventory panel. Start calls Init once, which hooks the close button and fills eight
 * text slots from DataService. Because the counts are read only then, they do not refresh while
 * the panel stays open. Closing unhooks the handler, calls onClose and plays the button sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PackageView : MonoBehaviour {
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private Text[] _nums;
    public Callback onClose;

    void Start() {
        Init();
    }

    void Update() {

    }

    /// <summary>
    /// _nums needs at least eight entries, in this order: diamonds, bomb, fresher, bottle,
    /// kingStick, starsStick, loveStick, angelStick. A shorter array throws
    /// IndexOutOfRangeException at the first missing index.
    /// </summary>
    private void Init() {
        EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
        _nums[0].text = dataService.diamond.ToString();
        _nums[1].text = dataService.GetItemNum(Constants.Item.bomb).ToString();
        _nums[2].text = dataService.GetItemNum(Constants.Item.fresher).ToString();
        _nums[3].text = dataService.GetItemNum(Constants.Item.bottle).ToString();
        _nums[4].text = dataService.GetItemNum(Constants.Item.kingStick).ToString();
        _nums[5].text = dataService.GetItemNum(Constants.Item.starsStick).ToString();
        _nums[6].text = dataService.GetItemNum(Constants.Item.loveStick).ToString();
        _nums[7].text = dataService.GetItemNum(Constants.Item.angelStick).ToString();
    }

    /// <summary>
    /// 点击关闭按钮时处理
    /// </summary>
    /// <param name="go">被监听的对象</param>
    private void OnBtnCloseClick(GameObject go, PointerEventData data) {
        // The handler removes itself before onClose, so a repeated click does nothing.
        EventListener.Get(_btnClose).onClick -= OnBtnCloseClick;
        onClose();
        soundManager.PlayBtn2Sound();
    }


    public DataService dataService {
        get {
            return DataService.GetInstance();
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

}

/*
 * Shows the rewards from a bonus battle and lets the player choose between two buttons. Start
 * fills eight item rows from DataService's bonus item counts, shows the continued-battle count and
 * plays a sound. The main button reports true through onClose and the continue button reports
 * false, after which a button sound plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusBattleResultView : MonoBehaviour
{

    [SerializeField]
    private Text _continuoutBattleCount;
    [SerializeField]
    private Text[] _itemNums;
    [SerializeField]
    private GameObject _btnMain;
    [SerializeField]
    private GameObject _btnContinue;

    /// <summary>
    /// The owner must assign this before either button is clicked, because both handlers call it
    /// without a null check.
    /// </summary>
    public Callback<bool> onClose;
    // Use this for initialization
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void Init()
    {
        EventListener.Get(_btnMain).onClick = OnBtnMainClick;
        EventListener.Get(_btnContinue).onClick = OnBtnContinueClick;
        // _itemNums must hold at least eight texts in this order: bomb, money, bottle, fresher,
        // starsStick, loveStick, angelStick, kingStick. Each row shows its count badge only when
        // the count is above zero, and its sibling index is 1 for an owned item and -1 for a zero
        // count.
        int itemNum = dataService.GetBonusItemNum(Constants.Item.bomb);
        _itemNums[0].text = itemNum.ToString();
        _itemNums[0].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[0].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.money);
        _itemNums[1].text = itemNum.ToString();
        _itemNums[1].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[1].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.bottle);
        _itemNums[2].text = itemNum.ToString();
        _itemNums[2].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[2].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.fresher);
        _itemNums[3].text = itemNum.ToString();
        _itemNums[3].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[3].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.starsStick);
        _itemNums[4].text = itemNum.ToString();
        _itemNums[4].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[4].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.loveStick);
        _itemNums[5].text = itemNum.ToString();
        _itemNums[5].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[5].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.angelStick);
        _itemNums[6].text = itemNum.ToString();
        _itemNums[6].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[6].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        itemNum = dataService.GetBonusItemNum(Constants.Item.kingStick);
        _itemNums[7].text = itemNum.ToString();
        _itemNums[7].transform.parent.gameObject.SetActive(itemNum > 0);
        _itemNums[7].transform.parent.parent.SetSiblingIndex(itemNum == 0 ? -1 : 1);
        _continuoutBattleCount.text = dataService.continueBattleCount.ToString();
        soundManager.PlayBonusOnceMoreSound();
    }

    private void OnBtnMainClick(GameObject go, UnityEngine.EventSystems.PointerEventData data)
    {
        // true marks the main button choice; the owner decides what follows.
        onClose(true);
        soundManager.PlayBtn2Sound();
    }

    private void OnBtnContinueClick(GameObject go, UnityEngine.EventSystems.PointerEventData data)
    {
        // false marks the continue choice.
        onClose(false);
        soundManager.PlayBtn2Sound();
    }

	public DataService dataService
	{
		get
		{
			return DataService.GetInstance();
		}
	}

    public SoundManager soundManager
    {
        get
        {
            return SoundManager.GetInstance();
        }
    }
}

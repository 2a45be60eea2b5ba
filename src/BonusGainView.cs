/*
 * Shows a reward dialog for one item. The caller sets the item icon and count through SetGainItem,
 * and an amount through SetMoney. Pressing gain swaps the first foreground for the second and
 * plays a sound, and pressing close hands control back through onClose.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BonusGainView : MonoBehaviour {

	// Use this for initialization
	void Start () {
        EventListener.Get(_btnGain).onClick = OnBtnGainClick;
        EventListener.Get(_btnClose).onClick = OnBtnCloseClick;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    private void OnBtnGainClick(GameObject go, PointerEventData data)
    {
        // The reward is revealed by hiding the first foreground and showing the second.
        _fg1.SetActive(false);
        _fg2.SetActive(true);
        soundManager.PlayGoodLuckSound();
    }

    private void OnBtnCloseClick(GameObject go, PointerEventData data)
    {
        onClose();
    }

    /// <summary>
    /// Every icon is hidden first so that only the matched one shows. An item outside the eight
    /// listed cases leaves all icons hidden but still sets the count. _icons needs at least eight
    /// entries, in the order of this switch.
    /// </summary>
    public void SetGainItem(int item, int num)
    {
        for (int i = 0; i < _icons.Length; i++)
        {
            _icons[i].SetActive(false);
        }
        switch (item)
        {
            case Constants.Item.bomb:
                _icons[0].SetActive(true);
                break;
            case Constants.Item.money:
                _icons[1].SetActive(true);
                break;
            case Constants.Item.bottle:
                _icons[2].SetActive(true);
                break;
            case Constants.Item.fresher:
                _icons[3].SetActive(true);
                break;
            case Constants.Item.starsStick:
                _icons[4].SetActive(true);
                break;
            case Constants.Item.loveStick:
                _icons[5].SetActive(true);
                break;
            case Constants.Item.angelStick:
                _icons[6].SetActive(true);
                break;
            case Constants.Item.kingStick:
                _icons[7].SetActive(true);
                break;
        }
        _num.text = num.ToString();
    }

    public void SetMoney(int money)
    {
        _money.gameObject.SetActive(true);
        // Activating the label here makes the amount visible even if the label began inactive.
        _money.text = money.ToString();
    }

    public SoundManager soundManager
    {
        get
        {
            return SoundManager.GetInstance();
        }
    }

    [SerializeField]
    private GameObject _btnGain;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _fg1;
    [SerializeField]
    private GameObject _fg2;
    [SerializeField]
    private Text _money;
    [SerializeField]
    private GameObject[] _icons;
    [SerializeField]
    private Text _num;

    public Callback onClose;
}

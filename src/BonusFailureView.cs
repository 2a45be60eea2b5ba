/*
 * Shows the bonus-battle failure dialog and reports the player's choice through onClose: true for
 * the main button, false for retry.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BonusFailureView : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Assigning with = rather than += replaces any handler already on each button.
        EventListener.Get(_btnMain).onClick = OnBtnMainClick;
        EventListener.Get(_btnRetry).onClick = OnBtnRetryClick;
        // The free label shows while continueBonusBattleCount is 2 or less, and the paid label
        // shows from 3 on.
        bool isFree = DataService.GetInstance().continueBonusBattleCount <= 2;
        _txtFree.SetActive(isFree);
        _txtMoney.SetActive(!isFree);
        soundManager.PlayBonusOnceMoreSound();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    private void OnBtnMainClick(GameObject go, PointerEventData data)
    {
        onClose(true);
        SoundManager.GetInstance().PlayBtn2Sound();
    }

    private void OnBtnRetryClick(GameObject go, PointerEventData data)
    {
        onClose(false);
        SoundManager.GetInstance().PlayBtn2Sound();
    }

    public SoundManager soundManager
    {
        get
        {
            return SoundManager.GetInstance();
        }
    }

    [SerializeField]
    private GameObject _btnMain;
    [SerializeField]
    private GameObject _btnRetry;
    [SerializeField]
    private GameObject _txtFree;
    [SerializeField]
    private GameObject _txtMoney;

    public Callback<bool> onClose;
}

/*
 * Fills a grid of ranking rows from DataService's list and shows the user's rank, an icon chosen
 * by best-score level and a countdown to the end of the day that updates each second. Rows are
 * pooled grid children: ClearData only hides them, and AddRow reuses the child at each index
 * before cloning the template. The return button or Escape tears this down and calls onClose,
 * which must be set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BattleFSM;

public class RankingView : MonoBehaviour {
	[SerializeField] private Transform _gridTF;
	[SerializeField] private GridLayoutGroup _gridLayout;
    [SerializeField] private GameObject _templateRankingRow;
	[SerializeField] private Image _monsterIcon;
	[SerializeField] private Text _myRanking;
	[SerializeField] private Text _rankingRestCountDown;
	[SerializeField] private Sprite[] _devFlagSpritesHolder;
	public Sprite[] rankingRowIconHolder;
	public Sprite[] rankingRowBgHolder;
	[SerializeField] private GameObject _btnReturn;
	private Dictionary<int, RankingRowView> _rankingRowViews = new Dictionary<int, RankingRowView>();
	
	public Callback onClose;
	
	public DataService dataService{
		get{return DataService.GetInstance();}
	}

	public SoundManager soundManager{
		get{ return SoundManager.GetInstance();}
	}

	// Use this for initialization
	void Start () {
		Show();
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			OnBtnReturnClick(null, null);
		}
	}

	private void Show () {
		// Icons cycle with level: level 1 and level MONSTER_TOTAL+1 both use index 1, so index 0
		// is never chosen here.
		_monsterIcon.sprite = rankingRowIconHolder[(dataService.bestScoreLevel-1)%Constants.MONSTER_TOTAL+1];
		// The stored index is zero-based, so 0 shows as 1; a negative index shows "--".
		_myRanking.text = dataService.userRankingIndex >= 0 ? (dataService.userRankingIndex + 1).ToString() : "--";

		if (dataService.rankList != null) {
			for (int i = 0, len = dataService.rankList.Count; i < len; i++) {
				AddRow(i, dataService.rankList[i]);
			}
		}

		EventListener.Get(_btnReturn).onClick += OnBtnReturnClick;
		InvokeRepeating("UpdateRankingRestTimeDisplay", 0, 1);
	}

	private void UpdateRankingRestTimeDisplay () {
		int restSeconds = Utils.GetLeftSecondsInDay(dataService.realTimestamp);
		
		int hour = Mathf.FloorToInt(restSeconds/3600f);
		int min = Mathf.FloorToInt(restSeconds%3600/60f);
		int sec = restSeconds%60;
		
		// Above one hour this shows hours:minutes, otherwise minutes:seconds: 3725 s gives "01:02"
		// and 125 s gives "02:05".
		int hourShow = restSeconds > 3600 ? hour : min;
		int minShow = restSeconds > 3600 ? min : sec;
		
		_rankingRestCountDown.text = string.Format("{0}:{1}", hourShow.ToString().PadLeft(2, '0'), minShow.ToString().PadLeft(2, '0'));
	}
	
	private void ClearData () {
		// Rows are hidden rather than destroyed so the next AddRow calls reuse them by position.
		for (int i = 0, len = _gridTF.childCount; i < len; i++) {
			_gridTF.GetChild(i).gameObject.SetActive(false);
		}
		CancelInvoke("UpdateRankingRestTimeDisplay");
		_rankingRowViews.Clear();
		EventListener.Get(_btnReturn).onClick -= OnBtnReturnClick;
	}

    private void AddRow(int index, RankingRowVO vo)
    {
        GameObject rankingRow;
        if (index < _gridTF.childCount)
        {
            rankingRow = _gridTF.GetChild(index).gameObject;
        }
        else
		{
			rankingRow = Instantiate(_templateRankingRow);
			Transform tf = rankingRow.transform;
			tf.SetParent(_gridTF);
			tf.localScale = Vector3.one;
			tf.localPosition = Vector3.zero;
        }
        
        RankingRowView rankingRowView = rankingRow.GetComponent<RankingRowView>();
        rankingRowView.SetRankingView(this);
        rankingRowView.Show(vo);
		// Keyed by userId, which must be unique in the list, since Dictionary.Add throws on a
		// repeat.
		_rankingRowViews.Add(vo.userId, rankingRowView);
        
        rankingRow.SetActive(true);
		_templateRankingRow.SetActive(false);
    }

	public void OnRowViewDataChanged (RankingRowVO vo) {
		// Throws if no row with that userId was added since the last ClearData.
		_rankingRowViews[vo.userId].Show(vo);
	}

	public Sprite GetDevFlagSprite (int type) {
		return _devFlagSpritesHolder[type];
	}
	
	private void OnBtnReturnClick (GameObject btn, PointerEventData data) {
		EventListener.Get(_btnReturn).onClick -= OnBtnReturnClick;
		ClearData();
		onClose();
		soundManager.PlayBtn2Sound();
	}
}

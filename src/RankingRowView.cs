/*
 * Fills one leaderboard row from a RankingRowVO, taking icon, flag and background sprites from the
 * parent RankingView. SetRankingView must be called before Show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RankingRowView : MonoBehaviour {
	
	private RankingView _rankingView;
	
	[SerializeField]
	private Image _monsterIcon;
	[SerializeField]
	private Text _nickname;
	[SerializeField]
	private Text _score;
	[SerializeField]
	private Text _rankingIndex;
	[SerializeField]
	private Image _flagDev;
	[SerializeField]
	private Image _bg;
	
	public void Show(RankingRowVO vo) {
		// Levels cycle through the icon table with indices 1 to MONSTER_TOTAL; if MONSTER_TOTAL is
		// 10, level 1 maps to 1, level 10 to 10 and level 11 back to 1, so index 0 is never used.
		_monsterIcon.sprite = _rankingView.rankingRowIconHolder[(vo.bestScoreLevel - 1) % Constants.MONSTER_TOTAL + 1];
		_nickname.text = vo.userName;


		_score.text = vo.bestScore.ToString();
		// rankingIndex is zero-based, so rankingIndex 0 is displayed as 1.
		_rankingIndex.text = (vo.rankingIndex+1).ToString();
		_flagDev.sprite = _rankingView.GetDevFlagSprite(vo.dev);
		// Background index 1 highlights the current user's own row, and index 0 is used for every
		// other row.
		_bg.sprite = _rankingView.rankingRowBgHolder[vo.userId == dataService.userId ? 1 : 0];
	}

	DataService dataService {
		get {
			return DataService.GetInstance();
		}
	}

	public void SetRankingView(RankingView view) {
		_rankingView = view;
	}
}

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The "Ready... Go" banner at the start of a battle: the level, the target score and the step or
/// time limit. onAnimComplete is raised when its animation ends, never inside Play.
/// </summary>
public class ReadyGoView : MonoBehaviour {
	[SerializeField] private Text _txtLevel;
	[SerializeField] private Text _txtGoalScore;
	[SerializeField] private Text _txtLimit;
	public Callback onAnimComplete;

	public void Play(int level, int score1, float time, int step) {
		gameObject.SetActive(true);
		_txtLevel.text = level.ToString();
		_txtGoalScore.text = score1.ToString();
		// Only one limit is shown: steps on step levels, seconds on time levels.
		if (step > 0) {
			_txtLimit.text = step + "步";
		} else if (time > 0) {
			_txtLimit.text = time + "秒";
		} else {
			_txtLimit.text = string.Empty;
		}
		transform.localScale = Vector3.zero;
		Sequence seq = DOTween.Sequence();
		seq.Insert(0, transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce));
		seq.AppendInterval(1.2f);
		seq.OnComplete(() => {
			if (onAnimComplete != null) onAnimComplete();
		});
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}

/*
 * Drives the daily sign-in panel, with the streak counter and reward timestamp kept in the
 * DataService singleton. Signin compares the last reward timestamp with now. On the same day it
 * closes at once; otherwise it advances or restarts the streak, shows the grid, starts the stamp
 * coroutine and grants today's reward straight away. Review only shows the current state with a
 * close button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class DailyRewardsView : MonoBehaviour {
	[SerializeField] GameObject _header;
	[SerializeField] Text _loginNum;
	[SerializeField] Text _helperLoginNum;
	[SerializeField] Toggle[] _rewardNames;
	[SerializeField] Text _rewardNum;
	[SerializeField] Transform _gridTF;
	[SerializeField] Transform _stampAnimTargetTF;
	[SerializeField] GameObject _helper;
	[SerializeField] GameObject _btnClose;
	[SerializeField] Text _txtSeeyou;


	public Callback onClose;


	// Use this for initialization
	void Start () {
	}

	#region Public Methods
	public void Signin() {
		// 先把内容去掉
		CloseContent();

		// 不到24小时
		int daySpan = Utils.GetDaySpan(dataService.lastGainDailyRewardsTimestamp, Utils.currentTimestamp);
		// A span of 0 means a reward was already granted within the same day span; the view closes
		// with its content still hidden.
		if (daySpan == 0) {
			Close();
			return;
		}

		// A missed day (span above 1) or a finished 25-day cycle restarts the streak, which the
		// increment then makes 1: 25 → 0 → 1.
		if (daySpan > 1 || dataService.continuousDailyLogin >= Constants.CONTINUOUS_DAYS_TOTAL) {
			dataService.continuousDailyLogin = 0;
		}
		dataService.continuousDailyLogin++;
		Show();

		// Maps the streak onto days 1 to 25 of DAILY_REWARDS, skipping its null index 0: streak 8
		// gives (7 % 25) + 1 = 8.
		int rewardIndex = (dataService.continuousDailyLogin - 1) % Constants.CONTINUOUS_DAYS_TOTAL + 1;
		// 播放印章动画
		StartCoroutine( PlayStampAnim(rewardIndex) );

		// 更新数据
		dataService.lastGainDailyRewardsTimestamp = Utils.currentTimestamp;

		// The reward is granted now, not when the animation ends; item code 4 (Item.money) goes to
		// diamonds, any other code to the inventory.
		if (Constants.DAILY_REWARDS[rewardIndex][0] == Constants.Item.money) {
			dataService.diamond += Constants.DAILY_REWARDS[rewardIndex][1];
		} else {
			dataService.AddItem(Constants.DAILY_REWARDS[rewardIndex][0], Constants.DAILY_REWARDS[rewardIndex][1]);
		}
	}

	public void Review() {
		Show();
		_btnClose.SetActive(true);
		_txtSeeyou.gameObject.SetActive(true);
		EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
	}

	void Show() {
		ShowContent();

		int rewardIndex = (dataService.continuousDailyLogin - 1) % Constants.CONTINUOUS_DAYS_TOTAL + 1;
		_helper.SetActive(false);
		_btnClose.SetActive(false);
		_txtSeeyou.gameObject.SetActive(false);
		_loginNum.text = dataService.continuousDailyLogin.ToString();
		_helperLoginNum.text = dataService.continuousDailyLogin.ToString();
		// The toggle is picked by item code, so _rewardNames must be ordered by Item values.
		_rewardNames[ Constants.DAILY_REWARDS[rewardIndex][0] ].isOn = true;
		_rewardNum.text = "X" + Constants.DAILY_REWARDS[rewardIndex][1].ToString();
		_txtSeeyou.text = string.Format(_txtSeeyou.text, _rewardNames[ Constants.DAILY_REWARDS[rewardIndex][0] ].GetComponent<Text>().text + "X" + Constants.DAILY_REWARDS[rewardIndex][1].ToString());

		// Expects grid children named 1 to 25, each with a Stamp child; every day up to today is
		// stamped.
		for (int i = 1; i <= rewardIndex; i++) {
			Transform tf = _gridTF.FindChild(string.Format("{0}/Stamp", i));
			tf.GetComponent<Image>().enabled = true;
		}
	}
	#endregion

	#region Private Methods
	IEnumerator PlayStampAnim(int index) {
		Transform imgStampTF = _gridTF.FindChild(string.Format("{0}/Stamp", index));
		// Show has stamped every day up to today; today's waits for this animation to land.
		imgStampTF.GetComponent<Image>().enabled = false;
		// Five stamps per row, 114 units apart: index 8 gives column 2 and row 1, so the target
		// sits at (-224 + 228, 230 - 114) = (4, 116).
		float offsetX = 114 * ( (index - 1) % 5 );
		float offsetY = -114 * Mathf.FloorToInt((index - 1) / 5f);
		_stampAnimTargetTF.localPosition = new Vector3(-224 + offsetX, 230 + offsetY, 0);
		_stampAnimTargetTF.gameObject.SetActive(true);
		_stampAnimTargetTF.localScale = new Vector3(10f, 10f, 10f);
		yield return _stampAnimTargetTF.DOScale(Vector3.one, 0.5f).SetEase(Ease.InCirc).WaitForCompletion();
		imgStampTF.GetComponent<Image>().enabled = true;
		_stampAnimTargetTF.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.5f);
		_helper.SetActive(true);
		// 签到后同查看一样可以关闭
		_btnClose.SetActive(true);
		EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
    }

	void OnBtnCloseClick(GameObject go, UnityEngine.EventSystems.PointerEventData data) {
		EventListener.Get(_btnClose).onClick -= OnBtnCloseClick;
		Close();
	}

	#region Open / Close
	/// <summary>
	/// onClose takes priority; when it is set, its owner must close the view.
	/// </summary>
	void Close() {
		if (onClose != null) {
			onClose();
		} else {
			ViewManager.GetInstance().CloseView(this.gameObject);
		}
	}

	public void ShowContent() {
		_header.SetActive(true);
		_gridTF.gameObject.SetActive(true);
		_helper.SetActive(true);
	}

	void CloseContent() {
		_header.SetActive(false);
		_gridTF.gameObject.SetActive(false);
		_helper.SetActive(false);
	}
	#endregion
	#endregion

	#region Properties
	DataService dataService { get { return DataService.GetInstance(); } }
	#endregion
}

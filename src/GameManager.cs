/*
 * Boots the game and starts battles. Start stores the instance for GetInstance and runs startup:
 * DataService init, login timestamp and count, the login view, an optional spread view, login
 * music and the ISP bridge. OnISPTypeSet maps the ISP code to an analytics pay source before
 * starting analytics. EnterFirstLevel, EnterBattle and EnterBonusBattle open a stage view and hand
 * level data and saved state to BattleFSMManager, and entering a normal battle stops a pending
 * spread view from showing.
 */
using UnityEngine;
using System.Collections.Generic;
using Umeng;

public class GameManager : MonoBehaviour {
	[SerializeField] TextPrompt _txtPrompt;

	private InnerGameSpreadView _innerGameSpreadView;
	private static GameManager _instance;
	public bool canShowInnerGameSpreadView = true;

	// Use this for initialization
	void Start () {
		_instance = this;
		OnGameStartup();
	}

	void OnGameStartup() {
		DataService.GetInstance().Init();
		dataService.lastLoginTimestamp = Utils.currentTimestamp;
		dataService.startupCount++;

		ViewManager.GetInstance().ShowView(Constants.View.login);

		// 里面的爆炸屋广告加载日限控制不在此做
		if (Utils.GetDaySpan(dataService.lastGainDailyRewardsTimestamp, Utils.currentTimestamp) == 0) {
			InitSpreadView();
		}
		

		SoundManager.GetInstance().PlayLoginBgMusic();

		// An ISPBridge must exist in the scene; otherwise FindObjectOfType returns null and Init
		// throws.
		ISPBridge ispBridge = FindObjectOfType<ISPBridge>();
		ispBridge.Init();
	}
		
    /// <summary>
    /// UMeng的应用渠道设置
    /// </summary>
    public static void OnISPTypeSet(int ispType) {
		// 按照后台的配置，将不同ISP对应到不同PaySource
		switch (ispType) {
		// Codes 1 and 5 to 8 map to 移动, 2 to 联通, 3 to 电信, 4 to Source10, and 9 to 11 to Source11;
		// any other code leaves the previous value in place.
		case 1:
			Constants.UMENG_PAYSOURCE = GA.PaySource.移动;
			break;
		case 2:
			Constants.UMENG_PAYSOURCE = GA.PaySource.联通;
			break;
		case 3:
			Constants.UMENG_PAYSOURCE = GA.PaySource.电信;
			break;

		case 4:
			Constants.UMENG_PAYSOURCE = GA.PaySource.Source10;
			break;

		case 5:
            Constants.UMENG_PAYSOURCE = GA.PaySource.移动;
			break;

		case 6:
            Constants.UMENG_PAYSOURCE = GA.PaySource.移动;
            break;

		case 7:
        Constants.UMENG_PAYSOURCE = GA.PaySource.移动;
            break;

		case 8:
        Constants.UMENG_PAYSOURCE = GA.PaySource.移动;
            break;

		case 9:
			Constants.UMENG_PAYSOURCE = GA.PaySource.Source11;
			break;

		case 10:
			Constants.UMENG_PAYSOURCE = GA.PaySource.Source11;
			break;

		case 11:
			Constants.UMENG_PAYSOURCE = GA.PaySource.Source11;
			break;
		}
		// 初始化 Umeng SDK
		Analytics.StartWithAppKeyAndChannelId(Constants.UMENG_APP_KEY, ispType.ToString());
        Debug.Log("Set ISPBridge :" + SDKManager.GetInstance().ispBridge.ispType);
    }

	public void ShowTextPrompt(int txtType) {
		_txtPrompt.Show(txtType);
	}

	public void Quit() {
		Application.Quit();
	}

	#region Properties
	DataService dataService { get { return DataService.GetInstance(); } }
	public ViewManager viewManager { get { return ViewManager.GetInstance(); } }
	#endregion

	#region Private Methods
	void InitSpreadView() {
		GameObject go = viewManager.ShowView(Constants.View.spread);
		_innerGameSpreadView = go.GetComponent<InnerGameSpreadView>();
		_innerGameSpreadView.onReady += OnSpreadViewReady;
		_innerGameSpreadView.onClose += OnSpreadViewClose;
		_innerGameSpreadView.Init();
	}

	/// <summary>
	/// Runs once per load. If a normal battle has started meanwhile, canShowInnerGameSpreadView is
	/// false and the view is closed instead of shown.
	/// </summary>
	void OnSpreadViewReady() {
		_innerGameSpreadView.onReady -= OnSpreadViewReady;
		if (canShowInnerGameSpreadView) {
			_innerGameSpreadView.Show();
		} else {
			OnSpreadViewClose();
		}
	}

	/// <summary>
	/// Unhooks, closes and drops the view, then frees assets that are no longer referenced.
	/// </summary>
	void OnSpreadViewClose() {
		_innerGameSpreadView.onClose -= OnSpreadViewClose;
		viewManager.CloseView(_innerGameSpreadView.gameObject);
		_innerGameSpreadView = null;
		Resources.UnloadUnusedAssets();
	}

    // 关卡 入口 点击start 进入关卡

	public void EnterFirstLevel(int stickType) {
        // The stick is set after ClearBattleState, so the clear cannot undo the choice;
        // levelVOs[0] is the first level.
        dataService.LoadAllNormalBattleLevelInfo((List<LevelVO> levelVOs) => {
			dataService.ClearBattleState();
			dataService.savingStick = stickType;
			EnterBattle(levelVOs[0]);
		});
	}

	/// <summary>
	/// Resumes from the saved enter score, score, step, seconds and cells, as a normal battle. It
	/// also blocks the spread view from showing later.
	/// </summary>
	public void EnterBattle(LevelVO vo) {
		viewManager.ShowView(Constants.View.battle);
		BattleFSM.BattleFSMManager.GetInstance().StartBattle(
			vo,
			dataService.savingEnterLevelScore,
			dataService.savingCurrScore,
			dataService.savingCurrStep,
			dataService.savingPastSec,
			BattleFSM.BattleFSMManager.String2ElfDictionary(dataService.savingCells),
			dataService.savingStick, BattleConstants.BattleType.normal);
		canShowInnerGameSpreadView = false;
    }

	public void EnterBonusBattle() {
		// 固定构造一个LevelVO对象
		LevelVO vo = new LevelVO();
		vo.level = 100000; // level != 0 够大即可（score2/score1 = 0/0 = 0）
		vo.mode = 0; // 不计时
		vo.score1 = 0; // 0分
		vo.score2 = 0; // 在score1,score2不设置基准线

		viewManager.ShowView(Constants.View.bonusBattle);
		// The bonus battle uses the common stick, no saved cells and zero score, step and time.
		BattleFSM.BattleFSMManager.GetInstance().StartBattle(
			vo,
			0, // enterLevelScore
			0, // currScore
			0, // currStep
			0f, // pastSec
			null,
			BattleConstants.StickType.common,
			BattleConstants.BattleType.bonus);
	}
	#endregion

	#region Properties
	/// <summary>
	/// Null until Start has run on the GameManager component.
	/// </summary>
	public static GameManager GetInstance() { return _instance; }
	#endregion
}

/*
 * Keeps the player's saved data and ranking state behind a scene singleton that registers itself
 * in Awake. Most properties read and write PlayerPrefs on every get and set. Only the level table,
 * ranking list, ranking index and support points are held in memory. Requests go through Http as
 * JSON, and each reply handler returns early on an error code above zero before it reads the
 * Hashtable reply.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;

public class DataService : MonoBehaviour {
	/// <summary>
	/// Level table parsed from the battleLevelInfo text asset; the load methods treat a non-empty
	/// list as already loaded.
	/// </summary>
	private List<LevelVO> _normalBattleLevelInfos = new List<LevelVO>();
	public List<RankingRowVO> rankList;
	public int userRankingIndex = 1;
	/// <summary>
	/// Support points as last reported by the server; set by sync, support and exchange replies and
	/// read through supportPoints.
	/// </summary>
	private int _supportPoins;
	
	private static DataService _instance;
	/// <summary>
	/// Offset used by realTimestamp: wall-clock seconds minus seconds since startup; zero means not
	/// yet set.
	/// </summary>
	private static int _startupTimestamp = 0;

	void Awake () {
		_instance = this;
	}

	public void Init () {
		// Runs UpdateRankingData at once and then every RANKING_DATA_SYNC_INTERVAL seconds; each
		// extra Init call adds another repeating schedule.
		InvokeRepeating("UpdateRankingData", 0, Constants.RANKING_DATA_SYNC_INTERVAL);
	}
	
	public void LoadNormalBattleLevelInfo (int level, Callback<LevelVO> callback) {
		// Levels are one-based, so level 1 reads index 0. A loaded table answers synchronously;
		// otherwise the callback runs after the async load, at least a frame later.
		if (_normalBattleLevelInfos.Count > 0) {
			callback(_normalBattleLevelInfos[level - 1]);
		} else {
			StartCoroutine(LoadAllNormalBattleLevelInfoAsync(delegate{
				callback(_normalBattleLevelInfos[level - 1]);
			}));
		}
	}

	public void LoadAllNormalBattleLevelInfo (Callback<List<LevelVO>> callback) {
		if (_normalBattleLevelInfos.Count > 0) {
			callback(_normalBattleLevelInfos);
		} else {
			StartCoroutine(LoadAllNormalBattleLevelInfoAsync(delegate{
				callback(_normalBattleLevelInfos);
			}));
		}
	}
	
	/// <summary>
	/// Loads the level JSON from Resources, rebuilds the table and then calls back; the coroutine
	/// needs this component active to run.
	/// </summary>
	private IEnumerator LoadAllNormalBattleLevelInfoAsync (Callback callback) {
		ResourceRequest resRequest = Resources.LoadAsync<TextAsset>("Data/battleLevelInfo");
		yield return resRequest;
		
		string json = (resRequest.asset as TextAsset).text;
		MiniJSON.jsonDecode (json);
		ArrayList arr = MiniJsonExtensions.arrayListFromJson(json);
		
		_normalBattleLevelInfos.Clear();	
		// Starts at 1, so the array's first element never becomes a level; the element at index 1
		// becomes level 1.
		for (int i = 1, len = arr.Count; i < len; i++){
			Hashtable cursorHtData = arr[i] as Hashtable;
			LevelVO levelVO = new LevelVO();
			levelVO.level = int.Parse(cursorHtData["level"].ToString());
			levelVO.mode = int.Parse(cursorHtData["mode"].ToString());
			// pos is an "x,y" string, so "2.5,4" gives (2.5, 4, 0). A field that fails to parse
			// throws, and the callback never runs.
			string[] strPos = cursorHtData["pos"].ToString().Split(',');
			levelVO.pos = new Vector3(float.Parse(strPos[0]), float.Parse(strPos[1]), 0);
			levelVO.step = int.Parse(cursorHtData["step"].ToString());
			levelVO.time = float.Parse(cursorHtData["time"].ToString());
			levelVO.score1 = int.Parse(cursorHtData["score1"].ToString());
			levelVO.score2 = int.Parse(cursorHtData["score2"].ToString());
			levelVO.score3 = int.Parse(cursorHtData["score3"].ToString());
			levelVO.blue = int.Parse(cursorHtData["blue"].ToString());
			levelVO.green = int.Parse(cursorHtData["green"].ToString());
			levelVO.purple = int.Parse(cursorHtData["purple"].ToString());
			levelVO.red = int.Parse(cursorHtData["red"].ToString());
			levelVO.yellow = int.Parse(cursorHtData["yellow"].ToString());
			levelVO.crown = int.Parse(cursorHtData["crown"].ToString());
			levelVO.ice = int.Parse(cursorHtData["ice"].ToString());
			levelVO.snow = int.Parse(cursorHtData["snow"].ToString());
			levelVO.item = int.Parse(cursorHtData["item"].ToString());
			_normalBattleLevelInfos.Add(levelVO);
		}
		
		callback();
	}
	
	/// <summary>
	/// Submits the stored best score and its level with the device type and version code; the reply
	/// sets the ranking index and list.
	/// </summary>
	public void JoinRanking () {
		Hashtable ht = new Hashtable();
		ht["userId"] = userId;
		ht["userName"] = userName;
		ht["bestScore"] = bestScore;
		ht["bestScoreLevel"] = bestScoreLevel;
		ht["dev"] = Constants.DEV_TYPE;
		ht["vsn"] = Utils.versionCode;
		// MD5 over a fixed prefix followed by the version code, user id and best score as decimal
		// strings, in that order; changing any of them or the order changes the hash.
		ht["sgt"] = Utils.md5("<SIGN_SALT>" + Utils.versionCode.ToString() + userId.ToString() + bestScore.ToString());

		Debug.LogWarning("bestScore:"+bestScore);
		
		Http.GetInstance().Send(Constants.HTTP_OP_RANKING_ADD, MiniJsonExtensions.toJson(ht), OnJoinRankingRespond);
	}
	
	private void OnJoinRankingRespond (int optCode, int errCode, object responseData) {
		if (errCode > 0) {
			Debug.Log(string.Format("Http occur error. op:{0}, errCode:{1}", optCode, errCode));
			return;
		}

		Hashtable ht = responseData as Hashtable;
		userRankingIndex = int.Parse(ht["userIndex"].ToString());
		rankList = parseRespondRankingData(ht);
	}
	
	/// <summary>
	/// Sends only the stored userId, which reads 0 until a reply has supplied one.
	/// </summary>
	private void UpdateRankingData () {
		Hashtable ht = new Hashtable();
		ht["userId"] = userId;
		
		Http.GetInstance().Send(Constants.HTTP_OP_RANKING_SYNC, MiniJsonExtensions.toJson(ht), OnSyncRankingDataRespond);
	}
	
	private void OnSyncRankingDataRespond (int optCode, int errCode, object responseData) {
		if (errCode > 0) {
			Debug.Log(string.Format("Http occur error. op:{0}, errCode:{1}", optCode, errCode));
			return;
		}

		Hashtable ht = responseData as Hashtable;
		int respondUserId = int.Parse(ht["userId"].ToString());
		// The server's id is adopted only while no positive id is stored; after that the local id
		// is kept.
		if (userId <= 0) {
			userId = respondUserId;
		}
		userRankingIndex = int.Parse(ht["userIndex"].ToString());
		rankList = parseRespondRankingData(ht);
		_supportPoins = int.Parse(ht["supportPoints"].ToString());
		
		int serverVersionCode = int.Parse(ht["version"].ToString());
		// Shows VersionBlockView only when the server is at least two versions ahead: server 12
		// with local 10 blocks, local 11 does not. SetAsLastSibling draws it above the other
		// views.
		if (serverVersionCode - Utils.versionCode > 1) {
			GameObject obj = ViewManager.GetInstance().ShowView("VersionBlockView");
			obj.transform.SetAsLastSibling();
		}

		Debug.Log(Utils.currentTimestamp);
		Utils.currentTimestamp = int.Parse(ht["time"].ToString());
		Debug.Log(Utils.currentTimestamp);
	}
	
	/// <summary>
	/// Builds a new list in reply order and passes each row's zero-based position to
	/// RankingRowVO.GetNew; the reply must contain a scoreRank array.
	/// </summary>
	private List<RankingRowVO> parseRespondRankingData (Hashtable ht) {
		ArrayList arrList = ht["scoreRank"] as ArrayList;
		List<RankingRowVO> rankList = new List<RankingRowVO>();
		Hashtable cursorHt;
		for (int i = 0, len = arrList.Count; i < len; i++) {
			cursorHt = arrList[i] as Hashtable;
			rankList.Add(RankingRowVO.GetNew(i, cursorHt));
		}

		return rankList;
	}

	public int supportPoints{ get { return _supportPoins; } }
	public void Support (int beSupportedUserId) {
		Hashtable ht = new Hashtable();
		ht["userId"] = userId;
		ht["beSupportedUserId"] = beSupportedUserId;
		ht["dev"] = Constants.DEV_TYPE;
		
		Http.GetInstance().Send(Constants.HTTP_OP_RANKING_SUPPORT, MiniJsonExtensions.toJson(ht), OnSupportRespond);
	}
	
	private void OnSupportRespond (int optCode, int errCode, object responseData) {
		if (errCode > 0) {
			Debug.Log(string.Format("Http occur error. op:{0}, errCode:{1}", optCode, errCode));
			return;
		}

		Hashtable ht = responseData as Hashtable;
		int respondUserId = int.Parse(ht["userId"].ToString());
		if (userId <= 0) {
			userId = respondUserId;
		}
		int respondBeSupportedUserId = int.Parse(ht["beSupportedUserId"].ToString());
		_supportPoins = int.Parse(ht["supportPoints"].ToString());
		
		// supportUsers decodes from PlayerPrefs on each get, so the changed copy must go back
		// through the setter to persist.
		SupportVO supportVO = supportUsers;
		supportVO.supportUsers.Add(respondBeSupportedUserId);
		supportVO.lastTimestamp = Utils.currentTimestamp;
		supportUsers = supportVO;

		// Raises the support count on the first ranking row with the supported user's id and stops
		// there.
		for (int i = 0, len = rankList.Count; i < len; i++) {
			RankingRowVO vo = rankList[i];
			if (vo.userId == respondBeSupportedUserId) {
				vo.supportNum++;
				break;
			}
		}
	}

	/// <summary>
	/// Counts live under "ItemType_" plus the type number, default 0; AddItem and ConsumeItem read,
	/// adjust and write back.
	/// </summary>
	public int GetItemNum(int itemType){
		return PlayerPrefs.GetInt("ItemType_"+itemType,0);
	}

	public void AddItem(int itemType, int itemNum){
		PlayerPrefs.SetInt("ItemType_"+itemType,GetItemNum(itemType)+itemNum);
	}

	public void ConsumeItem(int itemType, int itemNum){
		PlayerPrefs.SetInt("ItemType_"+itemType,GetItemNum(itemType)-itemNum);
	}

	/// <summary>
	/// The analytics purchase is reported right after sending, before any reply arrives.
	/// </summary>
	public void ExchangeDiamondBySupportPoints (int exchangeCount) {
		Hashtable ht = new Hashtable();
		ht["userId"] = userId;
		ht["exchange"] = exchangeCount;
		
		Http.GetInstance().Send(Constants.HTTP_OP_SUPPORT_EXCHANGE, MiniJsonExtensions.toJson(ht), OnExchangeRespond);
		
		Umeng.GA.Buy(Constants.Item.money.ToString(), exchangeCount * Constants.EXCHANGE_DIAMOND_PER_UNIT, exchangeCount * Constants.EXCHANGE_SUPPORTPOINTS_PER_UNIT);
	}

	private void OnExchangeRespond (int optCode, int errCode, object responseData) {
		if (errCode > 0) {
			Debug.Log(string.Format("Http occur error. op:{0}, errCode:{1}", optCode, errCode));
			return;
		}

		// The diamond grant uses the exchange count echoed in the reply, not the count requested.
		Hashtable ht = responseData as Hashtable;
		// 每兑换一份得 10 钻石，支持点以服务器为准
		diamond += int.Parse(ht["exchange"].ToString()) * Constants.EXCHANGE_DIAMOND_PER_UNIT;
		_supportPoins = int.Parse(ht["supportPoints"].ToString());

		StoreView storeView = FindObjectOfType<StoreView>();
		if (storeView != null) {
			storeView.UpdateData();
		}
	}
	
	public int userId{
		set{ PlayerPrefs.SetInt("userId",value); }
		get{ return PlayerPrefs.GetInt("userId",0); }
   	}

	public string userName{
		set{ PlayerPrefs.SetString("userName",value); }
		get{ return PlayerPrefs.GetString("userName",string.Empty); }
	}

	/// <summary>
	/// Non-positive values are ignored, so this setter never clears the best score to 0.
	/// </summary>
	public int bestScore{
		set{ if (value > 0) PlayerPrefs.SetInt("bestScore", value); }
		get{ return PlayerPrefs.GetInt("bestScore",0); }
	}

	/// <summary>
	/// Values of 1 or less are ignored; a missing key reads as 1.
	/// </summary>
	public int bestScoreLevel{
		set{ if (value > 1) PlayerPrefs.SetInt("bestScoreLevel", value); }
		get{ return PlayerPrefs.GetInt("bestScoreLevel",1); }
	}

	public int maxDmg{
		set{ PlayerPrefs.SetInt("maxDmg", value); }
		get{ return PlayerPrefs.GetInt("maxDmg", 0); }
	}

	/// <summary>
	/// Wall-clock seconds from a stored base plus time since startup: setting 1000 at 12 s stores
	/// 988, and at 30 s the getter returns 1018.
	/// </summary>
	public int realTimestamp {
		set {
			_startupTimestamp = value - Mathf.FloorToInt(Time.realtimeSinceStartup);
		} get {
			// The first read with no base seeds it from the device's local clock.
			if (_startupTimestamp == 0) {
				realTimestamp = Utils.GetTimestamp(System.DateTime.Now);
			}
			return _startupTimestamp + Mathf.FloorToInt(Time.realtimeSinceStartup);
		}
	}

	public int diamond{
		set{ PlayerPrefs.SetInt("diamond",value); }
		get{ return PlayerPrefs.GetInt("diamond",0); }
	}

	public int startupCount{
		set{ PlayerPrefs.SetInt("startupCount",value); }
		get{ return PlayerPrefs.GetInt("startupCount",0); }
	}

	public int lastLoginTimestamp {
		set{ PlayerPrefs.SetInt("lastLoginTimestamp",value); }
		get{ return PlayerPrefs.GetInt("lastLoginTimestamp",0); }
	}

	public int lastGainDailyRewardsTimestamp {
		set{ PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp",value); }
		get{ return PlayerPrefs.GetInt("lastGainDailyRewardsTimestamp",0); }
	}

	public int continuousDailyLogin{
		set{ PlayerPrefs.SetInt("continuousDailyLogin",value); }
		get{ return PlayerPrefs.GetInt("continuousDailyLogin",0); }
	}

	public SupportVO supportUsers {
		set {
			string json = SupportVO.Encode(value);
			PlayerPrefs.SetString("supportUsers", json);
		} get {
			string json = PlayerPrefs.GetString("supportUsers", string.Empty);
			return SupportVO.Decode(json);
		}
	}

	public int lastTimeDailyVedioADRewardGain {
		set{ PlayerPrefs.SetInt("lastTimeDailyVedioADRewardGain",value); }
		get{ return PlayerPrefs.GetInt("lastTimeDailyVedioADRewardGain",0); }
	}

	/// <summary>
	/// Stored inverted: 0 means true, so a missing key reads as a new player and setting false
	/// writes 1. The bonus flags below use the same scheme.
	/// </summary>
	public bool isNewPlayer{
		set{ PlayerPrefs.SetInt("isNewPlayer", value ? 0 : 1); }
		get{ return PlayerPrefs.GetInt("isNewPlayer",0) == 0; }
	}

	public int savingGameLevel{
		set{ PlayerPrefs.SetInt("savingGameLevel",value); }
		get{ return PlayerPrefs.GetInt("savingGameLevel",1); }
	}

	public int savingCurrScore{
		set{ PlayerPrefs.SetInt("savingScore",value); }
		get{ return PlayerPrefs.GetInt("savingScore",0); }
	}

	public int savingEnterLevelScore{
		set{ PlayerPrefs.SetInt("savingEnterLevelScore",value); }
		get{ return PlayerPrefs.GetInt("savingEnterLevelScore",0); }
	}

	public int savingCurrStep{
		set{ PlayerPrefs.SetInt("savingCurrStep",value); }
		get{ return PlayerPrefs.GetInt("savingCurrStep",0); }
	}

	public float savingPastSec{
		set{ PlayerPrefs.SetFloat("savingPastSec",value); }
		get{ return PlayerPrefs.GetFloat("savingPastSec",0); }
	}

	public string savingCells{
		set{ PlayerPrefs.SetString("savingCells",value); }
		get{ return PlayerPrefs.GetString("savingCells",string.Empty); }
	}

	public int savingStick{
		set{ PlayerPrefs.SetInt("savingStick",value); }
		get{ return PlayerPrefs.GetInt("savingStick",0); }
	}

	public int savingRetryCount{
		set{ PlayerPrefs.SetInt("savingRetryCount",value); }
		get{ return PlayerPrefs.GetInt("savingRetryCount",0); }
	}

	/// <summary>
	/// Resets the saved battle progress to its defaults; savingRetryCount is left as it is.
	/// </summary>
	public void ClearBattleState(){
		savingGameLevel = 1;
		savingCurrScore = 0;
		savingEnterLevelScore = 0;
		savingPastSec = 0;
		savingCurrStep = 0;
		savingCells = String.Empty;
		savingStick = 0;
	}


	public int shareCount{
		set{ PlayerPrefs.SetInt("shareCount",value); }
		get{ return PlayerPrefs.GetInt("shareCount",0); }
	}

	public int lastShareTime{
		set{ PlayerPrefs.SetInt("lastShareTime",value); }
		get{ return PlayerPrefs.GetInt("lastShareTime",0); }
	}

	public int lastJoinRankingTime{
		set{ PlayerPrefs.SetInt("lastJoinRankingTime",value); }
		get{ return PlayerPrefs.GetInt("lastJoinRankingTime",0); }
	}

	public int bestScoreToday{
		set{ PlayerPrefs.SetInt("bestScoreToday",value); }
		get{ return PlayerPrefs.GetInt("bestScoreToday",0); }
	}

	public bool newPlayerBonusUsable{
		set{ PlayerPrefs.SetInt("newPlayerBonus", value ? 0 : 1); }
		get{ return PlayerPrefs.GetInt("newPlayerBonus",0) == 0; }
	}

	public bool bonus1Usable{
		set{ PlayerPrefs.SetInt("bonus1Usable", value ? 0 : 1); }
		get{ return PlayerPrefs.GetInt("bonus1Usable", 0) == 0; }
	}

	public bool bonus1IntroValid{
		set{ PlayerPrefs.SetInt("bonus1IntroValid", value ? 0 : 1); }
		get{ return PlayerPrefs.GetInt("bonus1IntroValid", 0) == 0; }
	}

	public bool bonus2Usable{
		set{ PlayerPrefs.SetInt("bonus2Usable", value ? 0 : 1); }
		get{ return PlayerPrefs.GetInt("bonus2Usable", 0) == 0; }
	}

	/// <summary>
	/// Bonus item counts use their own "BonusItemType_" keys, separate from the regular item
	/// counts.
	/// </summary>
	public int GetBonusItemNum(int itemType){
		return PlayerPrefs.GetInt("BonusItemType_"+itemType,0);
	}

	public void AddBonusItem(int itemType, int itemNum){
		SetBonusItem(itemType,GetBonusItemNum(itemType)+itemNum);
	}

	public void SetBonusItem(int itemType, int itemNum){
		PlayerPrefs.SetInt("BonusItemType_"+itemType,itemNum);
	}

	public int continueBattleCount{
		set{ PlayerPrefs.SetInt("continueBattleCount", value); }
		get{ return PlayerPrefs.GetInt("continueBattleCount", 0); }
	}

	public int bonusContinousRandCount{
		set{ PlayerPrefs.SetInt("bonusContinousRandCount", value); }
		get{ return PlayerPrefs.GetInt("bonusContinousRandCount", 0); }
	}
	public int lastBonusBattleTime{
		set{ PlayerPrefs.SetInt("lastBonusBattleTime", value); }
		get{ return PlayerPrefs.GetInt("lastBonusBattleTime", 0); }
	}
	
	public int continueBonusBattleCount{
		set{ PlayerPrefs.SetInt("continueBonusBattleCount", value); }
		get{ return PlayerPrefs.GetInt("continueBonusBattleCount", 0); }
	}

	/// <summary>
	/// Adds 88 diamonds and one bottle, bomb and fresher; it neither checks nor clears
	/// newPlayerBonusUsable.
	/// </summary>
	public void GainNewPlayerBonus(){
		diamond += 88;
		AddItem(Constants.Item.bottle,1);
		AddItem(Constants.Item.bomb,1);
		AddItem(Constants.Item.fresher,1);
	}

	public void GainBonus1(){
		diamond += 8888;
		AddItem(Constants.Item.bottle,3);
		AddItem(Constants.Item.bomb,3);
		AddItem(Constants.Item.fresher,3);
	}

	public void GainBonus2(){
		diamond += 20;
	}

	/// <summary>
	/// Zeroes the listed bonus item counts and two bonus counters; lastBonusBattleTime and
	/// continueBonusBattleCount are kept.
	/// </summary>
	public void ClearBonusBattleState(){
		SetBonusItem(Constants.Item.money,0);
		SetBonusItem(Constants.Item.bomb,0);
		SetBonusItem(Constants.Item.bottle,0);
		SetBonusItem(Constants.Item.fresher,0);
		SetBonusItem(Constants.Item.loveStick,0);

		SetBonusItem(Constants.Item.starsStick,0);
		SetBonusItem(Constants.Item.angelStick,0);
		SetBonusItem(Constants.Item.kingStick,0);

		bonusContinousRandCount = 0;
		continueBattleCount = 0;
	}

	/// <summary>
	/// One-shot flag: returns true only when the key was unset or 0, and marks it 1 first, so later
	/// calls return false.
	/// </summary>
	public bool UseDisposable(string key){
		int val = PlayerPrefs.GetInt(key,0);
		PlayerPrefs.SetInt(key,1);
		return val == 0;
	}

	public static DataService GetInstance(){
		return _instance;
	}
}

/*
 * Holds the game's fixed configuration as constants and static tables: grid size, view names
 * passed to ViewManager.ShowView, event names, item codes and prices, the daily reward cycle,
 * level thresholds, monster labels, opening-animation paths, store and payment codes, server op
 * codes, ad odds and social settings. Values that must be arrays or a dictionary are static
 * readonly, so their references are fixed but their elements can still be written. Several tables
 * keep an empty or null entry at index 0, so day, monster or cell-type numbers starting at 1 index
 * them directly. UMENG_PAYSOURCE is the one mutable field, and GameManager.OnISPTypeSet overwrites
 * it at run time.
 */
using System.Collections.Generic;
using UnityEngine;
using Umeng;

/// <summary>
/// Only const and static members, so every value is read through the type name, as in
/// Constants.View.login or Constants.Item.money.
/// </summary>
public class Constants
{
    /// <summary>
    /// Kept with a trailing slash, so a file name appended to it lands inside the folder.
    /// </summary>
    public const string DATA_FILE_PATH = "Data/";
	/// <summary>
	/// SOCIAL_REDIRECTION is built from this value at compile time, so changing it changes both.
	/// </summary>
	public const string OFFICIAL_WEBSITE = "http://www.game-studio.example";

	// 所有支持的语言
	public const int LANGUAGE_CHINESE = 1;
	public const int LANGUAGE_ENGLISH = 2;

	/// <summary>
	/// Chosen at compile time; as a const its value is copied into every place that reads it, so
	/// switching language means rebuilding the code that uses it.
	/// </summary>
	public const int GAME_LANUAGE = LANGUAGE_CHINESE;

	//////////////// Cell ////////////////
	// Cell 网格宽列、宽行
	public const int CELL_GRID_COL_TOTAL = 10;
	/// <summary>
	/// Both totals are 10, giving GRID_NUM = 10 × 10 = 100 cells; battleOpeningPosPath and
	/// battleOpeningScalePath also have 10 columns per row.
	/// </summary>
	public const int CELL_GRID_ROW_TOTAL = 10;
	// Cell 网格格子总数
	public const int GRID_NUM = CELL_GRID_COL_TOTAL * CELL_GRID_ROW_TOTAL;
	// 每个 Cell 的飞行得分步长，n 个飞行得分之和为 5n²
	public const int SCORE_PER_CELL_ELF = 10;
	// Cell 网格边缘偏移系数
	public const int CELL_GRID_POS_DIV_NUM = 10;
	// Cell 精灵种类
	public const int CELL_ELF_TYPE_TOTAL = 5;
	// Cell 精灵的大小
	public const float CELL_ELF_WIDTH = 63;
	/// <summary>
	/// The height of 62 equals the step between neighbours in rows 0, 1 and 6 of
	/// battleOpeningPosPath (0, 62, 124 ... 558, or 700, 762 ...), while the width is 63.
	/// </summary>
	public const float CELL_ELF_HEIGHT = 62;
	// Cell 让位盲动画之间的间隔
	public const float CELL_FALLOFF_ANIM_DELAY = 0f;
	// Cell 纵向运动单位格子的时间
	public const float CELL_MOVE_SEC_PER_CELL = .1f;
	// Cell 图案占有格子的比例
	public const int CELL_IN_GRID_PERCENT_MIN = 12;
    public const int CELL_IN_GRID_PERCENT_MAX = 28;


    //////////////// Prefab ////////////////
    public struct View {
        /// <summary>
        /// Each const is a view name handed to ViewManager.ShowView, as GameManager and DebugView
        /// do with login, spread, battle, bonusBattle and debug; prefabPath is a folder prefix kept
        /// alongside them.
        /// </summary>
        public const string prefabPath = "Prefabs/Views/";

        /// <summary>
        /// DebugView.Show opens this view once and then keeps reusing it through its static
        /// instance.
        /// </summary>
        public const string debug = "DebugView";
        /// <summary>
        /// The first view GameManager shows at startup.
        /// </summary>
        public const string login = "LoginView";
        public const string start = "StartView";
        public const string select = "SelectView";
        public const string setting = "SettingView";
        public const string logout = "LogoutView";
        public const string dailyRewards = "DailyRewardsView";
        public const string ranking = "RankingView";
        public const string store = "StoreView";
        /// <summary>
        /// GameManager.EnterBattle opens this view before starting a normal battle; bonusBattle
        /// below is the one EnterBonusBattle opens.
        /// </summary>
        public const string battle = "BattleRoundStageView";

        public const string bonusBattle = "BonusBattleStageView";//神秘模式的背景
        public const string bonusSelect = "BonusBattleSelectView";//神秘模式的选择
        public const string roundOver = "RoundOverView";//游戏会合
        
        public const string moneyPass = "MoneyPassLevelView";
        public const string continuation = "ContinueView";
        public const string rankingJoin = "RankingJoinView";
        public const string gameOver = "GameOverView";
        public const string pause = "PauseView";
        public const string itemUsingBoard = "ItemUsingTipView";

        public const string lackDiamond = "LackDiamondConfirmationView";
        public const string resumeLevel = "ResumeLevelView";
        public const string newPlayer = "NewPlayerIntroView";

        public const string allLevelPass = "AllRoundsPassView";

        /// <summary>
        /// Opened by GameManager.InitSpreadView and closed by its OnSpreadViewClose handler.
        /// </summary>
        public const string spread = "InnerGameSpreadView";

        public const string bonusGain = "BonusGainView";
        public const string bonusResult = "BonusBattleResultView";
        public const string bonusFailure = "BonusFailureView";

        public const string itemIntro = "ItemIntroView";
        public const string package = "PackageView";
        public const string newPlayerBonus = "NewPlayerBonusView";

		public const string bonus1 = "Bonus1View";
		public const string bonus2 = "Bonus2View";

        public const string firstBonus = "FirstBonusConfirmationView";
		public const string bonusQuit = "BonusQuitConfirmationView";
		public const string versionBlock = "VersionBlockView";
		public const string bpCoin300 = "BPGoldCoin300View";
    }

    //////////////// Event ////////////////
	// EVT_CLICK_CELL_ELF
	// Params:
	//   cell as Cell
	public const string EVT_CLICK_CELL_ELF = "EVT_CLICK_CELL_ELF";

	// EV_ENTER_BATTLE_ANIM_COMPLETE
	public const string EVT_ENTER_BATTLE_ANIM_COMPLETE = "EV_ENTER_BATTLE_ANIM_COMPLETE";

	// EVT_BURST_ANIM_COMPLETE
	public const string EVT_BURST_ANIM_COMPLETE = "EVT_BURST_ANIM_COMPLETE";

	// EVT_VERTICAL_CELLS_MOVING_COMPLETE
	public const string EVT_VERTICAL_CELLS_MOVING_COMPLETE = "EVT_VERTICAL_CELLS_MOVING_COMPLETE";

	// EVT_HORIZONTAL_CELLS_MOVING_COMPLETE
	public const string EVT_HORIZONTAL_CELLS_MOVING_COMPLETE = "EVT_HORIZONTAL_CELLS_MOVING_COMPLETE";

	// EVT_FILL_GAPCELL_COMPLETE
	public const string EVT_FILL_GAPCELL_COMPLETE = "EVT_FILL_GAPCELL_COMPLETE";


	// EVT_GAIN_SCORE
	public const string EVT_GAIN_SCORE = "EVT_GAIN_SCORE";

	// EVT_ADJUST_SCORE
	public const string EVT_ADJUST_SCORE = "EVT_ADJUST_SCORE";

	// EVT_ROUND_OVER
	public const string EVT_ROUND_OVER = "EVT_ROUND_OVER";


	// EVT_RANKING_JOIN_VIEW_CLOSED
	public const string EVT_RANKING_JOIN_VIEW_CLOSED = "EVT_RANKING_JOIN_VIEW_CLOSED";

    // EVT_CONTINUE_VIEW_CLOSED
    public const string EVT_CONTINUE_VIEW_CLOSED = "EVT_CONTINUE_VIEW_CLOSED";


    // EVT_START_GAME_FROM_CURRENT_LEVEL
    public const string EVT_START_GAME_FROM_CURRENT_LEVEL = "EVT_START_GAME_FROM_CURRENT_LEVEL";


    // EVT_CEIL_BURST_SCORE_OFFSET_ADD
    public const string EVT_CEIL_BURST_SCORE_OFFSET_ADD = "EVT_CEIL_BURST_SCORE_OFFSET_ADD";


    // EVT_DAILY_REWARDS_VIEW_CLOSED
    public const string EVT_DAILY_REWARDS_VIEW_CLOSED = "EVT_DAILY_REWARDS_VIEW_CLOSED";

    // EVT_GAME_OVER_VIEW_CLOSED
    public const string EVT_GAME_OVER_VIEW_CLOSED = "EVT_GAME_OVER_VIEW_CLOSED";

    // EVT_VIDEO_AD_CONFIRMATION_CLOSE
    public const string EVT_VIDEO_AD_CONFIRMATION_CLOSE = "EVT_VIDEO_AD_CONFIRMATION_CLOSE";

    // EVT_PLAY_AD_VIDEO_END
    public const string EVT_PLAY_AD_VIDEO_END = "EVT_PLAY_AD_VIDEO_END";

    // EVT_SPREAD_DATA_COMPLETE
    // Params:
    //   data as string
    public const string EVT_SPREAD_DATA_COMPLETE = "EVT_SPREAD_DATA_COMPLETE";



    //////////////// Item ////////////////
    public struct Item {
		/// <summary>
		/// Item codes run from 0 to 13. DAILY_REWARDS stores one of these codes first in each pair:
		/// 4 (money) adds diamonds in DailyRewardsView.Signin, while 1, 2 and 3 go through
		/// DataService.AddItem. DailyRewardsView.Show also uses the code as an index into its
		/// toggle array, so that array must reach at least index 4.
		/// </summary>
		public const int none = 0;

		public const int bomb = 1;
		public const int fresher = 2;
		public const int bottle = 3;
		public const int money = 4;
		public const int starsStick = 5;
		public const int loveStick = 6;
		public const int angelStick = 7;
		public const int kingStick = 8;

		/// <summary>
		/// The magic codes continue the numbering after kingStick, so every code in the struct
		/// stays distinct; commonStick ends it at 13.
		/// </summary>
		public const int oneStarMagic = 9;
		public const int vortexMagic = 10;
		public const int ultimateMagic = 11;
		public const int crossMagic = 12;
		public const int commonStick = 13;
	}
	/// <summary>
	/// Prices exist only for bomb, fresher and bottle; reading any other code through the indexer
	/// throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<int, int> itemPrice = new Dictionary<int, int>() {
		{ Item.bomb, 160 },
		{ Item.fresher, 120 },
		{ Item.bottle, 80 },
	};

	// 每日签到奖励：奖励类型、数量
	public static readonly int[][] DAILY_REWARDS = new int[][] {
		null,
		new int[] { 4, 20 },
		new int[] { 4, 20 },
		new int[] { 4, 20 },
		new int[] { 3, 1 },
		new int[] { 4, 20 },

		new int[] { 4, 20 },
		new int[] { 2, 1 },
		new int[] { 4, 20 },
		new int[] { 4, 20 },
		new int[] { 4, 20 },

		new int[] { 1, 1 },
		new int[] { 4, 50 },
		new int[] { 3, 1 },
		new int[] { 4, 50 },
		new int[] { 2, 1 },

		new int[] { 1, 1 },
		new int[] { 4, 20 },
		new int[] { 4, 20 },
		new int[] { 3, 1 },
		new int[] { 4, 20 },

		new int[] { 1, 1 },
		new int[] { 4, 50 },
		new int[] { 4, 100 },
		new int[] { 1, 5 },
		new int[] { 4, 150 },
	};


	//////////////// Battle ////////////////
	// 闯关模式下最大关卡数
	public const int BATTLE_LEVEL_TOTAL = 15;


    // Monster 数目
	public const int MONSTER_TOTAL = 15;

	// 关卡数值配表，分别是关卡编号、过关(或普通)分数线、过关时间(设0表示不限制)
	public static readonly int[,] levelData = new int[15, 4] {
		{ 1, 1000, -1, -1 },
		{ 2, 2500, -1, -1 },
		{ 3, 4500, -1, -1 },
		{ 4, 6500, -1, -1 },
		{ 5, 11500, -1, 60 },

		{ 6, 14000, -1, -1 },
		{ 7, 16000, -1, -1 },
		{ 8, 18000, -1, -1 },
		{ 9, 21000, -1, -1 },
		{ 10, 26000, 60, -1 },

		{ 11, 30000, -1, -1 },
		{ 12, 34000, -1, -1 },
		{ 13, 38000, -1, -1 },
		{ 14, 42000, -1, -1 },
		{ 15, 48000, -1, 60 },
	};

	// Monster 入场名字列表
	public static readonly string[] monsterNames = {
		string.Empty,

		"鼻涕虫史莱姆",
		"小盆友都爱吃的雪人冰棍",
		"食人花卡哇伊",
		"昂立1号",
		"麻吉灰太狼",

		"百年树人",
		"擎天柱家的微波炉",
		"来自星星的螃蟹",
		"面瘫患者",
		"黑化的灰太狼",

		"长大后要成为撒蛋",
		"老雪人",
		"一只叫鹿丸的企鹅",
		"凌波丽",
		"黑化的灰太狼",
    };

	// Monster 入场名字位置
	public static readonly Vector3[] monsterNamesPos = { 
		new Vector3(0, 0, 0),

		new Vector3(-0.08f, 0.86f, 0f),
		new Vector3(-0.08f, 1.12f, 0f),
		new Vector3(-0.08f, 1.12f, 0f),
		new Vector3(0.04f, 1.3f, 0f),
		new Vector3(-0.12f, 1.52f, 0f),

		new Vector3(-0.08f, 1.13f, 0f),
		new Vector3(-0.02f, 1.52f, 0f),
		new Vector3(-0.08f, 1.25f, 0f),
		new Vector3(-0.08f, 1.12f, 0f),
		new Vector3(-0.08f, 1.52f, 0f),

		new Vector3(0.04f, 1.3f, 0f),
		new Vector3(-0.12f, 1.3f, 0f),
		new Vector3(-0.08f, 1.3f, 0f),
		new Vector3(-0.02f, 1.3f, 0f),
		new Vector3(-0.08f, 1.52f, 0f),

        new Vector3(-0.08f, 1.12f, 0f),// 16
        new Vector3(-0.08f, 1.12f, 0f), // 17
        new Vector3(0.04f, 1.3f, 0f),// 18
        new Vector3(-0.12f, 1.52f, 0f),// 19
        new Vector3(-0.08f, 1.13f, 0f),// 20
        new Vector3(-0.02f, 1.52f, 0f),// 21
    };



    // Cell 精灵名字
    public static readonly string[] cellElfTypeNames = {
        string.Empty,//0
		"hong",//1
		"huang",//2
		"lan",//3
		"lv",//4
		"zi",//5
	};
    // Battle 开场Cell 布局位置
    public static readonly float[,] battleOpeningPosPath = {
		{ 700f, 762, 824, 886, 948, 1010, 1072, 1134, 1196, 1258, },
		{ 0f, 62, 124, 186, 248, 310, 372, 434, 496, 558, },
		{ 0f, 27, 55, 86, 120, 158, 197, 243, 287, 332, },
		{ 0f, 71, 139, 205, 273, 344, 412, 478, 550, 616,  },
		{ 0f, 27, 55, 86, 120, 158, 197, 243, 287, 332, },
		{ 0f, 71, 139, 205, 273, 344, 412, 478, 550, 616, },
		{ 0f, 62, 124, 186, 248, 310, 372, 434, 496, 558, },
	};

	// Battle 开场Cell 布局缩放
	public static readonly float[,] battleOpeningScalePath = {
		{ 1f, 1, 1, 1, 1, 1, 1, 1, 1, 1, },
		{ 1f, 1, 1, 1, 1, 1, 1, 1, 1, 1, },
		{ .5f, .55f, .6f, .65f, .7f, .75f, .8f, .85f, .9f, 1, },
		{ 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, },
		{ .5f, .55f, .6f, .65f, .7f, .75f, .8f, .85f, .9f, 1, },
		{ 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, 1.3f, },
		{ 1f, 1, 1, 1, 1, 1, 1, 1, 1, 1, },
	};


	/// <summary>
	/// Eight amounts; type5 and type8 both hold 8888, so those two cannot be told apart by value
	/// alone.
	/// </summary>
	public struct StoreItem {
		public const int type1 = 60;
		public const int type2 = 300;
		public const int type3 = 500;
		public const int type4 = 1000;
		public const int type5 = 8888;
        public const int type6 = 20;

        public const int type7 = 88;
		public const int type8 = 8888;
	}

	public struct Payment {
		public const int moneyType1 = 1;
		public const int moneyType2 = 2;
		public const int moneyType3 = 3;
		public const int moneyType4 = 4;
		public const int moneyType5 = 5;
		public const int moneyType6 = 6;
        public const int moneyType7 = 7;
        public const int moneyType8 = 8;
    }

    /// <summary>
    /// Chinese texts shown to the player: a system-message title and a notice that the store is
    /// being connected.
    /// </summary>
    public struct StoreTip {
        public const string systemMsg = "系统消息";
        public const string purchaseIniting = "正在连接商城，请稍后";
    }
	//////////////// Ranking ////////////////
	// 排行榜服务器协议code定义
	public const string HTTP_HOST = "http://www.game-studio.example/magicgirl/index.php";
	/// <summary>
	/// Server op codes; the values 3 and 4 are not defined here.
	/// </summary>
	public const int HTTP_OP_RANKING_ADD = 1;
	public const int HTTP_OP_RANKING_SYNC = 2;

	public const int HTTP_OP_RANKING_SUPPORT = 5;
	public const int HTTP_OP_SUPPORT_EXCHANGE = 6;

	public const int RANKING_ROW_MAX = 30;

	public const float RANKING_DATA_SYNC_INTERVAL = 60;

	//////////////// Support ////////////////
	// 每日最大支持次数定义
	public const int SUPPORT_MAX_DAILY = 5;

	//////////////// Battle ////////////////
	public const int BATTLE_BG_TOTAL = 3;

	//////////////// Shop ////////////////
	// 兑换比率定义
	public const int EXCHANGE_SUPPORTPOINTS_PER_UNIT = 30;
	/// <summary>
	/// Together with EXCHANGE_SUPPORTPOINTS_PER_UNIT this forms one exchange ratio of 30 to 10.
	/// </summary>
	public const int EXCHANGE_DIAMOND_PER_UNIT = 10;

	//////////////// Develop platform ////////////////
	// 开发平台分类
	public const int DEV_TYPE_IOS = 1;
	public const int DEV_TYPE_ANDROID = 2;
	public const int DEV_TYPE_WP = 3;
	/// <summary>
	/// Fixed to DEV_TYPE_ANDROID at compile time; the other two codes are alternatives to assign
	/// here.
	/// </summary>
	public const int DEV_TYPE = DEV_TYPE_ANDROID;

	//////////////// AD ////////////////
	public const int AD_AWARDS_PERCENT_BOMB = 5;
	public const int AD_AWARDS_PERCENT_MAGICSTICK = 3;
	// 闪光神力Prize概率，从高到低
	// exp: 100
	//    50-->50%
	//    50,25-->25%
	//    50,25,10-->10%
	//    50,25,10,5-->5%
	//    50,25,10,5,2-->2%
	// 基准线尽量低，补偿线大约是以前的一半(因取消替代物的关系)
	public const int AD_AWARDS_PERCENT_DIAMOND1 = 50;
	public const int AD_AWARDS_PERCENT_DIAMOND2 = 25;
	public const int AD_AWARDS_PERCENT_DIAMOND3 = 10;
	public const int AD_AWARDS_PERCENT_DIAMOND4 = 5;
	public const int AD_AWARDS_PERCENT_DIAMOND5 = 2;
	// 视频间隔时间: 秒
	public const int AD_VEDIO_PLAY_INTERVALL = 180; // = 3 * 60;

	//////////////// Contunuation ////////////////
	public const float CONTINUE_VIEW_KEEPTIME = 10;

	//////////////// Shop ////////////////
	public const int CONTINUOUS_DAYS_TOTAL = 25;

	//////////////// AD ////////////////
	public struct Disposable {
		public const string enterBonusBattleFirstTime = "enterBonusBattleFirstTime";
	}
		
    //////////////// Social ////////////////
	// Umeng SDK
	public const string UMENG_APP_KEY = "YOUR_UMENG_APP_KEY";
	/// <summary>
	/// GameManager.OnISPTypeSet passes the ISP code as text as the channel id to
	/// Analytics.StartWithAppKeyAndChannelId, not this value.
	/// </summary>
	public const string UMENG_CHANNEL = "App store";
	public const bool UMENG_LOG_ENABLE = false;

    /// <summary>
    /// Static rather than const so GameManager.OnISPTypeSet can replace it; AppStore stays in force
    /// if that method is never called or receives a code outside 1 to 11.
    /// </summary>
    public static GA.PaySource UMENG_PAYSOURCE = GA.PaySource.AppStore;
    /// <summary>
    /// Both operands are const, so the concatenation is done at compile time and the result is
    /// itself const.
    /// </summary>
    public const string SOCIAL_REDIRECTION = Constants.OFFICIAL_WEBSITE + "/";
	// Wechat
	public const string SOCIAL_WECHAT_APPKEY = "YOUR_WECHAT_APP_ID";
	public const string SOCIAL_WECHAT_SECRET = "YOUR_WECHAT_APP_SECRET";

	public const int SOCIAL_SHARE_REWARDS_NUM_LIMIT = 3;
	public const int SOCIAL_SHARE_REWARDS_DIAMOND_NUM = 5;
}

/*
 * End-to-end checks that drive the game through GameHarness against a local GameServer. Each test
 * builds settings that point the game at that server and starts the game. It then runs scripts of
 * wait, click, type, key and show commands and reads the results from the printed output, the view
 * tree and the DataService and SDKManager singletons. xUnit makes a new instance for each test, so
 * each test gets its own server, started in the constructor and stopped in Dispose. Before the
 * game starts, tests set the server's players, version, support points, black-package answer and
 * request log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The jobs that use the server and the phone: sync, joining and showing the ranking, support,
// exchange, black package, cross-promotion, carrier, purchases and more games.
public class ServerJobsTests : IDisposable {
	readonly GameServer server = new GameServer(0);

	public ServerJobsTests() { server.Start(); }

	public void Dispose() { server.Stop(); }

	/// <summary>
	/// A null or false argument leaves its key out, so the game falls back to its own default for
	/// that setting. withServer false gives the game no server address at all.
	/// </summary>
	GameHarness Game(string ispType = null, string checkBlackPackage = null, bool withServer = true) {
		Dictionary<string, string> settings = new Dictionary<string, string>();
		if (withServer) settings["GAME_SERVER"] = "http://127.0.0.1:" + server.Port;
		if (ispType != null) settings["ISP_TYPE"] = ispType;
		if (checkBlackPackage != null) settings["ISP_CHECK_BLACK_PACKAGE"] = checkBlackPackage;
		return new GameHarness(settings);
	}

	/// <summary>
	/// These are properties, not fields, so each read reaches whatever singleton instance is
	/// current when the line runs.
	/// </summary>
	static DataService data { get { return DataService.GetInstance(); } }

	static ISPBridge bridge { get { return SDKManager.GetInstance().ispBridge; } }

	/// <summary>
	/// Regex.Escape makes the part literal, so brackets and dots, as in [image
	/// rankingRowBgHolder.1], match as plain text. Matches never overlap.
	/// </summary>
	static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

	// From the login screen (daily rewards closed) to the start screen.
	static void ToStartView(GameHarness game) {
		game.Run("wait 1.5", "click DailyRewardsView/_btnClose", "click LoginView/_btnStart", "wait 0.5");
	}

	[Fact]
	public void SyncGivesANewPlayerAnIdRankingPointsAndTimeAndBlocksAVersionTwoAbove() {
		int ann = server.AddPlayer("Ann", 500);
		server.StartSupportPoints = 7;
		server.Version = 10001;
		using (GameHarness game = Game()) {
			// The timestamp is set far from now, so the later range check can show that the sync
			// replaced it with the server's time.
			Utils.currentTimestamp = 1000;
			game.StartMain();
			int id = data.userId;
			// A new player gets a fresh positive id, not the one given to Ann.
			Assert.True(id > 0 && id != ann);
			Assert.Equal("Ann", data.rankList.Single().userName);
			Assert.Equal(7, data.supportPoints);
			Assert.InRange(Utils.currentTimestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -5, 5);
			Assert.False(game.Shows("VersionBlockView"));

			// The raised version takes effect at the next sync, which the 60-second wait reaches.
			// The player keeps the same id across that sync.
			server.Version = 10002;
			game.Run("wait 60");
			Assert.True(game.Shows("VersionBlockView"));
			Assert.Equal(id, data.userId);
		}
	}

	[Fact]
	public void JoinRefusesEmptyAndListedNamesThenSendsTheNameWithTheBestScore() {
		server.AddPlayer("Ann", 5000);
		using (GameHarness game = Game()) {
			// The stored best score is what the join request sends along with the name.
			PlayerPrefs.SetInt("bestScore", 1200);
			game.StartMain();
			// As FailureState and VictoryState open it after a battle.
			JoinRankingConfirmationView view = ViewManager.GetInstance().ShowView<JoinRankingConfirmationView>("RankingJoinView");
			bool? submitted = null;
			// onClose reports whether the join went through, so null afterwards means the view
			// never closed.
			view.onClose += ok => submitted = ok;
			game.Run("wait 0.1");

			// Input of only spaces counts as empty, and admin and root are refused as sensitive
			// words. None of these closes the view or sets the name.
			Assert.Contains("User name cant be empty", game.Run("type RankingJoinView/_inputField    ", "click RankingJoinView/_btnYes"));
			Assert.Contains("sensitive word", game.Run("type RankingJoinView/_inputField admin", "click RankingJoinView/_btnYes"));
			Assert.Contains("sensitive word", game.Run("type RankingJoinView/_inputField root", "click RankingJoinView/_btnYes"));
			Assert.Null(submitted);
			Assert.Equal("", data.userName);

			game.Run("type RankingJoinView/_inputField Lily", "click RankingJoinView/_btnYes", "wait 0.1");
			Assert.True(submitted);
			Assert.Equal("Lily", data.userName);
			// The list comes back sorted by best score, highest first, so Lily sits at zero-based
			// index 1.
			Assert.Equal(new[] { "Ann:5000", "Lily:1200" }, data.rankList.Select(r => r.userName + ":" + r.bestScore));
			Assert.Equal(1, data.userRankingIndex);
		}
	}

	[Fact]
	public void RankingScreenListsRowsMarksTheOwnRowAndPlaceFromStartAndGameOver() {
		server.AddPlayer("Ann", 5000);
		int lily = server.AddPlayer("Lily", 1200, 3);
		server.AddPlayer("Bob", 100);
		using (GameHarness game = Game()) {
			// The stored id makes the game sync as Lily instead of registering a new player.
			PlayerPrefs.SetInt("userId", lily);
			game.StartMain();
			ToStartView(game);
			game.Run("click StartView/_btnRanking", "wait 0.1");
			string screen = game.Run("show RankingView");
			// Lily is second of three by score. The screen counts places from 1, while
			// userRankingIndex counts from 0.
			Assert.Equal("2", game.Text("RankingView/_myRanking"));
			Assert.Equal(3, Count(screen, "_templateRankingRow(Clone)"));
			// Only the player's own row gets the highlight background.
			Assert.Equal(1, Count(screen, "[image rankingRowBgHolder.1]"));
			// The own row's children must appear in this order, holding Lily's name, score and
			// place.
			Assert.Matches("_nickname \\[\"Lily\"\\]\\s+_score \\[\"1200\"\\]\\s+_rankingIndex \\[\"2\"\\]\\s+_flagDev \\[[^\\]]*\\]\\s+_bg \\[image rankingRowBgHolder.1\\]", screen);
			// The time left in the day counts down: hours:minutes, then minutes:seconds in the last hour.
			data.realTimestamp = 86400 * 20000 - 9030;
			game.Run("wait 1");
			Assert.Equal("02:30", game.Text("RankingView/_rankingRestCountDown"));
			game.Run("wait 60");
			Assert.Equal("02:29", game.Text("RankingView/_rankingRestCountDown"));
			// 2730 s is 45 min 30 s, under an hour, so minutes:seconds is shown. The seconds are
			// not pinned because the wait moves them.
			data.realTimestamp = 86400 * 20000 - 2730;
			game.Run("wait 1");
			Assert.Matches("^45:[0-5][0-9]$", game.Text("RankingView/_rankingRestCountDown"));
			game.Run("click RankingView/_btnReturn", "wait 0.1");
			// Return destroys the view instead of hiding it.
			Assert.Null(Engine.Find("RankingView"));
			Assert.True(game.Shows("StartView"));

			// GameOverView, as FailureState shows it after a battle.
			ViewManager.GetInstance().ShowView("GameOverView");
			game.Run("wait 0.1", "click GameOverView/_btnRanking", "wait 0.1");
			Assert.True(game.Shows("RankingView"));
			// GameOverView is scaled to zero while the ranking is open over it, and Return
			// restores its full scale.
			Assert.Equal(Vector3.zero, game.Find("GameOverView").transform.localScale);
			game.Run("click RankingView/_btnReturn", "wait 0.1");
			Assert.Equal(Vector3.one, game.Find("GameOverView").transform.localScale);
		}
	}

	[Fact]
	public void SupportCountsOneMoreForTheRowAndStoresPointsAndTheDaysSupported() {
		int ann = server.AddPlayer("Ann", 5000);
		// Supporting adds one point to the starting 4 and one support to Ann's row.
		server.StartSupportPoints = 4;
		using (GameHarness game = Game()) {
			game.StartMain();
			data.Support(ann);
			game.Run("wait 0.1");
			Assert.Equal(1, data.rankList.Single().supportNum);
			Assert.Equal(5, data.supportPoints);
			// The record holds Ann's id and a timestamp that falls in the current day.
			SupportVO supported = data.supportUsers;
			Assert.Equal(new List<int> { ann }, supported.supportUsers);
			Assert.True(Utils.IsSameDay(supported.lastTimestamp, Utils.currentTimestamp));
			// After the next sync the row still shows 1, so the local increment and the server's
			// count agree instead of adding up.
			game.Run("wait 60");
			Assert.Equal(1, data.rankList.Single().supportNum);
		}
	}

	[Fact]
	public void ExchangeUnderThirtyPointsPromptsElseTheServerExchangesForTenDiamondsEach() {
		int ann = server.AddPlayer("Ann", 5000);
		// 29 is one under the exchange threshold. The support further down brings it to exactly
		// 30.
		server.StartSupportPoints = 29;
		StringWriter log = new StringWriter();
		server.Log = TextWriter.Synchronized(log);
		using (GameHarness game = Game()) {
			game.StartMain();
			ToStartView(game);
			game.Run("click StartView/_btnRecharge", "wait 0.1");
			int diamonds = data.diamond;
			game.Run("click StoreView/_btnExchange", "wait 0.1");
			Assert.True(game.Shows("GameManager/_txtPrompt"));
			Assert.Equal("支持点不足30点，无法兑换钻石", game.Text("GameManager/_txtPrompt/_txt"));
			// Below 30 the game only prompts and sends no exchange request (op 6) to the server.
			Assert.DoesNotContain("op 6", log.ToString());

			data.Support(ann);
			game.Run("wait 0.1", "click StoreView/_btnExchange", "wait 0.1");
			// The game's Hashtable writes its keys in no fixed order.
			Assert.Matches("op 6 [^\n]*\"exchange\":1", log.ToString());
			// 30 points buy one exchange of 10 diamonds and leave 0 points. The store header shows
			// the new total at once.
			Assert.Equal(diamonds + 10, data.diamond);
			Assert.Equal(0, data.supportPoints);
			Assert.Equal((diamonds + 10).ToString(), game.Text("StoreView/_headerView/_diamond"));
		}
	}

	[Fact]
	public void BlackPackageOffersTheNewPlayerBonusWithItsCaptionAndThe300CoinsWhenShort() {
		// A server answer of 2 together with a phone check of 1 turns black-package mode on.
		server.BlackPackageAnswer = "2";
		using (GameHarness game = Game(checkBlackPackage: "1").StartMain()) {
			Assert.True(bridge.blackPackage);
			ToStartView(game);
			// In this mode the bonus view shows the gain caption instead of the buy caption.
			Assert.True(game.Shows("NewPlayerBonusView/_txtGain"));
			Assert.False(game.Shows("NewPlayerBonusView/_txtBuy"));
			game.Run("click NewPlayerBonusView/_btnClose", "click StartView/_btnStartNormalBattle", "wait 0.1",
				"click SelectView/_btnBanner5", "click SelectView/_btnStart", "wait 0.1");
			Assert.True(game.Shows("BPGoldCoin300View"));
			Assert.Null(Engine.Find("StoreView"));
			// Escape closes the offer and the select screen together, going back to the start
			// screen.
			game.Run("key Escape", "wait 0.1");
			Assert.Null(Engine.Find("BPGoldCoin300View"));
			Assert.Null(Engine.Find("SelectView"));
			Assert.True(game.Shows("StartView"));
		}
	}

	[Fact]
	public void BlackPackageNeedsBothThePhonesCheckAndTheServersAnswer() {
		server.BlackPackageAnswer = "2";
		// A phone check of 0 keeps the mode off even with answer 2. Further down, check 1 with
		// answer 1 also leaves it off.
		using (GameHarness game = Game(checkBlackPackage: "0").StartMain()) {
			Assert.False(bridge.blackPackage);
			ToStartView(game);
			Assert.Null(Engine.Find("NewPlayerBonusView"));
		}
		server.BlackPackageAnswer = "1";
		using (GameHarness game = Game(checkBlackPackage: "1").StartMain()) {
			Assert.False(bridge.blackPackage);
			// Escape on the login screen opens LogoutView, and its black-package text stays
			// hidden.
			game.Run("wait 1.5", "click DailyRewardsView/_btnClose", "key Escape", "wait 0.1");
			Assert.False(game.Shows("LogoutView/_blackPackageTxt"));
		}
	}

	// Logs the server's requests; with failImages its line for an image throws, so the server
	// answers that request with an error.
	sealed class RequestLog : StringWriter {
		public bool failImages;
		public override void WriteLine(string line) {
			// The line is logged before the throw, so a failed image request still shows up in the
			// log.
			lock (this) base.WriteLine(line);
			if (failImages && line.EndsWith(".png")) throw new IOException("no image");
		}
	}

	[Fact]
	public void CrossPromotionShowsTheDownloadedImagesThenTheCachedOnesAndOpensMoreGames() {
		RequestLog log = new RequestLog();
		server.Log = log;
		using (GameHarness game = Game()) {
			// Today's daily rewards are marked as taken, so the start goes on to the
			// cross-promotion view without the rewards screen.
			PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", Utils.currentTimestamp);
			game.StartMain();
			Assert.Contains("allGameList.json", game.output);
			// Each downloaded image is saved under the data folder, named by its number.
			Assert.True(File.Exists(Path.Combine(game.dataDir, "innerGamesSpeardImgs", "1.png")));
			Assert.True(File.Exists(Path.Combine(game.dataDir, "innerGamesSpeardImgs", "2.png")));
			Assert.True(game.Shows("InnerGameSpreadView/_content"));
			game.Run("click InnerGameSpreadView/_btnClose", "wait 0.1");

			// This is a second start in the same harness and data folder.
			game.StartMain();
			// Only the two downloads from the first start were requested, so the second start
			// showed the cached files.
			Assert.Equal(2, Count(log.ToString(), ".png"));
			Assert.True(game.Shows("InnerGameSpreadView/_content"));
			Assert.NotNull(game.Find("InnerGameSpreadView/_spreadGameImg").GetComponent<Image>().overrideSprite);
			// The more-games button prints the link it opens.
			Assert.Contains("[url] http://www.ralvolia.com", game.Run("click InnerGameSpreadView/_btnMoreGame"));
			game.Run("click InnerGameSpreadView/_btnClose", "wait 0.1");
			Assert.Null(Engine.Find("InnerGameSpreadView"));
			// Closing the view returns to the login screen.
			Assert.True(game.Shows("LoginView"));
		}
	}

	[Fact]
	public void CrossPromotionWithoutAServerClosesQuietly() {
		// With no server address the view never opens and the login screen stays.
		using (GameHarness game = Game(withServer: false)) {
			PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", Utils.currentTimestamp);
			game.StartMain();
			Assert.Null(Engine.Find("InnerGameSpreadView"));
			Assert.True(game.Shows("LoginView"));
		}
		// Every request answered with the server's image: a list that is not JSON.
		using (GameHarness game = new GameHarness(new Dictionary<string, string> { { "GAME_SERVER", "http://127.0.0.1:" + server.Port + "/blank.png?" } })) {
			PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", Utils.currentTimestamp);
			game.StartMain();
			// The list cannot be read, so no view opens and the login screen shows.
			Assert.Null(Engine.Find("InnerGameSpreadView"));
			Assert.True(game.Shows("LoginView"));
		}
		// Images that fail are not cached: the next start downloads and shows them.
		RequestLog log = new RequestLog { failImages = true };
		server.Log = log;
		using (GameHarness game = Game()) {
			PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", Utils.currentTimestamp);
			// Every image request fails, so no view opens and nothing is written to the cache.
			game.StartMain();
			Assert.Null(Engine.Find("InnerGameSpreadView"));
			Assert.False(File.Exists(Path.Combine(game.dataDir, "innerGamesSpeardImgs", "1.png")));
			// Once images are answered again, the next start downloads them and opens the view.
			log.failImages = false;
			game.StartMain();
			Assert.True(game.Shows("InnerGameSpreadView/_content"));
		}
	}

	[Fact]
	public void TelecomCarrierStartsUmengWithItsChannelShowsItsItemsAndQuitsOnEscape() {
		using (GameHarness game = Game(ispType: "3").StartMain()) {
			// ISP type 3 starts the analytics SDK with the app key and 3 as the channel, and it
			// selects the telecom pay source.
			Assert.Contains("[umeng] StartWithAppKeyAndChannelId " + Constants.UMENG_APP_KEY + " 3", game.output);
			Assert.Equal(Umeng.GA.PaySource.电信, Constants.UMENG_PAYSOURCE);
			// The telecom-only more-games button shows on the login screen, and in settings the
			// carrier tip replaces the general one.
			Assert.True(game.Shows("LoginView/_btnMoreGameForCT"));
			game.Run("wait 1.5", "click DailyRewardsView/_btnClose", "click LoginView/_btnStart", "click StartView/_btnSetting", "wait 0.1");
			Assert.True(game.Shows("SettingView/_ctTip"));
			Assert.False(game.Shows("SettingView/_generationTip"));
			game.Run("click SettingView/_btnClose", "click StartView/_btnReturn", "wait 0.1");
			// For this carrier, Escape on the login screen quits at once with code 0, without
			// asking first.
			Assert.Contains("[android] quit", game.Run("key Escape", "wait 0.1"));
			Assert.Equal(0, game.quitCode);
		}
	}

	[Fact]
	public void EachCarrierTypeMapsToItsPaySourceAndOnlyDxCtCm3Cm4QuitAtOnce() {
		// Expected pay source for ISP types 1 to 11, indexed by type - 1.
		Umeng.GA.PaySource[] sources = { Umeng.GA.PaySource.移动, Umeng.GA.PaySource.联通, Umeng.GA.PaySource.电信,
			Umeng.GA.PaySource.Source10, Umeng.GA.PaySource.移动, Umeng.GA.PaySource.移动, Umeng.GA.PaySource.移动,
			Umeng.GA.PaySource.移动, Umeng.GA.PaySource.Source11, Umeng.GA.PaySource.Source11, Umeng.GA.PaySource.Source11 };
		using (GameHarness game = Game().StartMain()) {
			game.Run("wait 1.5", "click DailyRewardsView/_btnClose");
			for (int type = 1; type <= 11; type++) {
				// The message names the class, the method and the argument, separated by &$&, as
				// the phone would send it.
				SDKManager.GetInstance().OnAndroidCall("ISPBridge&$&SetIspType&$&" + type);
				Assert.Equal(sources[type - 1], Constants.UMENG_PAYSOURCE);
				// The quit code is reset so each iteration sees only its own quit.
				game.quitCode = null;
				game.Run("key Escape", "wait 0.1");
				// These four types quit at once with code 0. Every other type opens LogoutView,
				// which No closes before the next type.
				bool quits = type == SDKTYPE.DX || type == SDKTYPE.CT || type == SDKTYPE.CM3 || type == SDKTYPE.CM4;
				Assert.True(quits == (game.quitCode == 0), "type " + type);
				Assert.True(quits != game.Shows("LogoutView"), "type " + type);
				if (!quits) game.Run("click LogoutView/_btnNo", "wait 0.1");
			}
		}
	}

	[Fact]
	public void EveryPurchaseButtonReachesBillingAndIsAnsweredUnpaid() {
		// Black-package mode is on, so the bonus views and the 300-coin offer appear.
		server.BlackPackageAnswer = "2";
		using (GameHarness game = Game(checkBlackPackage: "1").StartMain()) {
			game.Run("wait 1.5", "click DailyRewardsView/_btnClose");
			int diamonds = data.diamond;
			// In this mode, Yes on LogoutView asks for a purchase instead of quitting, as the
			// first code and the null quit code show.
			string printed = game.Run("key Escape", "wait 0.1", "click LogoutView/_btnYes", "wait 0.1",
				"click LoginView/_btnStart", "wait 0.1", "click NewPlayerBonusView/_btnPurchase", "wait 0.1", "click NewPlayerBonusView/_btnClose",
				"click StartView/_btnBonus1", "wait 0.1", "click Bonus1View/_btnPurchase", "wait 0.1", "click Bonus1View/_btnClose",
				"click StartView/_btnBonus2", "wait 0.1", "click Bonus2View/_btnPurchase", "wait 0.1", "click Bonus2View/_btnClose",
				"click StartView/_btnRecharge", "wait 0.1", "click StoreView/_btnPurchaseType1", "click StoreView/_btnPurchaseType2",
				"click StoreView/_btnPurchaseType3", "click StoreView/_btnPurchaseType4", "click StoreView/_btnPurchaseType5", "wait 0.1",
				"click StoreView/_btnClose", "click StartView/_btnStartNormalBattle", "wait 0.1",
				"click SelectView/_btnBanner5", "click SelectView/_btnStart", "wait 0.1", "click BPGoldCoin300View/_btnYes", "wait 0.1");
			// Each billing request prints its code, in click order: logout Yes 9, new-player bonus
			// 7, bonus 1 8, bonus 2 6, store types 1 to 5, and the 300-coin offer 2.
			string[] asked = Regex.Matches(printed, @"\[android\] purchase (\d+)").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(new[] { "9", "7", "8", "6", "1", "2", "3", "4", "5", "2" }, asked);
			// Every request is answered unpaid, so no diamonds are granted and each bonus stays
			// usable.
			Assert.Equal(10, Count(printed, "Purchase fail"));
			Assert.DoesNotContain("Purchase successful", printed);
			Assert.Equal(diamonds, data.diamond);
			Assert.True(data.newPlayerBonusUsable && data.bonus1Usable && data.bonus2Usable);
			Assert.Null(game.quitCode);
		}
	}

	[Fact]
	public void APaidAnswerGrantsEachMoneyType() {
		using (GameHarness game = Game().StartMain()) {
			ToStartView(game);
			// Diamonds for money types 1 to 5, indexed by type - 1.
			int[] diamondsFor = { 60, 300, 500, 1000, 8888 };
			for (int type = 1; type <= 5; type++) {
				int before = data.diamond;
				// A first argument of 1 reports a paid purchase of the given type.
				bridge.OnPurchaseComplete("1", type.ToString());
				Assert.Equal(before + diamondsFor[type - 1], data.diamond);
			}
			int d = data.diamond;
			// With Bonus2View open, type 6 grants 20 diamonds, uses up the bonus and closes the
			// view.
			game.Run("click StartView/_btnBonus2", "wait 0.1");
			bridge.OnPurchaseComplete("1", "6");
			game.Run("wait 0.1");
			Assert.Equal(d + 20, data.diamond);
			Assert.False(data.bonus2Usable);
			Assert.Null(Engine.Find("Bonus2View"));

			game.Run("click StartView/_btnNewPlayerBonus", "wait 0.1");
			// Type 7 adds 88 diamonds and one each of items 1 to 3, and it hides the new-player
			// bonus icon.
			bridge.OnPurchaseComplete("1", "7");
			game.Run("wait 0.1");
			Assert.Equal(d + 20 + 88, data.diamond);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { data.GetItemNum(1), data.GetItemNum(2), data.GetItemNum(3) });
			Assert.False(data.newPlayerBonusUsable);
			Assert.False(game.Shows("StartView/_newPlayerRewardsIconWrapper"));

			game.Run("click StartView/_btnBonus1", "wait 0.1");
			// Type 8 adds 8888 diamonds and three more of each item, taking each from 1 to 4.
			bridge.OnPurchaseComplete("1", "8");
			game.Run("wait 0.1");
			Assert.Equal(d + 20 + 88 + 8888, data.diamond);
			Assert.Equal(new[] { 4, 4, 4 }, new[] { data.GetItemNum(1), data.GetItemNum(2), data.GetItemNum(3) });
			Assert.False(data.bonus1Usable);
			Assert.Null(Engine.Find("Bonus1View"));
			Assert.Contains("[umeng] Pay 16", game.output);
		}
	}

	[Fact]
	public void MoreGamesOnTheTelecomLoginScreenAsksTheActivity() {
		using (GameHarness game = Game(ispType: "3").StartMain()) {
			game.Run("wait 1.5", "click DailyRewardsView/_btnClose");
			// The button sends showMoreGame to the phone's activity.
			Assert.Contains("[android] showMoreGame", game.Run("click LoginView/_btnMoreGameForCT"));
		}
	}
}

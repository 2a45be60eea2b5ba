/*
 * Plays the login and start screens through GameHarness and checks the results in the shared
 * DataService singleton and in PlayerPrefs: diamonds, items, sign-in streaks and bonus-battle
 * counts. AtLogin and AtStart bring each test to a known screen after a fresh first start of the
 * day, whose calendar pays 20 diamonds, so most tests begin with exactly 20. Saved state is
 * written to PlayerPrefs before StartMain so that the game loads it when it starts. SaveBattle and
 * Board build a saved normal battle for the resume test. The asserted wand prices, the 50-diamond
 * bonus fee and the three free bonus battles a day are the rules the start screen keeps.
 */
using System.Text;
using BattleFSM;
using UnityEngine;
using Xunit;

// The login and start screens as a player runs them: sign-in, calendar, website, service, logout,
// globe, normal, resumed and bonus battles, account, settings, store, ranking, packs and the way back.
public class LoginStartTests {
	/// <summary>
	/// Seconds in a day, used to date the last claim or bonus battle back a whole number of days
	/// from now.
	/// </summary>
	const int DAY = Utils.TOTAL_SECONDS_IN_DAY;

	// The first start of a day: the sign-in pays, then its close button gives the login screen back.
	static GameHarness AtLogin(GameHarness game) {
		// The two-second wait lets the daily calendar open and pay before its close button is
		// clicked, so the player then holds 20 diamonds.
		game.StartMain().Run("wait 2", "click DailyRewardsView/_btnClose");
		return game;
	}

	static GameHarness AtStart(GameHarness game) {
		// The one-second wait lets the start screen finish opening before tests look up its parts.
		AtLogin(game).Run("click LoginView/_btnStart", "wait 1");
		return game;
	}

	/// <summary>
	/// Read after StartMain, it holds the values the running game wrote.
	/// </summary>
	static DataService data { get { return DataService.GetInstance(); } }

	[Fact]
	public void FirstStartOfADaySignsInPaysTodayAndCloses() {
		using (GameHarness game = new GameHarness().StartMain()) {
			// A first-ever start is day 1 of the streak and pays 20 diamonds, shown on the
			// calendar and stamped in cell 1.
			Assert.Equal("1", game.Text("DailyRewardsView/_loginNum"));
			Assert.Equal("X20", game.Text("DailyRewardsView/_rewardNum"));
			Assert.True(game.Find("DailyRewardsView/_rewardNames.4").GetComponent<UnityEngine.UI.Toggle>().isOn);
			Assert.Equal(20, data.diamond);
			Assert.True(game.Find("DailyRewardsView/_gridTF/1/Stamp").GetComponent<UnityEngine.UI.Image>().enabled);
			game.Run("wait 1", "click DailyRewardsView/_btnClose", "click LoginView/_btnStart");
			Assert.Null(game.Find("DailyRewardsView"));
			Assert.True(game.Shows("StartView"));
			Assert.Equal(1, data.continuousDailyLogin);
		}
	}

	[Fact]
	public void SignInStreakGoesOnNextDayAndRestartsAfterAMissedDayOrAFullCycle() {
		int now = Utils.GetTimestamp(System.DateTime.Now);
		// { streak before, days since the last claim, streak after }
		int[][] cases = { new[] { 3, 1, 4 }, new[] { 5, 2, 1 }, new[] { 25, 1, 1 } };
		// Each case is loaded from PlayerPrefs before StartMain. Streak 3 claimed a day ago goes
		// on to 4. Streak 5 with a missed day restarts at 1. Streak 25 claimed a day ago also
		// restarts at 1, the cycle being full.
		foreach (int[] c in cases) {
			using (GameHarness game = new GameHarness()) {
				PlayerPrefs.SetInt("continuousDailyLogin", c[0]);
				// The claim is dated c[1] whole days back, so 2 means one day was missed.
				PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", now - c[1] * DAY);
				game.StartMain().Run("wait 2");
				Assert.Equal(c[2].ToString(), game.Text("DailyRewardsView/_loginNum"));
				Assert.Equal(c[2], data.continuousDailyLogin);
				// Day 4 pays one bottle (item 3); day 1 pays 20 diamonds.
				Assert.Equal(c[2] == 4 ? 1 : 0, data.GetItemNum(3));
				// A fresh harness starts with no diamonds, so the 20 here can only be the
				// calendar's payout.
				Assert.Equal(c[2] == 4 ? 0 : 20, data.diamond);
				Assert.True(game.Find("DailyRewardsView/_gridTF/" + c[2] + "/Stamp").GetComponent<UnityEngine.UI.Image>().enabled);
			}
		}
		// Signed in today already: no calendar.
		using (GameHarness game = new GameHarness()) {
			PlayerPrefs.SetInt("continuousDailyLogin", 2);
			// A claim dated now counts as today's, so neither the streak nor the diamonds move.
			PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", now);
			game.StartMain().Run("wait 2");
			Assert.Null(game.Find("DailyRewardsView"));
			Assert.Equal(0, data.diamond);
		}
	}

	[Fact]
	public void ReviewShowsTheCalendarAndCloses() {
		using (GameHarness game = AtLogin(new GameHarness())) {
			// Opening the calendar again shows today's claim but pays nothing more: the diamonds
			// stay at 20.
			game.Run("click LoginView/_btnViewSingin");
			Assert.Equal("1", game.Text("DailyRewardsView/_loginNum"));
			Assert.Equal("今日已领取钻石X20，明天见！", game.Text("DailyRewardsView/_txtSeeyou"));
			Assert.Equal(20, data.diamond);
			game.Run("click DailyRewardsView/_btnClose", "click LoginView/_btnStart");
			Assert.Null(game.Find("DailyRewardsView"));
			Assert.True(game.Shows("StartView"));
		}
	}

	[Fact]
	public void StartButtonShowsTheStartScreen() {
		using (GameHarness game = AtStart(new GameHarness())) {
			Assert.Null(game.Find("LoginView"));
			Assert.Equal("20", game.Text("StartView/_headerView/_diamond"));
			// Three free bonus battles a day, none used yet.
			Assert.Equal("3/3", game.Text("StartView/_freeBonusBattleNum"));
			Assert.True(game.Shows("StartView/_btnStartNormalBattle"));
		}
	}

	[Fact]
	public void WebsiteOpensTheUrlAndCustomerServiceOpensAndCloses() {
		using (GameHarness game = AtLogin(new GameHarness())) {
			// Opening the website is logged under the [url] tag in the printed output, which Run
			// returns.
			Assert.Contains("[url] http://www.game-studio.example", game.Run("click LoginView/_btnWebsite"));
			game.Run("click LoginView/_btnCustomerService");
			Assert.True(game.Shows("LoginView/_customerService"));
			game.Run("click LoginView/_btnCustomerServiceClose");
			Assert.False(game.Shows("LoginView/_customerService"));
		}
	}

	[Fact]
	public void EscapeAsksToLeaveNoKeepsPlayingYesQuits() {
		using (GameHarness game = AtLogin(new GameHarness())) {
			game.Run("key Escape", "click LogoutView/_btnNo");
			Assert.Null(game.Find("LogoutView"));
			// quitCode stays null until the game asks to quit; Yes sets it to 0.
			Assert.Null(game.quitCode);
			game.Run("key Escape", "click LogoutView/_btnYes");
			Assert.Equal(0, game.quitCode);
		}
	}

	[Fact]
	public void DraggingTheGlobeTurnsToTheBonusFaceAndBack() {
		using (GameHarness game = AtStart(new GameHarness())) {
			Transform normal = game.Find("StartView/_btnStartNormalBattle").transform;
			Transform bonus = game.Find("StartView/_btnStartBonusBattle").transform;
			// A local y of -491 is the shown place of a start button and -1000 the hidden one. The
			// third argument compares to one decimal place.
			Assert.Equal(-491f, normal.localPosition.y, 1);
			Assert.Equal(-1000f, bonus.localPosition.y, 1);
			Assert.False(game.Shows("StartView/_fallingMoney"));

			// A horizontal drag turns the globe to its bonus face, swapping the two buttons and
			// starting the falling money. The first visit asks a question that pays 50 diamonds
			// even on No, taking the player from 20 to 70.
			game.Run("drag StartView/_earthTF 100 0", "wait 1");
			Assert.Equal(-1000f, normal.localPosition.y, 1);
			Assert.Equal(-491f, bonus.localPosition.y, 1);
			Assert.True(game.Shows("StartView/_fallingMoney"));
			game.Run("click FirstBonusConfirmationView/_btnNo");
			Assert.Equal(70, data.diamond);
			Assert.Equal("70", game.Text("StartView/_headerView/_diamond"));

			// A vertical drag does not turn the globe back, and the question is not asked twice.
			// Only the opposite horizontal drag returns to the normal face, with no further
			// payment.
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "drag StartView/_earthTF 0 -100", "wait 1");
			Assert.Null(game.Find("FirstBonusConfirmationView"));
			Assert.True(game.Shows("StartView/_fallingMoney"));
			game.Run("drag StartView/_earthTF -100 0", "wait 1");
			Assert.False(game.Shows("StartView/_fallingMoney"));
			Assert.Equal(-491f, normal.localPosition.y, 1);
			Assert.Equal(70, data.diamond);
		}
	}

	[Fact]
	public void NormalBattleChoosesAWandPaysAndStartsLevelOne() {
		using (GameHarness game = AtStart(new GameHarness())) {
			game.Run("click StartView/_btnStartNormalBattle");
			// Pairs of { price, addition } shown for wands 1 to 5; wand 1 is free and adds
			// nothing.
			string[][] wands = { new[] { "0", "0" }, new[] { "100", "500" }, new[] { "180", "1000" }, new[] { "240", "1500" }, new[] { "300", "2500" } };
			for (int i = 0; i < 5; i++) {
				game.Run("click SelectView/_btnBanner" + (i + 1));
				Assert.Equal(wands[i], new[] { game.Text("SelectView/_price"), game.Text("SelectView/_addition") });
				Assert.True(game.Shows("SelectView/_selectFlag" + (i + 1)));
			}
			// 20 diamonds do not buy wand 5: the store opens.
			game.Run("click SelectView/_btnStart");
			Assert.True(game.Shows("StoreView"));
			game.Run("click StoreView/_btnClose", "click SelectView/_btnClose");
			Assert.Null(game.Find("SelectView"));
			Assert.True(game.Shows("StartView"));

			// Wand 3 costs 180 of the 200 diamonds, leaving 20, and its addition of 1000 becomes
			// the opening score of level one. stickType records the chosen wand.
			data.diamond = 200;
			game.Run("click StartView/_btnStartNormalBattle", "click SelectView/_btnBanner3", "click SelectView/_btnStart", "wait 1");
			Assert.Null(game.Find("StartView"));
			Assert.Equal(20, data.diamond);
			BattleFSMManager battle = BattleFSMManager.GetInstance();
			Assert.Equal(1, battle.levelInfo.level);
			Assert.Equal(3, battle.stickType);
			Assert.Equal("1000", game.Text("BattleRoundStageView/_txtCurrScore"));
		}
	}

	[Fact]
	public void OwnedWandIsUsedUpBeforeDiamonds() {
		using (GameHarness game = AtStart(new GameHarness())) {
			// Item 5 is the stock of wand 2. One owned piece is spent instead of its 100 diamonds;
			// without it the 100 come off 150, leaving 50.
			data.AddItem(5, 1);
			data.diamond = 150;
			game.Run("click StartView/_btnStartNormalBattle");
			Assert.Equal("1", game.Text("SelectView/_stick2UsableNum"));
			game.Run("click SelectView/_btnBanner2", "click SelectView/_btnStart", "wait 1");
			Assert.Equal(new[] { 0, 150 }, new[] { data.GetItemNum(5), data.diamond });
			Assert.Equal(2, BattleFSMManager.GetInstance().stickType);
		}
		using (GameHarness game = AtStart(new GameHarness())) {
			data.diamond = 150;
			game.Run("click StartView/_btnStartNormalBattle", "click SelectView/_btnBanner2", "click SelectView/_btnStart", "wait 1");
			Assert.Equal(new[] { 0, 50 }, new[] { data.GetItemNum(5), data.diamond });
		}
	}

	/// <summary>
	/// Builds a full 10 by 10 board as saved-cells text, column by column. Each entry has the key
	/// col * 10000 + row and a type (col * 3 + row) % 5 + 1 in 1..5, so col 1, row 2 gives 10002:1.
	/// The resume test checks that the game writes the same board back in exactly this form.
	/// </summary>
	static string Board() {
		StringBuilder sb = new StringBuilder();
		for (int col = 0; col < 10; col++)
			for (int row = 0; row < 10; row++)
				sb.Append(sb.Length > 0 ? "," : "").Append(col * 10000 + row).Append(':').Append((col * 3 + row) % 5 + 1);
		return sb.ToString();
	}

	/// <summary>
	/// Saves a battle on level 2 at step 7 with wand 4 and 12 seconds spent. The game reads these
	/// PlayerPrefs keys when it loads, so this must run before StartMain.
	/// </summary>
	static void SaveBattle() {
		PlayerPrefs.SetInt("savingGameLevel", 2);
		PlayerPrefs.SetInt("savingScore", 3000);
		PlayerPrefs.SetInt("savingEnterLevelScore", 2500);
		PlayerPrefs.SetInt("savingCurrStep", 7);
		PlayerPrefs.SetFloat("savingPastSec", 12f);
		PlayerPrefs.SetString("savingCells", Board());
		PlayerPrefs.SetInt("savingStick", 4);
	}

	[Fact]
	public void SavedBattleIsResumedOnYesAndNoOpensTheWands() {
		using (GameHarness game = new GameHarness()) {
			SaveBattle();
			// Yes restores every saved value and the board exactly as saved.
			AtStart(game).Run("click StartView/_btnStartNormalBattle", "click ResumeLevelView/_btnYes", "wait 1");
			Assert.Null(game.Find("StartView"));
			BattleFSMManager battle = BattleFSMManager.GetInstance();
			Assert.Equal(new[] { 2, 3000, 2500, 7, 4 }, new[] { battle.levelInfo.level, battle.score, battle.enterLevelScore, battle.stepNum, battle.stickType });
			Assert.Equal(12f, battle.initPastSec);
			Assert.Equal(Board(), BattleFSMManager.ElfDictionary2String(battle.view.activeElfs));
		}
		using (GameHarness game = new GameHarness()) {
			SaveBattle();
			// No drops the saved battle and opens the wand choice, as for a new battle.
			AtStart(game).Run("click StartView/_btnStartNormalBattle", "click ResumeLevelView/_btnNo");
			Assert.Null(game.Find("ResumeLevelView"));
			Assert.True(game.Shows("SelectView"));
		}
	}

	[Fact]
	public void BonusBattlesAreFreeThreeTimesADayThenCostFiftyDiamonds() {
		int now = Utils.GetTimestamp(System.DateTime.Now);
		using (GameHarness game = AtStart(new GameHarness())) {
			// Yes to the first bonus visit's question starts the battle, counts it as the first of
			// the day and still pays the 50 diamonds.
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "click FirstBonusConfirmationView/_btnYes", "wait 1");
			Assert.Null(game.Find("StartView"));
			Assert.True(game.Shows("BonusBattleStageView"));
			Assert.Equal(new[] { 1, 70 }, new[] { data.continueBonusBattleCount, data.diamond });
		}
		using (GameHarness game = new GameHarness()) {
			// With enterBonusBattleFirstTime set, the first-visit question is skipped. With 2 of 3
			// free battles used today, one is left, shown as 1/3, and taking it leaves the
			// diamonds at 20.
			PlayerPrefs.SetInt("enterBonusBattleFirstTime", 1);
			PlayerPrefs.SetInt("lastBonusBattleTime", now);
			PlayerPrefs.SetInt("continueBonusBattleCount", 2);
			AtStart(game);
			Assert.Equal("1/3", game.Text("StartView/_freeBonusBattleNum"));
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "click StartView/_btnStartBonusBattle", "wait 1");
			Assert.Null(game.Find("StartView"));
			Assert.Equal(new[] { 3, 20 }, new[] { data.continueBonusBattleCount, data.diamond });
		}
		using (GameHarness game = new GameHarness()) {
			PlayerPrefs.SetInt("enterBonusBattleFirstTime", 1);
			PlayerPrefs.SetInt("lastBonusBattleTime", now);
			// All three free battles are used, so the button shows a price. 60 diamonds pay the
			// 50, leaving 10, and the count still rises to 4.
			PlayerPrefs.SetInt("continueBonusBattleCount", 3);
			AtStart(game);
			Assert.True(game.Shows("StartView/_moneyBonusBattleTxt"));
			Assert.False(game.Shows("StartView/_freeBonusBattleTxt"));
			// 20 diamonds are too few: the store opens.
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "click StartView/_btnStartBonusBattle");
			Assert.True(game.Shows("StoreView"));
			game.Run("click StoreView/_btnClose");
			data.diamond = 60;
			game.Run("click StartView/_btnStartBonusBattle", "wait 1");
			Assert.Null(game.Find("StartView"));
			Assert.Equal(new[] { 4, 10 }, new[] { data.continueBonusBattleCount, data.diamond });
		}
	}

	[Fact]
	public void FreeBonusBattlesComeBackOnANewDay() {
		int now = Utils.GetTimestamp(System.DateTime.Now);
		using (GameHarness game = new GameHarness()) {
			PlayerPrefs.SetInt("enterBonusBattleFirstTime", 1);
			// A last battle a day ago resets the used count however high it was, so 5 becomes 3/3
			// free and the next battle counts as the first.
			PlayerPrefs.SetInt("lastBonusBattleTime", now - DAY);
			PlayerPrefs.SetInt("continueBonusBattleCount", 5);
			AtStart(game);
			Assert.True(game.Shows("StartView/_freeBonusBattleTxt"));
			Assert.Equal("3/3", game.Text("StartView/_freeBonusBattleNum"));
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "click StartView/_btnStartBonusBattle", "wait 1");
			Assert.Equal(new[] { 1, 20 }, new[] { data.continueBonusBattleCount, data.diamond });
		}
	}

	[Fact]
	public void AccountSettingsStoreRankingServiceAndPacks() {
		using (GameHarness game = AtStart(new GameHarness())) {
			// The account view shows the diamonds as its first number and item 8 as its fifth.
			data.AddItem(8, 2);
			game.Run("click StartView/_btnMyAccount");
			Assert.Equal("20", game.Text("PackageView/_nums.0"));
			Assert.Equal("2", game.Text("PackageView/_nums.4"));
			game.Run("click PackageView/_btnClose");
			Assert.Null(game.Find("PackageView"));

			game.Run("click StartView/_btnSetting");
			Assert.Equal(Application.version, game.Text("SettingView/_versions.0"));
			// The music toggle stops the login music, and turning it back on plays it again.
			// Turning sound off silences the button sounds until sound is turned back on, when
			// that click itself plays.
			game.Run("click SettingView/_btnMusic");
			Assert.True(game.Shows("SettingView/_musicOffFlag"));
			Assert.False(game.Find("SoundManager/_musicContainer/_loginBgMusic").GetComponent<AudioSource>().isPlaying);
			Assert.Contains("[sound] _loginBgMusic", game.Run("click SettingView/_btnMusic"));
			Assert.DoesNotContain("[sound]", game.Run("click SettingView/_btnSound", "click SettingView/_btnClose", "click StartView/_btnSetting"));
			Assert.True(game.Shows("SettingView/_soundOffFlag"));
			Assert.Contains("[sound] _btnSound2", game.Run("click SettingView/_btnSound"));
			game.Run("click SettingView/_btnClose");
			Assert.Null(game.Find("SettingView"));

			// Both recharge buttons open the same store. Purchases fail in the harness, so the
			// diamonds stay at 20.
			foreach (string recharge in new[] { "StartView/_btnRecharge", "StartView/_headerView/_btnRecharge" }) {
				game.Run("click " + recharge);
				Assert.Contains("Purchase fail", game.Run("click StoreView/_btnPurchaseType2", "wait 0.1"));
				game.Run("click StoreView/_btnClose");
				Assert.Null(game.Find("StoreView"));
			}
			Assert.Equal(20, data.diamond);

			game.Run("click StartView/_btnRanking");
			Assert.True(game.Shows("RankingView"));
			game.Run("click RankingView/_btnReturn");
			Assert.Null(game.Find("RankingView"));

			game.Run("click StartView/_btnCustomService");
			Assert.True(game.Shows("StartView/_customerService"));
			game.Run("click StartView/_btnCustomerServiceClose");
			Assert.False(game.Shows("StartView/_customerService"));

			// Each pack view is named after its button. Purchases fail here too, and the first
			// pack's icon stays shown afterward.
			foreach (string pack in new[] { "NewPlayerBonus", "Bonus1", "Bonus2" }) {
				game.Run("click StartView/_btn" + pack);
				Assert.Contains("Purchase fail", game.Run("click " + pack + "View/_btnPurchase", "wait 0.1"));
				game.Run("click " + pack + "View/_btnClose");
				Assert.Null(game.Find(pack + "View"));
			}
			Assert.Equal(20, data.diamond);
			Assert.True(game.Shows("StartView/_bonus1IconWrapper"));
		}
	}

	[Fact]
	public void ReturnOrEscapeGoesBackToLoginClosingPopups() {
		using (GameHarness game = AtStart(new GameHarness())) {
			game.Run("click StartView/_btnReturn");
			Assert.Null(game.Find("StartView"));
			Assert.True(game.Shows("LoginView"));

			// Escape on the wand choice closes only that popup.
			game.Run("click LoginView/_btnStart", "click StartView/_btnStartNormalBattle", "key Escape");
			Assert.Null(game.Find("SelectView"));
			Assert.True(game.Shows("StartView"));

			// When a popup is open over the start screen, Escape closes both and leaves the login
			// view as the canvas's only child.
			foreach (string popup in new[] { "StartView/_btnSetting", "StartView/_btnMyAccount", "StartView/_btnRecharge", "StartView/_headerView/_btnRecharge", "StartView/_btnBonus2" }) {
				game.Run("click " + popup, "key Escape");
				Assert.Null(game.Find("StartView"));
				Assert.Equal(new[] { "LoginView(Clone)" }, ViewNames());
				game.Run("click LoginView/_btnStart");
			}
			// The first visit's question, closed by Escape, still pays its 50 diamonds.
			game.Run("drag StartView/_earthTF 100 0", "wait 1", "key Escape");
			Assert.Equal(new[] { "LoginView(Clone)" }, ViewNames());
			Assert.Equal(70, data.diamond);
		}
	}

	/// <summary>
	/// Returns the names of the canvas's children in order, which are the views now open.
	/// </summary>
	static string[] ViewNames() {
		Transform canvas = Engine.Find("Canvas").transform;
		string[] names = new string[canvas.childCount];
		for (int i = 0; i < names.Length; i++) names[i] = canvas.GetChild(i).name;
		return names;
	}
}

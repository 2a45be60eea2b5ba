/*
 * Plays the normal battle through GameHarness and checks its rules by reading the board from
 * BattleFSMManager's view and the saved values from DataService. Most tests use Resume to load a
 * hand-made board written as rows of colour letters. Cells turns those rows into saved-cells text,
 * while Board and Counts read the live board back the same way, so boards can be compared as
 * strings. The state machine's number is asserted between steps: 2 is the idle state that takes
 * clicks, entered after the ready-go countdown. Clicking a group of n pieces scores 5 · n², and
 * most worked numbers below rest on this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleFSM;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The normal battle's jobs as a player runs them (issue 8), then the board rules they rest on.
public class NormalBattleTests {
	const string PIECES = "BattleRoundStageView/_elfContainerTF/";
	const string COLOURS = ".RYBGP"; // elf types 1 to 5: red, yellow, blue, green, purple

	// A full board whose only pairs run along the rows.
	static readonly string[] STRIPES = {
		"RRYYBBGGPP", "YYBBGGPPRR", "BBGGPPRRYY", "GGPPRRYYBB", "PPRRYYBBGG",
		"RRYYBBGGPP", "YYBBGGPPRR", "BBGGPPRRYY", "GGPPRRYYBB", "PPRRYYBBGG" };
	// A full board without a pair.
	static readonly string[] NO_PAIR = {
		"RBYGPRBYGP", "BYGPRBYGPR", "YGPRBYGPRB", "GPRBYGPRBY", "PRBYGPRBYG",
		"RBYGPRBYGP", "BYGPRBYGPR", "YGPRBYGPRB", "GPRBYGPRBY", "PRBYGPRBYG" };
	// One red pair at the bottom left; the 18 others stay single wherever they fall.
	static readonly string[] ONE_PAIR = { "PGBGYBGPYB", "RRYBGPYBGP" };

	#region helpers

	static GameHarness Start() {
		GameHarness game = new GameHarness();
		// A claim dated now means today's calendar does not open and cover the login screen.
		PlayerPrefs.SetInt("lastGainDailyRewardsTimestamp", Utils.currentTimestamp);
		game.StartMain();
		return game;
	}

	// A saved battle (rows from the top; the last is row 0), resumed from the start screen up to
	// its first turn.
	static GameHarness Resume(int level, int score, string[] rows, Action<DataService> setUp = null) {
		GameHarness game = Start();
		DataService data = DataService.GetInstance();
		// Not a new player, so the new-player intro is skipped. The saved score and the entry
		// score are both set to score, and wand 1 adds nothing to them.
		data.isNewPlayer = false;
		data.savingGameLevel = level;
		data.savingCurrScore = score;
		data.savingEnterLevelScore = score;
		data.savingCells = Cells(rows);
		data.savingStick = 1;
		if (setUp != null) setUp(data);
		// The final eight-second wait covers the ready-go countdown, so the assert finds the
		// click-taking state 2.
		game.Run("click LoginView/_btnStart", "wait 0.5", "click StartView/_btnStartNormalBattle", "wait 0.5",
			"click ResumeLevelView/_btnYes", "wait 8");
		Assert.Equal(2, State);
		return game;
	}

	/// <summary>
	/// Rows are given from the top, so row i is board row rows.Length - 1 - i. '.' has index 0 and
	/// any letter not in COLOURS gives -1, so both leave the cell empty. For { "RR" } the result is
	/// two red entries at row 0, columns 0 and 1.
	/// </summary>
	static string Cells(string[] rows) {
		List<string> cells = new List<string>();
		for (int i = 0; i < rows.Length; i++)
			for (int col = 0; col < rows[i].Length; col++)
				if (COLOURS.IndexOf(rows[i][col]) > 0)
					cells.Add(BattleView.GetElfKey(col, rows.Length - 1 - i) + ":" + COLOURS.IndexOf(rows[i][col]));
		return string.Join(",", cells);
	}

	// The board as rows from the top, ten wide, as high as asked.
	static string[] Board(int height = 10) {
		// Rows are written from the top, so board row 0 lands in the last string and empty places
		// read '.'.
		Dictionary<int, ElfView> elfs = Manager.view.activeElfs;
		string[] rows = new string[height];
		for (int row = 0; row < height; row++) {
			char[] line = new char[10];
			for (int col = 0; col < 10; col++) {
				ElfView elf;
				line[col] = elfs.TryGetValue(BattleView.GetElfKey(col, row), out elf) ? COLOURS[elf.elfType] : '.';
			}
			rows[height - 1 - row] = new string(line);
		}
		return rows;
	}

	static Dictionary<char, int> Counts() {
		// Counts the pieces of each colour letter; a colour with no piece is absent rather than 0.
		return Manager.view.activeElfs.Values.GroupBy(e => COLOURS[e.elfType]).ToDictionary(g => g.Key, g => g.Count());
	}

	// Clicks the piece at a board place by its name, as a player does.
	static void Click(GameHarness game, int col, int row, float wait = 3) {
		// Pieces are named by their board key, so the assert fails if no piece stands at that
		// place.
		string path = PIECES + BattleView.GetElfKey(col, row);
		Assert.True(game.Shows(path), "no piece " + path);
		game.Run("click " + path, "wait " + wait);
	}

	// Runs the game until the condition holds (at most 20 s).
	static void WaitFor(GameHarness game, Func<bool> condition) {
		// 200 steps of 0.1 s give the 20 s limit; the last assert fails if the condition never
		// held.
		for (int i = 0; i < 200 && !condition(); i++) game.Run("wait 0.1");
		Assert.True(condition());
	}

	static void SameBoard(string expected, string actual) {
		// Both texts are parsed and sorted by key, so the order of their entries does not matter.
		Assert.Equal(BattleFSMManager.String2ElfDictionary(expected).OrderBy(p => p.Key), BattleFSMManager.String2ElfDictionary(actual).OrderBy(p => p.Key));
	}

	static BattleFSMManager Manager { get { return BattleFSMManager.GetInstance(); } }
	static int State { get { return Manager.fsmMachine.GetCurrentStateType(); } }
	static DataService Data { get { return DataService.GetInstance(); } }

	#endregion

	#region jobs

	[Fact]
	public void OpeningDealsTheBoardShowsTheIntroThenReadyGoAndTakesClicksAfterSixSeconds() {
		using (GameHarness game = Start()) {
			game.Run("click LoginView/_btnStart", "wait 0.5", "click StartView/_btnStartNormalBattle", "wait 0.5",
				"click SelectView/_btnStart", "wait 0.1");
			// Right after the start the deal is full: 100 pieces, with each colour 12 to 28 times.
			Assert.Equal(100, Manager.view.activeElfs.Count);
			Assert.All(Counts().Values, n => Assert.InRange(n, 12, 28));

			game.Run("wait 4");
			// A new player sees the intro before ready-go; clicking its button reveals level 1
			// with goal 1000.
			Assert.True(game.Shows("NewPlayerIntroView"));
			Assert.False(game.Shows("BattleRoundStageView/readyGOView"));
			game.Run("click NewPlayerIntroView/_btn", "wait 0.5");
			Assert.Equal("1", game.Text("readyGOView/_txtLevel"));
			Assert.Equal("1000", game.Text("readyGOView/_txtGoalScore"));

			// During ready-go a click does nothing: the state stays 1 and no piece is taken.
			game.Run("click " + PIECES + "0", "wait 0.5");
			Assert.Equal(1, State);
			Assert.Equal(100, Manager.view.activeElfs.Count);

			// Two seconds later clicks are taken and isNewPlayer has been cleared. A fresh
			// level-one start plays no warning sound.
			game.Run("wait 2");
			Assert.Equal(2, State);
			Assert.False(game.Shows("BattleRoundStageView/readyGOView"));
			Assert.Equal("1000", game.Text("BattleRoundStageView/_txtGoalScore"));
			Assert.Equal(0f, game.Find("BattleRoundStageView/btnItemBomb").transform.localRotation.y, 3);
			Assert.False(Data.isNewPlayer);
			Assert.Equal("LV1", game.Text("monsterAvatar/_monsterLv"));
			Assert.DoesNotContain("[sound] _warningSound", game.output);
		}
	}

	[Fact]
	public void ClickingAGroupClearsItScoresFiveNSquaredAndDropsThePiecesAboveALonePieceDoesNothing() {
		string[] rows = { "YB........", "RRRRR.....", "BYBYBYBGPP" };
		using (GameHarness game = Resume(1, 100, rows)) {
			// The bottom-left blue has no neighbour of its own colour, so it scores nothing and
			// uses no step.
			Click(game, 0, 0);
			Assert.Equal(2, State);
			Assert.Equal("100", game.Text("BattleRoundStageView/_txtCurrScore"));
			Assert.Equal(0, Manager.stepNum);

			// Five reds score 5 · 5² = 125, taking the score from 100 to 225, and the monster's hp
			// slider falls by the score to 1000 − 225. The Y and B above fall into row 1.
			Click(game, 2, 1, 0.3f);
			Assert.Equal("good", game.Find("BattleRoundStageView/flyingTxtAnim").GetComponent<SkeletonAnimation>().AnimationName);
			Assert.Equal("5", game.Text("burstTipPanel/_txtBurstCellNumTip"));
			Assert.Equal("125", game.Text("burstTipPanel/_txtBurstScoreTip"));
			game.Run("wait 4");
			Assert.Equal(2, State);
			Assert.Equal(225, Manager.score);
			Assert.Equal("225", game.Text("BattleRoundStageView/_txtCurrScore"));
			Assert.Equal(new[] { "YB........", "BYBYBYBGPP" }, Board(2));
			Assert.Equal(1000 - 225, game.Find("monsterAvatar/_hp").GetComponent<Slider>().value, 1);
			// Only the pieces on the board are shown: the yellow one that fell is the piece named 1.
			Transform container = Manager.view.elfContainerTF;
			// Only active ElfView children count: 10 in row 0 and 2 in row 1.
			Assert.Equal(12, Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i))
				.Count(t => t.gameObject.activeSelf && t.GetComponent<ElfView>() != null));
			Assert.Equal(2, game.Find(PIECES + "1").GetComponent<ElfView>().elfType);
			Assert.Contains("anim 1fk_huang", game.Run("show " + PIECES + "1"));
		}
	}

	[Fact]
	public void ANoLimitLevelEndsWhenNoPairIsLeftWithTheRemainingPiecesBonus() {
		using (GameHarness game = Resume(1, 100, new[] { "RRYBG....." })) {
			// RR scores 20 and leaves 3 pieces with no pair, which ends the level. The bonus is
			// 2000 − 20 · 3² = 1820, giving 100 + 20 + 1820 = 1940.
			Click(game, 0, 0, 1.5f);
			Assert.Equal(8, State);
			Assert.Equal("3", game.Text("RoundOverView/_remainCellNum"));
			Assert.Equal("1820", game.Text("RoundOverView/_rewardScore"));
			Assert.Equal(100 + 20 + 2000 - 20 * 9, Manager.score);
		}
	}

	[Fact]
	public void PassingShowsTheRoundOverThenTheNextLevelStartsWithTheScoreCarried() {
		// 900 + 20, plus 2000 for an empty board, gives 2920, above the 1000 goal. It becomes
		// level 2's entry score, with goal 2500 and a new full deal.
		using (GameHarness game = Resume(1, 900, new[] { "RR........" })) {
			Click(game, 0, 0, 1.5f);
			Assert.True(game.Shows("RoundOverView"));
			game.Run("wait 4");
			Assert.Null(Engine.Find("RoundOverView"));
			Assert.Equal(2, Manager.levelInfo.level);
			Assert.Equal(2920, Manager.score);
			Assert.Equal(2920, Manager.enterLevelScore);
			Assert.Equal(100, Manager.view.activeElfs.Count);
			game.Run("wait 8");
			Assert.Equal(2, State);
			Assert.Equal("2500", game.Text("BattleRoundStageView/_txtGoalScore"));
		}
	}

	[Fact]
	public void AfterTheLastLevelComeTheAllPassedViewTheRankingOfferAndTheGameOverViewWhoseMainButtonGoesHome() {
		// With 55 seconds already past on level 15, waiting ends the level, and as the last level
		// it shows the all-passed view.
		using (GameHarness game = Resume(15, 48000, STRIPES, d => d.savingPastSec = 55)) {
			game.Run("wait 8");
			Assert.True(game.Shows("AllRoundsPassView"));
			game.Run("click AllRoundsPassView/btnClose", "wait 0.5");
			Assert.True(game.Shows("RankingJoinView"));
			game.Run("click RankingJoinView/_btnNo", "wait 2");
			Assert.Equal("15", game.Text("GameOverView/_currMaxPassLevel"));
			Assert.Equal("48000", game.Text("GameOverView/_currScore"));
			game.Run("click GameOverView/_btnMain", "wait 0.5");
			Assert.True(game.Shows("StartView"));
			Assert.Null(Engine.Find("BattleRoundStageView"));
			Assert.Equal(0, Data.savingCurrScore);
		}
	}

	[Fact]
	public void RestartingAfterTheLastLevelWithAWandThePlayerCannotAffordOpensTheStore() {
		// Wand 2 costs 100, more than the 20 held, so the store opens and nothing is paid. Wand 1
		// is free and restarts at level 1.
		using (GameHarness game = Resume(15, 48000, STRIPES, d => { d.savingPastSec = 55; d.diamond = 20; })) {
			game.Run("wait 8", "click AllRoundsPassView/btnClose", "wait 0.5", "click RankingJoinView/_btnNo", "wait 2",
				"click GameOverView/_btnContinuous", "wait 0.5", "click SelectView/_btnBanner2", "click SelectView/_btnStart", "wait 0.5");
			Assert.True(game.Shows("StoreView"));
			Assert.Equal(20, Data.diamond);
			game.Run("click StoreView/_btnClose", "wait 0.5", "click SelectView/_btnBanner1", "click SelectView/_btnStart", "wait 0.5");
			Assert.Equal(1, Manager.levelInfo.level);
			Assert.Equal(1, State);
		}
	}

	[Fact]
	public void BelowTheTargetThePassIsOfferedAndPaidAfterTopUpInTheStore() {
		using (GameHarness game = Resume(1, 100, ONE_PAIR, d => d.diamond = 20)) {
			// After the only pair the score is 120 of the 1000 target, so 880 are missing. That
			// rounds up to 18 lots of 50, at 30 diamonds each: 540. The purchase completion adds
			// 1000 diamonds, so paying leaves 1020 − 540 = 480, and level 2 starts with the score
			// set to the 1000 target.
			Click(game, 0, 0, 5);
			Assert.Equal("540", game.Text("MoneyPassLevelView/_costMoney"));
			game.Run("click MoneyPassLevelView/_btnYes", "wait 0.5");
			Assert.True(game.Shows("StoreView"));
			Assert.Equal(20, Data.diamond);
			SDKManager.GetInstance().ispBridge.OnPurchaseComplete("1", "4");
			game.Run("click StoreView/_btnClose", "wait 0.5");
			Assert.Equal("540", game.Text("MoneyPassLevelView/_costMoney"));
			game.Run("click MoneyPassLevelView/_btnYes", "wait 6");
			Assert.Equal(1020 - 540, Data.diamond);
			Assert.Equal(2, Manager.levelInfo.level);
			Assert.Equal(1000, Manager.score);
		}
	}

	[Fact]
	public void FailingCountsDownTheContinueThenOffersTheRankingAndTheGameOverViewRestartsAtLevelOne() {
		using (GameHarness game = Resume(1, 100, ONE_PAIR)) {
			// No to the pass leads to the continue offer at 10 diamonds. Left alone, it stays
			// about ten seconds and then closes into the ranking offer.
			Click(game, 0, 0, 5);
			game.Run("click MoneyPassLevelView/_btnNo");
			WaitFor(game, () => State == 11);
			Assert.Equal("x10", game.Text("ContinueView/_money"));
			game.Run("wait 9");
			Assert.True(game.Shows("ContinueView"));
			game.Run("wait 1.5");
			Assert.Null(Engine.Find("ContinueView"));
			game.Run("click RankingJoinView/_btnNo", "wait 2");
			// 20 is the largest single clear, the one pair, and 120 is both the final score and
			// the best.
			Assert.Equal(new[] { "1", "20", "120", "120" }, new[] { "_currMaxPassLevel", "_currMaxDmg", "_currScore", "_bestScore" }
				.Select(t => game.Text("GameOverView/" + t)).ToArray());
			game.Run("click GameOverView/_btnRanking", "wait 0.5");
			Assert.True(game.Shows("RankingView"));
			// Continue after game over asks for a wand, then restarts level 1 from score 0 with a
			// new deal.
			game.Run("click RankingView/_btnReturn", "wait 0.5", "click GameOverView/_btnContinuous", "wait 0.5",
				"click SelectView/_btnStart", "wait 0.5");
			Assert.Null(Engine.Find("GameOverView"));
			Assert.Equal(1, State);
			Assert.Equal(0, Manager.score);
			Assert.Equal(100, Manager.view.activeElfs.Count);
		}
	}

	[Fact]
	public void ItemsComeFromStockOrAreBoughtAndTooFewDiamondsOpenTheStoreWithTimeFrozen() {
		// Item 1 is the bomb, held in stock here; Cancel leaves it unspent.
		using (GameHarness game = Resume(1, 100, STRIPES, d => { d.AddItem(1, 1); d.diamond = 200; })) {
			game.Run("click BattleRoundStageView/btnItemBomb", "wait 0.5", "click ItemUsingTipView/_btnCancel", "wait 0.5");
			Assert.Equal(1, Data.GetItemNum(1));
			game.Run("click BattleRoundStageView/btnItemBomb", "wait 0.5");
			// The bomb at (4,4) clears the 3 by 3 square around it, 9 pieces for 5 · 9² = 405, and
			// the three rows above close down. The stock is then empty, so the button shows a
			// price.
			Click(game, 4, 4, 0.2f);
			game.Run("click ItemUsingTipView/_btnSubmit", "wait 3");
			Assert.Equal(100 + 5 * 81, Manager.score);
			Assert.Equal(new[] { "RRY...GGPP", "YYB...PPRR", "BBG...RRYY" }, Board(10).Take(3).ToArray());
			Assert.Equal(0, Data.GetItemNum(1));
			Assert.True(game.Shows("btnItemBomb/bombPriceBadge"));

			Dictionary<char, int> counts = Counts();
			// The magic stick, with none in stock, costs 120 of the 200 diamonds and leaves the
			// colour counts as they were.
			game.Run("click BattleRoundStageView/btnItemMagicStick", "wait 2");
			Assert.Equal(80, Data.diamond);
			Assert.Equal(0, Data.GetItemNum(2));
			Assert.Equal(counts, Counts());

			game.Run("click BattleRoundStageView/btnItemBottle", "wait 0.5");
			ElfView piece = game.Find(PIECES + "0").GetComponent<ElfView>();
			// Picks a colour other than the piece's own: yellow when it is red, red otherwise.
			int colour = piece.elfType == 1 ? 2 : 1;
			Click(game, 0, 0, 0.2f);
			// The bottle changes that piece's colour and costs 80, the last of the diamonds.
			game.Run("click ItemUsingTipView/" + (colour == 1 ? "_btnRedElf" : "_btnYellowElf"), "click ItemUsingTipView/_btnSubmit", "wait 1");
			Assert.Equal(2, State);
			Assert.Equal(colour, piece.elfType);
			Assert.Equal(0, Data.diamond);
			Assert.Equal(0, Data.GetItemNum(3));

			// With no diamonds and no bombs, the store opens and time is frozen at timeScale 0
			// until the store closes.
			game.Run("click BattleRoundStageView/btnItemBomb", "wait 0.5");
			Assert.True(game.Shows("StoreView"));
			Assert.Equal(0f, Time.timeScale);
			game.Run("click StoreView/_btnClose", "wait 0.5");
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(2, State);
		}
	}

	[Fact]
	public void PauseShowsTheRecordsFreezesTheClockContinuesAndMainLeavesTheBattleSaved() {
		using (GameHarness game = Resume(5, 7000, STRIPES, d => { d.bonus1Usable = false; d.bestScore = 9000; d.bestScoreLevel = 6; d.maxDmg = 700; })) {
			// The remaining time shown is the same before and after a ten-second pause, and moves
			// again only after Continue.
			string left = game.Text("durationLimitView/_txt");
			game.Run("click BattleRoundStageView/btnPause", "wait 10");
			// The records view shows the stored best level, damage and score.
			Assert.Equal(new[] { "6", "700", "9000" }, new[] { "maxPassLevel", "maxDMG", "bestScore" }.Select(t => game.Text("PauseView/" + t)).ToArray());
			Assert.Equal(left, game.Text("durationLimitView/_txt"));
			game.Run("click PauseView/btnContinue", "wait 2");
			Assert.Null(Engine.Find("PauseView"));
			Assert.NotEqual(left, game.Text("durationLimitView/_txt"));

			string[] board = Board();
			// Escape opens the same pause. Main leaves with time running again and the level,
			// score and board saved as they were.
			game.Run("key Escape", "wait 0.5");
			Assert.True(game.Shows("PauseView"));
			game.Run("click PauseView/btnMain", "wait 0.5");
			Assert.True(game.Shows("StartView"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(5, Data.savingGameLevel);
			Assert.Equal(7000, Data.savingCurrScore);
			SameBoard(Cells(board), Data.savingCells);
		}
	}

	[Fact]
	public void PauseRetryAsksForAWandAndRestartsAtLevelOne() {
		using (GameHarness game = Resume(3, 3000, STRIPES)) {
			// Retry asks for a wand and restarts level 1 at score 0. With one wand 2 in stock,
			// that wand is spent instead of diamonds and its 500 becomes the opening score.
			game.Run("click BattleRoundStageView/btnPause", "wait 0.5", "click PauseView/btnRetry", "wait 0.5");
			Assert.True(game.Shows("SelectView"));
			game.Run("click SelectView/_btnStart", "wait 0.5");
			Assert.Null(Engine.Find("PauseView"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(1, Manager.levelInfo.level);
			Assert.Equal(0, Manager.score);
			Assert.Equal(1, State);
		}
		using (GameHarness game = Resume(3, 3000, STRIPES, d => { d.AddItem(5, 1); d.diamond = 15; })) {
			game.Run("click BattleRoundStageView/btnPause", "wait 0.5", "click PauseView/btnRetry", "wait 0.5",
				"click SelectView/_btnBanner2", "click SelectView/_btnStart", "wait 0.5");
			Assert.Equal(1, Manager.levelInfo.level);
			Assert.Equal(500, Manager.score);
			Assert.Equal(new[] { 0, 15 }, new[] { Data.GetItemNum(5), Data.diamond });
		}
	}

	[Fact]
	public void EveryTurnIsSavedRecordsOnlyRiseAndAStartAfterQuittingResumesTheSameBoard() {
		using (GameHarness game = Resume(1, 100, STRIPES, d => { d.bestScore = 110; d.maxDmg = 5000; })) {
			// The bottom-left purple pair scores 20, and the turn saves the score, the step and
			// the wand at once. The best score rises from 110 to 120, but the max damage of 5000
			// is above 20 and stays.
			Click(game, 0, 0);
			Assert.Equal(120, Data.savingCurrScore);
			Assert.Equal(1, Data.savingCurrStep);
			Assert.Equal(1, Data.savingStick);
			Assert.Equal(120, Data.bestScore);
			Assert.Equal(5000, Data.maxDmg);
			string[] board = Board();
			SameBoard(Cells(board), Data.savingCells);
			// The saved text is exactly the live board's own serialisation, not just the same
			// cells.
			Assert.Equal(BattleFSMManager.ElfDictionary2String(Manager.view.activeElfs), Data.savingCells);

			// Starting Main again and resuming gives back the same board and score.
			game.StartMain();
			game.Run("click LoginView/_btnStart", "wait 0.5", "click StartView/_btnStartNormalBattle", "wait 0.5",
				"click ResumeLevelView/_btnYes", "wait 8");
			Assert.Equal(board, Board());
			Assert.Equal(120, Manager.score);
			Assert.Equal("120", game.Text("BattleRoundStageView/_txtCurrScore"));
		}
	}

	#endregion

	#region rules

	[Fact]
	public void EveryDealFillsTheBoardWithEachColourTwelveToTwentyEightTimes() {
		using (GameHarness game = Resume(2, 1000, STRIPES)) {
			// Four retries give four fresh deals, each filling all 100 places with all five
			// colours 12 to 28 times.
			for (int deal = 0; deal < 4; deal++) {
				game.Run("click BattleRoundStageView/btnPause", "wait 0.2", "click PauseView/btnRetry", "wait 0.2",
					"click SelectView/_btnStart", "wait 0.2");
				// i / 10 is the column and i % 10 the row, covering each place once.
				Assert.Equal(100, Enumerable.Range(0, 100).Count(i => Manager.view.activeElfs.ContainsKey(BattleView.GetElfKey(i / 10, i % 10))));
				Assert.Equal(5, Counts().Count);
				Assert.All(Counts().Values, n => Assert.InRange(n, 12, 28));
			}
		}
	}

	[Fact]
	public void AGroupJoinsOnlyOrthogonalNeighboursOfTheClickedColour() {
		string[] rows = { "GRB.......", "RBR.......", "RRG......P", "GYBYGYBYGP" };
		using (GameHarness game = Resume(1, 100, rows)) {
			// The red at (0,1) joins only (1,1) and (0,2). The red at (1,3) touches them only
			// diagonally, and (2,2) is cut off by blue and green, so 3 pieces score 45.
			Click(game, 0, 1);
			Assert.Equal(145, Manager.score);
			Assert.Equal(new[] { "..B.......", ".RR.......", "GBG......P", "GYBYGYBYGP" }, Board(4));
		}
	}

	[Fact]
	public void TheFlyingWordAndTheScoreFollowTheGroupSize() {
		string[] rows = {
			"RYBG......", "RYBG......", "RYBG......", "RYBG......", "RYBG......",
			"RYBG......", "PYBG......", "PYBG......", "PYBB......", "PYBB......" };
		using (GameHarness game = Resume(1, 100, rows)) {
			SkeletonAnimation word = game.Find("BattleRoundStageView/flyingTxtAnim").GetComponent<SkeletonAnimation>();
			// Column 2 holds ten blues plus the two at the bottom of column 3, so the click takes
			// 12 pieces for 720 points and "unbelievable". The next clicks take 10 pieces (500,
			// "perfect") and 8 pieces (320, "great").
			Click(game, 2, 0, 0.3f);
			Assert.Equal("unbelievable", word.AnimationName);
			game.Run("wait 3");
			Click(game, 4, 0, 0.3f);
			Assert.Equal("perfect", word.AnimationName);
			game.Run("wait 3");
			Click(game, 5, 0, 0.3f);
			Assert.Equal("great", word.AnimationName);
			game.Run("wait 3");
			Assert.Equal(100 + 720 + 500 + 320, Manager.score);
		}
	}

	[Fact]
	public void PiecesFallIntoHolesAndEmptyColumnsCloseTowardTheMiddle() {
		string[] rows = { "..RG......", "GBRRYPYBBG" };
		using (GameHarness game = Resume(1, 100, rows)) {
			// Three reds go and the G above falls to row 0. The empty column 2 is closed by moving
			// columns 0 and 1 one step right, toward the middle.
			Click(game, 2, 0);
			Assert.Equal(new[] { "..........", ".GBGYPYBBG" }, Board(2));
			// On the right half the two blues go, and column 9 moves left into column 7.
			Click(game, 7, 0, 1.5f);
			Assert.Equal(new[] { "..........", ".GBGYPYG.." }, Board(2));
		}
	}

	[Fact]
	public void OnStepLevelsTheHolesRefillAndTheStepsCountDown() {
		// Level 10 counts steps, starting at 60.
		using (GameHarness game = Resume(10, 21000, STRIPES)) {
			Assert.Equal("60", game.Text("durationLimitView/_txt"));
			string[] before = Board();
			Click(game, 0, 0);
			Assert.Equal(100, Manager.view.activeElfs.Count);
			string[] after = Board();
			// The pair at the bottom left goes and the two pieces above it fall into row 0, while
			// the rest of row 0 is untouched. The gap at the top is refilled, so the board stays
			// full.
			Assert.Equal(before[8].Substring(0, 2), after[9].Substring(0, 2));
			Assert.Equal(before[9].Substring(2), after[9].Substring(2));
			Assert.Equal("59", game.Text("durationLimitView/_txt"));
		}
	}

	[Fact]
	public void WithoutAPairAStepLevelReshufflesTheSamePieces() {
		using (GameHarness game = Start()) {
			DataService data = DataService.GetInstance();
			data.isNewPlayer = false;
			data.savingGameLevel = 10;
			data.savingCurrScore = 21000;
			data.savingCells = Cells(NO_PAIR);
			// Only 0.1 s is waited, so the colour counts are taken before the reshuffle.
			game.Run("click LoginView/_btnStart", "wait 0.5", "click StartView/_btnStartNormalBattle", "wait 0.5",
				"click ResumeLevelView/_btnYes", "wait 0.1");
			Dictionary<char, int> counts = Counts();
			game.Run("wait 10");
			Assert.Equal(2, State);
			Assert.Contains("Enter ResetPosState", game.output);
			Assert.Equal(counts, Counts());
			// After the reshuffle the idle state finds a pair again, made from the same pieces.
			Assert.True(((IdleState)Manager.fsmMachine.GetCurrentState()).CheckComboElfs());
		}
	}

	[Fact]
	public void StepLevelsEndWhenTheStepsRunOutAndTimeLevelsWhenTheTimeDoes() {
		// With 59 of 60 steps spent, the warning sound plays on resume. The one step left then
		// ends the level below its target, and the pass is offered.
		using (GameHarness game = Resume(10, 21000, STRIPES, d => d.savingCurrStep = 59)) {
			Assert.Contains("[sound] _warningSound", game.output);
			Click(game, 0, 0, 5);
			Assert.Equal(8, State);
			Assert.True(game.Shows("MoneyPassLevelView"));
		}
		// Level 5 is limited to 60 seconds. With 49.5 already past the warning plays, and the
		// level ends when the shown time reaches 0.
		using (GameHarness game = Resume(5, 7000, STRIPES, d => { d.bonus1Usable = false; d.savingPastSec = 49.5f; })) {
			Assert.Contains("[sound] _warningSound", game.output);
			Assert.Equal("60秒", game.Text("readyGOView/_txtLimit"));
			game.Run("wait 6.5");
			Assert.Equal(2, State);
			Assert.Equal("3", game.Text("durationLimitView/_txt"));
			game.Run("wait 3");
			Assert.Equal(8, State);
			Assert.Equal("0", game.Text("durationLimitView/_txt"));
		}
	}

	[Fact]
	public void ANoLimitLevelGoesOnWhileTheOnlyPairIsOnTheTopRow() {
		// The board has no pair except the one placed on the top row, and the level goes on so
		// that pair can be clicked: 20 points, from 100 to 120.
		string[] rows = (string[])NO_PAIR.Clone();
		rows[0] = "RR" + rows[0].Substring(2);
		using (GameHarness game = Resume(1, 100, rows)) {
			Click(game, 0, 9, 1.5f);
			Assert.Equal(120, Manager.score);
		}
	}

	[Fact]
	public void ThePassCostsThirtyPerFiftyMissingAndEachContinueTenMore() {
		// A continue restarts from the entry score of 1000. 2430 + 20 = 2450 falls 50 short of the
		// 2500 goal, so the pass costs 30. One earlier continue makes this one cost 20, which is
		// 10 more; it is paid from 20 down to 0, and level 2 restarts at 1000.
		using (GameHarness game = Resume(2, 2430, ONE_PAIR, d => { d.savingEnterLevelScore = 1000; d.savingRetryCount = 1; d.diamond = 20; })) {
			Click(game, 0, 0, 5);
			Assert.Equal("30", game.Text("MoneyPassLevelView/_costMoney"));
			game.Run("click MoneyPassLevelView/_btnNo", "wait 5");
			Assert.Equal("x20", game.Text("ContinueView/_money"));
			game.Run("click ContinueView/_btnYes", "wait 0.5");
			Assert.Equal(0, Data.diamond);
			Assert.Equal(2, Data.savingRetryCount);
			Assert.Equal(1, State);
			Assert.Equal(2, Manager.levelInfo.level);
			Assert.Equal(1000, Manager.score);
		}
	}

	[Fact]
	public void TheBombStopsAtTheEdgeAndTheBottleWantsAColourAndCancelsBack() {
		using (GameHarness game = Resume(1, 100, STRIPES, d => { d.AddItem(1, 1); d.AddItem(3, 1); })) {
			game.Run("click BattleRoundStageView/btnItemBomb", "wait 0.5");
			// At the corner the bomb's square is cut to 2 by 2: 4 pieces, 5 · 4² = 80.
			Click(game, 0, 0, 0.2f);
			game.Run("click ItemUsingTipView/_btnSubmit", "wait 3");
			Assert.Equal(100 + 5 * 16, Manager.score);
			Assert.Equal("..YYBBGGPP", Board(10)[0]);

			game.Run("click BattleRoundStageView/btnItemBottle", "wait 0.5");
			// The yellow piece at (5,0) cannot be given its own colour, and Submit without a
			// colour keeps the tip open. A chosen colour shows on the board at once, but Cancel
			// puts the yellow back and keeps the bottle.
			Click(game, 5, 0, 0.2f);
			game.Run("click ItemUsingTipView/_btnSubmit", "wait 0.2");
			Assert.True(game.Shows("ItemUsingTipView"));
			Assert.False(game.Shows("ItemUsingTipView/_btnYellowElf"));
			game.Run("click ItemUsingTipView/_btnPurpleElf", "wait 0.2");
			Assert.Equal('P', Board(1)[0][5]);
			game.Run("click ItemUsingTipView/_btnCancel", "wait 0.5");
			Assert.Equal(2, State);
			Assert.Equal('Y', Board(1)[0][5]);
			Assert.Equal(1, Data.GetItemNum(3));
		}
	}

	#endregion
}

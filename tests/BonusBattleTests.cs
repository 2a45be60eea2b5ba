using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BattleFSM;
using UnityEngine;
using Xunit;

// The bonus battle from the start's bonus button: lottery, board and item pieces, win, loss, pause, and their rules.
public class BonusBattleTests {
	const string Select = "BonusBattleSelectView";

	static DataService data { get { return DataService.GetInstance(); } }
	static BattleFSMManager battle { get { return BattleFSMManager.GetInstance(); } }

	// Login, turn the globe to the bonus face, decline the first-time question, press the bonus
	// button, and wait for the lottery's first draw.
	static void EnterBonus(GameHarness game) {
		game.Run("wait 4", "click DailyRewardsView/_btnClose", "click LoginView/_btnStart", "wait 2", "drag StartView/_earthTF 100 0", "wait 2");
		Assert.True(game.Shows("FirstBonusConfirmationView"), game.output);
		game.Run("click FirstBonusConfirmationView/_btnNo", "click StartView/_btnStartBonusBattle");
		WaitDraw(game);
	}

	static void WaitDraw(GameHarness game) {
		for (int i = 0; i < 40 && !game.Shows(Select + "/_resultPanel"); i++) game.Run("wait 0.25");
		Assert.True(game.Shows(Select + "/_resultPanel"));
	}

	// The state held for two checks: a board left without a pair is reshuffled right after the
	// idle state is entered.
	static void WaitState(GameHarness game, int state) {
		for (int i = 0, held = 0; i < 100 && held < 2; i++) {
			game.Run("wait 0.1");
			held = battle.fsmMachine.GetCurrentStateType() == state ? held + 1 : 0;
		}
		Assert.Equal(state, battle.fsmMachine.GetCurrentStateType());
	}

	static void WaitFor(GameHarness game, string path) {
		for (int i = 0; i < 60 && !game.Shows(path); i++) game.Run("wait 0.5");
		Assert.True(game.Shows(path));
	}

	static void StartBattle(GameHarness game) {
		game.Run("click " + Select + "/_btnStart");
		WaitState(game, 2);
	}

	// The fill is random; a test lays the colours out itself: a pattern of n colours in which no
	// two neighbours match (colours 6-n..5), then the given cells.
	static void Arrange(int colours, Dictionary<int, int> cells) {
		foreach (ElfView elf in battle.view.activeElfs.Values) {
			int x = elf.elfKey / 10000, y = elf.elfKey % 10000;
			elf.elfType = cells.ContainsKey(elf.elfKey) ? cells[elf.elfKey] : (x + 2 * y) % colours + 6 - colours;
		}
	}

	static void Click(GameHarness game, int key) { game.Run("click _elfContainerTF/" + key); }

	// One group of the whole board: 5 * 100 * 100 points, more than any monster has.
	static void Win(GameHarness game) {
		Arrange(5, battle.view.activeElfs.Keys.ToDictionary(k => k, k => 1));
		Click(game, 0);
		WaitFor(game, "BonusGainView");
	}

	// Clicks the smallest groups (steps) or lets the time run out.
	static void Lose(GameHarness game) {
		for (int i = 0; i < 200 && !game.Shows("BonusFailureView"); i++) {
			if (battle.fsmMachine.GetCurrentStateType() == 2 && battle.levelInfo.mode == 2) Click(game, SmallestGroup());
			game.Run("wait 1");
		}
		Assert.True(game.Shows("BonusFailureView"));
	}

	static int SmallestGroup() {
		Dictionary<int, ElfView> board = battle.view.activeElfs;
		List<int> best = null;
		HashSet<int> seen = new HashSet<int>();
		foreach (int start in board.Keys) {
			if (seen.Contains(start) || !board[start].combinable) continue;
			List<int> group = new List<int> { start };
			seen.Add(start);
			for (int i = 0; i < group.Count; i++) {
				foreach (int next in new[] { group[i] + 1, group[i] - 1, group[i] + 10000, group[i] - 10000 }) {
					if (board.ContainsKey(next) && !seen.Contains(next) && board[next].elfType == board[start].elfType) { seen.Add(next); group.Add(next); }
				}
			}
			if (group.Count > 1 && (best == null || group.Count < best.Count)) best = group;
		}
		return best[0];
	}

	static int Key(int x, int y) { return x * 10000 + y; }

	// ---- one test per job ----

	[Fact]
	public void LotteryDrawsModeAndHpRedrawsForDiamondsOpensStoreWhenShortAndStarts() {
		using (GameHarness game = new GameHarness().StartMain()) {
			data.diamond = 0;
			game.Run("wait 4", "click DailyRewardsView/_btnClose", "click LoginView/_btnStart", "wait 2", "drag StartView/_earthTF 100 0", "wait 2", "click FirstBonusConfirmationView/_btnYes");
			WaitDraw(game);
			Assert.Equal(50, data.diamond);   // the first-time gift; the first draw is free
			Assert.True(game.Shows(Select + "/_flagMode1") ^ game.Shows(Select + "/_flagMode2"));
			int hp = int.Parse(game.Text(Select + "/_txtMonsterHp"));
			Assert.InRange(hp, 9000, 20000);
			Assert.Equal("50", game.Text(Select + "/_retryCost"));

			game.Run("click " + Select + "/_btnRandom");
			WaitDraw(game);
			Assert.Equal(0, data.diamond);
			Assert.Equal("100", game.Text(Select + "/_retryCost"));

			game.Run("click " + Select + "/_btnRandom", "wait 0.5");
			Assert.True(game.Shows("StoreView"));
			Assert.False(game.Shows(Select));
			game.Run("click StoreView/_btnClose", "wait 0.5");
			Assert.True(game.Shows(Select + "/_btnStart"));

			bool steps = game.Shows(Select + "/_flagMode1");
			hp = int.Parse(game.Text(Select + "/_txtMonsterHp"));
			StartBattle(game);
			Assert.False(game.Shows(Select));
			Assert.Equal(100, battle.view.activeElfs.Count);
			Assert.Equal(steps ? 2 : 3, battle.levelInfo.mode);
			Assert.Equal(hp, battle.levelInfo.score1);
			Assert.Equal(steps ? "30" : "60", game.Text("durationLimitView/_txt"));
		}
	}

	[Fact]
	public void BoardClearsGroupsLeavesAnItemPieceAndUsesItOnClick() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			Arrange(4, Enumerable.Range(0, 5).ToDictionary(y => Key(0, y), y => 1));
			Click(game, Key(0, 2));
			WaitState(game, 2);
			Assert.Equal(125, battle.score);
			Assert.Equal(1, battle.stepNum);
			ElfView bomb = battle.view.activeElfs.Values.Single(e => e.isItem);
			Assert.Equal(10, bomb.elfType);

			Click(game, bomb.elfKey);
			WaitState(game, 2);
			Assert.DoesNotContain(battle.view.activeElfs.Values, e => e.isItem);
			Assert.True(battle.score > 125);
			Assert.Equal(1, battle.stepNum);   // an item piece takes no step
			Assert.Equal(100, battle.view.activeElfs.Count);

			// The bottle finds no piece to aim at on a board of item pieces: a colour does nothing, cancel goes back.
			Arrange(5, battle.view.activeElfs.Keys.ToDictionary(k => k, k => 10));
			data.AddItem(3, 1);
			game.Run("click BonusBattleStageView/btnItemBottle", "wait 0.5");
			Assert.True(game.Shows("ItemUsingTipView"));
			game.Run("click ItemUsingTipView/_btnRedElf", "click ItemUsingTipView/_btnCancel", "wait 0.5");
			Assert.Null(Engine.Find("ItemUsingTipView"));
			Assert.Equal(2, battle.fsmMachine.GetCurrentStateType());
		}
	}

	[Fact]
	public void WinShowsThePrizeThenTheResultsContinueIsFreeMainTakesThePrizesHome() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			int diamond = data.diamond, dayCount = data.continueBonusBattleCount;
			StartBattle(game);
			Win(game);
			Assert.False(game.Shows("BonusGainView/_fg2"));
			Assert.DoesNotContain(Enumerable.Range(0, 8), i => game.Shows("BonusGainView/_icons." + i));
			game.Run("click BonusGainView/_btnGain");
			Assert.True(game.Shows("BonusGainView/_fg2"));
			Assert.Single(Enumerable.Range(0, 8), i => game.Shows("BonusGainView/_icons." + i));
			game.Run("click BonusGainView/_btnClose", "wait 0.5");
			Assert.Equal("1", game.Text("BonusBattleResultView/_continuoutBattleCount"));
			int[] won = Enumerable.Range(1, 8).Select(data.GetBonusItemNum).ToArray();
			Assert.Single(won, n => n > 0);

			game.Run("click BonusBattleResultView/_btnContinue");
			WaitDraw(game);
			Assert.Equal(diamond, data.diamond);
			Assert.Equal(dayCount, data.continueBonusBattleCount);
			StartBattle(game);
			Win(game);
			game.Run("click BonusGainView/_btnGain", "click BonusGainView/_btnClose", "wait 0.5");
			Assert.Equal("2", game.Text("BonusBattleResultView/_continuoutBattleCount"));
			won = Enumerable.Range(1, 8).Select(data.GetBonusItemNum).ToArray();

			game.Run("click BonusBattleResultView/_btnMain", "wait 1");
			Assert.True(game.Shows("StartView"));
			Assert.False(game.Shows("BonusBattleStageView"));
			Assert.InRange(game.Find("StartView/_earthTF").transform.localEulerAngles.z, 179f, 181f);
			Assert.Equal(diamond + won[3], data.diamond);
			foreach (int item in new[] { 1, 2, 3, 5, 6, 7, 8 }) Assert.Equal(won[item - 1], data.GetItemNum(item));
			Assert.All(Enumerable.Range(1, 8), item => Assert.Equal(0, data.GetBonusItemNum(item)));
		}
	}

	[Fact]
	public void LossShowsFailureRetryIsFreeMainGoesHomeWithoutThePrizes() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			int diamond = data.diamond;
			StartBattle(game);
			Lose(game);
			Assert.True(game.Shows("BonusFailureView/_txtFree"));
			// The monster's gloat loops on, and what follows it runs once.
			int gloats = 0;
			battle.view.monsterAvatar.ActHappy(() => gloats++);
			game.Run("wait 3.5");
			Assert.Equal(1, gloats);
			game.Run("click BonusFailureView/_btnRetry");
			Assert.False(game.Shows("BonusFailureView"));
			WaitDraw(game);
			Assert.Equal(diamond, data.diamond);
			Assert.Equal(2, data.continueBonusBattleCount);

			StartBattle(game);
			Win(game);
			game.Run("click BonusGainView/_btnGain", "click BonusGainView/_btnClose", "wait 0.5", "click BonusBattleResultView/_btnContinue");
			WaitDraw(game);
			StartBattle(game);
			Lose(game);
			game.Run("click BonusFailureView/_btnMain", "wait 1");
			Assert.True(game.Shows("StartView"));
			Assert.False(game.Shows("BonusFailureView"));
			Assert.False(game.Shows("BonusBattleStageView"));
			Assert.InRange(game.Find("StartView/_earthTF").transform.localEulerAngles.z, 179f, 181f);
			Assert.All(Enumerable.Range(1, 8), item => Assert.Equal(0, data.GetBonusItemNum(item)));
			Assert.Equal(diamond, data.diamond);
		}
	}

	[Fact]
	public void PauseShowsTheBonusItemsAndMainAsksBeforeLeaving() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			game.Run("click btnPause");
			Assert.True(game.Shows("PauseView/_bonusItemPanel"));
			Assert.False(game.Shows("PauseView/_normalItemPanel"));
			Assert.False(game.Shows("PauseView/bestScore"));
			Assert.False(game.Shows("PauseView/btnRetry"));
			Assert.Equal(0f, Time.timeScale);

			game.Run("click PauseView/btnMain");
			Assert.True(game.Shows("BonusQuitConfirmationView"));
			game.Run("click BonusQuitConfirmationView/_btnNo", "wait 0.5");
			Assert.False(game.Shows("BonusQuitConfirmationView"));
			Assert.False(game.Shows("PauseView"));
			Assert.Equal(1f, Time.timeScale);
			Assert.True(game.Shows("BonusBattleStageView"));

			game.Run("key Escape", "wait 0.1", "click PauseView/btnMain", "click BonusQuitConfirmationView/_btnYes", "wait 1");
			Assert.False(game.Shows("BonusBattleStageView"));
			Assert.False(game.Shows("PauseView"));
			Assert.True(game.Shows("StartView"));
			Assert.InRange(game.Find("StartView/_earthTF").transform.localEulerAngles.z, 179f, 181f);
		}
	}

	// ---- rules ----

	// Hit points by tier (9000-12000, 13000-16000, 17000-20000 in hundreds) with the tier odds
	// 70/20/10 up to 5 battles in a row, 30/50/20 for 6 to 9, 10/40/50 from 10; a redraw costs 50
	// more each time up to 300, and each battle's lottery starts free again.
	[Fact]
	public void LotteryTiersAndRedrawCost() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			BonusBattleSelectView lottery = game.Find(Select).GetComponent<BonusBattleSelectView>();
			var odds = new Dictionary<int, int[]> { { 5, new[] { 70, 20, 10 } }, { 6, new[] { 30, 50, 20 } }, { 9, new[] { 30, 50, 20 } }, { 10, new[] { 10, 40, 50 } } };
			HashSet<int> seen = new HashSet<int>();
			foreach (var pair in odds) {
				data.continueBattleCount = pair.Key;
				int[] tiers = new int[3];
				for (int i = 0; i < 3000; i++) {
					int hp = lottery.RandomMonsterHp();
					Assert.Equal(0, hp % 100);
					int tier = hp >= 9000 && hp <= 12000 ? 0 : hp >= 13000 && hp <= 16000 ? 1 : hp >= 17000 && hp <= 20000 ? 2 : -1;
					Assert.NotEqual(-1, tier);
					tiers[tier]++;
					seen.Add(hp);
				}
				for (int t = 0; t < 3; t++) Assert.InRange(tiers[t] / 30, pair.Value[t] - 6, pair.Value[t] + 6);
			}
			Assert.Subset(seen, new HashSet<int> { 9000, 12000, 13000, 16000, 17000, 20000 });

			data.diamond = 5000;
			foreach (int cost in new[] { 50, 100, 150, 200, 250, 300, 300 }) {
				int before = data.diamond;
				game.Run("click " + Select + "/_btnRandom");
				WaitDraw(game);
				Assert.Equal(before - cost, data.diamond);
			}
			Assert.Equal("300", game.Text(Select + "/_retryCost"));
			StartBattle(game);
			Win(game);
			game.Run("click BonusGainView/_btnGain", "click BonusGainView/_btnClose", "wait 0.5", "click BonusBattleResultView/_btnContinue");
			int diamond = data.diamond;
			WaitDraw(game);
			Assert.Equal(diamond, data.diamond);
			Assert.Equal("50", game.Text(Select + "/_retryCost"));
		}
	}

	// A cleared group of 5-7 leaves a bomb (10), 8-9 a cross (11), 10-11 a vortex (12), 12 or more
	// a one-star (7); 4 leaves none.
	[Fact]
	public void ItemPieceThresholds() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			var expected = new Dictionary<int, int> { { 4, 0 }, { 5, 10 }, { 7, 10 }, { 8, 11 }, { 9, 11 }, { 10, 12 }, { 11, 12 }, { 12, 7 } };
			foreach (var pair in expected) {
				// A group of that size: column 0 upwards, then column 1.
				Arrange(4, Enumerable.Range(0, pair.Key).ToDictionary(i => Key(i / 10, i % 10), i => 1));
				Click(game, 0);
				WaitState(game, 2);
				int[] items = battle.view.activeElfs.Values.Where(e => e.isItem).Select(e => e.elfType).ToArray();
				Assert.Equal(pair.Value == 0 ? new int[0] : new[] { pair.Value }, items);
			}
		}
	}

	// The cells each item piece clears (other item pieces are spared), its points (5 per cell
	// squared), and that it takes no step.
	[Fact]
	public void ItemPieceCells() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			Func<int, int, int, IEnumerable<int>> square = (x, y, r) =>
				from dx in Enumerable.Range(-r, 2 * r + 1) from dy in Enumerable.Range(-r, 2 * r + 1)
				where x + dx >= 0 && x + dx < 10 && y + dy >= 0 && y + dy < 10 select Key(x + dx, y + dy);
			var cases = new List<Tuple<int, int, Dictionary<int, int>, IEnumerable<int>>> {
				Tuple.Create(10, Key(4, 4), new Dictionary<int, int> { { Key(4, 4), 10 }, { Key(5, 5), 11 } }, square(4, 4, 1).Where(k => k != Key(5, 5))),
				Tuple.Create(10, Key(0, 0), new Dictionary<int, int> { { Key(0, 0), 10 } }, square(0, 0, 1)),
				Tuple.Create(12, Key(5, 5), new Dictionary<int, int> { { Key(5, 5), 12 } }, square(5, 5, 2)),
				Tuple.Create(11, Key(3, 6), new Dictionary<int, int> { { Key(3, 6), 11 } },
					Enumerable.Range(0, 10).Select(i => Key(3, i)).Union(Enumerable.Range(0, 10).Select(i => Key(i, 6)))),
				Tuple.Create(7, Key(7, 2), new Dictionary<int, int> { { Key(7, 2), 7 } }, (IEnumerable<int>)null),
			};
			foreach (var c in cases) {
				Arrange(5, c.Item3);
				Assert.Equal(c.Item1, battle.view.activeElfs[c.Item2].elfType);
				int score = battle.score, steps = battle.stepNum;
				Click(game, c.Item2);
				Assert.Equal(7, battle.fsmMachine.GetCurrentStateType());
				List<int> cleared = battle.comboElfViews.Select(e => e.elfKey).ToList();
				IEnumerable<int> expected = c.Item4;
				if (expected == null) {
					// One colour, drawn at random: every piece of it, and the one-star itself.
					int colour = battle.view.activeElfs.Values.First(e => e.elfKey != c.Item2 && cleared.Contains(e.elfKey)).elfType;
					expected = battle.view.activeElfs.Values.Where(e => e.elfType == colour).Select(e => e.elfKey).Concat(new[] { c.Item2 });
				}
				Assert.Equal(expected.OrderBy(k => k), cleared.OrderBy(k => k));
				Assert.Equal(score + 5 * cleared.Count * cleared.Count, battle.score);
				WaitState(game, 2);
				Assert.Equal(steps, battle.stepNum);
			}
		}
	}

	// A lone piece clicked (nothing happens) leaves no key behind for the next item piece: that
	// clears its cells and no new item piece is made.
	[Fact]
	public void ALonePieceBeforeAnItemPieceMakesNoItemPiece() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			Arrange(5, new Dictionary<int, int> { { Key(4, 4), 10 }, { Key(9, 9), 1 } });   // one pair: no reshuffle
			Click(game, Key(0, 0));
			WaitState(game, 2);
			Click(game, Key(4, 4));
			Assert.Equal(9, battle.comboElfViews.Count);
			WaitState(game, 2);
			Assert.DoesNotContain(battle.view.activeElfs.Values, e => e.isItem);
			Assert.Equal(100, battle.view.activeElfs.Count);
		}
	}

	// Intercepts the prize draw (Utils.RandomRange(0, 10000)) with given values; other draws stay random.
	sealed class PrizeDraw : System.Random {
		public readonly Queue<int> draws = new Queue<int>();
		public override int Next(int minValue, int maxValue) {
			return minValue == 0 && maxValue == 10000 && draws.Count > 0 ? draws.Dequeue() : base.Next(minValue, maxValue);
		}
	}

	// The prize table at each range's ends: item 4 (money) 10 below 3000, 30 below 5000, 50 below
	// 6500; then one of item 3 below 7500, 2 below 8300, 1 below 8950, 5 below 9450, 6 below 9800,
	// 7 below 9950, else 8. Each is shown in its own icon and kept with the prizes.
	[Fact]
	public void PrizeTableRanges() {
		FieldInfo field = typeof(Utils).GetField("_random", BindingFlags.NonPublic | BindingFlags.Static);
		object random = field.GetValue(null);
		PrizeDraw draw = new PrizeDraw();
		field.SetValue(null, draw);
		try {
			using (GameHarness game = new GameHarness().StartMain()) {
				EnterBonus(game);
				int[] icon = { -1, 0, 3, 2, 1, 4, 5, 6, 7 };   // icon slot by item
				var table = new[] { new[] { 2999, 4, 10 }, new[] { 3000, 4, 30 }, new[] { 4999, 4, 30 }, new[] { 5000, 4, 50 },
					new[] { 6499, 4, 50 }, new[] { 6500, 3, 1 }, new[] { 7499, 3, 1 }, new[] { 7500, 2, 1 }, new[] { 8299, 2, 1 },
					new[] { 8300, 1, 1 }, new[] { 8949, 1, 1 }, new[] { 8950, 5, 1 }, new[] { 9449, 5, 1 }, new[] { 9450, 6, 1 },
					new[] { 9799, 6, 1 }, new[] { 9800, 7, 1 }, new[] { 9949, 7, 1 }, new[] { 9950, 8, 1 } };
				foreach (int[] row in table) {
					StartBattle(game);
					int before = data.GetBonusItemNum(row[1]);
					draw.draws.Enqueue(row[0]);
					Win(game);
					game.Run("click BonusGainView/_btnGain");
					Assert.Equal(new[] { icon[row[1]] }, Enumerable.Range(0, 8).Where(i => game.Shows("BonusGainView/_icons." + i)));
					Assert.Equal(row[2].ToString(), game.Text("BonusGainView/_num"));
					int money = game.Shows("BonusGainView/_money") ? int.Parse(game.Text("BonusGainView/_money")) : 0;
					Assert.Equal(before + row[2] + (row[1] == 4 ? money : 0), data.GetBonusItemNum(row[1]));
					game.Run("click BonusGainView/_btnClose", "wait 0.5", "click BonusBattleResultView/_btnContinue");
					WaitDraw(game);
				}
			}
		} finally {
			field.SetValue(null, random);
		}
	}

	// From the fifth win in a row each win also adds 100 per five wins to the money prize (item 4);
	// taking the prizes home adds items 1-3 and 5-8 to the stock and the money to the diamonds,
	// and clears the prizes and the count of wins.
	[Fact]
	public void WinMoneyAndWhatTakingThePrizesHomePays() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			foreach (int[] wins in new[] { new[] { 4, 0 }, new[] { 5, 100 }, new[] { 10, 200 } }) {
				StartBattle(game);
				data.continueBattleCount = wins[0];
				int before = data.GetBonusItemNum(4);
				Win(game);
				game.Run("click BonusGainView/_btnGain");
				Assert.Equal(wins[1] > 0, game.Shows("BonusGainView/_money"));
				if (wins[1] > 0) Assert.Equal(wins[1].ToString(), game.Text("BonusGainView/_money"));
				int prize = game.Shows("BonusGainView/_icons.1") ? int.Parse(game.Text("BonusGainView/_num")) : 0;
				Assert.Equal(before + prize + wins[1], data.GetBonusItemNum(4));
				game.Run("click BonusGainView/_btnClose", "wait 0.5");
				if (wins[0] < 10) { game.Run("click BonusBattleResultView/_btnContinue"); WaitDraw(game); }
			}
			Assert.Equal("10", game.Text("BonusBattleResultView/_continuoutBattleCount"));
			for (int item = 1; item <= 8; item++) { data.SetBonusItem(item, item * 10); data.AddItem(item, 1 - data.GetItemNum(item)); }
			data.diamond = 7;
			game.Run("click BonusBattleResultView/_btnMain", "wait 1");
			Assert.Equal(7 + 40, data.diamond);
			foreach (int item in new[] { 1, 2, 3, 5, 6, 7, 8 }) Assert.Equal(1 + item * 10, data.GetItemNum(item));
			Assert.Equal(1, data.GetItemNum(4));
			Assert.All(Enumerable.Range(1, 8), item => Assert.Equal(0, data.GetBonusItemNum(item)));
			Assert.Equal(0, data.continueBattleCount);
		}
	}

	// Retry is free for the day's first three bonus battles, then costs 50 diamonds; when short the
	// store opens over the failure, which stays; a new day starts the count again.
	[Fact]
	public void RetryCostAcrossTheDaysCount() {
		using (GameHarness game = new GameHarness().StartMain()) {
			EnterBonus(game);
			StartBattle(game);
			Lose(game);
			data.continueBonusBattleCount = 2;
			data.diamond = 0;
			game.Run("click BonusFailureView/_btnRetry");
			WaitDraw(game);
			Assert.Equal(0, data.diamond);
			Assert.Equal(3, data.continueBonusBattleCount);

			StartBattle(game);
			Lose(game);
			Assert.True(game.Shows("BonusFailureView/_txtMoney"));
			Assert.False(game.Shows("BonusFailureView/_txtFree"));
			data.diamond = 40;
			game.Run("click BonusFailureView/_btnRetry", "wait 0.5");
			Assert.True(game.Shows("StoreView"));
			Assert.True(game.Shows("BonusFailureView"));
			game.Run("click StoreView/_btnClose", "wait 0.5");
			Assert.False(game.Shows("StoreView"));
			Assert.Equal(40, data.diamond);
			Assert.Equal(3, data.continueBonusBattleCount);
			data.diamond = 100;
			game.Run("click BonusFailureView/_btnRetry");
			WaitDraw(game);
			Assert.Equal(50, data.diamond);
			Assert.Equal(4, data.continueBonusBattleCount);

			StartBattle(game);
			Lose(game);
			Utils.currentTimestamp += Utils.TOTAL_SECONDS_IN_DAY;
			data.diamond = 0;
			game.Run("click BonusFailureView/_btnRetry");
			WaitDraw(game);
			Assert.Equal(0, data.diamond);
			Assert.Equal(1, data.continueBonusBattleCount);
			Assert.True(Utils.IsSameDay(data.lastBonusBattleTime, Utils.currentTimestamp));
		}
	}
}

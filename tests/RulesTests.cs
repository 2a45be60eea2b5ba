/*
 * Unit checks of the game's plain rules, run through its own classes: how the state machine
 * switches, day arithmetic on Unix seconds, the support record's comma format, the saved-board
 * string, and the score and pass-price formulas. The assembly attribute makes every test in the
 * assembly run one at a time, so tests that share singletons, PlayerPrefs and
 * Utils.currentTimestamp never overlap.
 */
using System.Collections.Generic;
using BattleFSM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The rules the jobs rest on, through the game's own classes.
public class RulesTests {
	/// <summary>
	/// Counts each Enter, Exit and Update call. CheckTransitions always asks for the fixed type
	/// next, so the test can see exactly which callbacks one tick made.
	/// </summary>
	class CountingState : FSMState {
		public int type, next, entered, exited, updated;
		public CountingState(int type, int next) { this.type = type; this.next = next; }
		public override int GetStateType() { return type; }
		public override int CheckTransitions() { return next; }
		public override void Enter() { entered++; }
		public override void Exit() { exited++; }
		public override void Update() { updated++; }
	}

	class TwoStateMachine : FSMMachine {
		public override int GetStateType() { return 0; }
	}

	[Fact]
	public void MachineEntersDefaultThenSwitchesInOneTickAndKeepsStateOnUnknownType() {
		TwoStateMachine machine = new TwoStateMachine();
		CountingState a = new CountingState(1, 2), b = new CountingState(2, 99);
		machine.AddState(a);
		machine.AddState(b);
		machine.SetDefaultState(a);
		// Before Start, a tick does nothing; it does not even enter the default state.
		machine.UpdateMachine();
		Assert.Equal(0, a.entered);

		machine.Start();
		// One tick after Start: a is entered and its check returns 2, so a is exited, then b is
		// entered and updated in that same tick. a itself is never updated.
		machine.UpdateMachine();
		Assert.Equal(new[] { 1, 1, 0 }, new[] { a.entered, a.exited, a.updated });
		Assert.Equal(new[] { 1, 1 }, new[] { b.entered, b.updated });

		// b asks for type 99, which no added state has, so the machine keeps b and only updates it
		// again.
		machine.UpdateMachine();
		Assert.Equal(new[] { 1, 0, 2 }, new[] { b.entered, b.exited, b.updated });
	}

	[Fact]
	public void DaysSplitAtMidnightAndSpansCountWholeDays() {
		// 90000 is one day plus 3600 s, so 3600 s have passed and 86400 - 3600 = 82800 remain.
		Assert.Equal(3600, Utils.GetPastSecondsInDay(90000));
		Assert.Equal(82800, Utils.GetLeftSecondsInDay(90000));
		Assert.False(Utils.IsSameDay(86399, 86400));
		Assert.True(Utils.IsSameDay(86400, 172799));
		// 200000 s lies in day 2 and 100 s in day 0, which gives 2 either way round. 86400 and
		// 90000 both lie in day 1, which gives 0.
		Assert.Equal(2, Utils.GetDaySpan(100, 200000));
		Assert.Equal(2, Utils.GetDaySpan(200000, 100));
		Assert.Equal(0, Utils.GetDaySpan(86400, 90000));
	}

	[Fact]
	public void SupportUsersEncodeAndDecode() {
		SupportVO vo = new SupportVO { lastTimestamp = 5, supportUsers = new List<int> { 7, 9 } };
		Assert.Equal("5,7,9", SupportVO.Encode(vo));
		// The record holds the timestamp first, then the user ids. The unreadable x decodes as 0
		// instead of failing.
		SupportVO back = SupportVO.Decode("5,7,x");
		Assert.Equal(5, back.lastTimestamp);
		Assert.Equal(new List<int> { 7, 0 }, back.supportUsers);
	}

	[Fact]
	public void SavedBoardStringDecodesPairs() {
		// Each comma-separated item is a key:value pair, so 70002 becomes a key with the value 2.
		Dictionary<int, int> board = BattleFSMManager.String2ElfDictionary("3:1,70002:2");
		Assert.Equal(2, board.Count);
		Assert.Equal(2, board[70002]);
		Assert.Empty(BattleFSMManager.String2ElfDictionary(""));
	}

	[Fact]
	public void ScoreGrowsWithTheSquareAndPassPriceRoundsUpPerFifty() {
		// Both points fit five times the square: 5·9 = 45 and 5·100 = 500. The price is 30 for
		// each started block of 50, so 50 costs 30 and 51 costs 60.
		Assert.Equal(45, BattleFSMManager.GetScoreByElfNum(3));
		Assert.Equal(500, BattleFSMManager.GetScoreByElfNum(10));
		Assert.Equal(0, BattleFSMManager.CostMoneyByScoreOffset(0));
		Assert.Equal(30, BattleFSMManager.CostMoneyByScoreOffset(50));
		Assert.Equal(60, BattleFSMManager.CostMoneyByScoreOffset(51));
	}
}

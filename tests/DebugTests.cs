/*
 * Starts the game through the harness and checks two debug aids: DebugView's red lines and when
 * they hide, and the overlay that F1 toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The debug aids: DebugView's red lines and DebugHelper's overlay on F1.
public class DebugTests {
	[Fact]
	public void DebugViewShowsEachLineInRedAndHidesFiveSecondsAfterTheLast() {
		using (GameHarness game = new GameHarness().StartMain()) {
			DebugView.Show("first");
			game.Run("wait 3");
			DebugView.Show("second");
			// Seven seconds after "first", the text still shows, because hiding counts from the
			// last line.
			game.Run("wait 4");
			Text txt = game.Find("DebugView/_txt").GetComponent<Text>();
			Assert.Equal("first\r\nsecond", txt.text);
			Assert.Equal(Color.red.r, txt.color.r);
			// Now 6.5 seconds after "second", past the five-second limit.
			game.Run("wait 2.5");
			Assert.False(game.Shows("DebugView"));
		}
	}

	[Fact]
	public void F1TogglesTheOverlayThatShowLists() {
		using (GameHarness game = new GameHarness().StartMain()) {
			game.Run("key F1", "wait 0.1");
			Assert.Contains("[gui] GameObjects", game.Run("show"));
			game.Run("key F1", "wait 0.1");
			// A second F1 turns the overlay off again.
			Assert.DoesNotContain("[gui]", game.Run("show"));
		}
	}
}

/*
 * Drives the game from the Logo scene through its timed intro to the login screen. Checks that a
 * tap cuts the intro short, and that the click particle shown outside battle is gone within 1.1 s.
 */
using UnityEngine;
using Xunit;

// The way in: logo, intro, the Main scene and the login screen.
public class LaunchTests {
	[Fact]
	public void LogoThenIntroThenLoginScreenWithItsMusic() {
		using (GameHarness game = new GameHarness()) {
			Engine.LoadScene("Logo");
			game.Run("wait 2");
			Assert.True(game.Shows("LogoView/_logo"));
			// Run returns what was printed during its steps, so the start of the music is looked
			// for in that text.
			string printed = game.Run("wait 8");
			Assert.Null(Engine.Find("LogoView"));
			Assert.True(game.Shows("LoginView"));
			Assert.Contains("[sound] _loginBgMusic", printed);
		}
	}

	[Fact]
	public void TapSkipsTheIntro() {
		using (GameHarness game = new GameHarness()) {
			Engine.LoadScene("Logo");
			game.Run("wait 3.6", "tap", "wait 0.2");
			Assert.True(game.Shows("LoginView"));
		}
	}

	[Fact]
	public void TapOutsideBattlePlaysTheClickEffectForItsDuration() {
		using (GameHarness game = new GameHarness().StartMain()) {
			game.Run("tap");
			Assert.True(game.Shows("_burstParticlePrefab"));
			game.Run("wait 1.1");
			Assert.False(game.Shows("_burstParticlePrefab"));
		}
	}
}

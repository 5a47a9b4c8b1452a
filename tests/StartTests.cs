using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartOpensOnTheMainMenuWithMusicShakesAndTwoFlashes()
	{
		Player p = Play.Start();
		Transform backdrop = p.scene.backdropCamera.transform;
		Vector3 last = backdrop.position;
		bool[] shaking = new bool[12 * 30 + 1];
		int flashes = 0;
		bool white = false;
		for (int frame = 1; frame <= 12 * 30; frame++)
		{
			p.Frames(1);
			shaking[frame] = backdrop.position != last;
			last = backdrop.position;
			if (p.scene.fadeImage.color.a == 1 && !white && frame <= 4 * 30)
				flashes++;
			white = p.scene.fadeImage.color.a == 1;
		}
		Assert.Equal(2, flashes);
		Assert.Equal(new[] { true, false, true, false, true }, new[] { shaking[2], shaking[100], shaking[155], shaking[250], shaking[305] });
		Assert.Contains("View: Home", p.Show());
		Assert.Contains("Sounds: Powerful", p.Show());
	}

	[Fact]
	public void MenusOpenAndComeBackAndEscapeOnHomeQuits()
	{
		Player p = Play.Start();
		p.Run("press SETTINGS", "wait 1");
		Assert.Contains("View: Settings", p.Show());
		p.Run("press BACK", "wait 1", "press CREDITS", "wait 1");
		Assert.Contains("View: Credits", p.Show());
		p.Run("escape", "wait 1");
		Assert.Contains("View: Home", p.Show());
		p.Run("escape");
		Assert.Contains("Dialog: Abandon Heneral? [OK] [Cancel]", p.Show());
		p.Run("press Cancel", "wait 0.2", "escape", "press OK");
		Assert.False(p.Running);
	}

	[Fact]
	public void SettingsTurnSoundsOffAndOnKeepTheInputModeAndOpenTheLink()
	{
		string prefs = Play.TempFile();
		Player p = Play.Start(prefs);
		p.Run("press SETTINGS", "wait 1", "press MUSIC");
		Assert.DoesNotContain("Powerful", p.Show());
		p.Run("press MUSIC");
		Assert.Contains("Powerful", p.Show());
		p.Run("press EFFECTS", "press BACK", "wait 1");
		Assert.DoesNotContain("Guncock", p.Show());
		p.Run("press SETTINGS", "wait 1", "press EFFECTS", "press SWIPE", "press BACK");
		Assert.Contains("Guncock", p.Show());
		p.Run("wait 1", "press CREDITS", "wait 1", "press LINK");
		Assert.Contains("Opening URL: " + Scene.CreditsLink, Play.Said());

		p = Play.Start(prefs);
		p.Run("wait 0.1");
		SoundManager sm = p.scene.managers.GetComponent<SoundManager>();
		Assert.Equal(Color.white, sm.btnSwipe.color);
		Assert.NotEqual(Color.white, sm.btnTap.color);
		p.Run("press PLAY COMPUTER", "wait 3");
		Assert.True(Board.Instance.isSwipe);
		Assert.DoesNotContain("[SWIPE]", p.Show());
	}
}

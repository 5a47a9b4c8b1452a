using Server;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	static Player LogIn(GameServer server, SwitchUser who = SwitchUser.Tope, string prefs = null, string facebook = null)
	{
		Player p = Play.Start(prefs, who, server.Port, facebook);
		p.Run("press PLAY ONLINE");
		return p;
	}

	[Fact]
	public void TestUsersLogInSeeEachOtherFreeAndLeave()
	{
		using GameServer server = Play.Server();
		Player p = LogIn(server);
		Assert.Contains("Dialog: Connecting...", Play.Said());
		Assert.True(p.Shows("Lobby: PlayerOne joined."));
		using (OtherPlayer other = new OtherPlayer(server.Port, "Sally"))
		{
			other.LogIn();
			Assert.True(p.Shows("Free: PlayerTwo"));
			Assert.Contains("Lobby: PlayerTwo joined.", p.Show());
			string screen = other.Screen(4);
			Assert.Contains("Lobby: PlayerTwo joined.", screen);
			Assert.Contains("Free: PlayerOne", screen);
		}
		Assert.True(p.Shows("Lobby: PlayerTwo left."));
		Assert.DoesNotContain("Free: PlayerTwo", p.Show());
	}

	[Fact]
	public void FacebookLoginWelcomesByNameOrIsCancelled()
	{
		using GameServer server = Play.Server();
		Player p = LogIn(server, SwitchUser.FB);
		p.Run("wait 3");
		Assert.Equal("View: Home\nSounds: Powerful\n", p.Show());
		Assert.False(PlayerPrefs.HasKey("UserName"));

		string prefs = Play.TempFile();
		p = LogIn(server, SwitchUser.FB, prefs, "42:Ana");
		Assert.True(p.Shows("Dialog: Welcome Ana! / Challenge someone by tapping that person's name. [GG Sir!]"));
		Assert.True(p.Shows("Lobby: Ana joined."));

		p = LogIn(server, SwitchUser.FB, prefs);
		Assert.True(p.Shows("Lobby: Ana joined."));
		Assert.DoesNotContain("Welcome", p.Show());
	}

	[Fact]
	public void LobbyChatReachesEveryoneAndEmptySendsNothing()
	{
		using GameServer server = Play.Server();
		Player p = LogIn(server);
		using OtherPlayer other = new OtherPlayer(server.Port, "Sally");
		other.LogIn();
		Assert.True(p.Shows("Free: PlayerTwo"));
		p.Run("type hello", "type ");
		Assert.True(p.Shows("Lobby: PlayerOne : hello"));
		Assert.Contains("Lobby: PlayerOne : hello", other.Screen());
		Assert.Single(server.LogLines(), l => l.StartsWith("recv") && l.Contains("chat|"));
	}

	[Fact]
	public void ChallengesAreDeclinedCancelledTimedOutOrAccepted()
	{
		using GameServer server = Play.Server();
		Player p = LogIn(server);
		using OtherPlayer other = new OtherPlayer(server.Port, "Sally");
		using OtherPlayer third = new OtherPlayer(server.Port, "Juvy");
		other.LogIn();
		third.LogIn();
		Assert.True(p.Shows("Free: PlayerThree"));
		Assert.True(p.Shows("Free: PlayerTwo"));
		foreach (string end in new[] { "Decline", "Cancel", "timeout", "Accept" })
		{
			p.Run("press PlayerTwo", "press YES");
			Assert.Contains("Dialog: Wait for opponent... [Cancel]", p.Show());
			Assert.True(other.Saw("Dialog: PlayerOne challenged you! [Accept] [Decline]"));
			if (end == "Cancel")
				p.Run("press Cancel");
			else if (end == "timeout")
				Assert.False(p.Until(() => !p.Show().Contains("Dialog"), 119));
			else
				other.Do("press " + end);
			if (end == "Accept")
				break;
			Assert.True(p.Until(() => !p.Show().Contains("Dialog")));
			Assert.DoesNotContain("Dialog", other.Screen());
			if (end != "Cancel")
				continue;
			// The cancelled challenge's 120 s timeout must not close the challenge that came after it.
			other.Do("press PlayerOne", "press YES");
			Assert.True(p.Shows("Dialog: PlayerTwo challenged you!"));
			p.Run("wait 121");
			Assert.Contains("Dialog: PlayerTwo challenged you!", p.Show());
			p.Run("press Decline");
		}
		Assert.True(p.Until(() => Board.Instance != null));
		Assert.Contains("View: board", other.Screen(3));
		string thirdScreen = third.Screen();
		Assert.DoesNotContain("Free: PlayerOne", thirdScreen);
		Assert.DoesNotContain("Free: PlayerTwo", thirdScreen);

		other.Do("press TAP");
		p.Run("wait 3", "press TAP", "escape", "press YES");
		Assert.True(other.Saw("Dialog: PlayerOne disconnected. Go back to lobby? [YES] [NO]"));
		Assert.True(p.Shows("View: GameRooms"));
	}

	[Fact]
	public void WithNoServerPlayOnlineSaysSo()
	{
		Player p = Play.Start(port: Play.FreePort(), who: SwitchUser.Tope);
		p.Run("press PLAY ONLINE");
		Assert.True(p.Shows("Dialog: Server cannot be reached. [OK]"));
	}
}

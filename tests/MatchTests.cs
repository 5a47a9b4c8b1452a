using System.Linq;
using Xunit;

public class MatchTests
{
	const string FoeSetup = "{\"isSwipe\":0,\"arrBoard\":\"14,13,12,11,10,9,8,7,6,5,4,3,2,1,1,1,1,1,1,14,0,0,0,0,0,0,15\"}";

	// PlayerOne here challenges PlayerTwo in a process of its own; both get ready.
	static (Player, OtherPlayer) Match(Server.GameServer server)
	{
		Player p = Play.Start(who: SwitchUser.Tope, port: server.Port);
		p.paced = true;
		OtherPlayer other = new OtherPlayer(server.Port, "Sally", FoeSetup);
		p.Run("press PLAY ONLINE");
		other.LogIn();
		Assert.True(p.Shows("Free: PlayerTwo"));
		p.Run("press PlayerTwo", "press YES");
		Assert.True(other.Saw("challenged you!"));
		other.Do("press Accept");
		Assert.True(p.Until(() => Board.Instance != null));
		p.Run("wait 3", "press TAP", "press READY");
		Assert.Contains("Wait for opponent's setup.", p.Show());
		Assert.True(other.Saw("Dialog: Opponent is ready. [OK]"));
		other.Do("press READY");
		Assert.True(p.Until(() => !Board.Instance.isSetup));
		return (p, other);
	}

	static void Move(Player p, OtherPlayer other, string from, string to, string theirFrom, string theirTo)
	{
		p.Run("click " + from, "click " + to);
		other.Do("wait 1", "click " + theirFrom, "click " + theirTo);
		Assert.True(p.Until(() => Board.Instance.isWhiteTurn));
		p.Run("wait 1");
	}

	[Fact]
	public void OnlineMatchRunsToAResultOnBothBoards()
	{
		using Server.GameServer server = Play.Server();
		(Player p, OtherPlayer other) = Match(server);
		using OtherPlayer foe = other;
		Assert.Equal(new[] { 15, 0, 0, 0, 0, 0, 0, 14, 1 }, Board.Instance.arrBoard[5]);
		Assert.Equal(new[] { 6, 7, 8, 9, 10, 11, 12, 13, 14 }, Board.Instance.arrBoard[7]);
		Assert.Contains("5 | ??  .  .  .  .  .  . ?? ??", p.Show());

		p.Run("press CHAT", "type gg", "press X");
		Move(p, other, "0 2", "0 3", "0 2", "0 3");
		Assert.Contains("Last move: (8,5) -> (8,4)", p.Show());
		string theirs = other.Screen();
		Assert.Contains("4 |  .  .  .  .  .  .  .  . ??", theirs);
		Assert.Contains("Chat: PlayerOne : gg", theirs);
		Move(p, other, "0 3", "0 4", "0 3", "0 2");
		p.Run("click 0 4", "click 0 5");
		Assert.Contains("You win!", p.Show());
		Assert.DoesNotContain("Last move", p.Show());
		Assert.False(Board.Instance.isWhiteTurn);
		Assert.True(other.Saw("You lose!"));
		Assert.Equal(1, Board.Instance.arrBoard[5][0]);
		Assert.Null(Board.Instance.pieces[4, 0]);

		p.Run("press REVEAL");
		Assert.DoesNotContain("??", p.Show());
		other.Do("press LOBBY");
		p.Run("escape", "press YES");
		Assert.True(p.Shows("Free: PlayerTwo"));
		Assert.Contains("Free: PlayerOne", other.Screen(2));
	}

	static int Pings(Server.GameServer server, string ping) { return server.LogLines().Count(l => l.StartsWith("recv " + Client.Instance.id + ": " + ping + "|")); }

	[Fact]
	public void ConnectionIsKeptUpWhenItDropsOrTheServerGoesAndComesBack()
	{
		Server.GameServer server = Play.Server();
		(Player p, OtherPlayer other) = Match(server);
		using OtherPlayer foe = other;
		// Dropped just after a "pr", the new connection's first ping is a "p", which the queued message replaces.
		int prs = Pings(server, "pr");
		Assert.True(p.Until(() => Pings(server, "pr") > prs));
		p.Run("press CHAT", "wait 0.5");
		Client.Instance.socket.Client.Disconnect(false);
		p.Run("type while dropped");
		Assert.Contains("while dropped", Client.Instance.msgQueue);
		bool arrived = false;
		Assert.True(p.Until(() => arrived = arrived || other.Saw("|while dropped", 0)));

		server.Stop();
		Assert.True(p.Shows("Status: Server cannot be reached.", 30));
		Assert.True(Board.Instance.isInputDisabled);
		p.Run("type still there");
		Assert.Contains("still there", Client.Instance.msgQueue);

		using Server.GameServer again = Play.Server(server.Port);
		Assert.True(p.Until(() => !p.Show().Contains("Server cannot be reached.")));
		Assert.True(p.Until(() => string.Join("\n", again.LogLines()).Contains("|still there")));
	}

	[Fact]
	public void TurnTimersRunOutForTheSideWhoseTurnItIsAndNotAfterTheResult()
	{
		using (FakeServer server = new FakeServer())
		{
			Player p = Play.Start(port: server.Port, who: SwitchUser.Tope);
			server.StartGame(p);
			Assert.True(p.Shows("Sorry, time's up!", 130));
		}
		using (FakeServer server = new FakeServer())
		{
			Player p = Play.Start(port: server.Port, who: SwitchUser.Tope);
			server.StartGame(p);
			p.Run("click 0 2", "click 0 3");
			Assert.True(p.Shows("Opponent did not respond or may have been disconnected.", 130));
		}
		// No time-out after a result, whether their move ends the match or one's own does and the server's timer follows.
		foreach (bool byTheirMove in new[] { true, false })
			using (FakeServer server = new FakeServer())
			{
				Player p = Play.Start(port: server.Port, who: SwitchUser.Tope);
				server.StartGame(p, "7,8,9,10,11,12,13,14,0,1,1,1,1,2,3,4,5,6,15,0,0,0,0,0,14,1,1");
				p.Run("click 0 2", "click 0 3");
				server.Send("move|9|Foe|ROOM|2,0,3,0,1,0+");
				Assert.True(p.Until(() => Board.Instance.isWhiteTurn));
				p.Run("wait 1", "click 0 3", "click 0 4");
				if (byTheirMove)
					server.Send("move|9|Foe|ROOM|2,8,3,8,-1,1+");
				else
				{
					server.Send("move|9|Foe|ROOM|3,0,4,0,1,0+");
					Assert.True(p.Until(() => Board.Instance.isWhiteTurn));
					p.Run("wait 1", "click 0 4", "click 0 5");
					server.Send("timer|9|Foe|ROOM|500+");
				}
				Assert.True(p.Shows("You win!"));
				p.Run("wait 1", "away 1", "press REVEAL", "wait 125");
				Assert.DoesNotContain("Dialog", p.Show());
			}
	}

	[Fact]
	public void ClientIgnoresBadLayoutsRepeatedMovesAndAllButTheLastTimer()
	{
		using FakeServer server = new FakeServer();
		Player p = Play.Start(port: server.Port, who: SwitchUser.Tope);
		server.Accept(p);
		server.Send("arrBoard|9|Foe|ROOM|1,2,3+");
		server.Send("arrBoard|9|Foe|ROOM|16,8,9,10,11,12,13,14,15,1,1,1,1,2,3,4,5,6,0,0,0,0,0,0,14,1,1+");
		server.Send("arrBoard|9|Foe|ROOM|7,8,9,10,11,12,13,14,15,1,1,1,1,2,3,4,5,6,1,0,0,0,0,0,14,1,1+");
		p.Run("wait 1");
		Assert.True(Board.Instance.isSetup);
		server.StartGame(p);

		p.Run("click 0 2", "click 0 3");
		server.Send("timer|9|Foe|ROOM|5000+timer|9|Foe|ROOM|40000+");
		Assert.True(p.Shows("Timer: 1:2"));
		Assert.Equal(2, server.Received().Split("conf|123|timer").Length);
		server.Send("move|9|Foe|ROOM|2,0,3,0,1,0+move|9|Foe|ROOM|2,0,3,0,1,0+");
		Assert.True(p.Until(() => Board.Instance.isWhiteTurn));
		p.Run("wait 1");
		Assert.Equal(1, Board.Instance.arrBoard[4][8]);
		Assert.Equal(0, Board.Instance.arrBoard[5][8]);
		Assert.NotNull(Board.Instance.pieces[4, 8]);
		Assert.DoesNotContain("Exception", Play.Said());
	}

	[Fact]
	public void ClientJoinsAMessageSplitOverTwoReadsAndSkipsATimerWithoutABoard()
	{
		using FakeServer server = new FakeServer();
		Player p = Play.Start(port: server.Port, who: SwitchUser.Tope);
		p.Run("press PLAY ONLINE");
		Assert.True(p.Until(() => server.Received().Contains("login|")));
		server.Send("timer|9|Foe|ROOM|500+chat|9|Foe|hi+chat|9|Foe|hel");
		Assert.True(p.Shows("Foe : hi"));
		server.Send("lo+");
		Assert.True(p.Shows("Foe : hello"));
	}
}

using System;
using System.Linq;
using Xunit;

public class ComputerTests
{
	const int Seed = 5;

	static Player StartComputerGame(string prefs = null, string mode = "TAP")
	{
		Player p = Play.Start(prefs);
		p.Run("press PLAY COMPUTER", "wait 3");
		if (mode != null)
			p.Run("press " + mode);
		return p;
	}

	static bool Over(Player p) { return p.Show().Contains("You win!") || p.Show().Contains("You lose!"); }

	static int Count(string screen, string text) { return screen.Split(text).Length - 1; }

	[Fact]
	public void AGameAgainstTheComputerRunsToItsResult()
	{
		Player p = Play.Start();
		UnityEngine.Random.InitState(Seed);
		System.Random human = new System.Random(Seed);
		p.Run("press PLAY COMPUTER", "wait 3");
		Assert.Contains("Dialog:  [SWIPE] [TAP]", p.Show());
		Assert.Equal(0, p.scene.fadeImage.color.a);
		p.Run("press TAP", "click 0 0", "click 1 0", "wait 1", "press READY");
		Assert.Equal(21, Count(p.Show().Substring(0, p.Show().IndexOf("4 |")), "??"));
		Assert.Equal(new[] { 14, 15 }, Board.Instance.arrBoard[0].Take(2));
		Board b = Board.Instance;
		for (int moves = 0; !Over(p) && moves < 300; moves++)
		{
			p.Run("wait 0.6");
			if (p.Show().Contains("Dialog:"))
				p.Run("press OK");
			var legal = (from y in Enumerable.Range(0, 8) from x in Enumerable.Range(0, 9) where b.pieces[y, x] != null && b.pieces[y, x].isWhitePiece
				from d in new[] { (0, 1), (0, -1), (1, 0), (-1, 0) } let tx = x + d.Item1 let ty = y + d.Item2
				where tx >= 0 && tx < 9 && ty >= 0 && ty < 8 && (b.pieces[ty, tx] == null || !b.pieces[ty, tx].isWhitePiece)
				orderby b.pieces[ty, tx] == null ? human.Next(2) : 0 select x + " " + y + " " + tx + " " + ty).ToList();
			string[] m = legal[human.Next(Math.Min(3, legal.Count))].Split(' ');
			p.Run("click " + m[0] + " " + m[1], "click " + m[2] + " " + m[3], "wait 0.9");
			Assert.True(!b.isWhiteTurn || Over(p));
			for (int frame = 0; frame < 600 && !b.isWhiteTurn; frame++)
				p.Frames(1);
			Assert.True(b.isWhiteTurn || Over(p));
		}
		Assert.Matches("Dialog: You (win|lose)! / Do you want to go back to lobby or reveal opponents pieces\\? \\[LOBBY\\] \\[REVEAL\\]", p.Show());
		Assert.Contains("Chat: Luna : ", p.Show());
		p.Run("press REVEAL");
		Assert.DoesNotContain("??", p.Show());
		p.Run("escape", "press YES", "wait 3");
		Assert.Equal("View: Home\nSounds: Powerful\n", p.Show());
	}

	[Fact]
	public void ArrangedSetupIsSavedAndUsedInTheNextGames()
	{
		string prefs = Play.TempFile();
		Player p = Play.Start(prefs);
		p.Run("press ARRANGE SETUP", "wait 3", "press TAP");
		Assert.DoesNotContain("READY", string.Join(" ", Board.Instance.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text)));
		p.Run("click 0 0", "click 8 2", "escape");
		Assert.Contains("Setup saved. Go back to main menu?", p.Show());
		p.Run("press YES", "wait 3");
		Assert.Contains("View: Home", p.Show());
		for (int run = 0; run < 2; run++)
		{
			p.Run("press PLAY COMPUTER", "wait 3");
			Assert.Equal(15, Board.Instance.arrBoard[2][8]);
			Assert.Equal(0, Board.Instance.arrBoard[0][0]);
			p = Play.Start(prefs);
		}
	}

	[Fact]
	public void InputModesMoveAndPutBackAndReselect()
	{
		Player p = StartComputerGame(mode: "SWIPE");
		p.Run("press READY", "drag 1 2 1 4");
		Assert.Equal(1, Board.Instance.arrBoard[2][1]);
		Assert.Contains("invalid user move", Play.Said());
		p.Run("drag 1 3 1 2");
		Assert.DoesNotContain("Exception", Play.Said());
		p.Run("drag 0 2 0 3");
		Assert.Equal(1, Board.Instance.arrBoard[3][0]);

		p = StartComputerGame(mode: null);
		Board.Instance.isSwipe = false;
		p.Run("press READY", "click 1 2", "click 2 2", "click 2 3");
		Assert.Equal(0, Board.Instance.arrBoard[2][2]);
		Assert.Equal(14, Board.Instance.arrBoard[3][2]);
		Assert.Equal(1, Board.Instance.arrBoard[2][1]);
	}

	[Fact]
	public void ChatAndGuidePanelsOpenOneAtATimeAndCountRemarks()
	{
		Player p = StartComputerGame();
		p.Run("press READY", "press CHAT");
		Assert.Contains("Chat open", p.Show());
		Assert.True(Board.Instance.isInputDisabled);
		p.Run("press GUIDE");
		Assert.Contains("Guide open", p.Show());
		Assert.DoesNotContain("Chat open", p.Show());
		p.Run("press X");
		Assert.False(Board.Instance.isInputDisabled);
		Board.Instance.ChatAI("Luna : Ha!");
		Board.Instance.ChatAI("Luna : Ouch!");
		Assert.Contains("Buttons: CHAT*2 GUIDE", p.Show());
		p.Run("press CHAT*2", "type hello");
		Assert.Contains("Chat: Ako : hello", p.Show());
		Assert.Contains("Chat: Luna : Ouch!", p.Show());
	}

	[Fact]
	public void SetupAndTurnTimersRunOutIntoTheirDialogs()
	{
		Player p = StartComputerGame();
		p.Run("wait 170");
		Assert.Contains("Timer: 0:", p.Show());
		Assert.DoesNotContain("Dialog", p.Show());
		p.Run("wait 15");
		Assert.Contains("Sorry, you did not finish setting up the board within the alotted time.", p.Show());

		p = StartComputerGame();
		p.Run("press READY", "wait 2");
		Assert.Contains("Timer: 1:5", p.Show());
		p.Run("wait 120");
		Assert.Contains("Dialog: Sorry, time's up! / Go back to lobby? [YES] [NO]", p.Show());
	}
}

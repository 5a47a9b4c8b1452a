using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ComputerTests
{
	static Player StartComputerGame(string prefs = null, string mode = "TAP")
	{
		Player p = Play.Start(prefs);
		p.Run("press PLAY COMPUTER", "wait 3");
		if (mode != null)
			p.Run("press " + mode);
		return p;
	}

	static int Count(string screen, string text) { return screen.Split(text).Length - 1; }

	// Your move, then the computer's after its wait; false when the game has ended.
	static bool Turn(Player p, string from, string to)
	{
		p.Run("click " + from, "click " + to);
		return p.Until(() => Board.Instance.isWhiteTurn || p.Show().Contains("You "), 60);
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

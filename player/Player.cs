// The console player: does the engine player's part for the scene that Scene builds. It runs the frames,
// passes the user's commands in as input and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
	public Scene scene;
	// Frames are paced in real time (1/30 s each) unless unset, as tests may run them.
	public bool paced = true;
	/// <summary>
	/// Text of the dialogs open after the last frame, so PrintDialogOnOpen prints only when it
	/// changes; starting empty means the first dialog that opens is printed.
	/// </summary>
	string lastDialog = "";

	public Player(Scene scene)
	{
		this.scene = scene;
		// A frame runs right after the scene starts, before any command is taken.
		Engine.StartScene();
		Engine.Frame();
	}

	/// <summary>
	/// Frames stops mid-count once this turns false, and Program's command loop ends on it.
	/// </summary>
	public bool Running { get { return !Engine.QuitRequested; } }

	public void Frames(int count)
	{
		for (int i = 0; i < count && Running; i++)
		{
			DateTime start = DateTime.UtcNow;
			Engine.Frame();
			// Runs after every frame, Wait's included, so a dialog that opens during a wait is
			// printed when it opens.
			PrintDialogOnOpen();
			// The budget is 1000 / 30 = 33 ms in whole milliseconds: a 10 ms frame sleeps 23 ms; a
			// 40 ms frame gives -7, so there is no sleep and no catch-up later.
			int rest = 1000 / 30 - (int)(DateTime.UtcNow - start).TotalMilliseconds;
			if (paced && rest > 0)
				Thread.Sleep(rest);
		}
	}

	/// <summary>
	/// 30 frames per second, rounded: 1.5 s runs 45 frames, and 0.01 s runs none.
	/// </summary>
	public void Wait(float seconds) { Frames((int)Math.Round(seconds * 30)); }

	// Runs one command line; false for an unknown command or a command that cannot be done now.
	public bool Execute(string line)
	{
		// Runs of spaces count as one separator; a blank or all-space line does nothing and counts
		// as done.
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return true;
		// The rest of the line after the command word and one space, inner spaces kept: "press
		// PLAY ONLINE" gives "PLAY ONLINE".
		string rest = line.Trim().Length > w[0].Length ? line.Trim().Substring(w[0].Length + 1) : "";
		// A missing argument shows up as IndexOutOfRangeException on w[n] and a malformed number
		// as FormatException; both become a usage message, and any other exception is not caught.
		try
		{
			switch (w[0])
			{
				case "click":
					MouseOver(Int(w[1]), Int(w[2]));
					// Press and release happen on separate frames, so the scripts see the button
					// go down and then come up.
					Input.PressMouse(0);
					Frames(1);
					Input.ReleaseMouse(0);
					Frames(1);
					return true;
				case "drag":
					return Drag(Int(w[1]), Int(w[2]), Int(w[3]), Int(w[4]));
				case "press":
					return Press(rest);
				case "type":
					return Type(rest);
				case "slide":
					// Sets the first Slider found, with no check that it is on screen.
					Slider slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault();
					if (slider == null)
						return Fail("no slider shown");
					slider.value = float.Parse(w[1], CultureInfo.InvariantCulture);
					Frames(1);
					return true;
				case "escape":
					Input.PressKey(KeyCode.Escape);
					Frames(1);
					return true;
				case "wait":
					Wait(float.Parse(w[1], CultureInfo.InvariantCulture));
					return true;
				case "away":
					// Focus is lost, then the app pauses; resuming undoes these in reverse order.
					// No frame runs during the sleep, so the next frame follows a real gap that
					// long.
					Engine.Broadcast("OnApplicationFocus", false);
					Engine.Broadcast("OnApplicationPause", true);
					Thread.Sleep((int)(float.Parse(w[1], CultureInfo.InvariantCulture) * 1000));
					Engine.Broadcast("OnApplicationPause", false);
					Engine.Broadcast("OnApplicationFocus", true);
					Frames(1);
					return true;
				case "show":
					Console.Write(Show());
					return true;
				case "quit":
					Application.Quit();
					return true;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
		{
			return Fail("usage: " + line);
		}
		// Reached only when no case matched, since every case returns.
		return Fail("unknown command: " + w[0]);
	}

	/// <summary>
	/// Invariant culture, so "1.5" parses the same whatever the machine's locale.
	/// </summary>
	static int Int(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }

	static bool Fail(string message)
	{
		Console.WriteLine("! " + message);
		return false;
	}

	// The mouse over the middle of a board square, column x, row y.
	static void MouseOver(float x, float y)
	{
		// Column x and row y map to the world point (x + 0.5, 0, y + 0.5), with rows along z:
		// square (2, 3) aims at (2.5, 0, 3.5). Floats let Drag aim between squares.
		Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, 0, y + 0.5f));
	}

	/// <summary>
	/// Five moves, each followed by a frame, take the mouse from the start square to the end square
	/// in equal steps; at i = 5 it is exactly over (x2, y2). Dragging (0, 0) to (0, 5) passes over
	/// each row on the way.
	/// </summary>
	bool Drag(int x1, int y1, int x2, int y2)
	{
		MouseOver(x1, y1);
		Input.PressMouse(0);
		Frames(1);
		for (int i = 1; i <= 5; i++)
		{
			MouseOver(x1 + (x2 - x1) * i / 5f, y1 + (y2 - y1) * i / 5f);
			Frames(1);
		}
		Input.ReleaseMouse(0);
		Frames(1);
		return true;
	}

	// The open dialog's buttons first, then those of the board or of the menu the camera faces.
	bool Press(string label)
	{
		foreach (Button button in ShownButtons())
		{
			Text text = button.GetComponentInChildren<Text>();
			// Matches either the button's object name or its shown label, ignoring case, so "back"
			// finds "BACK"; the first match wins, so a dialog's button beats a board or menu
			// button with the same label.
			if (string.Equals(button.name, label, StringComparison.OrdinalIgnoreCase) || (text != null && string.Equals(text.text, label, StringComparison.OrdinalIgnoreCase)))
			{
				button.Press();
				Frames(1);
				return true;
			}
		}
		return Fail("no button \"" + label + "\" shown");
	}

	IEnumerable<Button> ShownButtons()
	{
		// Dialogs come first so that Press searches them first; while a board exists, the menus'
		// buttons are not searched.
		List<GameObject> roots = new List<GameObject>(Dialogs());
		if (Board.Instance != null)
			roots.Add(Board.Instance.gameObject);
		else
			roots.Add(View().gameObject);
		foreach (GameObject root in roots)
			foreach (Button button in root.GetComponentsInChildren<Button>())
				if (button.IsActive())
					yield return button;
	}

	// Taps the shown chat field, types on the touch keyboard and presses done.
	bool Type(string text)
	{
		Button field = null;
		if (Board.Instance != null && GameUI.Instance != null)
		{
			// In a game, the chat field counts as shown only while the chat room sits at
			// chatPositon.
			if (GameUI.Instance.ChatRoom.transform.position == GameUI.Instance.chatPositon)
				field = GameUI.Instance.ChatRoom.transform.Find("Chat Field").GetComponent<Button>();
		}
		else if (View() == scene.GameRooms)
			field = scene.lobbyField;
		if (field == null || !field.IsActive())
			return Fail("no chat field shown");
		field.Press();
		Frames(1);
		// Setting the text and finishing each get their own frame.
		TouchScreenKeyboard keyboard = TouchScreenKeyboard.Current;
		keyboard.text = text;
		Frames(1);
		keyboard.Finish();
		Frames(1);
		return true;
	}

	// The menu that the camera faces most nearly.
	public Transform View()
	{
		Transform cam = Camera.main.transform;
		// Picks the menu with the largest cosine between the camera's forward and the direction to
		// it: facing +z from the hub, Home scores 1, GameRooms and Credits 0, Settings -1.
		return new[] { scene.Home, scene.GameRooms, scene.Settings, scene.Credits }
			.OrderByDescending(m => Vector3.Dot(cam.forward, (m.position - cam.position).normalized)).First();
	}

	// The dialogs open now: GameManager's (a copy of its dialog prefab) and the board's.
	IEnumerable<GameObject> Dialogs()
	{
		foreach (Transform menu in new[] { scene.Home, scene.GameRooms })
			for (int i = 0; i < menu.childCount; i++)
				if (menu.GetChild(i).name == "Dialog(Clone)" && menu.GetChild(i).gameObject.activeInHierarchy)
					yield return menu.GetChild(i).gameObject;
		if (GameUI.Instance != null && GameUI.Instance.DialogPrefab.activeInHierarchy)
			yield return GameUI.Instance.DialogPrefab;
	}

	string DialogText()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject dialog in Dialogs())
		{
			// The board's dialog keeps its message in goDialogTxt; a copied dialog's first Text is
			// its Message label, which Scene creates before the buttons.
			Text message = GameUI.Instance != null && dialog == GameUI.Instance.DialogPrefab
				? GameUI.Instance.goDialogTxt.GetComponent<Text>() : dialog.GetComponentInChildren<Text>();
			sb.Append("Dialog: " + message.text.Replace("\n", " / "));
			foreach (Button button in dialog.GetComponentsInChildren<Button>())
				if (button.IsActive())
					sb.Append(" [" + button.GetComponentInChildren<Text>().text + "]");
			sb.Append("\n");
		}
		return sb.ToString();
	}

	void PrintDialogOnOpen()
	{
		string dialog = DialogText();
		// Closing every dialog stores "" without printing, so the same dialog printed again once
		// it reopens.
		if (dialog != lastDialog && dialog != "")
			Console.Write(dialog);
		lastDialog = dialog;
	}

	// What the screen shows: the view, the board, the dialog, status and timer, lobby and chat, sounds.
	public string Show()
	{
		StringBuilder sb = new StringBuilder();
		GameManager gm = scene.managers.GetComponent<GameManager>();
		Board b = Board.Instance;
		GameUI ui = GameUI.Instance;
		// While a board exists the view is "board", whichever menu the camera faces.
		sb.Append("View: " + (b != null ? "board" : View().name) + "\n");
		if (b != null)
			ShowBoard(b, sb);
		sb.Append(DialogText());
		if (gm.status.text != "")
			sb.Append("Status: " + gm.status.text + "\n");
		if (ui != null)
		{
			// The true argument includes inactive objects; Connection Status is the board's first
			// child with an Image, so it is found even while hidden.
			GameObject conStatus = ui.GetComponentInChildren<Image>(true).gameObject;
			if (conStatus.activeSelf)
				sb.Append("Status: " + conStatus.GetComponentInChildren<Text>().text + "\n");
			if (ui.timer.activeSelf)
				sb.Append("Timer: " + ui.timer.GetComponentInChildren<Text>().text + "\n");
			if (ui.ChatButton.activeSelf)
				sb.Append("Buttons: " + ui.ChatButton.GetComponentInChildren<Text>().text + " " + ui.GuideButton.GetComponentInChildren<Text>().text + "\n");
			// Chat and guide count as open only while moved to chatPositon.
			if (ui.ChatRoom.activeSelf && ui.ChatRoom.transform.position == ui.chatPositon)
				sb.Append("Chat open\n");
			if (ui.GuideBox.activeSelf && ui.GuideBox.transform.position == ui.chatPositon)
				sb.Append("Guide open: " + ui.GuideBox.GetComponentInChildren<Text>().text + "\n");
			Lines(sb, "Chat", ui.chatMessageContainer);
		}
		else if (b == null && View() == scene.GameRooms)
		{
			Lines(sb, "Lobby", gm.chatMessageContainer);
			Lines(sb, "Free", gm.availContainer);
		}
		// "(Clone)" is dropped so a copy of the Move prefab is listed as "Move".
		string sounds = string.Join(" ", UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.name.Replace("(Clone)", "")));
		sb.Append("Sounds: " + sounds + "\n");
		return sb.ToString();
	}

	static void Lines(StringBuilder sb, string title, Transform container)
	{
		// One line per child, using the child's first Text.
		for (int i = 0; i < container.childCount; i++)
			sb.Append(title + ": " + container.GetChild(i).GetComponentInChildren<Text>().text + "\n");
	}

	// Row 7 on top; own pieces by value, the opponent's as ?? until turned over.
	static void ShowBoard(Board b, StringBuilder sb)
	{
		// pieces is indexed [row, column], 8 rows by 9 columns; every cell is 3 characters wide,
		// and the column labels are padded to match.
		for (int y = 7; y >= 0; y--)
		{
			sb.Append(y + " |");
			for (int x = 0; x < 9; x++)
				sb.Append(Cell(b.pieces[y, x]));
			sb.Append("\n");
		}
		sb.Append("   ");
		for (int x = 0; x < 9; x++)
			sb.Append(x.ToString().PadLeft(3));
		sb.Append("\n");
		List<string> hints = new List<string>(), yours = new List<string>(), theirs = new List<string>();
		for (int i = 0; i < b.transform.childCount; i++)
		{
			Transform child = b.transform.GetChild(i);
			Vector3 p = child.position;
			// Positions are cut to whole squares; a glow at the origin is not listed.
			if (child.name == "Glow(Clone)" && p != Vector3.zero)
				hints.Add("(" + (int)p.x + "," + (int)p.z + ")");
			else if (child.name == "Arrow(Clone)")
			{
				// The arrow's end is its position plus its rotated down vector: if the rotation
				// turns down into +z, an arrow at (3, y, 2) gives (3, 3).
				Vector3 to = p + child.rotation * Vector3.down;
				sb.Append("Last move: (" + (int)p.x + "," + (int)p.z + ") -> (" + Mathf.FloorToInt(to.x) + "," + Mathf.FloorToInt(to.z) + ")\n");
			}
			else if (child.GetComponent<Piece>() != null && p.z < 0)
				yours.Add(Cell(child.GetComponent<Piece>()).Trim());
			else if (child.GetComponent<Piece>() != null && p.z > 8)
				theirs.Add(Cell(child.GetComponent<Piece>()).Trim());
		}
		if (hints.Count > 0)
			sb.Append("Hints: " + string.Join(" ", hints) + "\n");
		if (yours.Count + theirs.Count > 0)
			sb.Append("Captured: yours " + string.Join(" ", yours) + " | theirs " + string.Join(" ", theirs) + "\n");
	}

	static string Cell(Piece p)
	{
		if (p == null)
			return "  .";
		// For a turn about the vertical axis alone, |y| of the quaternion is sin(angle / 2), so
		// above 0.5 means turned more than 60 degrees.
		bool turnedOver = Mathf.Abs(p.transform.rotation.y) > 0.5f;
		// White pieces always show their value; black ones show ?? until turned over. Value 12
		// prints as " 12".
		return (p.isWhitePiece || turnedOver ? p.value.ToString() : "??").PadLeft(3);
	}
}

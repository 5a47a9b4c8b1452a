// The console player's scene: what the engine's scene file would hold, built in code with every field that
// the scripts read and every button wired as the scene wires it (persistent listeners). Prefabs live under an
// inactive root that never runs. There is no art: a piece is an object with its value, nothing drawn.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds what Player reads back after Build: the four menus, the managers object, the cameras, the
/// fade image and the lobby chat field.
/// </summary>
public class Scene
{
	/// <summary>
	/// Each name needs a matching SoundManager field "prefab" plus the name, set by reflection in
	/// Build; with no such field, GetField returns null and SetValue throws.
	/// </summary>
	public static readonly string[] Sounds = { "Beat", "Chat", "Dialog", "Fire", "Game", "Guncock", "Longshot", "Move", "No", "Pm", "Powerful", "Yes" };
	public const string CreditsLink = "https://example.com/credits";

	public GameObject managers;
	public Transform Home, GameRooms, Settings, Credits;
	public Camera mainCamera, backdropCamera;
	public Image fadeImage;
	public Button lobbyField;

	// Builds the scene for a player with the given settings; Engine.StartScene starts it.
	public static Scene Build(string host, int port, SwitchUser who)
	{
		Engine.Reset();
		// Layer 8 gets the name "Board" so NameToLayer("Board") finds it for the board collider.
		LayerMask.layerNames[8] = "Board";
		Scene scene = new Scene();
		Transform prefabs = Make("Prefabs", null, Vector3.zero).transform;
		// Everything under this inactive root is a template for the scripts to copy.
		prefabs.gameObject.SetActive(false);

		// The menus stand about the camera, turned to four sides.
		Vector3 hub = new Vector3(0, 50, 0);
		GameObject cam = Make("Main Camera", null, hub);
		// The MainCamera tag is what Camera.main looks up, and Player uses Camera.main both to aim
		// the mouse and to find the faced menu.
		cam.tag = "MainCamera";
		scene.mainCamera = cam.AddComponent<Camera>();
		Mover mover = cam.AddComponent<Mover>();
		// Disabled, the mover leaves the camera at the hub.
		mover.enabled = false;
		Transform rail = Make("Rail", null, hub).transform;
		Transform midway = Make("Rail Midway", null, new Vector3(4.5f, 25, -10)).transform;
		midway.rotation = Quaternion.Euler(45, 0, 0);
		// Over the middle of the 9 by 8 board, whose collider is centred at (4.5, 0, 4); the 90
		// degree pitch looks straight down.
		Transform overBoard = Make("Rail Board", null, new Vector3(4.5f, 7.5f, 4)).transform;
		overBoard.rotation = Quaternion.Euler(90, 0, 0);
		mover.nodes = new Transform[] { rail, midway, overBoard };
		mover.mode = PlayMode.Catmull;

		Transform canvas = Make("Canvas", null, Vector3.zero).transform;
		scene.fadeImage = Make("Fade", canvas, Vector3.zero).AddComponent<Image>();
		scene.fadeImage.color = new Color(1, 1, 1, 0);
		GameObject backdrop = Make("Backdrop Camera", null, new Vector3(0, 100, 0));
		scene.backdropCamera = backdrop.AddComponent<Camera>();
		backdrop.AddComponent<CameraShake>().fadeImage = scene.fadeImage;

		// Each menu stands 10 units from the hub and is turned toward its side: Home on +z with
		// yaw 0, GameRooms on +x with 90, Settings on -z with 180, Credits on -x with -90.
		scene.Home = Menu("Home", hub + new Vector3(0, 0, 10), 0);
		scene.GameRooms = Menu("GameRooms", hub + new Vector3(10, 0, 0), 90);
		scene.Settings = Menu("Settings", hub + new Vector3(0, 0, -10), 180);
		scene.Credits = Menu("Credits", hub + new Vector3(-10, 0, 0), -90);

		scene.managers = Make("GameManager", null, Vector3.zero);
		GameManager gm = scene.managers.AddComponent<GameManager>();
		SoundManager sm = scene.managers.AddComponent<SoundManager>();
		scene.managers.AddComponent<FadeManager>().fadeImage = scene.fadeImage;
		scene.managers.AddComponent<FacebookManager>();

		// Home
		MakeButton(scene.Home, "PLAY ONLINE", gm, "GGSir");
		// Both buttons call StartGame; only the true or false argument stored in the listener
		// differs.
		MakeButton(scene.Home, "PLAY COMPUTER", gm, "StartGame", true);
		MakeButton(scene.Home, "ARRANGE SETUP", gm, "StartGame", false);
		MakeButton(scene.Home, "SETTINGS", gm, "LookAtMenu", scene.Settings);
		MakeButton(scene.Home, "CREDITS", gm, "LookAtMenu", scene.Credits);
		// Player.Show prints this label whenever it is not empty.
		gm.status = Label(scene.Home, "Status", "");

		// GameRooms: the lobby
		gm.chatMessageContainer = Make("Lobby Chat", scene.GameRooms, Vector3.zero).transform;
		gm.availContainer = Make("Available Players", scene.GameRooms, Vector3.zero).transform;
		gm.placeHolder = Label(scene.GameRooms, "Placeholder", "Type Message");
		gm.input = Label(scene.GameRooms, "Input", "");
		// The button Player.Type presses to chat in the lobby.
		scene.lobbyField = MakeButton(scene.GameRooms, "Chat Field", gm, "OpenKeyboard");
		MakeButton(scene.GameRooms, "SEND", gm, "SendChatMessage");
		MakeButton(scene.GameRooms, "BACK", gm, "LookAtMenu", scene.Home);

		// Settings: SoundManager reads the dark shade from the music button's colour.
		Color dark = new Color(0.3f, 0.3f, 0.3f, 1);
		sm.btnMusic = MakeButton(scene.Settings, "MUSIC", sm, "ToggleMusic").gameObject.AddComponent<Image>();
		sm.btnMusic.color = dark;
		sm.btnFx = MakeButton(scene.Settings, "EFFECTS", sm, "ToggleFx").gameObject.AddComponent<Image>();
		// SWIPE and TAP share one method and differ only by their false or true argument.
		sm.btnSwipe = MakeButton(scene.Settings, "SWIPE", sm, "ToggleSwipeTap", false).gameObject.AddComponent<Image>();
		sm.btnTap = MakeButton(scene.Settings, "TAP", sm, "ToggleSwipeTap", true).gameObject.AddComponent<Image>();
		MakeButton(scene.Settings, "BACK", gm, "LookAtMenu", scene.Home);

		// Credits
		MakeButton(scene.Credits, "LINK", sm, "OpenBrowser", CreditsLink);
		MakeButton(scene.Credits, "BACK", gm, "LookAtMenu", scene.Home);

		// Sounds: one prefab each, named after the sound; the music loops.
		foreach (string sound in Sounds)
		{
			AudioSource source = Make(sound, prefabs, Vector3.zero).AddComponent<AudioSource>();
			// Beat, Game and Powerful loop; the other nine sounds play once.
			source.loop = sound == "Beat" || sound == "Game" || sound == "Powerful";
			typeof(SoundManager).GetField("prefab" + sound).SetValue(sm, source.gameObject);
		}

		GameObject client = Make("Client", prefabs, Vector3.zero);
		Client c = client.AddComponent<Client>();
		// Host and port come from Program's options; the client prefab carries them to each copy
		// GameManager makes.
		c.HOST = host;
		c.PORT = port;
		gm.clientPrefab = client;
		gm.who = who;
		gm.RailTransform = rail;
		gm.Home = scene.Home;
		gm.GameRooms = scene.GameRooms;

		// The dialog: its message Text first, then three Buttons (the third only marks a spot).
		GameObject dialog = Make("Dialog", prefabs, Vector3.zero);
		// Message is child 0 and the buttons are children 1 to 3, so GetChild(3) below is the
		// third button.
		Label(dialog.transform, "Message", "");
		for (int i = 0; i < 3; i++)
			MakeButton(dialog.transform, "Button" + i, null, null).GetComponentInChildren<Text>().text = "";
		dialog.transform.GetChild(3).gameObject.SetActive(false);
		gm.DialogPrefab = dialog;

		// One message prefab serves both the lobby chat and the board's chat.
		GameObject message = Make("Message", prefabs, Vector3.zero);
		message.AddComponent<Button>();
		message.AddComponent<LayoutElement>();
		Label(message.transform, "Text", "");
		gm.messagePrefab = message;

		gm.prefabAIM = Make("AI", prefabs, Vector3.zero);
		gm.prefabAIM.AddComponent<AIManager>();
		gm.bordPrefab = BoardPrefab(prefabs, message);
		return scene;
	}

	static GameObject BoardPrefab(Transform prefabs, GameObject message)
	{
		GameObject board = Make("Board", prefabs, Vector3.zero);
		Board b = board.AddComponent<Board>();
		GameUI ui = board.AddComponent<GameUI>();
		Transform t = board.transform;

		b.prefabPieces = new GameObject[30];
		for (int i = 0; i < 30; i++)
		{
			// Indices 0 to 14 are white pieces and 15 to 29 black, each side valued 1 to 15: i =
			// 17 gives "Black 3" with value 3.
			GameObject piece = Make((i < 15 ? "White " : "Black ") + (i % 15 + 1), prefabs, Vector3.zero);
			piece.AddComponent<Piece>().value = i % 15 + 1;
			b.prefabPieces[i] = piece;
		}
		b.prefabFire = Make("Fire", prefabs, Vector3.zero);
		b.prefabArrow = Make("Arrow", prefabs, Vector3.zero);
		b.prefabGlow = Make("Glow", prefabs, Vector3.zero);

		// Children in the order that GameUI's searches need.
		GameObject conStatus = Make("Connection Status", t, new Vector3(540, 1800, 0));
		conStatus.AddComponent<Image>();
		Label(conStatus.transform, "Text", "");
		conStatus.SetActive(false);
		GameObject hint = Make("Hint", t, new Vector3(540, 1700, 0));
		hint.AddComponent<Image>();
		Label(hint.transform, "Text", "Swap your pieces, then press Escape to save the setup.");
		hint.SetActive(false);
		MakeButton(t, "READY", ui, "GBtnClick");
		// The box spans x from 0 to 9 and z from 0 to 8, covering every square centre that
		// Player.MouseOver aims at.
		GameObject collider = Make("Board Collider", t, Vector3.zero);
		collider.layer = LayerMask.NameToLayer("Board");
		BoxCollider box = collider.AddComponent<BoxCollider>();
		box.center = new Vector3(4.5f, 0, 4);
		box.size = new Vector3(9, 0.2f, 8);
		ui.ChatButton = MakeButton(t, "CHAT", ui, "OpenChat").gameObject;
		ui.ChatButton.GetComponentInChildren<Text>().color = Color.yellow;
		ui.ChatButton.SetActive(false);
		ui.GuideButton = MakeButton(t, "GUIDE", ui, "OpenGuide").gameObject;
		ui.GuideButton.SetActive(false);
		ui.timer = Make("Timer", t, new Vector3(900, 1850, 0));
		Label(ui.timer.transform, "Text", "-:--");
		ui.timer.SetActive(false);

		ui.ChatRoom = Make("ChatRoom", t, new Vector3(540, 960, 0));
		Label(ui.ChatRoom.transform, "Placeholder", "Type Message");
		Label(ui.ChatRoom.transform, "Input", "");
		// The chat room's SEND has no listener; Chat Field is found by name when Player.Type looks
		// for it.
		MakeButton(ui.ChatRoom.transform, "SEND", null, null);
		MakeButton(ui.ChatRoom.transform, "Chat Field", ui, "OpenKeyboard");
		ui.chatMessageContainer = Make("Messages", ui.ChatRoom.transform, Vector3.zero).transform;
		ui.messagePrefab = message;
		ui.ChatRoom.SetActive(false);
		ui.GuideBox = Make("GuideBox", t, new Vector3(540, 960, 0));
		Label(ui.GuideBox.transform, "Text", "Move one square at a time. The higher rank wins; the spy (14) beats every rank "
			+ "but the private (1); equal ranks both die; capture the flag (15), or bring yours to the far row.");
		ui.GuideBox.SetActive(false);

		// Player's slide command sets the first Slider it finds, which is this one once a board is
		// copied.
		ui.s = Make("Slider", t, new Vector3(60, 960, 0)).AddComponent<Slider>();
		ui.s.value = 0.5f;
		GameObject hiLight = Make("hiLight", ui.s.transform, Vector3.zero);
		hiLight.AddComponent<Image>();
		hiLight.SetActive(false);
		Make("Handle", ui.s.transform, Vector3.zero).AddComponent<Image>();
		ui.s.gameObject.SetActive(false);

		ui.DialogPrefab = Make("GameDialog", t, new Vector3(540, 960, 0));
		Transform d = ui.DialogPrefab.transform;
		ui.goDialogTxt = Label(d, "DialogText", "").gameObject;
		ui.goBtn0 = MakeButton(d, "Btn0", null, null).gameObject;
		ui.goBtn1 = MakeButton(d, "Btn1", null, null).gameObject;
		// Btn2 is a plain object with no Button, used only for its position.
		ui.goBtn2 = Make("Btn2", d, new Vector3(340, 800, 0)).transform;
		ui.goBtn0.transform.position = new Vector3(540, 800, 0);
		ui.goBtn1.transform.position = new Vector3(740, 800, 0);
		ui.prefHolder = Make("PrefHolder", d, Vector3.zero);
		// The SWIPE and TAP buttons here have no listeners.
		MakeButton(ui.prefHolder.transform, "SWIPE", null, null);
		MakeButton(ui.prefHolder.transform, "TAP", null, null);
		ui.prefHolder.SetActive(false);
		ui.DialogPrefab.SetActive(false);
		return board;
	}

	static Transform Menu(string name, Vector3 position, float yaw)
	{
		Transform menu = Make(name, null, position).transform;
		// A turn about the vertical axis only.
		menu.rotation = Quaternion.Euler(0, yaw, 0);
		return menu;
	}

	static GameObject Make(string name, Transform parent, Vector3 position)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		return go;
	}

	static Text Label(Transform parent, string name, string text)
	{
		// Each label is a child named as given, carrying a Text.
		Text label = Make(name, parent, Vector3.zero).AddComponent<Text>();
		label.text = text;
		return label;
	}

	// A button with its label, wired to target.method as the scene wires it (with one argument when given).
	static Button MakeButton(Transform parent, string label, Object target, string method, params object[] argument)
	{
		// The object is named after its label, so Player.Press can match either the name or the
		// shown text.
		Button button = Make(label, parent, Vector3.zero).AddComponent<Button>();
		Label(button.transform, "Text", label);
		// With no target no listener is added; only argument[0] is passed, and any further
		// arguments are ignored.
		if (target != null && argument.Length == 0)
			button.onClick.AddPersistentListener(target, method);
		else if (target != null)
			button.onClick.AddPersistentListener(target, method, argument[0]);
		return button;
	}
}

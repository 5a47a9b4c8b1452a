/*
 * Runs the app's front end as a persistent singleton: menus change by turning the main camera
 * toward a target transform, the network Client is created at login and watched every frame, and
 * one dialog at a time is built from a prefab. Update is the hub: it runs deferred reconnect and
 * login calls, probes the server on two timers, finishes camera turns, handles Escape and the
 * on-screen keyboard, and expires pending challenges. UI and network callers mostly set fields
 * that Update then acts on.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameManager : MonoBehaviour {
	public static GameManager Instance{ get; set; }

	private float pingTimer = 5f;
	private float statusUpdater = 1f;
	public SwitchUser who;
	public bool deletePrefs;
	private Transform cameraTransform;
	private Transform cameraDesiredLookAt;
	private Client c;
	private Board b;
	public bool isAI;
	public bool isGameRoom;
	private bool isCreditsOrSetting;
	private GameObject dialog;
	private float twoMinsTimer;
	UnityAction cancelTimeout;
	TouchScreenKeyboard keyboard;
	private bool homePressed;
	private bool alternate;
	private long saveTick;
	private SoundManager sm;
	/// <summary>
	/// Countdowns set to 2 and decremented once per Update; the action runs when the count reads 1,
	/// so on the second Update after being set.
	/// </summary>
	private int willRecon;
	private int willLogin;
	private int willLoginWithFB;

	public GameObject prefabAIM;
	public bool broken;

	public Text status;

	public GameObject clientPrefab;
	public GameObject DialogPrefab;

	public Transform GameRooms;
	public Transform Home;

	public GameObject bordPrefab;
	public Text input;
	public Text placeHolder;

	public Transform RailTransform;

	//To add a message under HTP
	public Transform chatMessageContainer;

	public Transform availContainer;

	//Message prefab used to view messages in classic chat
	public GameObject messagePrefab;

	private static UnityAction aw;

	// Use this for initialization
	void Start () {
		cameraTransform = Camera.main.transform;
		Instance = this;
		DontDestroyOnLoad(gameObject);

		RailTransform.rotation = cameraTransform.rotation;
		RailTransform.position = cameraTransform.position;
	}

	/// <summary>
	/// Unity calls this both on losing and on regaining focus, so homePressed ends up true either
	/// way; saveTick keeps only the first time since the last clear, which Update uses to measure
	/// time spent away.
	/// </summary>
	void OnApplicationFocus (bool focus) {
		if (!homePressed) {
			saveTick = DateTime.UtcNow.Ticks;
		}

		homePressed = true;
	}

	void OnApplicationPause (bool pause) {
		if (!homePressed) {
			saveTick = DateTime.UtcNow.Ticks;
		}
		homePressed = true;
	}

	void Update () {
		float ds = Time.deltaTime;

		// While this flag is set, every frame wipes all PlayerPrefs, including the UserName and
		// UserId that GGSir reads.
		if (deletePrefs) {
			PlayerPrefs.DeleteAll();
		}

		if (willRecon > 0) {
			if (willRecon == 1) {
				Recon();
			}
			willRecon--;
		}

		if (willLogin > 0) {
			if (willLogin == 1) {
				Login(false);
			}
			willLogin--;
		} else if (willLoginWithFB > 0) {
			if (willLoginWithFB == 1) {
				Login(true);
			}
			willLoginWithFB--;
		}

		// Status check, first after 1 s and then every 2 s. On return with homePressed set it
		// compares elapsed time instead of pinging; ticks are 100 ns, so 300 s away gives 300 >
		// 295 and schedules a reconnect.
		statusUpdater -= ds;
		if (c != null) {
			if (statusUpdater < 0 && !broken && !isAI) {
				statusUpdater = 2f;
				if (c.socket != null && c.socket.Connected) {
					status.text = string.Empty;

					if (homePressed == true) {
						long diff = DateTime.UtcNow.Ticks - saveTick;

						if (diff/TimeSpan.TicksPerSecond > 295) {
							UpdateConnectionStatus("Server cannot be reached.");
							willRecon = 2;
						}

						saveTick = 0L;
						homePressed = false;
					} else {
						c.Send("p|" + c.id); //Check if server is online.
					}
				} else {
					homePressed = false;
					saveTick = 0L;
					UpdateConnectionStatus("Server cannot be reached.");
					willRecon = 2;
				}
			}
		}

		// The 5 s ticks alternate between a plain ping and a probe that sets broken; in this file
		// only a successful Recon clears broken, so if it is still set at the next tick the server
		// is reported unreachable and a reconnect is scheduled.
		pingTimer -= ds;
		if (c != null) {
			if (pingTimer < 0 && !isAI) {

				alternate = !alternate;
				pingTimer = 5f;
				if (alternate) {
					if (broken) {
						UpdateConnectionStatus("Server cannot be reached.");
						willRecon = 2;
					} else {
						c.Send("p|" + c.id);
					}
				} else {
					if (broken) {
						UpdateConnectionStatus("Server cannot be reached.");
						willRecon = 2;
					} else {
						if (c.socket != null && c.socket.Connected) {
							c.Send("pr|" + c.id);
							broken = true;
						}
					}
				}
			}
		}
		if (cameraDesiredLookAt != null) {
			// Eases 30% of the remaining rotation each frame; the turn counts as done when the
			// quaternion y components differ by under 0.001, after which the camera snaps to the
			// target and the rail is synced.
			cameraTransform.rotation = Quaternion.Slerp (cameraTransform.rotation, cameraDesiredLookAt.rotation, 0.3f);
			if (Mathf.Abs (cameraDesiredLookAt.rotation.y - cameraTransform.rotation.y) < 0.001) {
				cameraTransform.LookAt (cameraDesiredLookAt.position);
				cameraDesiredLookAt = null;
				RailTransform.rotation = cameraTransform.rotation;
				RailTransform.position = cameraTransform.position;
				//When app starts, or in case of reconnect after losing connection,
				//send a 'login' command after we've returned to the game room.
				if (isGameRoom && chatMessageContainer.childCount < 1) {
					c.Send ("login", c.id + "|" + c.clientName);
				}
			}

		}

		if (Input.GetKeyDown (KeyCode.Escape)) {
			// Escape acts only with no board, no open dialog and no on-screen keyboard: from the
			// game room or Credits/Settings it goes back Home, elsewhere it asks before quitting.
			if (b == null)
				if (dialog == null)
					if (!TouchScreenKeyboard.visible) {
						if (isGameRoom || isCreditsOrSetting) {
							LookAtMenu (Home);
						} else
							CreateDialog ("Abandon Heneral?", delegate	{
								Application.Quit();
							}, delegate {
								DestroyDialog();
							}, "OK", "Cancel");
					}  
		}

		if (TouchScreenKeyboard.isSupported) {
			if (b == null && keyboard != null) {

				if (TouchScreenKeyboard.visible)
				{
					input.text = keyboard.text;
					placeHolder.text = string.Empty;
				}

				// Sends only when the mirrored text is non-empty and not cancelled; the keyboard
				// is reset whenever input.text has text, even if nothing was sent.
				if (keyboard.done) {
					if (!string.IsNullOrEmpty(input.text)) {
						if (!string.IsNullOrEmpty(keyboard.text) && !keyboard.wasCanceled) {
							SendChatMessage();
						}
						keyboard.text = string.Empty;
						keyboard.active = false;
					}
				}
			}
		}
		// Starting a board, or the wait dialog closing (Cancel, decline), drops the pending cancel.
		// Otherwise it fires once after 120 s.
		if (cancelTimeout != null) {
			if (b == null && dialog != null) {
				twoMinsTimer -= Time.deltaTime;
				if (twoMinsTimer < 0) {
					twoMinsTimer = 120f;
					cancelTimeout();
					cancelTimeout = null;
				}
			} else {
				cancelTimeout = null;
			}
		}
	}

	/// <summary>
	/// Clearing alternate first means a failed attempt makes the next 5 s tick a ping tick where
	/// broken, still set, schedules another reconnect; on success the next tick sends a probe.
	/// </summary>
	private void Recon () {
		alternate = false;
		if (c.ConnectToServer(true)) {
			alternate = true;
			broken = false;
			UpdateConnectionStatus (string.Empty);
		} else {
			UpdateConnectionStatus("Server cannot be reached.");
		}
	}

	/// <summary>
	/// On success only the camera turn starts; Update sends the login command once the turn to
	/// GameRooms finishes. On failure the new dialog replaces the Connecting one.
	/// </summary>
	private void Login (bool isFB) {

		if (c.ConnectToServer(true)) {
			cameraDesiredLookAt = GameRooms;
			isGameRoom = true;

			DestroyDialog();

			if (isFB) {
				CreateDialog ("Welcome " + PlayerPrefs.GetString("UserName") + "!\nChallenge someone by tapping that person's name.", null, null, "GG Sir!");
			}
		} else {
			CreateDialog ("Server cannot be reached.");
		}
	}

	void UpdateConnectionStatus (string msg) {
		status.text = msg;

		if (GameUI.Instance != null) {
			GameUI.Instance.UpdateConStatus(msg);
		}
	}

	public void StartGame(bool AI = false) {

		isAI = AI;
		if (sm == null) {
			sm = SoundManager.Instance;
		}
		sm.PlayLongshot();

		FadeManager.Instance.Fade(true, 1f);
		// A non-null board disables Escape and keyboard handling in Update and drops any pending
		// challenge timeout.
		b = Instantiate(bordPrefab).GetComponent<Board>();
		Mover camMover = Camera.main.GetComponent<Mover>();
		if (camMover.enabled) {
			camMover.isLooping = false;
			camMover.isCompleted = false;
		} else {
			camMover.enabled = true;
		}
		DestroyDialog();

		if (isAI) {
			Instantiate (prefabAIM).GetComponent<AIManager> ();
		}
	}

	public void OpenKeyboard () {
		keyboard = TouchScreenKeyboard.Open(input.text, TouchScreenKeyboardType.Default, false, false, false, false, "Type Message");
	}
	public void GGSir(bool isFB = false) {
		if (sm == null) {
			sm = SoundManager.Instance;
		}
		sm.PlayGuncock();
		// With no stored UserName, the who field picks a fixed test name and stores its UserId,
		// but the name itself is not saved; if still empty, Facebook login takes over.
		string usr = PlayerPrefs.GetString("UserName");
		if(string.IsNullOrEmpty(usr))
		{
			switch (who) {
			case SwitchUser.Tope:
				usr = "PlayerOne";
				PlayerPrefs.SetString("UserId", "123");
				break;
			case SwitchUser.Sally:
				usr = "PlayerTwo";
				PlayerPrefs.SetString("UserId", "124");
				break;
			case SwitchUser.Juvy:
				usr = "PlayerThree";
				PlayerPrefs.SetString("UserId", "125");
				break;
			default:
				break;
			}
		}
		isGameRoom = false;
		if (string.IsNullOrEmpty(usr)) {
			FacebookManager.Instance.LogIn();
		}else{
			if (c == null || c.socket == null || !c.socket.Connected) {
				c = Client.Instance = Instantiate(clientPrefab).GetComponent<Client>();
				c.clientName = usr;
				c.id = PlayerPrefs.GetString("UserId");

				// isGameRoom was cleared above, so this buttonless dialog attaches to Home; Login
				// later replaces or destroys it.
				CreateDialog ("Connecting...", null, null, "OK", "Cancel", false);
				if (isFB) {
					willLoginWithFB = 2;
				} else {
					willLogin = 2;
				}
			} else {
				cameraDesiredLookAt = GameRooms;
				isGameRoom = true;
			}
		}
	}

	public void LookAtMenu (Transform menuTransform) 
	{
		if (sm == null) {
			sm = SoundManager.Instance;
		}
		sm.PlayGuncock();
		isGameRoom = false;
		cameraDesiredLookAt = menuTransform;

		// Check if the current boardgame menu is Credits of Settings
		if (menuTransform.name == "Credits" ||
			menuTransform.name == "Settings") {
			isCreditsOrSetting = true;
		} else {
			isCreditsOrSetting = false;
		}
	}

	public void PrintChatMessage(string id, string msg, string userName) {
		sm.PlayChat();
		GameObject instMsg = Instantiate(messagePrefab);
		Transform t = instMsg.transform;
		t.SetParent(chatMessageContainer);
		t.rotation = chatMessageContainer.rotation;
		t.position = chatMessageContainer.position;
		instMsg.GetComponentInChildren<Text>().text = msg;
		Button b = instMsg.GetComponent<Button>();
		b.name = id;
		// The button's GameObject is named after the sender id; the user's own entries get a
		// disabled button, so they never open a challenge to themselves.
		if (id == c.id) {
			b.enabled = false;
		} else {
			b.onClick.AddListener(delegate {
				MsgClick(id, userName);
			});
		}
	}

	public void AvailList (string id, string username, bool add) {
		// Finds the entry by the id that PrintAvailUser assigns as its name: adds only when absent
		// and removes only when present, so repeated adds or removes are ignored.
		Transform child = availContainer.Find(id);
		if (child == null) {
			if (add) {
				PrintAvailUser(id, username);
			}
		} else {
			if (!add) {
				Destroy(child.gameObject);
			}
		}
	}

	public void PrintAvailUser(string id, string userName) {
		GameObject instMsg = Instantiate(messagePrefab);
		Transform t = instMsg.transform;
		t.SetParent(availContainer);
		t.rotation = availContainer.rotation;
		t.position = availContainer.position;
		instMsg.GetComponentInChildren<Text>().text = userName;
		Button b = instMsg.GetComponent<Button>();
		b.name = id;
		if (id == c.id) {
			b.enabled = false;
		} else {
			b.onClick.AddListener(delegate {
				MsgClick(id, userName);
			});
		}
	}

	public void SendChatMessage() {
		if (input.text == string.Empty)
			return;

		bool isConnected = c.socket != null && c.socket.Connected;
		// The pipe separates message fields, so it and '+' become spaces in the text. The input is
		// cleared only when the socket was connected, leaving the text for another try otherwise.
		c.Send("chat|" + c.id + "|" + input.text.Replace('|',' ').Replace('+', ' '));

		if (isConnected) {
			input.text = string.Empty;
			placeHolder.text = "Type Message";
		}
	}

	public void MsgClick (string id, string userName) {
		// Offers a challenge only if the client reports the user available and the socket is
		// connected; otherwise the tap does nothing.
		if (c.isAvailable(id) && c.socket != null && c.socket.Connected) {
			CreateDialog ("Challenge " + userName + "?", delegate {
				ChallengeUser (id);
			}, delegate {
				DestroyDialog();
			}, "YES", "NO");
		}
	}

	public void CreateDialog (string dialogTxt, UnityAction btn0 = null, UnityAction btn1 = null, string btnTxt0 = "OK", string btnTxt1 = "Cancel", bool withBtns = true) {
		if (sm == null) {
			sm = SoundManager.Instance;
		}
		if(withBtns) {
			sm.PlayDialog();
		}

		// Only one dialog exists at a time: any open one is destroyed before the new one is built.
		DestroyDialog ();

		dialog = Instantiate(DialogPrefab);
		Transform d = dialog.transform;

		// Attach it to Home or GameRooms depending on situation
		if (isGameRoom) {
			d.SetParent(GameRooms);
			d.rotation = GameRooms.rotation;
			d.position = GameRooms.position;
		} 
		// Exit message and connection messages
		else if (	dialogTxt.Equals("Abandon Heneral?") ||
					dialogTxt.Equals("Server cannot be reached.") ||
					dialogTxt.Equals("Connecting...") ) {
			d.SetParent(Home);
			d.rotation = Home.rotation;
			d.position = Home.position;
		}
		// For dialog in HTP Panels and stuff
		else {
			d.SetParent(GameRooms);
			d.rotation = GameRooms.rotation;
			d.position = GameRooms.position;
		}
		
		SetDialog(dialogTxt, btn0, btn1, btnTxt0, btnTxt1, withBtns);
	}

	public void DestroyDialog () {
		if (dialog != null)
			Destroy(dialog);
	}

	private void ChallengeUser (string rcvr) {
		if (c.socket == null || !c.socket.Connected)
			return;
		
		long ticks = DateTime.Now.Ticks;
		byte[] bytes = BitConverter.GetBytes(ticks);
		// Room id from the local tick count: 8 bytes give 12 Base64 characters with one '=' pad,
		// so 11 after trimming, with '+' and '/' swapped out.
		string room = Convert.ToBase64String(bytes)
			.Replace('+', '_')
			.Replace('/', '-')
			.TrimEnd(new char[]{'='});

		c.room = room;

		c.Send ("challenge|" + c.id + "|" + room + "|" + rcvr);

		// The same delegate serves as the dialog's Cancel button and as the action Update fires
		// after 120 s.
		cancelTimeout =  delegate {
			Cancel(room, rcvr);
		};
		CreateDialog ("Wait for opponent...", cancelTimeout, null, "Cancel", "Cancel");
		twoMinsTimer = 120f;
	}

	private void Cancel (string room, string rcvr) {
		if (c.socket == null || !c.socket.Connected)
			return;

		c.Send ("cancel|" + c.id + "|" + room + "|" + rcvr);

		DestroyDialog ();
	}
		
	private void SetDialog (string dialogTxt, UnityAction btn0 = null, UnityAction btn1 = null, string btnTxt0 = "OK", string btnTxt1 = "Cancel", bool withBtns = true) {
		// Expects at least three buttons in the prefab, inactive ones included: 0 confirms, 1
		// declines, and 2 only marks where button 0 moves when both are shown.
		Button[] b = dialog.GetComponentsInChildren<Button>(true);
		if (withBtns) {
			// A missing confirm action defaults to closing the dialog; the click sound runs after
			// the action.
			if(btn0 == null)
				btn0 = delegate	{
					DestroyDialog();
				};
			b [0].onClick.RemoveAllListeners ();
			b[0].onClick.AddListener(btn0);
			b[0].onClick.AddListener(sm.PlayYes);
			b [0].GetComponentInChildren<Text>().text = btnTxt0;
		} else {
			Destroy(b[0].gameObject);
		}

		// Without a decline action the second button is removed and button 0 stays in its own
		// place.
		if(btn1 == null) {
			Destroy(b[1].gameObject);
		} else {
			b[1].onClick.RemoveAllListeners();
			b[1].onClick.AddListener(btn1);
			b[1].onClick.AddListener(sm.PlayNo);
			b [1].GetComponentInChildren<Text>().text = btnTxt1;
			b [0].transform.position = b [2].transform.position;
		}
		dialog.GetComponentInChildren<Text>().text = dialogTxt;
	}
}

/*
 * Runs the match screen of a board game played through a network client or against an AI: the
 * setup phase, the turn clock, the chat and guide panels, a modal dialog and a camera slider.
 * Start picks one of three modes: a local layout editor (isPlayerPref), a room match through
 * Client, or an AI match through AIManager. It builds only the widgets that mode needs. Status
 * moves from Setup to Player1 to Player2 through StartIfReady, which is called from GBtnClick and
 * from Start. Board.isInputDisabled is shared by panels, dialogs and connection messages, so
 * DestroyDialog and UpdateConStatus recompute it from the others. Outgoing messages are
 * pipe-separated strings, and Send drops them in AI mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public class GameUI : MonoBehaviour {

    public string clientID = "123";
    public string clientName = "Ako";

    Client c;
    public static GameUI Instance { get; set; }
    GameStatus status;
    Board b;

    /// <summary>
    /// Connection banner: the first Image under this object, found even while inactive, which
    /// UpdateConStatus shows and hides.
    /// </summary>
    GameObject conStatus;
    /// <summary>
    /// True only outside game rooms and AI matches; the screen then only edits and saves a board
    /// layout, and chat and timer are never set up.
    /// </summary>
    bool isPlayerPref;

    void Start() {
        // Remembers the one-button spot for goBtn0, so SetDialog can move it back when a dialog
        // has no second button.
        centerButton = goBtn0.transform.position;

        sm = SoundManager.Instance;
        sm.BoardSetup();

        GameManager gm = GameManager.Instance;
        isAI = gm.isAI;

        if (PlayerPrefs.HasKey("UserName")) {
            clientName = PlayerPrefs.GetString("UserName");
            clientID = PlayerPrefs.GetString("UserId");
        }

        SCREENWIDTH = Screen.width;
        Instance = this;
        b = Board.Instance;
        if (isAI) { aim = AIManager.Instance; } 
        else { c = Client.Instance; }
        status = GameStatus.Setup;
        conStatus = GetComponentInChildren<Image>(true).gameObject;
        cameraTransform = Camera.main.transform;

        isPlayerPref = !(gm.isGameRoom || isAI);
        if (isPlayerPref)
        {
            GetComponentInChildren<Button>().gameObject.SetActive(false);
            // The second Image under this object, found even while inactive, is shown in place of
            // the hidden ready button.
            GameObject hiUser = GetComponentsInChildren<Image>(true)[1].gameObject;
            hiUser.SetActive(true);
        }
        else
        {
            prefsView = PlayerPrefs.HasKey("View");

            ChatRoom.SetActive(true);
            GuideBox.SetActive(true);
            chatPositon = ChatRoom.transform.position;
            // Subtracting a negative x pushes the panels one screen width to the right, e.g. 1080
            // px wide with chat at x 540 parks them at x 1620, so open and close just swap between
            // these two positions.
            hideChat = chatPositon - new Vector3(-SCREENWIDTH, 0, 0);
            ChatRoom.transform.position = hideChat;
            GuideBox.transform.position = hideChat;
            ChatBtnText = ChatButton.GetComponentInChildren<Text>();
            yellow = ChatBtnText.color;
            GuideBtnText = GuideButton.GetComponentInChildren<Text>();
            Text[] chatInput = ChatRoom.GetComponentsInChildren<Text>();
            placeHolder = chatInput[0];
            input = chatInput[1];

            timeoutSeconds = THREEMINS;
            timer.SetActive(true);
            timerText = timer.GetComponentInChildren<Text>();
            timerText.text = "-:--";

            ChatRoom.GetComponentInChildren<Button>().onClick.AddListener(() => { SendChatMessage(); });
        }
        // The client may hold the opponent's board before this screen exists; hooking gui and
        // calling StartIfReady replays that ready signal, and clearing the flag stops a second
        // replay.
        if (c != null && c.ArrBoardNoUI) { c.gui = this; StartIfReady(); c.ArrBoardNoUI = false; }

        // On first run, the dialog offers swipe or tap input and stays until it is answered.
        if (!PlayerPrefs.HasKey("isSwipe")) { SetDialog(string.Empty, null, null, "OK", "Cancel", true); }
    }

    void Update() {
        if (!isPlayerPref)
        {
            if (s.IsActive()) {
                if (Input.GetMouseButtonDown(0)) { isSliding = true; } 
                else if (Input.GetMouseButtonUp(0)) { isSliding = false; }
                // When not being dragged, the slider eases 8% per frame back to the middle, which
                // ChangeCameraAngle turns into the centre camera position.
                if (!isSliding) { s.value = Mathf.Lerp(s.value, .5f, .08f); }
            }
        }
        // deltaTime does not cover time spent away, so a running turn clock is rebuilt from saveTick.
        if (homePressed) {
            if (status == GameStatus.Player2 && timeoutSeconds > 0) {
                long ticksAway = DateTime.UtcNow.Ticks - saveTick;
                // Ticks are 100 ns; whole seconds away are taken off, e.g. 30 s away leaves
                // 121 - 30 = 91.
                timeoutSeconds = TWOMINS - ticksAway / TimeSpan.TicksPerSecond;
                // Clamping to 1.1 keeps the clock running, so the next tick below fires the
                // time-out instead of stalling at or under one second.
                if (timeoutSeconds <= 1) { timeoutSeconds = 1.1f; }
            }
            homePressed = false;
        }

        // This runs only above one second, so the 0 set by stopTimer halts it; each tick takes off
        // the gathered frame time, e.g. 121 drops to about 120 and shows 2:00.
        if (timeoutSeconds > 1) {
            oneSecond += Time.deltaTime;
            if (oneSecond > 1) {
                timeoutSeconds -= oneSecond;
                int intTimer = Mathf.FloorToInt(timeoutSeconds);
                timerText.text = secToMin(intTimer);
                oneSecond = 0;

                // The floor reaches 0 on the tick that starts between 1 and 2 seconds.
                if (intTimer <= 0) {
                    string msg;
                    // Outside the game phase the deadline is for setup, and who is blamed depends
                    // on whether the local board was already sent.
                    if (status != GameStatus.Player2) {
                        msg = ImReady ? "Opponent did not finish setting up on time or may have been disconnected." : "Sorry, you did not finish setting up the board within the alotted time.";
                        if (!ImReady) { GetComponentInChildren<Button>().gameObject.SetActive(false); }
                    } else {
                        // In the game phase, isWhiteTurn being set picks the local time-out text;
                        // otherwise the opponent is blamed.
                        msg = b.isWhiteTurn ? "Sorry, time's up!" : "Opponent did not respond or may have been disconnected.";
                    }
                    msg += "\nGo back to lobby?";

                    stopTimer();
                    SetDialog(msg, () => { Send("end|" + clientID); BackToGameRooms(); },
                        () => { GameEnds(); }, "YES", "NO", false);
                }
            }
        }

        // The back key is ignored while a dialog is up or the on-screen keyboard is showing, so it
        // never stacks a second dialog.
        if (Input.GetKeyDown(KeyCode.Escape) && !DialogPrefab.activeSelf && !TouchScreenKeyboard.visible) {
            string str = isPlayerPref ? "Setup saved. Go back to main menu?"
                : status == GameStatus.GameEnds ? "Go back to lobby?" : "Are you sure to quit ongoing battle?";

            // In layout-editor mode, YES saves the layout instead of sending quit to the server.
            SetDialog(str, () => { if (!isPlayerPref) Send("quit|" + clientID); else SavePrefs(); BackToGameRooms(); },
                        () => { DestroyDialog(); },
                        "YES", "NO", false);
        }

        if (TouchScreenKeyboard.isSupported && keyboard != null) {
            // While visible, the on-screen keyboard owns the text, so it is copied into the chat
            // field each frame and the placeholder is cleared.
            if (TouchScreenKeyboard.visible) { 
                input.text = keyboard.text; placeHolder.text = string.Empty; 
            }
            // Done with an empty field does nothing, and a cancelled or emptied keyboard is closed
            // without sending.
            if (keyboard.done && !string.IsNullOrEmpty(input.text)) {
                if (!(string.IsNullOrEmpty(keyboard.text) || keyboard.wasCanceled)) { SendChatMessage(); }
                keyboard.text = string.Empty;
                keyboard.active = false;
            }
        }
    }
    /// <summary>
    /// Both callbacks set the flag on either focus change or pause, so Update rebuilds the turn
    /// clock on the next frame after any return.
    /// </summary>
    void OnApplicationFocus(bool focus) { homePressed = true; }
    void OnApplicationPause(bool pause) { homePressed = true; }

    /// <summary>
    /// Zero stops the Update countdown, which only runs above one second.
    /// </summary>
    public void stopTimer()  {  timeoutSeconds = 0; timerText.text = "-:--";  }
    public void startTimer(string msDiff) {
        // Only corrects a running clock, so after the result or a time-out it stays stopped.
        if (timeoutSeconds <= 0) { return; }
        // msDiff is milliseconds to deduct, e.g. "4500" gives 121 - 4 = 117 s; a d / 1000 outside
        // the Int16 range makes Convert.ToInt16 throw.
        int d = Convert.ToInt32(msDiff.Trim());
        startTimer(Convert.ToInt16(d / 1000));
        // Runs after the overload, so this saveTick always wins: the turn began d ms ago.
        saveTick = DateTime.UtcNow.Ticks - (d * TimeSpan.TicksPerMillisecond);
    }
    public void startTimer(short deductionInSeconds) {
        // A zero deduction means the turn starts now; otherwise the caller sets saveTick.
        if (deductionInSeconds == 0) { saveTick = DateTime.UtcNow.Ticks; }
        timeoutSeconds = TWOMINS - deductionInSeconds;
    }

    string secToMin(int seconds) {
        // e.g. 125 gives 2 and 5, shown as 2:05.
        int minutes = seconds / 60;
        int secs = seconds % 60;
        return minutes + ":" + (secs < 10 ? "0" + secs.ToString() : secs.ToString());
    }

    void SavePrefs() {
        // Stores rows 0 to 2 in order as one comma list; rows past the third are not saved.
        int[][] arr = b.arrBoard;
        List<int> temp = new List<int>();
        temp.AddRange(arr[0]);
        temp.AddRange(arr[1]);
        temp.AddRange(arr[2]);
        List<string> list = temp.ConvertAll(x => x.ToString());
        PlayerPrefs.SetString("arrBoard", String.Join(",", list.ToArray()));
    }

    public void BackToGameRooms() {
        sm.StopBeat(); sm.StopGameMusic(); sm.PlayLongshot();
        sm.DestroyBoardFx();
        // Empties the client's pending message strings before leaving.
        if (c != null) { c.msgQueue = c.doubleSend = string.Empty; }
        DestroyDialog();
        Mover m = cameraTransform.gameObject.GetComponent<Mover>();
        m.isLooping = false; m.isCompleted = false;
        // Destroys this screen's object through the static Instance.
        Destroy(Instance.gameObject);
    }

    /// <summary>
    /// Clearing isWhiteTurn and setting GameEnds finishes the match; the clock is stopped by
    /// callers such as the time-out path, not here.
    /// </summary>
    public void GameEnds() { sm.StopGameMusic(); b.isWhiteTurn = false; DestroyDialog(); status = GameStatus.GameEnds; }

    float SCREENWIDTH;
    Transform cameraTransform;
    bool isSliding;

    bool isAI;
    AIManager aim;

    public void GBtnClick() {
        GetComponentInChildren<Button>().gameObject.SetActive(false);
        if (isAI) {
            // Setting Player1 first makes StartIfReady advance straight to Player2, so an AI match
            // begins as soon as the board is confirmed.
            status = GameStatus.Player1;
            aim.OpponentReady();
        } else {
            int[][] arr = b.arrBoard;
            List<int> temp = new List<int>();
            temp.AddRange(arr[2]);
            temp.AddRange(arr[1]);
            temp.AddRange(arr[0]);
            // Joining rows 2, 1, 0 and then reversing sends rows 0 to 2 in order with each row
            // mirrored: [1,2],[3,4],[5,6] become 2,1,4,3,6,5.
            temp.Reverse();
            List<string> list = temp.ConvertAll(x => x.ToString());

            Send("arrBoard", clientID + "|" + String.Join(",", list.ToArray()));
            // Input stays locked while waiting, because DestroyDialog and UpdateConStatus keep it
            // locked while status is Player1 and ImReady is set.
            b.isInputDisabled = true;
            ImReady = true;
        }
        StartIfReady();
    }

    public void StartIfReady() {
        // The first call moves Setup to Player1 and any later call moves to Player2, so the game
        // starts on the second ready signal, whichever side sends it.
        status = (status == GameStatus.Setup) ? GameStatus.Player1 : GameStatus.Player2;
        if (status == GameStatus.Player1) {
            string str;
            if (ImReady) { str = "Wait for opponent's setup."; } 
            else {
                // While the swipe-or-tap dialog is still unanswered, it is left in place rather
                // than replaced by the opponent-ready notice.
                if (!PlayerPrefs.HasKey("isSwipe")) { return; }
                else { str = "Opponent is ready."; } 
            }
            SetDialog(str, null, null, "OK", "Cancel");
        } else if (status == GameStatus.Player2) {
            DestroyDialog();
            b.SetRowPieces(5, 7);
            ChatButton.SetActive(true);
            GuideButton.SetActive(true);
            s.gameObject.SetActive(true);
            s.onValueChanged.AddListener((float a) => { ChangeCameraAngle(); });
            // The game phase restarts the clock at 121 s and records saveTick, so time spent
            // paused can be subtracted.
            timeoutSeconds = TWOMINS;
            saveTick = DateTime.UtcNow.Ticks;
            sm.StartGameMusic();
        }
    }

    public void hiLightSlider() {
        // Finds the highlight even while inactive; ChangeCameraAngle later finds it only while
        // active.
        s.GetComponentInChildren<Image>(true).gameObject.SetActive(true);
    }

    void ChangeCameraAngle() {
        // The first slider move while the highlight shows hides it and saves the View key, after
        // which prefsView skips this check.
        if (!prefsView) {
            Image hiLight = s.GetComponentInChildren<Image>();
            if(hiLight.name == "hiLight") {
                prefsView = true;
                hiLight.gameObject.SetActive(false);
                PlayerPrefs.SetInt("View", 1);
            }
        }
        // A slider value of 0 puts the camera at z 7, 1 puts it at z 1, and the resting 0.5 puts
        // it at z 4.
        cameraTransform.position = new Vector3(4.5f, 7.5f, Mathf.Lerp(7, 1, s.value));
    }

    public void OpenChat() {
        // This is ignored while a dialog shows, which is why SetDialog closes panels before
        // activating the dialog.
        if (DialogPrefab.activeSelf) { return; }

        if (isChatOpen) {
            ChatRoom.transform.position = hideChat; b.isInputDisabled = false;
            ChatBtnText.text = "CHAT";
        } else {
            // Chat and guide share one screen spot, so opening either closes the other through its
            // own toggle.
            if (isGuideOpen) { OpenGuide(); }
            chatCtr = 0;
            ChatBtnText.text = "X";
            ChatBtnText.color = yellow;
            ChatRoom.transform.position = chatPositon; b.isInputDisabled = true;
        }
        isChatOpen = !isChatOpen;
    }

    public void OpenGuide() {
        if (DialogPrefab.activeSelf) { return; }

        if (isGuideOpen) {
            GuideBox.transform.position = hideChat; b.isInputDisabled = false;
            GuideBtnText.text = "GUIDE";
        } else {
            if (isChatOpen) { OpenChat(); }
            GuideBtnText.text = "X";
            GuideBox.transform.position = chatPositon; b.isInputDisabled = true;
        }
        isGuideOpen = !isGuideOpen;
    }

    public void OpenKeyboard() { keyboard = TouchScreenKeyboard.Open(input.text, TouchScreenKeyboardType.Default, false, false, false, false, "Type Message"); }

    public void SendChatMessage() {
        if (input.text == string.Empty) { return; }
        // Whether to echo is decided before sending; without a connected socket, the text stays in
        // the field, and AI mode never touches c.
        bool echo = isAI || (c.socket != null && c.socket.Connected);
        Send("pm|" + clientID + "|" + input.text);
        if (echo) {  PrintPM(clientName + " : " + input.text); input.text = string.Empty; placeHolder.text = "Type Message"; }
    }

    TouchScreenKeyboard keyboard; //for devices that support touchscreen keyboard
    Text input, placeHolder;
    public Transform chatMessageContainer;
    public GameObject messagePrefab;

    bool isChatOpen, isGuideOpen;
    int chatCtr;
    /// <summary>
    /// Each limit is one second over, so the first tick shows 3:00 or 2:00.
    /// </summary>
    const int THREEMINS = 181, TWOMINS = 121;
    /// <summary>
    /// timeoutSeconds is 0 when stopped and above 1 while running; oneSecond gathers frame time
    /// until it passes one second.
    /// </summary>
    float oneSecond, timeoutSeconds;
    Text ChatBtnText, GuideBtnText;
    Color yellow;
    public GameObject ChatButton, GuideButton, timer;
    Text timerText;
    bool ImReady = false;
    /// <summary>
    /// UTC ticks at which the running turn clock began, used to rebuild it after the app was away.
    /// </summary>
    long saveTick;
    bool homePressed;

    public bool prefsView;
    public GameObject DialogPrefab, ChatRoom, GuideBox;
    public GameObject goBtn0, goBtn1;
    public Transform goBtn2;
    public GameObject goDialogTxt;
    public Slider s;
    public GameObject prefHolder;

    Vector3 centerButton;

    SoundManager sm;

    public void PrintPM(string msg) {
        sm.PlayPm();
        // The unread count grows only while chat is closed, and OpenChat resets it.
        if (!isChatOpen) {
            chatCtr++;  ChatBtnText.text = "CHAT*" + chatCtr;  ChatBtnText.color = Color.red;
        }
        GameObject go = Instantiate(messagePrefab);
        // Bubbles are about 78.6% of screen width, e.g. about 849 px on a 1080 px screen.
        go.GetComponent<LayoutElement>().preferredWidth = SCREENWIDTH * 0.7857f;
        Transform t = go.transform;
        t.SetParent(chatMessageContainer);
        Text text = go.GetComponentInChildren<Text>();
        text.text = msg;
        text.fontSize = 35;
        go.GetComponent<Button>().enabled = false;
    }

    public Vector3 chatPositon, hideChat;

    public void UpdateConStatus(string txt) {
        if(isAI) { return; }

        if (isPlayerPref) { return; }

        // A non-empty txt is a banner message and locks input; an empty txt unlocks it unless a
        // panel, a dialog or the wait after ready still needs it locked.
        bool turnOff = !string.IsNullOrEmpty(txt);
        if (!turnOff) {
            if (isGuideOpen || isChatOpen || DialogPrefab.activeSelf || status == GameStatus.Player1 && ImReady) { turnOff = true;  }
        }
        b.isInputDisabled = turnOff;

        if (txt == string.Empty) {
            if (conStatus.activeSelf) { conStatus.SetActive(false); }
        } else {
            conStatus.SetActive(true);
            conStatus.GetComponentInChildren<Text>().text = txt;
        }
    }

    public void DestroyDialog() { 
        if (DialogPrefab.activeSelf) {
            DialogPrefab.SetActive(false);
            // After closing, input stays locked only while waiting for the opponent's setup.
            b.isInputDisabled = status == GameStatus.Player1 && ImReady;
        }
    }

    public void SetDialog(string dialogTxt, UnityAction btn0 = null, UnityAction btn1 = null, string btnTxt0 = "OK",
                            string btnTxt1 = "Cancel", bool firstTime = false) {
        sm.PlayDialog();

        // Panels close first because OpenChat and OpenGuide do nothing once the dialog is active.
        if (isChatOpen) {
            if (TouchScreenKeyboard.isSupported && keyboard != null) { keyboard.active = false; }
            OpenChat();
        }
        if (isGuideOpen) { OpenGuide(); }

        DialogPrefab.SetActive(true);
        b.isInputDisabled = true;

        // First-run mode swaps in the swipe/tap buttons and replaces the caller's actions.
        if (firstTime) {
            prefHolder.SetActive(true);
            goBtn0.SetActive(false); goBtn1.SetActive(false);
            Button[] pref = prefHolder.GetComponentsInChildren<Button>();

            btn0 = () => { SetSwipeTap(true); }; btn1 = () => { SetSwipeTap(false); };
            pref[0].onClick.AddListener(btn0);
            pref[1].onClick.AddListener(btn1);
        } else {
            // Clearing listeners each time stops earlier dialogs' actions from firing, and a null
            // first action just closes the dialog.
            if (btn0 == null) { btn0 = () => { DestroyDialog(); }; }
            goBtn0.GetComponent<Button>().onClick.RemoveAllListeners();
            goBtn0.GetComponent<Button>().onClick.AddListener(btn0);
            goBtn0.GetComponent<Button>().onClick.AddListener(sm.PlayYes);
            goBtn0.GetComponentInChildren<Text>().text = btnTxt0;
            goBtn0.transform.position = centerButton;

            // One-button dialogs keep goBtn0 centred, while two-button dialogs move it to goBtn2's
            // spot.
            if (btn1 == null) { goBtn1.SetActive(false); } else {
                goBtn1.SetActive(true);
                goBtn1.GetComponent<Button>().onClick.RemoveAllListeners();
                goBtn1.GetComponent<Button>().onClick.AddListener(btn1);
                goBtn1.GetComponent<Button>().onClick.AddListener(sm.PlayNo);
                goBtn1.GetComponentInChildren<Text>().text = btnTxt1;
                goBtn0.transform.position = goBtn2.position;
            }
        }
        goDialogTxt.GetComponent<Text>().text = dialogTxt;
    }

    void SetSwipeTap(bool isSwipe) {
        // Restores the normal dialog buttons hidden by the first-run layout.
        prefHolder.SetActive(false); goBtn0.SetActive(true); goBtn1.SetActive(true);
        DestroyDialog();
        b.isSwipe = isSwipe;
        PlayerPrefs.SetInt("isSwipe", isSwipe ? 1 : 0);
    }

    void Send(string msg) {
        // In AI mode c is never assigned, so the message is dropped.
        if (!isAI) {
            c.Send(msg);
        }
    }
    void Send(string ev, string msg) {
        if (!isAI) {
            c.Send(ev, msg);
        }
    }
}

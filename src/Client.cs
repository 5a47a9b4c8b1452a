/*
 * Holds the TCP connection to the game server and turns its text messages into lobby, chat and
 * match actions. Messages are "event|fields" strings, each ended by '+'. Update polls the stream,
 * ReadData cuts the input at the last '+', and OnIncomingData dispatches each message, answering
 * most with a "conf" acknowledgement. Outgoing data goes through Send, which keeps the last move
 * or board message for resending after a reconnect and holds one message while disconnected until
 * the next "p" send releases it. The opponent's board and moves are written into Board.Instance.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Client : MonoBehaviour
{
    public static Client Instance { get; set; }

    public string clientName, id, room;
    /// <summary>
    /// Set to Player2 after a move is sent and to Player1 after one is received. Incoming moves are
    /// ignored while it is Player1, so a repeated move is applied only once.
    /// </summary>
    private WhosTurn who;

    private bool socketReady;
    public TcpClient socket;
    public string HOST;
    public int PORT;
    private NetworkStream stream;
    private StreamWriter writer;
    private Board b;
    private GameManager gm;
    public GameUI gui;
    /// <summary>
    /// True when the opponent's board arrived before a GameUI existed.
    /// </summary>
    public bool ArrBoardNoUI;
    /// <summary>
    /// A single slot for a message that could not be sent; a later one overwrites it.
    /// </summary>
    public string msgQueue;
    /// <summary>
    /// The last move or arrBoard message sent, resent after a reconnect and cleared whenever data
    /// arrives.
    /// </summary>
    public string doubleSend;
    private string unfinishedData = string.Empty;

    /// <summary>
    /// Ids the server reported as unavailable.
    /// </summary>
    private List<string> pulledUsers = new List<string>();

    void Start()
    {
        // The connection object survives scene loads.
        DontDestroyOnLoad(gameObject);
        gm = GameManager.Instance;
    }

    public bool ConnectToServer(bool forceConnect = false)
    {
        // Returns false at once when already connected, unless forceConnect is set. Otherwise it
        // drops the old stream objects, reconnects, and returns whether that worked.
        if (socketReady && !forceConnect)
            return false;

        socketReady = false;
        CloseNetworkObjects();

        try{
            socket = new TcpClientWithTimeout(HOST, PORT , 5000).Connect();
            stream = socket.GetStream();
            writer = new StreamWriter(stream);
            socketReady = true;
            // When nothing is queued but a move or board message went unanswered, that message is
            // sent again.
            if (msgQueue == string.Empty && doubleSend != string.Empty)
            {					//reconnect but not timeout
                Send(doubleSend);
                doubleSend = string.Empty;
            }
        }
        catch (Exception){ if (socket != null) { socket.Close(); }}
        return socketReady;
    }

    private void CloseNetworkObjects()
    {
        if (writer != null) { writer.Close(); }
        if (stream != null) { stream.Close(); }
        if (socket != null) { socket.Close(); }
        writer = null;
        stream = null;
        socket = null;
        unfinishedData = string.Empty;
    }

    void Update()
    {
        // Polls once per frame and reads only when data is waiting, so a frame without data never
        // blocks.
        if (socketReady && stream != null)
            if (stream.DataAvailable)
            {
                string data = ReadData();
                if (!string.IsNullOrEmpty(data))
                    OnIncomingData(data);
            }
    }

    private string ReadData()
    {
        // A single read can hold several '+'-terminated messages or only part of one; the
        // unterminated rest is kept and put in front of the next read.
        Byte[] bytes = new Byte[socket.ReceiveBufferSize];
        int length = stream.Read(bytes, 0, socket.ReceiveBufferSize);
        // With "a|" kept from before and "1+b|2+c" read now, this returns "a|1+b|2+" and keeps
        // "c".
        string data = unfinishedData + Encoding.ASCII.GetString(bytes, 0, length);
        int end = data.LastIndexOf('+') + 1;
        unfinishedData = data.Substring(end);
        return data.Substring(0, end).Trim();
    }

    public void Send(string ev, string msg)
    {
        // Sending a move means waiting for the opponent's move.
        if (ev == "move")
            who = WhosTurn.Player2;
        Send(ev + "|" + msg);

        if (ev == "move" || ev=="arrBoard")
            doubleSend = ev + "|" + msg;
    }

    public void Send(string data)
    {
        // With no connected socket the message is dropped, except that move, arrBoard, end and pm
        // messages are kept in msgQueue.
        if (socket == null || (socket != null && !socket.Connected))
        {
            string ev = data.Split('|')[0];
            if (ev == "move" || ev == "arrBoard" || ev == "end" || ev == "pm")
                msgQueue = data;// revival

            if (GameUI.Instance != null && gui == null)
                gui = GameUI.Instance;

            return;

        }

        // The first "p" message after that carries the queued message instead, and the queue is
        // then emptied.
        if (data.Split('|')[0] == "p")
        {
            data = !string.IsNullOrEmpty(msgQueue) ? msgQueue : data;//was in bad connection
            msgQueue = string.Empty;
        }
        if (writer != null)
        {
            // Each message is ended with '+', which ReadData on the other side uses to split
            // messages.
            writer.Write(data + "+");
            writer.Flush();
        }

    }

    private void OnIncomingData(string data)
    {
        // Any incoming data ends the wait for a reply, so the pending resend is dropped.
        doubleSend = string.Empty;
        gm.broken = false;
        Debug.Log("Client:" + data);

        string[] aData = data.Split('+');
        int timerCount = data.Split(new string[] { "timer|" }, StringSplitOptions.None).Length - 1;
        int counter = 0;
        // The text after the final '+' is empty, so the loop stops one element short.
        for (int i = 0, max = aData.Length; i < max - 1; i++)
        {
            string[] d = aData[i].Trim().Split('|');
            // A message identical to the one before it becomes "default", which no case handles.
            if (i > 0 && aData[i] == aData[i - 1])
                d[0] = "default";
            // When several timer messages arrive together, only the last one is used; with three,
            // the first two are ignored.
            if (timerCount > 1 && d[0] == "timer")
            {
                counter++;
                if (counter != timerCount)
                    d[0] = "default";
            }
            switch (d[0])
            {
                case "logSuccess":
                    gm.PrintChatMessage(d[1], d[2] + " joined.", d[2]);
                    pushUser(d[1], d[2]);
                    break;

                case "avail":
                    string[] users = d[1].Split(',');
                    // Users arrive as "id#name" entries joined by commas, and the last entry is
                    // skipped just like the final message element.
                    for (int j = 0, maxusers = users.Length; j < maxusers - 1; j++)
                    {
                        string[] currUser = users[j].Split('#');
                        gm.PrintAvailUser(currUser[0], currUser[1]);
                    }
                    break;
                case "chat":
                    gm.PrintChatMessage(d[1], d[2] + " : " + d[3], d[2]);
                    pushUser(d[1], d[2]);
                    break;
                case "left":
                    gm.PrintChatMessage(d[1], d[2] + " left.", d[2]);
                    break;
                case "pull":
                    pullUser(d[1]);
                    break;
                case "push":
                    pushUser(d[1], d[2]);
                    break;
                case "awol":
                    break;
                case "pm":
                    // Answers with "conf", the client id and the event name to acknowledge
                    // receipt.
                    Send("conf|" + id + "|" + d[0]);
                    gui.PrintPM(d[2] + " : " + d[4]);
                    break;
                case "challenge":
                    {
                        Send("conf|" + id + "|" + d[0]);
                        gm.CreateDialog(d[2] + " challenged you!",
                        delegate
                        {
                            // Each button checks the socket first, so no reply is sent while
                            // disconnected.
                            if (socket == null || !socket.Connected)
                                return;
                            Send("accept|" + id + "|" + d[1]);
                            gm.StartGame(false);
                        }, delegate
                        {
                            if (socket == null || !socket.Connected)
                                return;
                            Send("decline|" + id + "|" + d[1]);
                            gm.DestroyDialog();
                        }, "Accept", "Decline", true);
                        break;
                    }
                case "accept":
                    Send("conf|" + id + "|" + d[0]);
                    gm.StartGame(false);
                    break;
                case "decline":
                    Send("conf|" + id + "|" + d[0]);
                    gm.DestroyDialog();
                    break;
                case "arrBoard":
                    Send("conf|" + id + "|" + d[0]);
                    b = Board.Instance;
                    if (b == null)
                        break;
                    ArrBoardNoUI = false;
                    int[] tempArrBoard = d[4].Split(',').Select(int.Parse).ToArray();
                    // The board needs at least 27 values from 0 to 15 holding no more than 21
                    // pieces, which fits Board's BlackPieces slots. Otherwise the message is
                    // dropped after the acknowledgement.
                    if (tempArrBoard.Length < 27 || tempArrBoard.Take(27).Any(v => v < 0 || v > 15) || tempArrBoard.Take(27).Count(v => v > 0) > 21)
                        break;
                    int[][] mainArrBoard = b.arrBoard;
                    int tempctr = 0;
                    // Values fill rows 7, 6 and 5 in that order, so the opponent's first row lands
                    // on the far row while the columns keep their order.
                    for (int i1 = 7; i1 >= 5; i1--)
                    {
                        for (int j1 = 0; j1 < 9; j1++)
                        {
                            mainArrBoard[i1][j1] = tempArrBoard[tempctr++];
                            Debug.Log("row: " + i1 + ", col: " + j1 + ", " + mainArrBoard[i1][j1]);
                        }
                    }
                    who = WhosTurn.Start;

                    gui = GameUI.Instance;
                    // When no GameUI exists yet, ArrBoardNoUI records that the board is waiting
                    // for one.
                    if (gui == null)
                        ArrBoardNoUI = true;
                    else
                        gui.StartIfReady();

                    break;
                case "move":
                    // b is set only by an arrBoard message, so any move that arrives before it is
                    // ignored.
                    if (b == null || who == WhosTurn.Player1)
                        break;
                    who = WhosTurn.Player1;
                    b.KalabanMove(d[4].Split(',').Select(int.Parse).ToArray());
                    break;

                case "quit":
                    {
                        Send("conf|" + id + "|" + d[0]);
                        gui = GameUI.Instance;
                        if (gui == null)
                            break;
                        gui.stopTimer();

                        gui.SetDialog(d[2] + " disconnected. Go back to lobby?",
                            delegate
                            {
                                gui.BackToGameRooms();
                            }, delegate
                            {
                                gui.GameEnds();
                            }, "YES", "NO", false);

                        break;
                    }
                case "timer":
                    Send("conf|" + id + "|" + d[0]);
                    gui = GameUI.Instance;
                    if (gui == null)
                        break;
                    // The timer value is passed on as the received string.
                    gui.startTimer(d[4]);
                    break;
                case "cancel":
                    gm.DestroyDialog();
                    break;
            }

        }

    }

    public bool isAvailable(string userid)
    {
        // True unless the server has pulled the user.
        return !pulledUsers.Contains(userid);
    }

    private void pullUser(string userid)
    {
        // Adds the id only once and removes the user from the available list.
        if (!pulledUsers.Contains(userid))
            pulledUsers.Add(userid);
        gm.AvailList(userid, string.Empty, false);
    }

    private void pushUser(string userid, string username)
    {
        // Clears the pulled state and lists the user as available again.
        pulledUsers.Remove(userid);
        gm.AvailList(userid, username, true);
    }

    void OnApplicationQuit()
    {
        // Tells the server this client is leaving.
        Send("exitApp", id);
    }
}

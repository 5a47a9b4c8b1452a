/*
 * Runs a two-player board game on an 8-row by 9-column grid. arrBoard holds each square's rank
 * value, with 0 for empty and 15 for the flag, and pieces holds the matching scene objects. Start
 * loads the local layout into rows 0–2 and spawns it; until SetRowPieces(5, 7) brings in the
 * opponent's rows, isSetup lets the player rearrange pieces inside those rows. Update turns mouse
 * input into SelectPiece and TryMove calls, and TryMove judges a move and passes a six-value move
 * set to sendMove, which sends it and applies it through performMove. Opponent moves arrive in
 * KalabanMove, are reflected into local coordinates and take the same performMove path.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class Board : MonoBehaviour
{
    /// <summary>
    /// Indexed by rank: a local piece of value v uses entry v - 1 and an opponent piece uses entry
    /// v + 14, so values 1 to 15 on both sides need entries 0 to 29.
    /// </summary>
    public GameObject[] prefabPieces;
    public GameObject prefabFire;
    public GameObject prefabArrow;
    public GameObject prefabGlow;
    public bool isInputDisabled;
    /// <summary>
    /// Indexed [row][column]. Rows 0–2 hold the local side and rows 5–7 the opponent's; each value
    /// is 0 for empty or a rank from 1 to 15.
    /// </summary>
    public int[][] arrBoard = new int[8][];

    private GameObject lastMoveArrow;
    private GameUI gui;
    /// <summary>
    /// Count pieces already sent to each side's graveyard, which sets where the next one is placed.
    /// </summary>
    private int whiteDeadctr;
    private int blackDeadctr;
    private SoundManager sm;
    private bool isAI;
    private AIManager aim;

    public static Board Instance { get; set; }

    /// <summary>
    /// Tile under the cursor, or (-1, -1) when the ray misses the board.
    /// </summary>
    private Vector2 mouseOver;
    /// <summary>
    /// Tile where the current selection started; reset to (-1, -1) after each move or cancel.
    /// </summary>
    private Vector2 startDrag;

    /// <summary>
    /// Centres a piece in its tile and lifts it onto the board surface.
    /// </summary>
    private Vector3 PIECEOFFSET = new Vector3(0.5f, 0.555f, 0.5f);
    private int xBOARDLENGTH = 9;
    private int yBOARDLENGTH = 8;
    private Piece selectedPiece;

    /// <summary>
    /// One glow per direction from the selected piece; unused glows are parked at the world origin.
    /// </summary>
    private GameObject[] moveGlows = new GameObject[4];
    /// <summary>
    /// Filled in spawn order by SetRowPieces so the opponent's pieces can be turned over when the
    /// game ends.
    /// </summary>
    private Transform[] BlackPieces = new Transform[21]; // Black team pieces 21

    /// <summary>
    /// Indexed [row, column], mirroring arrBoard.
    /// </summary>
    public Piece[,] pieces = new Piece[8, 9];

    /// <summary>
    /// True while the local player may move; it also decides whether MovePiece snaps a piece into
    /// place or animates it.
    /// </summary>
    public bool isWhiteTurn = true;
    /// <summary>
    /// While set, Update animates this piece and reads no input.
    /// </summary>
    private Piece pcSlowMove;
    private Client c;
    private bool opponentFlagHome, ownFlagHome, attackerDead, defenderDead;
    public bool isSwipe;
    private Vector2 startClick;
    public bool isSetup;

    // Use this for initialization
    void Start()
    {
        sm = SoundManager.Instance;
        Instance = this;
        isAI = GameManager.Instance.isAI;
        if (!isAI)
            c = Client.Instance;

        // The layout must be loaded before SetRowPieces reads it. Only the local rows are spawned
        // here, and isSetup stays true until the opponent's rows arrive.
        SetArrBoard();
        SetRowPieces(0, 2);
        isSetup = true;

        // The saved preference selects swipe mode; otherwise the board works in click mode.
        if (PlayerPrefs.HasKey("isSwipe") && PlayerPrefs.GetInt("isSwipe") == 1)
            isSwipe = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (pcSlowMove != null)
        {
            Vector3 destination = pcSlowMove.destination - pcSlowMove.transform.position;
            // Dividing by a delta-time term makes the step size depend on frame time, but never more
            // than the rest of the way; the final position is set by the Go timeout.
            pcSlowMove.transform.position += destination / Mathf.Max(1f, 45 * Time.deltaTime);
        }
        else
        {
            UpdateMouseOver();
            if (isInputDisabled)
            {
                // While input is disabled, a held selection is dropped and sent back to its start
                // tile.
                if (selectedPiece != null)
                    cancelMove((int)startDrag.x, (int)startDrag.y);//call cancel if u moved a piece when input is disabled
            }
            else if (isWhiteTurn || isSetup)
            {
                int x = (int)mouseOver.x;
                int y = (int)mouseOver.y;

                // In swipe mode the selected piece follows the cursor until the button is
                // released.
                if (selectedPiece != null && isSwipe)
                    UpdatePieceDrag(selectedPiece);
                // Swipe mode selects on press and moves on release. Click mode records the press
                // tile and acts only when the release lands on the same tile.
                if (Input.GetMouseButtonDown(0))
                {
                    if (isSwipe)
                        SelectPiece(x, y);
                    else//click only
                        startClick = mouseOver;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    if (isSwipe)
                        TryMove((int)startDrag.x, (int)startDrag.y, x, y);
                    else //click only
                    {
                        if (startClick == mouseOver)
                        {
                            // The first click picks a piece and lifts it 0.35 above the board. A
                            // second click on another tile tries the move from startDrag.
                            if (selectedPiece == null)
                            {
                                SelectPiece(x, y);
                                if (selectedPiece != null)
                                    selectedPiece.transform.position += new Vector3(0, 0.35f, 0);
                            }
                            else
                                TryMove((int)startDrag.x, (int)startDrag.y, x, y);
                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// Ends a slow move after wait seconds by snapping the piece to its destination. Clearing
    /// pcSlowMove lets Update read input again.
    /// </summary>
    private IEnumerator Go(float wait)
    {
        yield return new WaitForSeconds(wait);
        if (pcSlowMove != null)
            pcSlowMove.transform.position = pcSlowMove.destination;
        pcSlowMove = null;
    }

    /// <summary>
    /// Raycasts against the Board layer up to 25 units and truncates the hit's x and z to a tile; a
    /// hit at (3.7, 0, 1.2) gives tile (3, 1).
    /// </summary>
    private void UpdateMouseOver()
    {
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 25.0f, LayerMask.GetMask("Board")))
        {
            mouseOver.x = (int)hit.point.x;
            mouseOver.y = (int)hit.point.z;
        }
        else
        {
            mouseOver.x = -1;
            mouseOver.y = -1;
        }
    }

    private void SetArrBoard()
    {
        //create 8x9 array for actual placements
        for (int i = 0; i < yBOARDLENGTH; i++)
        {
            arrBoard[i] = new int[xBOARDLENGTH];
            if (i > 2)
                Array.Clear(arrBoard[i], 0, xBOARDLENGTH);
        }

        // The saved layout is a comma list read row by row into rows 0–2, nine values per row, so
        // it needs at least 27 numbers.
        if (PlayerPrefs.HasKey("arrBoard"))
        {
            string strArrayBoard = PlayerPrefs.GetString("arrBoard");
            int[] tempArrBoard = strArrayBoard.Split(',').Select(int.Parse).ToArray();
            int tempctr = 0;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < xBOARDLENGTH; j++)
                {
                    arrBoard[i][j] = tempArrBoard[tempctr];
                    tempctr++;
                }
        }
        else
        {
            // Default layout: row 0 holds ranks 15 down to 7, row 1 ranks 6 to 2 and four 1s, and
            // row 2 two more 1s and a 14, which makes 21 pieces.
            arrBoard[2] = new int[9] { 1, 1, 14, 0, 0, 0, 0, 0, 0 };
            arrBoard[1] = new int[9] { 6, 5, 4, 3, 2, 1, 1, 1, 1 };
            arrBoard[0] = new int[9] { 15, 14, 13, 12, 11, 10, 9, 8, 7 };
        }
    }

    public void SetRowPieces(int from, int to)
    {
        // Starts at -1 and is raised before each opponent piece, so those pieces fill BlackPieces
        // slots 0, 1, 2 and so on in row-major order.
        int blackCtr = -1;
        // from == 5 marks the arrival of the opponent's rows. Setup ends, input is enabled, the AI
        // manager and GUI are fetched, and the four move glows are created before the opponent's
        // pieces spawn.
        if (from == 5) {
            if (isAI)
                aim = AIManager.Instance;
            isSetup = false;
            isInputDisabled = false;
            gui = GameUI.Instance;

            for (int i = 0; i < 4; i++)
            {
                GameObject glow = Instantiate(prefabGlow);
                glow.transform.SetParent(transform);
                moveGlows[i] = glow;
            }
        }
        for (int i = from; i <= to; i++)
        {
            for (int j = 0; j < xBOARDLENGTH; j++)
            {
                int pieceVal = arrBoard[i][j];
                if (pieceVal > 0)//not empty
                {
                    if (i > 4)
                        blackCtr++;
                    GeneratePiece(j, i, blackCtr);
                }
            }
        }
    }

    private void GeneratePiece(int x, int z, int blackCtr)
    {
        // Rows below 3 belong to the local side. A value of 15 in row 0 uses prefab 14, and a
        // value of 1 in row 6 uses prefab 15.
        bool isWhite = z < 3;
        GameObject go = Instantiate(isWhite ? prefabPieces[arrBoard[z][x] - 1] : prefabPieces[arrBoard[z][x] + 14]);
        go.transform.SetParent(transform);
        Piece p = go.GetComponent<Piece>();
        p.isWhitePiece = isWhite;

        if (!isWhite)
            BlackPieces[blackCtr] = p.transform;
        // The piece is registered in pieces before MovePiece places it in the world.
        pieces[z, x] = p;

        MovePiece(p, x, z);
    }

    /// <summary>
    /// x is the column and y the row, which maps to world z. On the local turn, and during setup
    /// while isWhiteTurn stays true, the piece is placed at once; on the opponent's turn Update
    /// animates it and Go finishes it after 0.5 seconds.
    /// </summary>
    private void MovePiece(Piece p, int x, int y)
    {
        if (isWhiteTurn)
            p.transform.position = (Vector3.right * x) + (Vector3.forward * y) + PIECEOFFSET;
        else
        {
            pcSlowMove = p;
            pcSlowMove.destination = new Vector3(x, 0, y) + PIECEOFFSET;
            StartCoroutine(Go(0.5f));
        }
    }

    private void SelectPiece(int x, int y)
    {
        if (x < 0 || x >= xBOARDLENGTH || y < 0 || y >= yBOARDLENGTH)
        {
            // Out of Bounds
            return;
        }
        else
        {
            Piece p = pieces[y, x];

            // Only local pieces can be selected. After setup, a glow marks each orthogonal
            // neighbour that is empty or holds an opponent piece, using glow slots 0–3 for row +
            // 1, row - 1, column + 1 and column - 1.
            if (p != null && p.isWhitePiece)
            {
                selectedPiece = p;
                if (!isSetup)
                {
                    if (y != yBOARDLENGTH - 1) //HorizRight
                        if (arrBoard[y + 1][x] == 0 || (arrBoard[y + 1][x] != 0 && !pieces[y + 1, x].isWhitePiece))
                            AvailableMove(y + 1, x, 0);
                    if (y != 0) //HorizLeft
                        if (arrBoard[y - 1][x] == 0 || (arrBoard[y - 1][x] != 0 && !pieces[y - 1, x].isWhitePiece))
                            AvailableMove(y - 1, x, 1);

                    if (x != xBOARDLENGTH - 1) //VertUp
                        if (arrBoard[y][x + 1] == 0 || (arrBoard[y][x + 1] != 0 && !pieces[y, x + 1].isWhitePiece))
                            AvailableMove(y, x + 1, 2);
                    if (x != 0) //VertDown
                        if (arrBoard[y][x - 1] == 0 || (arrBoard[y][x - 1] != 0 && !pieces[y, x - 1].isWhitePiece))
                            AvailableMove(y, x - 1, 3);
                }
            }
        }
        // Recorded even when the tile holds no selectable piece, so TryMove's source is always the
        // last pressed tile. An out-of-bounds press returns earlier and leaves the value
        // unchanged.
        startDrag = mouseOver;
    }

    private void AvailableMove(int y, int x, int pos)
    {
        // The glow sits at the tile centre at height 0.46, just above the board.
        moveGlows[pos].transform.position = new Vector3(x + 0.5f, 0.46f, y + 0.5f);
    }

    private void UpdatePieceDrag(Piece p)
    {
        RaycastHit hit;
        // Without a board hit, the piece keeps its last position.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 25.0f, LayerMask.GetMask("Board")))
            p.transform.position = hit.point + new Vector3(0, 0.35f, 0);
    }

    /// <summary>
    /// Checks the move from (x1, y1) to (x2, y2), turns any battle into the two values that remain,
    /// and hands them to sendMove. On failure it puts the piece back and may select the clicked
    /// piece instead. aiMove takes the mover from the source square, because AI moves have no mouse
    /// selection.
    /// </summary>
    public void TryMove(int x1, int y1, int x2, int y2, bool aiMove = false)
    {
        bool allowed = false;
        int[] tempArrFromTo = new int[2];
        bool reSelect = false;

        // Sanity Check
        if (x2 >= 0 && x2 < xBOARDLENGTH && y2 >= 0 && y2 < yBOARDLENGTH)//in bounds
            if (!(x1 == x2 && y1 == y2))//only allowed to move
            {
                // During setup any other tile in rows 0–2 is allowed. A taken tile means a swap,
                // which performMove handles.
                if (isSetup && y2 < 3)
                    allowed = true;
                else
                {
                    if (!isSetup)//white turn
                        if (((Mathf.Abs(y2 - y1) == 1) && (x1 == x2)) || ((Mathf.Abs(x2 - x1) == 1) && (y1 == y2)))//movement allowed below
                        {
                            allowed = true;
                            if (pieces[y2, x2] != null && pieces[y1, x1] != null)//not empty box
                                if (pieces[y2, x2].isWhitePiece == pieces[y1, x1].isWhitePiece)//not same team
                                {
                                    allowed = false;
                                    // In click mode, clicking another of the player's own pieces
                                    // switches the selection to it.
                                    if (!isSwipe)
                                        reSelect = true;
                                }
                        }
                        else if (!isSwipe && !isSetup)//not a valid move on click only
                            if (pieces[y2, x2] != null)//not empty box
                                if (pieces[y2, x2].isWhitePiece == pieces[y1, x1].isWhitePiece)//not same team
                                    reSelect = true;//on single click move and previous tile was same team new tile is reselected
                }
            }


        if (aiMove)
            selectedPiece = pieces[y1, x1];

        if (allowed && selectedPiece != null)
        {
            if (lastMoveArrow != null)
                Destroy(lastMoveArrow);
            int fromVal = arrBoard[y1][x1];
            int toVal = arrBoard[y2][x2];
            // Goal row for a flag: the far row 7 for the local side, or row 0 for the AI's pieces.
            int flagrowpos = 7;
            if (isAI && !isWhiteTurn)
                flagrowpos = 0;

            if (toVal > 0)//no salpakan on EMPTY
            {
                tempArrFromTo = Salpakan(fromVal, toVal);

                // A losing flag becomes -1 instead of 0, and performMove reads that as a lost
                // game.
                if (fromVal == 15)//if flag is defender
                {
                    if (tempArrFromTo[0] == 0)//and lost
                        tempArrFromTo[0] = -1;//change to WhiteFlagInflictor
                }
                else if (toVal == 15 && tempArrFromTo[1] == 0)//if flag is attacker
                    tempArrFromTo[1] = -1;

                fromVal = tempArrFromTo[0];
                toVal = tempArrFromTo[1];

                // Zero covers both a lost attack and a draw, so no attacker survives to be moved.
                if (fromVal == 0)//DRAW
                    selectedPiece = null;
            }
            else if (fromVal == 15 && y2 == flagrowpos) //if flag
                toVal = -2;

            // A flag that steps onto an empty square of its goal row was marked -2 above, and
            // performMove treats that as the flag reaching home.
            sendMove(y1, x1, y2, x2, fromVal, toVal);
        }
        else
        {
            Debug.LogWarning("invalid " + (aiMove ? "AI " : "user ") + "move");
            Debug.Log(new Vector2(x1, y1));
            Debug.Log(new Vector2(x2, y2));
            cancelMove(x1, y1);
            // reSelect is set only when the target holds a piece of the same side, so SelectPiece
            // finds a piece there.
            if (reSelect)
            {
                SelectPiece(x2, y2);
                selectedPiece.transform.position += new Vector3(0, 0.35f, 0);
            }
        }
    }

    private void sendMove(int ay, int ax, int by, int bx, int aVal, int bVal)
    {//move trigger send
        // The order is source row, source column, target row, target column, the attacker's result
        // and the defender's result.
        int[] o = { ay, ax, by, bx, aVal, bVal };
        // Outside setup the move goes out as "move|clientID|" followed by the six numbers joined
        // by commas. During setup it is applied only locally.
        if (!isSetup)
        {
            string[] movesetString = { ay.ToString(), ax.ToString(), by.ToString(), bx.ToString(), aVal.ToString(), bVal.ToString() };
            Send("move", gui.clientID + "|" + string.Join(",", movesetString));
            gui.startTimer(0);
        }
        performMove(o);
    }

    public void KalabanMove(int[] moveSet)
    {
        // Rejects sets shorter than six, squares off the board, and results outside -1 to 15 for
        // the attacker or -2 to 15 for the defender.
        if (moveSet == null || moveSet.Length < 6)
            return;
        if (!IsOnBoard(moveSet[0], moveSet[1]) || !IsOnBoard(moveSet[2], moveSet[3]))
            return;
        if (moveSet[4] < -1 || moveSet[4] > 15 || moveSet[5] < -2 || moveSet[5] > 15)
            return;

        isWhiteTurn = false;
        // The opponent's view is turned 180 degrees: row y becomes 7 - y and column x becomes 8 -
        // x, so (0, 0) becomes (7, 8).
        for (int i = 0; i < 4; i++)
            moveSet[i] = (i % 2 == 0) ? 7 - moveSet[i] : 8 - moveSet[i];//reflect board

        gui.startTimer(0);
        performMove(moveSet);
        // Acknowledges the received move to the server.
        Send("conf", gui.clientID + "|move");
    }

    private bool IsOnBoard(int y, int x)
    {
        return y >= 0 && y < yBOARDLENGTH && x >= 0 && x < xBOARDLENGTH;
    }

    /// <summary>
    /// Shared by local, AI and remote moves. It removes the losers, moves the survivor, updates
    /// arrBoard, checks for the end of the game, then flips the turn if the game goes on.
    /// </summary>
    private void performMove(int[] moveSet)
    {
        // An opponent move carries no selection, so the mover is read from its source square.
        if (!isWhiteTurn)
            selectedPiece = pieces[moveSet[0], moveSet[1]];

        // The flag has reached its goal row. The win is not given now; opponentFlagHome and
        // ownFlagHome let the other side reply for one turn, and the result is checked after that
        // reply.
        if (moveSet[5] == -2)
        {//victory
            // Set to 0 so the empty target is handled like a normal move below.
            moveSet[5] = 0;
            if (!isWhiteTurn)
                opponentFlagHome = true;
            else
                ownFlagHome = true;
        }

        bool moveAllowed = true;
        bool hasExplosion = false;
        attackerDead = defenderDead = false;
        // A value of -1 means a lost flag. Both -1 and 0 send the attacker to the graveyard and
        // stop it from moving.
        if (moveSet[4] == 0 || moveSet[4] == -1)//attacker lost
        {
            moveAllowed = false;//no move on dead
            attackerDead = true;
            Piece piece = pieces[moveSet[0], moveSet[1]];
            if (piece != null)
            {
                RemoveFromBoard(piece);
                pieces[moveSet[0], moveSet[1]] = null;
            }
        }

        if (moveSet[5] == 0 || moveSet[5] == -1)//defender lost
        {
            defenderDead = true;
            Piece piece = pieces[moveSet[2], moveSet[3]];
            if (piece != null)
            {
                RemoveFromBoard(piece);
                pieces[moveSet[2], moveSet[3]] = null;
            }
        }

        if (moveAllowed)
        {
            // A setup move onto another of the player's own pieces swaps them. The displaced piece
            // slides to the source through pcSlowMove and Go, and the selected piece snaps to the
            // target.
            if ((isSetup) && moveSet[5] != 0)
            {
                pcSlowMove = pieces[moveSet[2], moveSet[3]];
                pieces[moveSet[2], moveSet[3]] = selectedPiece;
                pieces[moveSet[0], moveSet[1]] = pcSlowMove;
                pcSlowMove.destination = new Vector3(moveSet[1], 0, moveSet[0]) + PIECEOFFSET;
                StartCoroutine(Go(0.5f));
            }
            else
            {
                //put piece in destination
                pieces[moveSet[2], moveSet[3]] = selectedPiece;
                pieces[moveSet[0], moveSet[1]] = null;
            }
            MovePiece(selectedPiece, moveSet[3], moveSet[2]);
        }

        // The defender survived, so only the source square is emptied and the target keeps its
        // value.
        if (!moveAllowed && moveSet[5] != 0 && moveSet[5] != -1)//AttackerLost but not DRAW and not flagOutOfBounds
        {
            arrBoard[moveSet[0]][moveSet[1]] = 0;
            hasExplosion = true;
        }
        else
        {
            // Otherwise the target takes the attacker's result and the source takes the
            // defender's. A plain move (v, 0) leaves v on the target and 0 on the source; a win
            // leaves the same but overwrites the defender; a draw (0, 0) empties both; a setup
            // swap (v, w) exchanges them. A stored value that changes in any other way means a
            // piece died, so fire is shown.
            if (arrBoard[moveSet[2]][moveSet[3]] != moveSet[5] || arrBoard[moveSet[0]][moveSet[1]] != moveSet[4])
                hasExplosion = true;
            arrBoard[moveSet[2]][moveSet[3]] = moveSet[4];
            arrBoard[moveSet[0]][moveSet[1]] = moveSet[5];
        }

        selectedPiece = null;
        // Down plus left gives the (-1, -1) sentinel for no start tile.
        startDrag = Vector2.down + Vector2.left;

        // The explosion's slider hint comes before the result, so that the result's dialog replaces it.
        if (hasExplosion)
            ProcessExplosion(attackerDead, defenderDead, moveSet);
        else
            sm.PlayMove();

        // The arrow marks only the opponent's moves.
        if (!isSetup && !isWhiteTurn)
            SetArrow(new Vector2(moveSet[1], moveSet[0]), new Vector2(moveSet[3], moveSet[2]));

        // A captured flag is checked before either flag-home condition, so a flag taken on the
        // reply turn still loses. When the local flag reaches row 7, ownFlagHome is set and the
        // turn flips; on the opponent's next move, unless it captures that flag, whoWon(false)
        // runs and is shown as a win.
        if (moveSet[4] == -1)
            whoWon(false);
        else if (moveSet[5] == -1)
            whoWon(true);
        else if (isWhiteTurn && opponentFlagHome)
            whoWon(false);
        else if (!isWhiteTurn && ownFlagHome)
            whoWon(false);
        // After a result the turn does not flip, so whoWon's cleared isWhiteTurn stands.
        else if (!isSetup)
        {
            isWhiteTurn = !isWhiteTurn;
            // When the AI's analysis of the move returns true, the turn timer stops.
            if (isAI)
                if (aim.AnalyzeMove(!isWhiteTurn, moveSet))
                    gui.stopTimer();
        }

        if (!isSetup)
            //cancel glow
            for (int i = 0; i < 4; i++)
                moveGlows[i].transform.position = Vector3.zero;
    }

    private void RemoveFromBoard(Piece p)
    {
        // Dead pieces line up eight per row off the board: local pieces from z = -1 backwards,
        // opponent pieces from z = 8 onwards. The ninth local loss, with counter 8, goes to column
        // 0 at z = -2.
        if (p.isWhitePiece)
        {
            p.transform.position = new Vector3(whiteDeadctr % 8, 0, -1 - whiteDeadctr / 8) + PIECEOFFSET;
            whiteDeadctr++;
        }
        else
        {
            p.transform.position = new Vector3(blackDeadctr % 8, 0, blackDeadctr / 8 + 8) + PIECEOFFSET;
            blackDeadctr++;
        }
    }

    private void SetArrow(Vector2 fromPos, Vector2 toPos)
    {
        GameObject arrow = Instantiate(prefabArrow);
        arrow.transform.SetParent(transform);
        arrow.transform.position = new Vector3(fromPos.x + 0.5f, 0.46f, fromPos.y + 0.5f);
        arrow.transform.LookAt(new Vector3(toPos.x + 0.5f, 0.555f, toPos.y + 0.5f)); // Look forward first
        arrow.transform.Rotate(new Vector3(-90, 0, 0)); // Then rotate 90 degree to look up
        // Kept so that the next allowed move in TryMove destroys it.
        lastMoveArrow = arrow;

    }

    private void ProcessExplosion(bool attackerDead, bool defenderDead, int[] moveSet)
    {
        // Fire appears on the defender's square when it died, which includes a draw; otherwise it
        // appears on the attacker's square.
        if (defenderDead)
            Explode(moveSet[2], moveSet[3]);
        else if (attackerDead)
            Explode(moveSet[0], moveSet[1]);
    }

    private void Explode(int y, int x)
    {
        // The hint appears only while gui.prefsView is false.
        if (!gui.prefsView)
        {
            gui.SetDialog("You can view destroyed pieces by sliding the camera view on the left.", null, null, "OK", "Cancel", false);
            gui.hiLightSlider();
        }
        // sound
        sm.PlayFire();
        // explode
        GameObject fire = Instantiate(prefabFire);
        fire.transform.SetParent(transform);
        fire.transform.position = new Vector3(x, 0, y + 0.3f) + PIECEOFFSET;
    }

    /// <summary>
    /// attackerWon refers to the move just made, so the text depends on whose move it was. On a
    /// local move an attacker win reads "You win!", and on an opponent move it reads "You lose!".
    /// </summary>
    private void whoWon(bool attackerWon)
    {
        string tempString = String.Empty;
        if (!isWhiteTurn)
            tempString = attackerWon ? "You lose!" : "You win!";
        else
            tempString = attackerWon ? "You win!" : "You lose!";
        // Clearing isWhiteTurn stops Update from taking input once the game is over.
        isWhiteTurn = false;
        tempString += "\nDo you want to go back to lobby or reveal opponents pieces?";
        gui.stopTimer();

        // LOBBY sends "end" and leaves the match. REVEAL ends the game and turns the opponent's
        // pieces face up.
        gui.SetDialog(tempString,
            delegate
            {
                Send("end", gui.clientID);
                gui.BackToGameRooms();
            }, delegate
            {
                gui.GameEnds();
                FlipBlackPieces();
            }, "LOBBY", "REVEAL", false);
    }

    private void FlipBlackPieces()
    {
        // Turns each stored opponent piece 180 degrees about the y axis to reveal it.
        for (int i = 0; i < BlackPieces.Length; i++)
            BlackPieces[i].Rotate(0, 180, 0);
    }

    /// <summary>
    /// Resolves a battle into [attacker result, defender result], each holding the surviving rank
    /// or 0 when removed. Flags count as -1, rank 1 beats 14, and otherwise the higher value wins
    /// while equal values both fall. Examples: 5 vs 3 gives [5, 0], 4 vs 4 gives [0, 0], 1 vs 14
    /// gives [1, 0], 14 vs 1 gives [0, 1], and flag vs flag gives [15, -1]. During setup the values
    /// come back unchanged for a swap.
    /// </summary>
    private int[] Salpakan(int fromVal, int toVal)
    {
        int[] arrFromTo = new int[2];
        if (isSetup)
        { // instahan lang sa pwesto
            arrFromTo[0] = fromVal;
            arrFromTo[1] = toVal;
        }
        else
        {
            fromVal = (fromVal == 15) ? -1 : fromVal;
            toVal = (toVal == 15) ? -1 : toVal;
            switch (fromVal)
            {
                case 1: if (toVal == 14) { toVal = 0; } break;
                case 14: if (toVal == 1) { fromVal = 0; } break;
                case -1: if (toVal == -1) { arrFromTo[1] = toVal = -1; fromVal = 15; } break; //-1 pag lose sa dulo
            }

            if (fromVal > toVal)
                arrFromTo[0] = fromVal;
            else if (fromVal < toVal)
                arrFromTo[1] = toVal;
        }
        return arrFromTo;
    }

    private void cancelMove(int x, int y)
    {
        // Returns the selected piece to (x, y), clears the selection and start tile, and parks the
        // glows after setup.
        if (selectedPiece != null)
            MovePiece(selectedPiece, x, y);//cancel drag and revert
        startDrag = Vector2.down + Vector2.left;
        selectedPiece = null;
        if (!isSetup)//cancel drag
            for (int i = 0; i < 4; i++)
                moveGlows[i].transform.position = Vector3.zero;
    }

    private void Send(string ev, string msg)
    {
        // Against the AI opponent nothing is sent over the network.
        if (!isAI)
            c.Send(ev, msg);
    }

    public void ChatAI(string msg)
    {
        // Shows the message in the GUI's private-message area.
        gui.PrintPM(msg);
    }
}

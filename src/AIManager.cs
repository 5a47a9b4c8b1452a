/*
 * Runs a computer opponent on an 8-row by 9-column grid. OpponentReady fills rows 5 to 7 of the
 * shared Board layout from random templates. It then builds a parallel grid of LunaAI pieces (its
 * own) and TargetAI pieces (the opponent's). AnalyzeMove is fed each resolved move: it removes or
 * relocates pieces, narrows what each opponent piece could be, and runs DoAIMove when isMyTurn is
 * set. DoAIMove recomputes every own piece's nearest targets and open steps, then tries a fixed
 * priority list of strategies ending with MoveFront. Chosen moves and chat lines are stored in
 * fields, and Update sends them to the Board after a countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AIManager : MonoBehaviour {


    /// <summary>
    /// Pieces are indexed as [row y, column x], 8 rows by 9 columns, and empty squares are null.
    /// Every list entry also sits here, and DeletePiece and AnalyzeMove keep grid and lists in
    /// step.
    /// </summary>
    PieceAI[,] Pieces = new PieceAI[8,9];
    public static AIManager Instance { get; set; }

    /// <summary>
    /// IDs for special pieces. TARGETFLAG is looked up among opponent pieces. The others go to own
    /// pieces by value in InstantiateAIPieces: 15 to LUNAFLAG, 13 to HENERAL, 14 to SPY1/SPY2.
    /// </summary>
    const int TARGETFLAG = 100;
    const int LUNAFLAG = 101;
    const int HENERAL = 102;

    /// <summary>
    /// Indices into Evade's four-slot direction array, and their order sets tie-breaking in
    /// mostViableEvade (DOWN first, RIGHT last). Down means a smaller row y, toward rows 0-4 where
    /// opponent pieces start.
    /// </summary>
    const int DOWN = 0;
    const int LEFT = 1;
    const int UP = 2;
    const int RIGHT = 3;

    /// <summary>
    /// Set to 103 for the first value-14 piece found during setup; a second one gets SPY2.
    /// </summary>
    int SPY1 = 0;
    const int SPY2 = 104;
    /// <summary>
    /// ID of the own piece whose evasion was last scheduled; BlockChasers and EatChaser key off it.
    /// </summary>
    int lastChased = 0;

    Board b;
    /// <summary>
    /// Countdown timers in seconds, drained in Update; at or below zero nothing is pending.
    /// </summary>
    float waitBeforeMove = 0.0f;
    float waitBeforeChat = 0.0f;

    List<TargetAI> TargetList = new List<TargetAI>();
    List<LunaAI> LunaList = new List<LunaAI>();
    /// <summary>
    /// LoopLunaAI sets this so the first FillTargets of a pass clears AttackerList, and the rest of
    /// the pass appends to it.
    /// </summary>
    bool restartAttackerList = false;

    /// <summary>
    /// Value of the own piece involved in the move being analyzed, or 0 if none.
    /// </summary>
    int myOrigVal = 0;
    /// <summary>
    /// Number of nearest targets each own piece keeps in a normal pass, and the limit checked on a
    /// target's tracker list.
    /// </summary>
    const int MAXTARGETCOUNT = 4;



    /// <summary>
    /// IDs of own pieces whose nearest target is one square away, rebuilt on each pass.
    /// </summary>
    List<int> AttackerList = new List<int>();
    /// <summary>
    /// Own piece IDs found in a target's path by CanPassThru or moved by GoNear. CheckBlitz reads
    /// last turn's contents before refilling the list.
    /// </summary>
    List<int> SaviorList = new List<int>();
    /// <summary>
    /// Opponent values not yet ruled out, one entry per opponent piece at setup. Each removal takes
    /// out only one matching entry.
    /// </summary>
    List<int> GuessList = new List<int>();


    /// <summary>
    /// Set when Evade found no usable square. CheckThreats treats it as a threat outcome, and
    /// IdentifyBoardStatus or MoveFront clears it.
    /// </summary>
    bool moveExhausted = false;
    /// <summary>
    /// Pending move squares in (x, y) order and chat text, written by TryMove and ChatAI and
    /// consumed by Update.
    /// </summary>
    Vector2 from;
    Vector2 to;
    string msg;


    //Chat
    List<string> MyGeneralDied = new List<string>(new string[] {
        "Awwwwts!",
        "Ouch!",
        "Lakas...",
        "Paalam, Heneral Luna! :\'(",
        "Ha!"
    });

    /// <summary>
    /// ChatAI draws from these lists without replacement, and its choice argument picks the list: 1
    /// MyGeneralDied, 2 TargetSpyDied, 3 MySpyDied, 4 BothSpyDied, 5 BothGeneralDied.
    /// </summary>
    List<string> TargetSpyDied = new List<string>(new string[] {
        "Huli!",
        "Orayt!",
        "Eh he he",
        "Paalam na aking mahal. ;)",
        "Oops!"
    });

    List<string> MySpyDied = new List<string>(new string[] {
        "Aray!",
        "Yun lang.",
        "Tsk",
        "Yoko na!",
        "Artikulo!"
    });

    List<string> BothSpyDied = new List<string>(new string[] {
        "Aba!",
        "Woah",
        "Goodbye!",
        "hhhmmm",
        "Ok"
    });

    List<string> BothGeneralDied = new List<string>(new string[] {
        "HA!",
        "Palaaaa",
        "Aw MacArthur!",
        "Artikulo Uno!",
        "****!"
    });

    List<string> waiting = new List<string>(new string[] {
        "hhmmm",
        "hmmmmf!",
        "kaw na uy!",
        "wr n u d2 n m",
        "tagaaaaaal"
    });

    void Awake() {
        // Set in Awake so other scripts can reach this instance from their Start.
        Instance = this;
    }

    void Start() {
        // Read in Start, which runs after every Awake in the scene.
        b = Board.Instance;
    }

    void Update() {
        // Each timer fires once, when it drops below zero, and stays negative until TryMove or
        // ChatAI sets it again.
        if (waitBeforeMove > 0.0f) {
            waitBeforeMove -= Time.deltaTime;
            // Sends the from/to pair last stored by TryMove; any later TryMove call before this
            // point replaces earlier ones.
            if (waitBeforeMove < 0.0f)
                TryMove(true);
        }
        if (waitBeforeChat > 0.0f)
        {
            waitBeforeChat -= Time.deltaTime;
            if (waitBeforeChat < 0.0f)
                b.ChatAI(msg);
        }
    }
    /// <summary>
    /// Gate for CheckEatFlag, false by default.
    /// </summary>
    bool isFlagIdentified = false;

    /// <summary>
    /// Must run before any AnalyzeMove, because the strategies read the lists and grid it builds.
    /// </summary>
    public void OpponentReady() {
        SetAIBoard();
        InstantiateAIPieces();
    }

    void SetAIBoard() {
        // One template set per own row: set 0 fills row 7, set 1 row 6 and set 2 row 5, each
        // taking one of its four rows at random.
        int[][][] rowTemplates = new int[][][] {
            new int[][] {
                new int[] {00, 00, 00, 09, 05, 10, 00, 00, 00},
                new int[] {10, 00, 00, 00, 09, 00, 00, 00, 05},
                new int[] {00, 00, 05, 00, 09, 00, 10, 00, 00},
                new int[] {00, 00, 09, 00, 05, 00, 10, 00, 00}
            },

            new int[][] {
                new int[] {07, 08, 04, 03, 01, 01, 02, 15, 14},
                new int[] {01, 14, 15, 02, 04, 07, 03, 08, 01},
                new int[] {15, 14, 02, 01, 04, 08, 01, 07, 03},
                new int[] {08, 01, 07, 04, 03, 15, 14, 02, 01},
            },

            new int[][] {
                new int[] {01, 13, 01, 06, 01, 11, 14, 12, 01},
                new int[] {01, 14, 01, 12, 01, 11, 01, 13, 06},
                new int[] {13, 01, 12, 11, 01, 01, 14, 06, 01},
                new int[] {06, 14, 12, 01, 13, 01, 11, 01, 01},
            }
        };

        int pos = 7;
        int srcIndex = 0;
        // pos runs 7, 6, 5 while srcIndex runs 0, 1, 2. The chosen arrays are stored by reference,
        // and they are rebuilt on every call, so the swap below edits only this call's arrays.
        while (pos > 4) {
            int randomIndex = UnityEngine.Random.Range(0, 4);
            b.arrBoard[pos] = rowTemplates[srcIndex][randomIndex];
            pos--;
            srcIndex++;
        }

        // Half the time the 14 in row 5 trades places with a random square of row 6. If that
        // square holds 15, the layout stays as drawn. Every row-5 template holds one 14, so
        // IndexOf finds it.
        int swapSpy = UnityEngine.Random.Range(0, 2);
        if (swapSpy > 0) {
            int spyPos = Array.IndexOf(b.arrBoard[5], 14);
            int rnd = UnityEngine.Random.Range(0, 9);
            if (b.arrBoard[6][rnd] == 15)
                return;

            b.arrBoard[5][spyPos] = b.arrBoard[6][rnd];
            b.arrBoard[6][rnd] = 14;

        }
    }

    void InstantiateAIPieces() {
        bool billyFoFlag = false;

        // Range(1, 10) yields 1 to 9, so the flag is true for 4 to 9, six chances in nine. It is
        // passed to every LunaAI.
        int rollDie = UnityEngine.Random.Range(1, 10);
        if (rollDie > 3) {
            billyFoFlag = true;
        }


        int[][] arrBoard = b.arrBoard;
        int targetIndex = 0;
        int pieceId;
        LunaAI newPiece;
        // Rows are read upward from 0, so every opponent square (rows 0-4) is numbered before the
        // own squares (rows 5-7) read the same counter.
        for (int y = 0; y < 8; y++) {
            for (int x = 0; x < 9; x++) {
                int pieceVal = arrBoard[y][x];
                if (pieceVal != 0) {
                    if (y > 4) {
                        switch (pieceVal) {
                            case 13:
                                pieceId = HENERAL;
                                break;
                            case 14:
                                // The first value-14 piece gets 103 and records it in SPY1; any
                                // later one gets SPY2.
                                if (SPY1 == 0)
                                    pieceId = SPY1 = 103;
                                else
                                    pieceId = SPY2;
                                break;
                            case 15:
                                pieceId = LUNAFLAG;
                                break;
                            default:
                                // Post-increment, so plain own pieces continue from where the
                                // opponent numbering stopped. With 21 targets numbered 1-21, the
                                // first plain own piece also gets 21. PieceIndex searches only one
                                // list per call, so the lists are never matched against each
                                // other.
                                pieceId = targetIndex++;
                                break;
                        }

                        newPiece = new LunaAI(new Vector2(x, y), pieceVal, pieceId, billyFoFlag);
                        Pieces[y, x] = newPiece;
                        LunaList.Add(newPiece);

                    }
                    else {
                        // Pre-increment, so opponent IDs start at 1. The square's value goes into
                        // GuessList, and the TargetAI itself gets only a position and an ID.
                        ++targetIndex;
                        GuessList.Add(pieceVal);
                        TargetAI newTarget = new TargetAI(new Vector2(x, y), targetIndex);
                        Pieces[y, x] = newTarget;
                        TargetList.Add(newTarget);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Orders targets nearest first by Manhattan distance from position to comp, so comp must be
    /// set on every element before sorting. Equal distances compare as 0, so their order after
    /// Array.Sort is not fixed.
    /// </summary>
    public class targetOrder : IComparer {
        public targetOrder() { }
        int IComparer.Compare(System.Object a, System.Object b) {
            var c = (TargetAI)a;
            var d = (TargetAI)b;

            int result = 0;
            if (((Mathf.Abs(c.position.x - c.comp.x)) + (Mathf.Abs(c.position.y - c.comp.y))) > (Mathf.Abs(d.position.x - d.comp.x)) + (Mathf.Abs(d.position.y - d.comp.y))) {
                result = 1;
            }
            else {
                if (((Mathf.Abs(c.position.x - c.comp.x)) + (Mathf.Abs(c.position.y - c.comp.y))) < (Mathf.Abs(d.position.x - d.comp.x)) + (Mathf.Abs(d.position.y - d.comp.y))) {
                    result = -1;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Sorts all opponent pieces by distance to l and keeps the nearest four, or all of them when
    /// noLimit is set. l is recorded as a tracker of each kept target, and the number kept is
    /// returned. With an empty TargetList nothing is kept, 0 is returned and nearestTargetDistance
    /// keeps its old value.
    /// </summary>
    int FillTargets(LunaAI l, bool noLimit = false) {
        IComparer myComparer = new targetOrder();

        int targetCount = TargetList.Count;
        int maxTargets = MAXTARGETCOUNT;
        TargetAI[] targetArr = TargetList.ToArray();


        int[] keys = new int[targetCount];
        for (int i = 0; i < targetCount; i++) {
            // comp is written on the shared TargetAI objects, so the comparer measures from l. The
            // next FillTargets for another piece overwrites it.
            targetArr[i].comp = l.position;
            keys[i] = i + 1;
        }
        Array.Sort(targetArr, keys, myComparer);


        l.targets.Clear();


        // Only the first call after LoopLunaAI sets the flag clears the list, so one pass collects
        // attackers from every piece.
        if (restartAttackerList) {
            restartAttackerList = false;
            AttackerList.Clear();
        }


        if (noLimit == true) {
            maxTargets = targetCount;
        }

        int actualTargetCount = 0;
        for (; actualTargetCount < maxTargets && actualTargetCount < targetCount; actualTargetCount++) {
            TargetAI t = targetArr[actualTargetCount];
            // The first sorted entry is the nearest. Distance 1 means it is orthogonally adjacent,
            // and l joins AttackerList once.
            if (actualTargetCount == 0) {
                l.nearestTargetDistance = GetDistance(l.position, t.position);
                if (l.nearestTargetDistance == 1) {
                    if (!AttackerList.Contains(l.Id)) {
                        AttackerList.Add(l.Id);
                    }
                }
            }

            l.targets.Add(t);
            int trackingCount = t.trackers.Count;
            // When a target already holds more than four trackers, its last entry is dropped
            // before l is considered; l is added only if not already present.
            if (trackingCount > MAXTARGETCOUNT) {
                t.trackers.RemoveAt(trackingCount - 1);
            }
            if (!t.trackers.Contains(l)) {
                t.trackers.Add(l);
            }
        }
        return actualTargetCount;
    }

    /// <summary>
    /// Narrows opponent values from a clash's outcome and the own value myOrigVal, and queues a
    /// chat reaction. If both pieces fell, one copy of myOrigVal leaves GuessList. If only the
    /// opponent fell, an own 1 rules out 14 and an own 2 rules out 1. If only the own piece fell,
    /// the survivor is marked dirty and given bounds.
    /// </summary>
    void UpdateGuesses(bool targetDead, bool lunaDead, int[] moveSet) {

        if (targetDead == true && lunaDead == true) {
            if (myOrigVal > 8 && myOrigVal < 14) {
                ChatAI(5);
            } else if (myOrigVal == 14) {
                ChatAI(4);
            }
            GuessList.Remove(myOrigVal);
        } else if (targetDead == true && lunaDead == false) {
            if (myOrigVal == 1) {
                ChatAI(2);
                GuessList.Remove(14);
            } else if (myOrigVal == 2) {
                GuessList.Remove(1);
            }
        } else if (targetDead == false && lunaDead == true) {

            TargetAI target;
            int targetIndex;
            // The own piece is already deleted, so the opponent survivor is whichever of the two
            // squares still holds a piece; the striker square is tried first.
            if (Pieces[moveSet[0], moveSet[1]] != null)
                targetIndex = PieceIndex(PieceType.Target, Pieces[moveSet[0], moveSet[1]].Id, "UpdateGuesses");
            else
                targetIndex = PieceIndex(PieceType.Target, Pieces[moveSet[2], moveSet[3]].Id, "UpdateGuesses");

            if (targetIndex > -1)
                target = TargetList[targetIndex];
            else
                return;

            target.dirty = true;
            // Losing an own 14 pins the survivor to exactly 1. Otherwise its minimum becomes the
            // smallest value above myOrigVal still in GuessList: myOrigVal 5 with GuessList {3, 7,
            // 9} gives MinVal 7.
            if (myOrigVal == 14) {
                ChatAI(3);
                target.MaxVal = 1;
                target.MinVal = 1;
            } else {

                target.MinVal = BasedOnGuessList(myOrigVal + 1);
            }

            if (myOrigVal > 8 & myOrigVal < 14) {
                ChatAI(1);
            }

        }

    }

    /// <summary>
    /// Searches upward from original for a value still in GuessList, and past 15 falls back to
    /// myOrigVal + 1. With GuessList {2, 4} and original 6, it climbs 6 to 15, finds none and
    /// returns myOrigVal + 1.
    /// </summary>
    int BasedOnGuessList(int original)
    {
        if (original > 15)
            return myOrigVal + 1;

        if (GuessList.Contains(original))
            return original;

        return BasedOnGuessList(original + 1);
    }

    /// <summary>
    /// Returns the piece's position in LunaList or TargetList by ID. If absent, it logs a warning
    /// naming the caller fName and returns -1.
    /// </summary>
    int PieceIndex(PieceType pt, int id, string fName) {

        int index;

        if (pt == PieceType.Luna)
        {
            index = LunaList.FindIndex(delegate (LunaAI p) { return p.Id == id;  });
        }
        else
        {
            index = TargetList.FindIndex(delegate (TargetAI p) {    return p.Id == id;});
        }

        if (index > -1)
            return index;

        Debug.LogWarning("out of index error: " + fName);
        return index;
    }

    /// <summary>
    /// Same ID lookup within a tracker list, returning -1 without logging when the ID is absent.
    /// </summary>
    int TrackerIndex(List<LunaAI> trackerList, int id, string fName) {
        int index = trackerList.FindIndex(delegate (LunaAI p) { return p.Id == id; });

        if (index > -1)
            return index;

        return index;
    }

    /// <summary>
    /// One pass over all own pieces, refreshing their nearest targets, AttackerList and allowed
    /// steps; the strategies in IdentifyBoardStatus read these results.
    /// </summary>
    void LoopLunaAI() {
        restartAttackerList = true;
        int lunaCount = LunaList.Count;
        LunaAI l;
        for (int i = 0; i < lunaCount; i++) {
            l = LunaList[i];
            FillTargets(l);
            UpdateMovables(l);
        }
    }

    /// <summary>
    /// Removes the piece at [y, x] from its list and clears the square. A removed own piece is also
    /// taken out of every target's trackers. If the piece is not found in its list, the square is
    /// left unchanged.
    /// </summary>
    void DeletePiece(int y, int x) {
        PieceAI p = Pieces[y, x];
        int pieceIndex = PieceIndex(p.pType, p.Id, "DeletePiece");
        if (pieceIndex < 0)
            return;


        if (p.pType == PieceType.Luna)  {
            LunaList.RemoveAt(pieceIndex);

            int targetCount = TargetList.Count;
            for (int i = 0; i < targetCount; i++) {
                int trackIndex = TrackerIndex(TargetList[i].trackers, p.Id, "DeletePiece,Deleting tracker");
                if (trackIndex > -1)
                    TargetList[i].trackers.RemoveAt(trackIndex);

            }
        } else
            TargetList.RemoveAt(pieceIndex);
        Pieces[y, x] = null;
    }

    /// <summary>
    /// moveSet holds striker row, striker column, recipient row, recipient column, then the
    /// striker's and recipient's outcome, where 0 marks a removed piece. Returns true only for the
    /// -1 packet, and false after analyzing a move.
    /// </summary>
    public bool AnalyzeMove(bool isMyTurn, int[] moveSet) {
        if (moveSet[4] == -1 || moveSet[5] == -1) //WELCOME PACKAGE
            return true;

        bool executeMove = true;
        bool targetDead = false;
        bool lunaDead = false;

        PieceAI strikerPiece = Pieces[moveSet[0], moveSet[1]];
        PieceAI recipientPiece = Pieces[moveSet[2], moveSet[3]];

        myOrigVal = 0;

        // With isMyTurn set, the own value is read from the recipient square, otherwise from the
        // striker square. Both casts assume an own piece sits there.
        if (isMyTurn) {
            if (recipientPiece != null)
                myOrigVal = ((LunaAI)recipientPiece).val; // striker piece
        } else {
            if (strikerPiece != null)
                myOrigVal = ((LunaAI)strikerPiece).val;
        }


        // A removed striker leaves nothing to move, so the grid update below is skipped.
        if (moveSet[4] == 0 || moveSet[4] == -1) {
            executeMove = false;
            if (strikerPiece != null) {
                if (strikerPiece.pType == PieceType.Luna) {
                    lunaDead = true;
                } else {
                    targetDead = true;
                }
                DeletePiece(moveSet[0], moveSet[1]);
            }
        }
        // Removing the recipient does not block the move: when only the recipient falls, the
        // striker advances into its square.
        if (moveSet[5] == 0 || moveSet[5] == -1) {
            if (recipientPiece != null) {
                if (recipientPiece.pType == PieceType.Luna) {
                    lunaDead = true;
                } else {
                    targetDead = true;
                }
                DeletePiece(moveSet[2], moveSet[3]);

            }
        }

        // Grid and list position change together. The Vector2 is built in (x, y) order, the
        // reverse of moveSet's row-then-column order.
        if (executeMove == true) {
            Pieces[moveSet[2], moveSet[3]] = strikerPiece;
            Pieces[moveSet[0], moveSet[1]] = null;

            UpdatePiecePosition(strikerPiece.Id, strikerPiece.pType,
                new Vector2(moveSet[3], moveSet[2]));
        }

        // Runs after the grid changes, which UpdateGuesses relies on to find the surviving piece.
        UpdateGuesses(targetDead, lunaDead, moveSet);

        // A reply is planned only when isMyTurn is true; otherwise the call just updates state.
        if (isMyTurn) {
            DoAIMove();
        }
        return false;
    }

    void UpdatePiecePosition(int id, PieceType pType, Vector2 newPos) {
        int pieceIndex = PieceIndex(pType, id, "UpdatePiecePosition");
        if (pieceIndex < 0)
            return;

        if (pType == PieceType.Luna)
            LunaList[pieceIndex].position = newPos;
        else
            TargetList[pieceIndex].position = newPos;
    }

    /// <summary>
    /// Down and up test rows y - 1 and y + 1; right and left test columns x + 1 and x - 1.
    /// </summary>
    void UpdateMovables(LunaAI l) {
        int x = (int)l.position.x;
        int y = (int)l.position.y;

        l.ResetMovable();


        if (CheckIfStepable(x, y - 1, l)) {
            l.canMoveDown = true;
            l.isMovable = true;
        }

        if (CheckIfStepable(x, y + 1, l)) {
            l.canMoveUp = true;
            l.isMovable = true;
        }

        if (CheckIfStepable(x + 1, y, l)) {
            l.canMoveRight = true;
            l.isMovable = true;
        }

        if (CheckIfStepable(x - 1, y, l)) {
            l.canMoveLeft = true;
            l.isMovable = true;
        }
    }

    /// <summary>
    /// A square is steppable when it is on the board and either empty or holding an opponent piece.
    /// Meeting an own piece resets l.adjacents to that one piece, so after UpdateMovables only the
    /// last blocking neighbour checked remains.
    /// </summary>
    bool CheckIfStepable(int x, int y, LunaAI l) {

        if (y > 7 || x > 8 || y < 0 || x < 0)
            return false;


        PieceAI p = Pieces[y, x];
        if (p == null)
            return true;
        if (p.pType == PieceType.Target)
            return true;
        l.adjacents.Clear();
        l.adjacents.Add(((LunaAI)p));
        return false;
    }


    void DoAIMove() {
        // A 3 s default delay, which any TryMove call from the strategies replaces with its own
        // wait. The pass must finish before IdentifyBoardStatus, which reads its targets and
        // flags.
        waitBeforeMove = 3.0f;
        LoopLunaAI();
        IdentifyBoardStatus();
    }

    /// <summary>
    /// Aims at the LUNAFLAG piece's nearest opponent, walking that opponent's trackers nearest
    /// first. If lastChased is the flag, the first adjacent tracker other than the flag attacks
    /// (4-5 s). If a non-adjacent tracker follows the adjacent flag in the order and LunaList holds
    /// one piece, the flag itself attacks (2-6 s).
    /// </summary>
    bool EatChaser() {


        LunaAI luna = LunaList.Find(delegate (LunaAI f) { return f.Id == LUNAFLAG; });
        TargetAI t = luna.targets[0];


        // comp is set to the target's square on every tracker so lunaOrder sorts them nearest
        // first.
        IComparer myComparer = new lunaOrder();

        int trackerCount = t.trackers.Count;
        LunaAI[] trackerArr = t.trackers.ToArray();


        int[] keys = new int[trackerCount];
        for (int i = 0; i < trackerCount; i++) {
            trackerArr[i].comp = t.position;
            keys[i] = i + 1;
        }
        Array.Sort(trackerArr, keys, myComparer);


        LunaAI tracker;
        LunaAI prevHiNear = null;
        for (int i = 0; i < trackerCount; i++) {
            tracker = trackerArr[i];
            int distance = GetDistance(tracker.position, t.position);
            if (distance == 1) {
                if (tracker.Id == LUNAFLAG) {
                    prevHiNear = tracker;
                } else {
                    if (lastChased == LUNAFLAG) {
                        TryMove(tracker.position, t.position, UnityEngine.Random.Range(4f, 5f));
                        return true;
                    }
                }
            } else if (prevHiNear != null) {
                if (LunaList.Count == 1) {
                    TryMove(prevHiNear.position, t.position, UnityEngine.Random.Range(2f, 6f));
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same nearest-first comparison as targetOrder, applied to own pieces measured against comp.
    /// </summary>
    public class lunaOrder : IComparer {
        public lunaOrder() { }
        int IComparer.Compare(System.Object a, System.Object b) {
            var c = (LunaAI)a;
            var d = (LunaAI)b;

            int result = 0;
            if (((Mathf.Abs(c.position.x - c.comp.x)) + (Mathf.Abs(c.position.y - c.comp.y))) > (Mathf.Abs(d.position.x - d.comp.x)) + (Mathf.Abs(d.position.y - d.comp.y))) {
                result = 1;
            }
            else {
                if (((Mathf.Abs(c.position.x - c.comp.x)) + (Mathf.Abs(c.position.y - c.comp.y))) < (Mathf.Abs(d.position.x - d.comp.x)) + (Mathf.Abs(d.position.y - d.comp.y))) {
                    result = -1;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Strategies run in fixed priority and the first to report success ends the turn: winning
    /// moves, blitz defence, threats, blocking, attacking, then advancing.
    /// </summary>
    void IdentifyBoardStatus() {


        if (CheckWinMove())
            return;

        if (CheckBlitz())
            return;

        // A threat with moveExhausted false means an evasion was scheduled. If it is true, no safe
        // square was found, so the flag is reset and a capture is tried. If that fails, the later
        // strategies run.
        if (CheckThreats()) {
            Debug.LogWarning("threat");
            if (moveExhausted == false) {
                return;
            } else {
                moveExhausted = false;
                if (EatChaser())
                    return;

            }
        }


        if (BlockChasers())
            return;

        if (AttackNearest())
            return;


        MoveFront();
    }


    /// <summary>
    /// If the last evaded piece's nearest target is exactly two squares away in a straight line, a
    /// side neighbour steps into the empty square between them (1 s). Chased piece at (3, 6) and
    /// target at (3, 4) give gap (3, 5), and an own piece at (4, 5), else (2, 5), moves in.
    /// Diagonal distance 2 matches neither branch.
    /// </summary>
    bool BlockChasers() {
        int index = PieceIndex(PieceType.Luna, lastChased, "IdentifyBoard BlockChasers");
        if (index > -1) {
            LunaAI c = LunaList.Find(delegate (LunaAI p) { return p.Id == lastChased; });
            if (c.nearestTargetDistance == 2) {
                TargetAI t = c.targets[0];
                int cX = (int)c.position.x;
                int cY = (int)c.position.y;

                if (cX == t.position.x) {
                    int aY = (int)(cY + t.position.y) / 2;
                    if (Pieces[aY, cX] == null) {
                        PieceAI ad;
                        ad = cX+1 < 9 ? Pieces[aY, cX + 1] : null;
                        if (ad != null && ad.pType == PieceType.Luna) {
                            TryMove(ad.position, new Vector2(cX, aY), 1f);
                            return true;
                        }
                        ad = cX-1 > -1 ? Pieces[aY, cX - 1] : null;

                        if (ad != null && ad.pType == PieceType.Luna) {
                            TryMove(ad.position, new Vector2(cX, aY), 1f);
                            return true;
                        }
                    }
                } else if (cY == t.position.y) {
                    int aX = (int)(cX + t.position.x) / 2;
                    if (Pieces[cY, aX] == null) {
                        PieceAI ad;
                        ad = cY + 1 < 8 ? Pieces[cY + 1, aX] : null;
                        if (ad != null && ad.pType == PieceType.Luna) {
                            TryMove(ad.position, new Vector2(aX, cY), 1f);
                            return true;
                        }

                        ad = cY - 1 > -1 ? Pieces[cY - 1, aX] : null;
                        if (ad != null && ad.pType == PieceType.Luna) {
                            TryMove(ad.position, new Vector2(aX, cY), 1f);
                            return true;
                        }
                    }

                }
            }
        }
        return false;
    }

    /// <summary>
    /// The first attacker in AttackerList that IsStronger than its adjacent nearest target attacks
    /// (3-7 s); attackers that are not stronger are skipped.
    /// </summary>
    bool AttackNearest() {
        int attackerCount = AttackerList.Count;

        for (int i = 0; i < attackerCount; i++) {

            LunaAI piece = LunaList.Find(delegate (LunaAI p) { return p.Id == AttackerList[i]; });
            TargetAI t = piece.targets[0];
            if (IsStronger(piece.val, t)) {
                TryMove(piece.position, t.position, UnityEngine.Random.Range(3f, 7f));

                return true;
            } 
        }
        return false;
    }

    /// <summary>
    /// Decides from the target's known bounds. An attacking 1 wins only against MinVal 14, a 14
    /// only against a dirty target, a 15 never, and other values when they exceed MaxVal. Values
    /// 11-13 also attack when MaxVal is below 14 or the target is not dirty.
    /// </summary>
    bool IsStronger(int attacker, TargetAI t) {
        int val = t.MinVal;
        int valMax = t.MaxVal;
        bool isStronger = false;
        switch (attacker) {
            case 01:
                if (val == 14) {
                    isStronger = true;
                }
                break;
            case 14:
                if (t.dirty == true) {
                    isStronger = true;
                }
                break;
            case 15:
                break;
            default:
                if (attacker > valMax) {
                    isStronger = true;
                }
                else if (attacker > 10 && attacker < 14) {
                    if (valMax < 14 || t.dirty == false) {
                        isStronger = true;
                    }
                }
                break;
        }
        return isStronger;
    }

    /// <summary>
    /// Scans rows 7 down to 2 for opponent pieces not marked dirty. One with no own piece in the
    /// widening area above it (CanPassThru) makes a piece from last turn's SaviorList step toward
    /// its column. Such pieces found on row 7 are marked dirty, so this is the last scan that
    /// considers them.
    /// </summary>
    bool CheckBlitz() {
        List<int> oldCopy = new List<int>(SaviorList);
        SaviorList.Clear();
        for (int j = 7; j > 1; j--) {
            for (int i = 0; i < 9; i++) {
                PieceAI p = Pieces[j, i];
                if (p != null && p.pType == PieceType.Target) {
                    if (((TargetAI)p).dirty == false) {
                        if (j == 7) {
                            ((TargetAI)p).dirty = true;
                        }
                        int pX = (int)p.position.x;
                        int pY = (int)p.position.y;
                        if (CanPassThru(pX, pY)) {
                            // Walks last turn's saviors in order, and the first still alive
                            // decides the result through GoNear; each missing one queues
                            // ChatAI(3). Every CanPassThru call in this scan adds the blockers it
                            // finds to the fresh SaviorList.
                            int saveCount = oldCopy.Count;
                            for (int k = 0; k < saveCount; k++) {
                                int index = PieceIndex(PieceType.Luna, oldCopy[k], "CheckBlitz");
                                if (index > -1) {
                                    return GoNear(LunaList[index], pX);
                                }
                                ChatAI(3);

                            }
                        }

                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Moves one column toward toX if that side is open (2 s) and keeps the piece in SaviorList. If
    /// the piece is already in that column or blocked, it queues ChatAI(3) and returns false.
    /// </summary>
    bool GoNear(LunaAI from, int toX) {
        if (from.position.x > toX) {
            if (from.canMoveLeft) {
                TryMove(from.position, from.position + Vector2.left, 2f);
                SaviorList.Add(from.Id);
                return true;
            }
        } else if (from.position.x < toX) {
            if (from.canMoveRight) {
                TryMove(from.position, from.position + Vector2.right, 2f);
                SaviorList.Add(from.Id);
                return true;
            }
        }
        ChatAI(3);
        return false;
    }

    /// <summary>
    /// Looks for own pieces in a cone above (x, y): row y + k covers columns x - k to x + k, capped
    /// at five columns either side. For (4, 3), row 4 checks columns 3-5, row 5 columns 2-6 and row
    /// 6 columns 1-7. Every own piece found goes into SaviorList and marks the path blocked;
    /// scanning does not stop at the first.
    /// </summary>
    bool CanPassThru(int x, int y) {
        PieceAI p;
        bool canPass = true;
        // i is the column offset. stepUp restarts at 1 for each offset and grows by one per row,
        // so offset i is tested only from row y + i upward.
        for (int i = 0; i < 6; i++) {
            int stepUp = 1;
            for (int j = y + 1; j < 8; j++) {

                if (x + i < 9 && i <= stepUp) {
                    p = Pieces[j, x + i];
                    if (p != null && p.pType == PieceType.Luna) {
                        if (!SaviorList.Contains(p.Id))
                            SaviorList.Add(p.Id);
                        canPass = false;
                    }
                }

                if (x - i > -1 && i > 0 && i <= stepUp) {
                    p = Pieces[j, x - i];
                    if (p != null && p.pType == PieceType.Luna) {
                        if (!SaviorList.Contains(p.Id))
                            SaviorList.Add(p.Id);
                        canPass = false;
                    }
                }
                ++stepUp;
            }

        }


        return canPass;
    }

    /// <summary>
    /// Either check returning true ends the turn in IdentifyBoardStatus.
    /// </summary>
    bool CheckWinMove() {


        if (CheckEatFlag())
            return true;

        if (CheckFinishPossible())
            return true;

        return false;

    }

    /// <summary>
    /// Steps the LUNAFLAG piece one row down when its row number is smaller than every opponent
    /// piece's distance to (fX, 0), the row-0 square of its column. It checks the nearest four
    /// first and, once they all pass, loads every target and continues from where it stopped. A
    /// flag at (4, 2) passes against a target at (6, 1) (distance 3) but fails against one at (4,
    /// 1) (distance 1).
    /// </summary>
    bool CheckFinishPossible() {

        LunaAI f = LunaList.Find(delegate (LunaAI p) { return p.Id == LUNAFLAG; });
        int targetCount = f.targets.Count;
        bool canFinish = true;
        bool filledTargets = false;
        int i = 0;
        int fX = (int)f.position.x;
        int fY = (int)f.position.y;
        while (canFinish && i < targetCount) {
            if (fY < GetDistance(f.targets[i].position, new Vector2(fX,0.0f))) {
                i++;
            } else {
                canFinish = false;
                break;
            }

            // The refill runs at most once. FillTargets sorts the same way, so targets already
            // passed stay in front, ties aside; it also refreshes trackers and may add the flag to
            // AttackerList.
            if (!filledTargets && i == targetCount) {
                if (targetCount < TargetList.Count) {
                    targetCount = FillTargets(f, true);
                }
                filledTargets = true;
            }
        }


        if (canFinish && f.canMoveDown) {
            TryMove(f.position, f.position + Vector2.down, UnityEngine.Random.Range(1f, 2f));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reports success when some tracker of the TARGETFLAG opponent piece has it as its adjacent
    /// nearest target; this is checked only once isFlagIdentified is set.
    /// </summary>
    bool CheckEatFlag() {
        if (isFlagIdentified) {
            List<LunaAI> flagTrackers = TargetList.Find(delegate (TargetAI x) { return x.Id == TARGETFLAG; }).trackers;
            int flagTrackerCount = flagTrackers.Count;
            for (int i = 0; i < flagTrackerCount; i++) {
                LunaAI l = flagTrackers[i];
                if (l.nearestTargetDistance == 1 && l.targets[0].Id == TARGETFLAG) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Checks the flag, HENERAL and both spies in that order. The first scheduled evasion returns
    /// true, and a failed evasion also returns true through moveExhausted so the caller can react.
    /// </summary>
    bool CheckThreats() {

        if (FindFlagThreat())
            return true;

        if (moveExhausted == true)
            return true;

        if (FindGenThreat())
            return true;

        if (moveExhausted == true)
            return true;

        if (FindSpyThreat(SPY1))
            return true;

        if (moveExhausted == true)
            return true;

        if (FindSpyThreat(SPY2))
            return true;

        if (moveExhausted == true)
            return true;


        return false;
    }

    /// <summary>
    /// With specificValue 0 only empty neighbours count; a positive value also allows opponent
    /// squares, and CheckAdjacents judges danger for that value. Each examined direction scores 1
    /// if safe or 0 if threatened, and unexamined ones stay -1.
    /// </summary>
    bool Evade(LunaAI l, int specificValue = 0) {

        int pX = (int)l.position.x;
        int pY = (int)l.position.y;

        int[] dir = new int[4] { -1, -1, -1, -1 };

        // Stays true only if no direction was examined, because every CheckAdjacents call resets
        // it.
        moveExhausted = true;
        if (l.canMoveUp) {
            if (specificValue == 0 && Pieces[pY + 1, pX] == null ||
                specificValue > 0)
                dir[UP] = CheckAdjacents(l.position + Vector2.up, specificValue);
        }
        if (l.canMoveLeft) {
            if (specificValue == 0 && Pieces[pY, pX - 1] == null ||
                specificValue > 0)
                dir[LEFT] = CheckAdjacents(l.position + Vector2.left, specificValue);
        }
        if (l.canMoveRight) {
            if (specificValue == 0 && Pieces[pY, pX + 1] == null ||
                specificValue > 0)
                dir[RIGHT] = CheckAdjacents(l.position + Vector2.right, specificValue);
        }
        if (l.canMoveDown) {
            if (specificValue == 0 && Pieces[pY - 1, pX] == null ||
                specificValue > 0)
                dir[DOWN] = CheckAdjacents(l.position + Vector2.down, specificValue);
        }

        if (moveExhausted)
            return false;

        moveExhausted = false; // this is important, sets condition if all moves has been exaust

        // Takes the first safe direction, else the first threatened one. If the square from
        // ForceMove holds a piece, no move is scheduled and moveExhausted is set again.
        int direction = mostViableEvade(dir);
        Vector2 pos = l.ForceMove(direction);


        // Lowering moveMe by 5 makes MoveFront less likely to pick this piece.
        l.moveMe -= 5;

        if (Pieces[(int)pos.y, (int)pos.x] == null) {
            TryMove(l.position, pos, UnityEngine.Random.Range(1f, 2f));
            return true;
        }

        moveExhausted = true;
        return false;
    }

    /// <summary>
    /// Returns the first direction holding the highest score, scanning scores 4 down to 0 and
    /// directions DOWN, LEFT, UP, RIGHT. {0, 1, -1, 1} gives LEFT; all -1 gives 0, DOWN.
    /// </summary>
    int mostViableEvade(int[] dir) {
        for (int i = 4; i > -1; --i) {
            for (int j = 0; j < 4; j++) {
                if (dir[j] == i)
                    return j;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 when stepping to v looks dangerous for value specificValue, else 1. With a
    /// positive value the destination target itself counts: for 1 when its MinVal is 1, for others
    /// when its MinVal is at least that value. Any orthogonal neighbour flagged by CheckIfthreat
    /// also gives 0; the mover's current square is one of them but holds an own piece.
    /// </summary>
    int CheckAdjacents(Vector2 v, int specificValue) {
        moveExhausted = false; //this is also important, disables condition if empty tile is found
        int y = (int)v.y;
        int x = (int)v.x;

        if (specificValue > 0 && Pieces[y, x] != null) {
            if (specificValue == 1 && ((TargetAI)Pieces[y, x]).MinVal == 1) {
                return 0;
            } else if (specificValue != 1 && ((TargetAI)Pieces[y, x]).MinVal >= specificValue) {
                return 0;
            }
        }
        if (y - 1 > -1 && Pieces[y - 1, x] != null && CheckIfthreat(y - 1, x, specificValue))
            return 0;

        if (y + 1 < 8 && Pieces[y + 1, x] != null && CheckIfthreat(y + 1, x, specificValue))
            return 0;

        if (x - 1 > -1 && Pieces[y, x - 1] != null && CheckIfthreat(y, x - 1, specificValue))
            return 0;

        if (x + 1 < 9 && Pieces[y, x + 1] != null && CheckIfthreat(y, x + 1, specificValue))
            return 0;

        return 1;
    }
    /// <summary>
    /// Own pieces never threaten. With value 0 every opponent piece does; with 1 only one whose
    /// MaxVal is 1; otherwise one whose MinVal is at least the value.
    /// </summary>
    bool CheckIfthreat(int y, int x, int specificValue) {
        if (Pieces[y, x].pType == PieceType.Target) {
            if (specificValue == 0) {
                return true;
            } else {
                if (specificValue == 1 && ((TargetAI)Pieces[y, x]).MaxVal == 1) {
                    return true;
                } else if (specificValue != 1 && ((TargetAI)Pieces[y, x]).MinVal >= specificValue) {
                    return true;
                }
            }
        }
        return false;
    }



    /// <summary>
    /// True when none of the four orthogonal neighbours of (x, y) holds an opponent piece.
    /// </summary>
    bool CheckAdjacents2(int y, int x) {
        if (y - 1 > -1 && Pieces[y - 1, x] != null && Pieces[y - 1, x].pType == PieceType.Target)
            return false;

        if (y + 1 < 8 && Pieces[y + 1, x] != null && Pieces[y + 1, x].pType == PieceType.Target)
            return false;

        if (x - 1 > -1 && Pieces[y, x - 1] != null && Pieces[y, x - 1].pType == PieceType.Target)
            return false;

        if (x + 1 < 9 && Pieces[y, x + 1] != null && Pieces[y, x + 1].pType == PieceType.Target)
            return false;

        return true;
    }

    /// <summary>
    /// Only an adjacent nearest opponent counts, and the flag may flee only to empty squares with
    /// no opponent beside them. Returns false once the flag is gone.
    /// </summary>
    bool FindFlagThreat() {

        bool foundThreat = false;

        LunaAI luna = LunaList.Find(delegate (LunaAI x) { return x.Id == LUNAFLAG; });
        if (luna == null) {
            return foundThreat;

        }

        if (luna.nearestTargetDistance == 1) {
            if (Evade(luna)) {
                lastChased = luna.Id;
                foundThreat = true;    
            }
        }

        return foundThreat;
    }

    /// <summary>
    /// HENERAL flees only from an adjacent nearest target whose MinVal is 14, using 14 as the
    /// danger value.
    /// </summary>
    bool FindGenThreat() {

        bool foundThreat = false;


        LunaAI heneral = LunaList.Find(delegate (LunaAI x) { return x.Id == HENERAL; });

        if (heneral == null) {
           
            return foundThreat;
        }

        if (heneral.nearestTargetDistance == 1 &&
            heneral.targets[0].MinVal == 14) {
            if (Evade(heneral, 14)) {
                lastChased = heneral.Id;
                foundThreat = true;
            }
        }

        return foundThreat;
    }

    /// <summary>
    /// A spy flees only from an adjacent nearest target with MinVal 1. Returns false when no own
    /// piece has spyId.
    /// </summary>
    bool FindSpyThreat(int spyId) {

        bool foundThreat = false;


        LunaAI spy = LunaList.Find(delegate (LunaAI x) { return x.Id == spyId; });
        if (spy == null)
            return foundThreat;

        if (spy.nearestTargetDistance == 1 && spy.targets[0].MinVal == 1) {
            if (Evade(spy, 1)) {
                lastChased = spy.Id;
                foundThreat = true;
            }
        }
        return foundThreat;
    }


    /// <summary>
    /// Picks the piece to advance, starting with the first in LunaList. A movable piece replaces
    /// the choice when its moveMe exceeds that of the piece just before it in the list, not the
    /// current choice. The flag is never chosen this way; it is offered an evasion instead, and a
    /// successful one ends the turn.
    /// </summary>
    void MoveFront() {
        int listCount = LunaList.Count;
        LunaAI p = LunaList[0];
        for (int i = 1; i < listCount; i++) {
            LunaAI l = LunaList[i];
            if (l.isMovable == true && l.moveMe > LunaList[i - 1].moveMe) {
                if (l.Id != LUNAFLAG)
                    p = l;
                else {
                    if (Evade(l))
                        return;
                    // A failed evasion here must not leave moveExhausted set for the next CheckThreats.
                    moveExhausted = false;
                }
            }
        }
        // The first piece is used even when not movable if no other qualifies.
        TryMove(p.position, p.MoveFront(), UnityEngine.Random.Range(1f, 2f));
    }

    /// <summary>
    /// Passes the stored squares to Board.TryMove as integers in (x, y) order.
    /// </summary>
    void TryMove(bool execute) {
        b.TryMove((int)from.x, (int)from.y, (int)to.x, (int)to.y, true);
    }


    /// <summary>
    /// Only stores the squares; nothing reaches the Board until Update's countdown ends. Range(1,
    /// 15) yields 1 to 14, so one time in 14 the wait becomes 5-15 s instead.
    /// </summary>
    void TryMove(Vector2 f, Vector2 t, float waitSeconds) {

        if (UnityEngine.Random.Range(1, 15) > 13) {
            waitBeforeMove = UnityEngine.Random.Range(5f, 15f);
        } else {
            waitBeforeMove = waitSeconds;
        }

        from = f;
        to = t;
    }



    void TestPiece() { }
    void Bluff() { }
    void IsMoveValid() { }

    /// <summary>
    /// Manhattan distance truncated to int: (1, 2) to (4, 0) gives 5.
    /// </summary>
    int GetDistance(Vector2 a, Vector2 b) {
        return (int)(Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y));
    }


    /// <summary>
    /// Builds the pending message with the "Luna : " prefix, drawing a random line and removing it
    /// so it is not drawn again. Case 3 falls back to "..." when its list is empty, and a choice
    /// outside 1-5 leaves only the prefix. Update posts it after 1 s; a second call within that
    /// second replaces msg and restarts the timer, so only the latest is posted.
    /// </summary>
    void ChatAI(int choice) {
        int randomIndex = 0;
        msg = "Luna : ";
        switch (choice) {
            case 1:
                randomIndex = UnityEngine.Random.Range(0, MyGeneralDied.Count);
                msg = msg + MyGeneralDied[randomIndex];
                MyGeneralDied.RemoveAt(randomIndex);
                break;
            case 2:
                randomIndex = UnityEngine.Random.Range(0, TargetSpyDied.Count);
                msg = msg + TargetSpyDied[randomIndex];
                TargetSpyDied.RemoveAt(randomIndex);
                break;
            case 3:
                if (MySpyDied.Count > 0) {
                    randomIndex = UnityEngine.Random.Range(0, MySpyDied.Count);
                    msg = msg + MySpyDied[randomIndex];
                    MySpyDied.RemoveAt(randomIndex);
                } else {
                    msg = msg + "...";
                }
                break;
            case 4:
                randomIndex = UnityEngine.Random.Range(0, BothSpyDied.Count);
                msg = msg + BothSpyDied[randomIndex];
                BothSpyDied.RemoveAt(randomIndex);
                break;
            case 5:
                randomIndex = UnityEngine.Random.Range(0, BothGeneralDied.Count);
                msg = msg + BothGeneralDied[randomIndex];
                BothGeneralDied.RemoveAt(randomIndex);
                break;
        }
        waitBeforeChat = 1.0f;
    }
}

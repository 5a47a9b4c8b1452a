/*
 * Holds a piece's value, move destination and whether it is white.
 */
using UnityEngine;

public class Piece : MonoBehaviour {
    public int value;
    public Vector3 destination;
    public bool isWhitePiece;

}

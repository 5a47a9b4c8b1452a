using UnityEngine;

/// <summary>
/// A piece as AIManager sees it: its side, its id and its square as Vector2(column, row).
/// </summary>
public class PieceAI {
	public PieceType pType;
	public int Id;
	public Vector2 position;
}

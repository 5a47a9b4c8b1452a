using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A piece of the computer's side. Directions use AIManager's numbering: DOWN 0, LEFT 1, UP 2, RIGHT 3,
/// where down is decreasing y, toward the other side. AIManager sets the canMove flags each turn.
/// </summary>
public class LunaAI : PieceAI {
	public int val;
	public Vector2 comp;
	public List<TargetAI> targets = new List<TargetAI>();
	public List<LunaAI> adjacents = new List<LunaAI>();
	public int nearestTargetDistance;
	public bool canMoveUp, canMoveDown, canMoveLeft, canMoveRight, isMovable;
	/// <summary>
	/// MoveFront's priority, which it compares with the piece before in the list. Only the front row
	/// (y 5) starts with one, so the front advances first; the opening coin picks the flank: rising to
	/// the right when set, so the rightmost movable front piece goes, else falling, so the first piece goes.
	/// </summary>
	public int moveMe;

	public LunaAI (Vector2 position, int value, int id, bool billyFoFlag) {
		pType = PieceType.Luna;
		this.position = position;
		val = value;
		Id = id;
		moveMe = (int)position.y == 5 ? (billyFoFlag ? (int)position.x : 8 - (int)position.x) : 0;
	}

	public void ResetMovable () {
		canMoveUp = canMoveDown = canMoveLeft = canMoveRight = isMovable = false;
	}

	public Vector2 ForceMove (int direction) {
		switch (direction) {
		case 0:
			return position + Vector2.down;
		case 1:
			return position + Vector2.left;
		case 2:
			return position + Vector2.up;
		default:
			return position + Vector2.right;
		}
	}

	/// <summary>
	/// The neighbouring square in the first direction that this piece can take, down first.
	/// </summary>
	public Vector2 MoveFront () {
		bool[] can = { canMoveDown, canMoveLeft, canMoveUp, canMoveRight };
		for (int direction = 0; direction < 4; direction++) {
			if (can[direction])
				return ForceMove(direction);
		}
		return position;
	}
}

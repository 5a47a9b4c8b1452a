using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A piece of the other side, whose value the computer does not know: it may be anything from 1 to 15
/// until a battle narrows MinVal and MaxVal. trackers are the computer's pieces that have it among
/// their targets; dirty marks a target whose value has been learnt.
/// </summary>
public class TargetAI : PieceAI {
	public Vector2 comp;
	public List<LunaAI> trackers = new List<LunaAI>();
	public bool dirty;
	public int MinVal = 1;
	public int MaxVal = 15;

	public TargetAI (Vector2 position, int id) {
		pType = PieceType.Target;
		this.position = position;
		Id = id;
	}
}

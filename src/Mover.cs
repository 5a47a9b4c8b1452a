using UnityEngine;

/// <summary>
/// Carries the main camera along its rail's nodes, position and rotation, Catmull-Rom or linear by mode.
/// nodes[0] is GameManager's RailTransform (the menu the camera faces) and the last node is above the
/// board, so each run that is not looping goes the other way from the last: StartGame flies the camera
/// to the board and GameUI.BackToGameRooms flies it back.
/// </summary>
public class Mover : MonoBehaviour {
	public Transform[] nodes;
	public PlayMode mode;
	public float duration = 2f;
	public bool isLooping;
	public bool isCompleted;

	private float progress;
	private bool toMenu;

	void Update () {
		if (isCompleted || nodes.Length < 2)
			return;

		progress += Time.deltaTime / duration;
		float t = Mathf.Clamp01(progress);
		Place(toMenu ? 1 - t : t);

		if (progress >= 1) {
			progress = 0;
			if (isLooping)
				return;
			isCompleted = true;
			toMenu = !toMenu;
			// StartGame faded the screen to white; the run shows the board again.
			if (FadeManager.Instance.isShowing)
				FadeManager.Instance.Fade(false, 1f);
			// Back at the menu, the menu music that BoardSetup stopped plays again.
			if (!toMenu)
				SoundManager.Instance.PlayPowerful();
		}
	}

	// p runs from 0 at the first node to 1 at the last.
	void Place (float p) {
		int last = nodes.Length - 1;
		int i = Mathf.FloorToInt(p * last);
		if (i >= last)
			i = last - 1;
		float s = p * last - i;
		Vector3 a = nodes[i].position, b = nodes[i + 1].position;
		if (mode == PlayMode.Catmull) {
			Vector3 before = nodes[i > 0 ? i - 1 : i].position, after = nodes[i + 2 <= last ? i + 2 : last].position;
			transform.position = 0.5f * (2 * a + (b - before) * s + (2 * before - 5 * a + 4 * b - after) * s * s + (3 * a - before - 3 * b + after) * s * s * s);
		} else {
			transform.position = Vector3.Lerp(a, b, s);
		}
		transform.rotation = Quaternion.Slerp(nodes[i].rotation, nodes[i + 1].rotation, s);
	}
}

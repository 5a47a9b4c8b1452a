/*
 * Fades a full-screen image between transparent and opaque white: Fade sets the direction, start
 * value and duration, and each Update moves the blend by deltaTime/duration until it leaves the 0
 * to 1 range.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeManager : MonoBehaviour {
	public Image fadeImage;

	public static FadeManager Instance{ get; set; }

	private bool isInTransition;
	private float transition;
	public bool isShowing;
	private float duration;

	void Awake () {
		Instance = this;
	}

	public void Fade (bool showing, float duration) {
		isShowing = showing;
		isInTransition = true;
		this.duration = duration;
		transition = (isShowing)? 0 : 1;
	}

	void Update () {
		if (!isInTransition) {
			return;
		} else {
			// A zero duration makes the step infinite, so the fade finishes in one frame.
			transition += (isShowing)? Time.deltaTime * (1/duration) : -Time.deltaTime * (1/duration);
			fadeImage.color = Color.Lerp (new Color(1,1,1,0), Color.white, transition);
			if (transition > 1 || transition < 0) {
				isInTransition = false;
				return;
			}
		}
	}
}

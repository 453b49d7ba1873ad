/*
 * Registers the scene camera as a static instance, and keeps its starting background color so
 * ResetBackGround can restore it.
 */
using UnityEngine;

public class MainCam : MonoBehaviour {
	public Camera cam;
	public float ipadSize = 4;
	public static MainCam Inst { get; private set; }
	private Color initColor;

	void Awake() {
		Inst = this;

		// Ratios below 1.5 use ipadSize: 4:3 is about 1.33 and switches, while 16:9 is about 1.78
		// and keeps the scene's size.
		if (Screen.width / (float)Screen.height < 1.5f) {
			cam.orthographicSize = ipadSize;
		}
		initColor = cam.backgroundColor;
	}

	internal void ResetBackGround() {
		cam.backgroundColor = initColor;
	}
}

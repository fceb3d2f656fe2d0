/*
 * Tilts this object's local rotation toward the mouse pointer, by up to range degrees per axis,
 * relative to the rotation captured in Start.
 */
using UnityEngine;

public class TiltWindow : MonoBehaviour {
	public Vector2 range = new Vector2(5, 3);

	Transform trans;
	Vector2 mid = Vector2.zero;
	Quaternion orig;
	
	void Update() {
		Vector3 mp = Input.mousePosition;
		float w = Screen.width*.5f;
		float h = Screen.height*.5f;

		// Maps the pointer to -1..1 from screen centre; a pointer at the right edge gives 1.
		float x = Mathf.Clamp((mp.x - w)/w, -1, 1);
		float y = Mathf.Clamp((mp.y - h)/h, -1, 1);
		// Eases toward the target each frame, so the tilt lags smoothly behind the pointer.
		mid = Vector2.Lerp(mid, new Vector2(x, y), Time.deltaTime*5);
		trans.localRotation = orig * Quaternion.Euler(-mid.y * range.y, mid.x * range.x, 0);
	}
	
	void Start() {
		trans = transform;
		orig = trans.localRotation;
	}
}

/*
 * Drives a close-up camera drawn above lower-depth cameras. It stays at its parent's origin, aims
 * at the model each frame, and narrows its field of view as the model's distance from the world
 * origin grows. It turns itself off when the controller's demo mode is above 1.
 */
using UnityEngine;

public class  CloseUpCam : MonoBehaviour {
	public Controller ctl;
	public GameObject model;

	Vector3 mpos;
	Vector3 dir;


	void Start() {
		GetComponent<Camera>().depth = 2;
		GetComponent<Camera>().nearClipPlane = 1;
		GetComponent<Camera>().farClipPlane = 1201;
	}

	void Update() {
		if(model == null) {
			return;
		}
		if(ctl.demoMode > 1) {
			GetComponent<Camera>().enabled = false;
		}
		GetComponent<Camera>().farClipPlane = 1000;
		if(model != null && ctl.camMode != 4) {
			Vector3 modelPos = model.transform.position;
			float dist = modelPos.magnitude;
			if(dist < 40) {
				dist = 40;
			}
		} else {
			GetComponent<Camera>().nearClipPlane = 1;
			GetComponent<Camera>().farClipPlane = 1000;
		}
		mpos = model.transform.position;
		float mDist = mpos.magnitude;
		if(mDist < 0.1f) {
			mDist = 0.1f;
		}
		if(mDist > 0) {
			// The view narrows with distance: at 120 units the field of view is 60/120 = 0.5
			// degrees, and from 600 units on it stays at the 0.1 floor.
			float fov = 60.0f / mDist;
			if(fov < 0.1f) {
				fov = 0.1f;
			}
			GetComponent<Camera>().fieldOfView = fov;
			transform.LookAt(mpos);
			transform.localPosition = 0 * mpos;
			return;
		}
		dir = mpos.normalized;
		transform.localPosition = mpos - 10 * dir;
		transform.LookAt(mpos);
	}
}

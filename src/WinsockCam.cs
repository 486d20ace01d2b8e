using UnityEngine;

public class WinsockCam : MonoBehaviour {
	public int ch1 = 1;   //channel for com stick 1	
	public int ch2 = 2;   //channel for com stick 2
	public int deg1 = 30; //max rotation of 1st stick
	public int deg2 = 30; //max rotation of 2nd stick

	private Context ctx;  //context - common part shared between scripts
	private GameObject windCam;
	private GameObject gameCam;
	private GameObject windSock;
	private Transform target;
	private Transform rot1;
  	private Transform rot2;

  	private bool useNewStick;
  	private int k;
 	private Vector3 mpos;

	/// <summary>
	/// Finds scene objects by name; a missing windsock or arm leaves the camera without a look
	/// target.
	/// </summary>
	void Start () {
		ctx = Context.getContext ();
		if (ctx == null) {
			return;
		}
		windCam = GameObject.Find("SockCam");
		windSock = GameObject.Find("winsock");
		if (windSock != null) {
			target = windSock.gameObject.transform.Find ("ver_mov/ver_rot/arm");
		}
		gameCam = GameObject.Find("GameCamera");
		// Starting fps at 100 keeps the low-fps cutoff from firing before a measured value
		// arrives.
		ctx.fps = 100;
		ctx.timeleft = 0;
		useNewStick = true;
	}

  	void Update () {
		ctx = Context.getContext ();
		if (ctx == null) {
			return;
		}

		// The cutoff latches: once fps reaches 23 or below, the view stays off for the rest of the
		// session.
		if (ctx.fps <= 23) { //turn off if fps lower than an arbitrary value
			useNewStick = false;
		}

		// Shown only when the windsock option is on and curWind is nonzero.
		if (useNewStick) { //turn off if overridden
			GetComponent<Camera> ().enabled = true;
			if (!ctx.showWindsock) {
				GetComponent<Camera> ().enabled = false;
			}
			if (ctx.curWind == 0) {
				GetComponent<Camera> ().enabled = false;
			}
		} else {
			GetComponent<Camera> ().enabled = false;
		}

		if (!GetComponent<Camera>().enabled) {
			return;
		}

		//get aspect ratio of current screen
		float as1 = (float)Screen.width / (float)Screen.height;
		float as2 = (float)Screen.height / (float)Screen.width;
		//set aspect ration of the camera
		GetComponent<Camera>().aspect = 1;
		GetComponent<Camera>().aspect = as1;
		// Viewport is a fixed box in normalised screen units, 40% wide and tall, placed 45% from
		// the left at the bottom.
		GetComponent<Camera>().rect = new Rect (0.45f, 0.0f, 0.4f, 0.4f);

		if (windSock != null) {
			if (target != null) {
				Vector3 v = target.transform.position;
				transform.LookAt (v);
			} else {
				transform.LookAt (windSock.transform.position);
			}
		} else {
			if(Context.debugFlag)Debug.Log("windSock is NULL-------------------y");
		}
	}
}

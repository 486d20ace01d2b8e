/*
 * Each frame, hides the four stick GUI textures and this camera, then turns them back on from the
 * controller's flags, so a stick view shows only while the controller asks for it. When this
 * camera stays on, it gets a square viewport in a lower corner, chosen by the object's name. Two
 * controller axes, picked through trans, then tilt two gimbal transforms of the stick model under
 * this object.
 */
using UnityEngine;
using UnityEngine.UI;
using com.evnero.loaders.ac3d;

public class CamStickControl : MonoBehaviour
{
	public Controller ctl;
	GameObject ls;
	GameObject rs;
	GameObject lsb;
	GameObject rsb;
	GameObject cls;
	GameObject camLJS;
	GameObject camRJS;
	/// <summary>
	/// Logical channel numbers from 1 to 4 that are passed to trans; ch2 drives rot1 and ch1 drives
	/// rot2.
	/// </summary>
	public int ch1 = 1;
	public int ch2 = 2;
	/// <summary>
	/// Degrees of tilt per unit of axis value: rot1 gets deg1 times the ch2 axis, and rot2 gets
	/// deg2 times the negated ch1 axis.
	/// </summary>
	public float deg1 = 30;
	public float deg2 = 30;
	/// <summary>
	/// Gimbal transforms found by path in Update and cached; while a path is missing they stay
	/// null, the lookup repeats each frame and the rotation is skipped.
	/// </summary>
	Transform rot1;
	Transform rot2;
	bool useNewStick;
	
	void Start ()
	{
		ls = GameObject.Find("LStick");
		rs = GameObject.Find("RStick");
		lsb = GameObject.Find("LStickBase");
		rsb = GameObject.Find("RStickBase");
		cls = GameObject.Find("CloseUpCam");
		camLJS = GameObject.Find("CamLJS");
		camRJS = GameObject.Find("CamRJS");
		
		// Set to true here, so whenever sticks are shown Update enables this camera instead of the
		// GUI textures.
		useNewStick = true;
	}
	
	int k;
	Vector3 mpos;
	
	void Update ()
	{
		if (ctl == null)
		{
			return;
		}

		// Everything starts off each frame, and the branches below turn back on only what the
		// current flags call for.
		ls.GetComponent<GUITexture>().enabled=false;
		rs.GetComponent<GUITexture>().enabled=false;
		lsb.GetComponent<GUITexture>().enabled=false;
		rsb.GetComponent<GUITexture>().enabled=false;
		
		if (GetComponent<Camera>() != null)
		{
			GetComponent<Camera>().enabled=false;
		}

		if (ctl.showControlSticks == 1)
		{
			if (useNewStick)
			{
				if (GetComponent<Camera>() != null)
				{
					GetComponent<Camera>().enabled=true;
				}
			}
			else
			{
				if (cls != null)
				{
					cls.GetComponent<Camera>().enabled=false;
				}
				ls.GetComponent<GUITexture>().enabled=true;
				rs.GetComponent<GUITexture>().enabled=true;
				lsb.GetComponent<GUITexture>().enabled=true;
				rsb.GetComponent<GUITexture>().enabled=true;
			}
		}
		
		// These checks run in order, and each one after the first can only switch the close-up
		// camera off, so boat and car models and camera modes 3 and 4 override showCloseCam.
		if (cls != null)
		{
			cls.GetComponent<Camera>().enabled=ctl.showCloseCam;
		}
		
		if ((ctl.mType == ModelControl.M_BOAT) || (ctl.mType == ModelControl.M_CAR))
		{
			if (cls != null)
			{
				cls.GetComponent<Camera>().enabled=false;
			}
		}
		if ((ctl.camMode == 4) || (ctl.camMode == 3))
		{
			if (cls != null)
			{
				cls.GetComponent<Camera>().enabled=false;
			}
		}
		
		
		// Nothing below runs unless the stick branch above has turned this camera back on.
		if (GetComponent<Camera>().enabled == false)
		{
			return;
		}

		// set up camera
		float asp = Screen.width*1.0f/Screen.height;
		float asp1 = Screen.height*1.0f/Screen.width;
		
		// The viewport rects below are square in pixels, so a 1:1 aspect keeps the stick model
		// undistorted.
		GetComponent<Camera>().aspect = 1.0f;
		
		float p1 = 0.1f;
		float p2 = 0.3f;
		
		if (asp < 1)
		{
			// screen is taller than wide
			if (name == "CamLJS")
			{
				// At 1080x1920, asp is 0.5625, so the rect is 0.3 wide and 0.16875 high, which is
				// 324 by 324 pixels.
				GetComponent<Camera>().rect = new Rect(p1, p1*asp, p2, p2*asp);
			}
			if (name == "CamRJS")
			{
				GetComponent<Camera>().rect = new Rect(1-p1-p2, p1*asp, p2, p2*asp);
			}
		}
		else
		{
			// screen is wider than tall
			p2 = p2*asp1;
			if (name == "CamLJS")
			{
				GetComponent<Camera>().rect = new Rect(p1*asp1, p1, p2, p2*asp);
			}
			if (name == "CamRJS")
			{
				GetComponent<Camera>().rect = new Rect(1-p1-p2, p1, p2, p2*asp);
			}
		}
		
		// trans turns the logical channel into a controller axis index; with controlMode 1, ch2 =
		// 2 reads axis 3.
		float p = ctl.getAxis(trans(ch2));
		float y = - ctl.getAxis(trans(ch1));
		
		if (rot1 == null)
		{
			rot1 = transform.Find("stick8/YGimbal_mov/YGimbal_rot");
		}
		if (rot2 == null)
		{
			rot2 = transform.Find("stick8/YGimbal_mov/YGimbal_rot/XGimbal_mov/XGimbal_rot");
		}
		
		if (rot1 != null)
		{
			rot1.localRotation = Quaternion.Euler(deg1 * p, 0, 0);
		}
		if (rot2 != null)
		{
			rot2.localRotation = Quaternion.Euler(0, 0, deg2 * y);
		}
	}
	
  	/// <summary>
  	/// Maps a logical channel from 1 to 4 onto the controller axis used by the current controlMode;
  	/// a controlMode or ind outside 1 to 4 leaves the result at 0.
  	/// </summary>
  	int trans(int ind)
  	{
		// modify which control responds to what
 		// 1 aile, 2 ele, 3 thr, 4 rud
  		int ret=0;
  		
  		if (ctl.controlMode == 1) 
  		{
			if (ind == 1) {ret = 1;}
			if (ind == 2) {ret = 3;}
			if (ind == 3) {ret = 2;}
			if (ind == 4) {ret = 4;}
		}

  		if (ctl.controlMode == 2) 
  		{
			if (ind == 1) {ret = 1;}
			if (ind == 2) {ret = 2;}
			if (ind == 3) {ret = 3;}
			if (ind == 4) {ret = 4;}
		}

  		if (ctl.controlMode == 3) 
  		{
			if (ind == 1) {ret = 4;}
			if (ind == 2) {ret = 3;}
			if (ind == 3) {ret = 2;}
			if (ind == 4) {ret = 1;}
		}

  		if (ctl.controlMode == 4) 
  		{
			if (ind == 1) {ret = 4;}
			if (ind == 2) {ret = 2;}
			if (ind == 3) {ret = 3;}
			if (ind == 4) {ret = 1;}
		}

		// For boat and car models outside demo mode, controlModeBoat 5 or 6 replaces the mapping
		// chosen above, and any other value keeps it.
		if (ctl.transModel == false)
		{
			if (ctl.demoMode == 0)
			{	
				if ((ctl.mType == ModelControl.M_BOAT) || (ctl.mType == ModelControl.M_CAR))
				{
					if (ctl.controlModeBoat == 5)
					{
						if (ind == 1) {ret = 1;}
						if (ind == 2) {ret = 3;}
						if (ind == 3) {ret = 2;}
						if (ind == 4) {ret = 4;}
					}
				}
			}
			if (ctl.demoMode == 0)
			{	
				if ((ctl.mType == ModelControl.M_BOAT) || (ctl.mType == ModelControl.M_CAR))
				{
					if (ctl.controlModeBoat == 6)
					{
						if (ind == 1) {ret = 4;}
						if (ind == 2) {ret = 2;}
						if (ind == 3) {ret = 3;}
						if (ind == 4) {ret = 1;}
					}
				}
			}
		}
		return ret;
  	}	// trans()
}	// end class

/*
 * Turns this object about rotAxis each frame by the control axis on its channel times angle. Start
 * replaces angle by skill: visual servos get 20, 30 or 45 degrees for skills 1 to 3, steering 2, 4
 * or 8, others 4, 8 or 16; other skills keep the inspector value.
 */
using UnityEngine;

public class Servo : MonoBehaviour {

    Context ctx;
	public int channel = ControlContext.C_STEER;
	public Vector3 rotAxis = new Vector3(0f, 0f, 1f);
	public float angle = 30f;
	public bool reverse;
	public bool visual;
	float deflection;

	// Use this for initialization
	void Start () {
        ctx = Context.getContext();
		if (ctx.curSkill == 1){
			if(visual){
				angle = 20;
			} else if(channel == ControlContext.C_STEER){
				angle = 2f;
			} else {
				angle = 4f;
			}
		}
		if (ctx.curSkill == 2){
			if(visual){
				angle = 30;
			} else if(channel == ControlContext.C_STEER){
				angle = 4f;
			} else {
				angle = 8f;
			}
		}
		if (ctx.curSkill == 3){
			if(visual){
				angle = 45;
			} else if(channel == ControlContext.C_STEER){
				angle = 8f;
			} else {
				angle = 16f;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		if(ctx == null){
			return;
		}
		if(ctx.ctl == null){
			return;
		}

		deflection = ctx.ctl.getAxis(channel);
		if(reverse){
			deflection = -deflection;
		}
		deflection = deflection * angle;
		// Each Euler component is its rotAxis part times deflection: rotAxis (0,0,1), axis 0.5 and
		// angle 30 give 15 degrees about z.
		transform.localRotation = Quaternion.Euler(rotAxis.x * deflection, rotAxis.y * deflection, rotAxis.z * deflection);
	}
}

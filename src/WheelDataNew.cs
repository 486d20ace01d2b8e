/*
 * Binds one car wheel's mesh to its name-col UniversalWheel collider and configures that collider
 * from ParamsRecord values, with defaults derived from model mass and wheel radius. init must
 * return 0 before setMotorTorque, UpdateWheel and setTargetSpeed act, since they return early
 * without the collider. UpdateWheel scales suspension travel by a channel value. setTargetSpeed
 * turns pedal input into drive torque, braking and friction scaling, using base coefficients saved
 * during init.
 */
using System;
using UnityEngine;
using UnityStandardAssets.Utility;

public class WheelDataNew {
	/// <summary>
	/// A lookup result replaces a default only when it is greater than this value, so a result at
	/// or below it leaves the default in place.
	/// </summary>
	public static float P_ERR = -99999;
	ModelControl mctx;
	string name = "name";
	string pname = "pname";
	ParamsRecord pr;
	float suspensionDistance = 0.01f;
	JointSpring js;
	float wheelTravelCoef = 1;
	float wheelRotationCoef = 1;
	float armLength = 0.15f;
	float adjArmTravel = -0.05f;
	float adjArmRot = -10.0f;
	float scaleArmRot = 1;
	float adjArmVert = -0.05f;
	GameObject wheel;
	GameObject arm;

	bool leftSide;
	GameObject springGO;
	ConfigurableJoint springJT;
	UniversalWheel uw;

	float wheelSpring = 0;
	float wheelDamp = 0;

	float ffc;
	float fsc;
	float sfc;
	float ssc;

	float restCoef = 0.1f;

	GameObject uwObject;
	GameObject spObject;
	float steer;
	RaycastHit hit;
	float wrot;
	float travel;
	float tork;
	float wheelRadius = 0.1f;
	float modelMass = 1;

	public WheelDataNew(bool leftSide, string nm, string pn, ModelControl mctx, ParamsRecord pr, float mass) {
		name = nm;
		pname = pn;
		this.mctx = mctx;
		this.pr = pr;
		this.leftSide = leftSide;
		modelMass = mass;
	}

	public GameObject getWheel() {
		return wheel;
	}

	public UniversalWheel getCol() { 
		return uw;
	}

	/// <summary>
	/// Returns 0 on success. It returns -14 when body or the wheel is missing, -21 without the
	/// collider, -20 without UniversalWheel, and -2 for a null wheel object. The sphere object is
	/// optional.
	/// </summary>
	public float init() {
		Transform t = mctx.model.transform.Find("body");
		if(t == null) {
			Debug.Log("============= transform t is null for " + mctx.model.transform.name + " Colliders");
			return -14;
		}
		Transform tWheel = mctx.findTransform(name, t);
		if(tWheel == null) {
			Debug.Log("============= transform t1 is null " + t.name + " " + name);
			return -14;
		}
		string colName = name + "-col";
		t = mctx.model.transform.Find("body");
		Transform tCol = mctx.findTransform(colName, t);
		if(tCol == null) {
			Debug.Log("============= transform t1 is null " + t.name + " name=" + colName);
			return -21;
		}
		wheel = tWheel.gameObject;
		if(wheel == null) {
			Debug.Log("NOT found: game object " + name);
			return -2;
		}
		uwObject = tCol.gameObject;
	
		string sphName = name + "-sph";
		t = mctx.model.transform.Find("body");
		Transform tSph = mctx.findTransform(sphName, t);
		if(tSph == null) {
			Debug.Log("============= transform t1 is null " + t.name + " name=" + sphName);
		}
		wheel = tWheel.gameObject;
		if(wheel == null) {
			Debug.Log("NOT found: game object " + name);
			return -2;
		}
		uwObject = tCol.gameObject;
		if(tSph != null) {
			spObject = tSph.gameObject;
		}

		// Base yaw of −90 degrees; setSteerAngle adds its angle to this.
		uwObject.transform.localEulerAngles = new Vector3(0, -90, 0);
		uw = uwObject.GetComponent<UniversalWheel>();
		if(uw == null) {
			Debug.Log("UniversalWheel scripts NOT found: " + sphName);
			return -20;
		}	

		wheelRadius = uw.radius;
		uw.visualWheel = wheel.transform;

		float val = 0;

		uw.mass = 0.01f;
		val = pr.getParamNum(pname + ".wc.mass", 0);
		if(val > P_ERR) {
			uw.mass = val;
		}

		uw.radius = wheelRadius;

		// Travel defaults to 20% of the radius and cannot go below it. For radius 0.3 that is
		// 0.06, even if the parameter is smaller.
		uw.suspensionTravel = 0.2f * wheelRadius;
		val = pr.getParamNum(pname + ".wc.suspensionDistance", 0);
		if(val > P_ERR) {
			uw.suspensionTravel = val;
		}
		if(uw.suspensionTravel < 0.2f * wheelRadius) {
			uw.suspensionTravel = 0.2f * wheelRadius;
		}
		suspensionDistance = uw.suspensionTravel;

		// Mass-based defaults: mass 2 gives spring rate 80 and damping 8.
		uw.springRate = modelMass * 10 * 4;
		val = pr.getParamNum(pname + ".wc.spring", 0);
		if(val > P_ERR) {
			uw.springRate = val;
		}
		wheelSpring = uw.springRate;

		uw.springPreload = 0;
		val = pr.getParamNum(pname + ".wc.targetPosition", 0);
		if(val > P_ERR) {
			uw.springPreload = val;
		}

		uw.damping = modelMass * 4;
		val = pr.getParamNum(pname + ".wc.damper", 0);
		if(val > P_ERR) {
			uw.damping = val;
		}
		wheelDamp = uw.damping;

		uw.rigidBody = uwObject.transform.root.gameObject.GetComponent<Rigidbody>();

		uw.forwardFrictionCoef = 1;
		uw.forwardSlipCoef = 1;
		// The same key is read with argument 0 for friction and 1 for slip. The base values kept
		// in ffc to ssc let setTargetSpeed rescale from them on each call instead of compounding.
		val = pr.getParamNum(pname + ".wc.ffc", 0);
		if(val > P_ERR) {
			uw.forwardFrictionCoef = val;
		}
		val = pr.getParamNum(pname + ".wc.ffc", 1);
		if(val > P_ERR) {
			uw.forwardSlipCoef = val;
		}
		ffc = uw.forwardFrictionCoef;
		fsc = uw.forwardSlipCoef;

		uw.sidewayFrictionCoef = 1;
		uw.sidewaySlipCoef = 1;
		val = pr.getParamNum(pname + ".wc.sfc", 0);
		if(val > P_ERR) {
			uw.sidewayFrictionCoef = val;
		}
		val = pr.getParamNum(pname + ".wc.sfc", 1);
		if(val > P_ERR) {
			uw.sidewaySlipCoef = val;
		}

		sfc = uw.sidewayFrictionCoef;
		ssc = uw.sidewaySlipCoef;

		val = pr.getParamNum(pname + ".wc.restCoef", 0);
		if(val > P_ERR) {
			restCoef = val;
		}

		if(wheel != null) {
			val = pr.getParamNum("wheelTravelCoef", 4);
			if(val > P_ERR) {
				wheelTravelCoef = val;
			}

			val = pr.getParamNum("wheelRotationCoef", 4);
			if(val > P_ERR) {
				wheelRotationCoef = val;
			}
		}

		return 0;
	}

	public void setSteerAngle(float f) {
		steer = f;
		if(uwObject != null) {
			uwObject.transform.localEulerAngles = new Vector3(0, -90 + f, 0);
		}
	}

	public void setMotorTorque(float f) {
		if(uw == null) {
			return;
		}
		uw.axisTorque = f;
	}

	public void UpdateWheel() {
		if(wheel == null) {
			return;
		}
		if(uw == null) {
			return;
		}
		// Channel cbaseCar+2 scales travel, so 0.5 with a configured 0.06 gives 0.03. param2 is
		// true while travel exceeds 10% of the configured value. The sphere drops by half the
		// travel.
		uw.suspensionTravel = suspensionDistance * mctx.sChan[mctx.cbaseCar + 2];
		if(mctx.sChan[mctx.cbaseCar + 1] == 1) {
			uw.param1 = true;
		} else {
			uw.param1 = false;
		}
                if(uw.suspensionTravel > suspensionDistance * 0.1f) {
                        uw.param2 = true;
                } else {
			uw.param2 = false;
                }
		if(spObject != null) {
			spObject.transform.localPosition = new Vector3(0, -uw.suspensionTravel * 0.5f, 0);
		}
                

	}

	/// <summary>
	/// With the engine off, torque is zero and a light brake of up to 10% of maxTork applies below
	/// pedal 0.25. Pedal 0 gives 0.1 × maxTork.
	/// </summary>
	public void setTargetSpeed(float pedal, float maxSpeed, float deltaSpd, float maxTork, float groundSpeed) {
		if(uw == null) {
			return;
		}

		float pedalMin = 0.25f;

		if(mctx.transCarEngine == 0) {
			pedalMin = 0.25f;
			uw.axisTorque = 0f;
			if(pedal < pedalMin) {
				uw.axisBrake = 0.1f * maxTork * ((pedalMin - pedal) / pedalMin);
			} else {
				uw.axisBrake = 0f;
			}
			return;
		}
		float fTargetSpeed = pedal * maxSpeed;

		// Wheel surface speed from RPM: radius 0.1 at 600 rpm gives about 6.28. Clamping to within
		// deltaSpd of the target keeps torque between −maxTork and maxTork, and deltaSpd must be
		// nonzero because it divides. For example, target 5, deltaSpd 2 and current 4 give 0.5 ×
		// maxTork.
		float fCurrentSpeed = uw.radius * (float) Math.PI * 2f * (uw.RPM / 60.0f);
		if(fCurrentSpeed < fTargetSpeed - deltaSpd) {
			fCurrentSpeed = fTargetSpeed - deltaSpd;
		}
		if(fCurrentSpeed > fTargetSpeed + deltaSpd) {
			fCurrentSpeed = fTargetSpeed + deltaSpd;
		}
		tork = maxTork * (fTargetSpeed - fCurrentSpeed) / deltaSpd;
		float c = 1;
		if(tork < 0) {
			c = 0.5f;
		}
		uw.axisTorque = c * tork;
		// Below pedal 0.25 the full brake, scaled up to maxTork, acts alongside any torque.
		if(pedal < pedalMin) {
			uw.axisBrake = maxTork * ((pedalMin - pedal) / pedalMin);
		} else {
			uw.axisBrake = 0f;
		}
		// Uses the clamped speed. Under 1, all four friction and slip coefficients drop to
		// restCoef (default 0.1) times their saved base values.
		float c1 = 1;
		if(fCurrentSpeed < 1) {
			c1 = restCoef;
		}
		uw.forwardFrictionCoef = ffc * c1;
		uw.forwardSlipCoef = fsc * c1;
		uw.sidewayFrictionCoef = sfc * c1;
		uw.sidewaySlipCoef = ssc * c1;
	}
}

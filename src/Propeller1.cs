/*
 * Pushes the root ModelContext's Rigidbody with propeller thrust each physics step, driven by one
 * control axis. The axis sets a throttle that is written to ModelContext.rpm, which PropRender and
 * the sound pitch read, and thrust follows a piecewise-linear curve of the body's speed along this
 * object's local y axis, scaled by throttle. Fluid volume messages record the water surface, which
 * in boat mode cuts throttle; a crash in Context sets it to 0, and optional damping forces scale
 * with the body's angular velocity.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Propeller1 : MonoBehaviour 
{ 
    private Context ctx;
	private ModelContext mctx;
    public int channel = ControlContext.C_PEDAL;
	public Vector3 liftVect = new Vector3(0f, 1f, 0f);
	public bool reverse;
	public float optSpeed = 10;
	public float maxSpeed = 25;
	private float optSpeed1 = 10;
	private float maxSpeed1 = 20;
	public float thrustZero = 6f;
	public float thrustOpt = 9.8f;
	public float angle;
	public float thrust;
	private float throttle;
	private Vector3 localLiftVect;
	public Vector3 worldLiftVect;
	private Vector3 localLiftPos;
	private Vector3 worldLiftPos;
    public float pitchCoefMax = 1.2f;
    public float pitchCoefMin = 0.9f;

	private Vector3 localLiftVect1; 
	public Vector3 worldLiftVect1;
	private Vector3 localLiftPos1;
	private Vector3 worldLiftPos1;
	private Vector3 vRot;
	public float propDampCoef;

	public string name = "prop";
	public float propWashCoef = 1;

	private float waterFlag = 0;
	private float waterLevel;
	private int waterCount;

	void Start() 
	{ 
        ctx = Context.getContext();
		mctx = transform.root.gameObject.GetComponent<ModelContext>();

		localLiftPos = new Vector3();
		localLiftVect = liftVect;
		localLiftVect.Normalize();

	} 
	
	/// <summary>
	/// The surface height is taken below the lift point from the last physics step and shared with
	/// ModelContext; before any volume is entered it is 0.
	/// </summary>
	public void OnFluidVolumeEnter(FluidVolumeMessage message) {
		waterFlag = 1f;
		waterLevel = message.fluidVolume.ProjectPointOntoSurface(worldLiftPos).y;
		mctx.setWaterLevel(waterLevel);
		waterCount++;
	}
	
	/// <summary>
	/// waterCount counts overlapping volumes, so the level drops to -1000 only when the last one is
	/// left.
	/// </summary>
	public void OnFluidVolumeExit(FluidVolumeMessage message) {
		waterCount--;
		if(waterCount == 0){
			waterFlag = 0f;
			waterLevel = -1000;
			mctx.setWaterLevel(waterLevel);
		}
	}

	int i;

    private Vector3 speedVect, localSpeedVect;
    private float speedMS;
	private float speedY;
	public float zRotDampCoef;
	public float yRotDampCoef;
	public float xRotDampCoef;
	
    void FixedUpdate() 
    { 
		if(ctx == null){
			return;
		}
		if(ctx.ctl == null){
			return;
		}
		if(mctx == null){
			return;
		}
		i++;

		throttle = ctx.ctl.getAxis(channel);
		if(reverse){
			throttle = -throttle;
		}
		// Throttle becomes 0 to 2 for an axis of -1 to 1, with reverse flipping the axis first.
		throttle = 1f + throttle;

		worldLiftPos = transform.TransformPoint(localLiftPos);
		mctx.setPropLevel(worldLiftPos.y);

		// In boat mode throttle fades as the lift point rises above the water: 0.05 above gives 1
		// - 0.05/0.1 = 0.5, and 0.1 or more gives 0.
		if(mctx.getMType() == ModelControl.M_BOAT){
			float deltaY = worldLiftPos.y - waterLevel;
			if(deltaY > 0){
				float dy = 0.1f;
				if(deltaY > dy){
					deltaY = dy;
				}
				deltaY = 1f - deltaY/dy;
				throttle = throttle * deltaY;
			}
		}

		if (ctx.crashFlag > 0)
		{
			throttle = 0f;
		}

		// rpm and the throttle used below are both halved back to 0 to 1.
		mctx.rpm = throttle/2f;
		throttle = throttle / 2f;

		speedVect = mctx.body.velocity;
		localSpeedVect = transform.InverseTransformDirection(speedVect);
		speedMS = speedVect.magnitude;
		speedY = Math.Abs(localSpeedVect.y);

        optSpeed1 = optSpeed * throttle;
        maxSpeed1 = maxSpeed * throttle;
		if(speedY > 2 * maxSpeed1){
			speedY = 2 * maxSpeed1;
		}

		// Up to the throttled max the curve runs from thrustZero at rest to thrustOpt at the
		// throttled optSpeed and to 0 at the throttled maxSpeed; above it, the excess runs the same
		// curve, reversed and halved.
		if(speedY <= maxSpeed1){
			if(speedY <= optSpeed1){
				thrust = linValue(0f, optSpeed1, thrustZero, thrustOpt, speedY);
			} else {
				thrust = linValue(optSpeed1, maxSpeed1, thrustOpt, 0f , speedY);
			}
		} else {
			speedY = speedY - maxSpeed1;
			if(speedY <= optSpeed1){
				thrust = linValue(0f, optSpeed1, thrustZero, thrustOpt, speedY);
			} else {
				thrust = linValue(optSpeed1, maxSpeed1, thrustOpt, 0f , speedY);
			}
			thrust = -thrust * 0.5f;
		}

		// Example with the defaults at throttle 1: speedY 5 gives 6 + 3.8 * 0.5 = 7.9; at throttle
		// 0.5, optSpeed1 is 5, so speedY 5 gives 9.8, then 4.9 here.
		thrust *= throttle;

		localLiftVect = liftVect;
		localLiftVect = localLiftVect * thrust;
		worldLiftPos = transform.TransformPoint(localLiftPos);
		worldLiftVect = transform.TransformDirection(localLiftVect);
		
		mctx.body.AddForceAtPosition(worldLiftVect, worldLiftPos); 

		//MusicSource
		if(mctx.gameObject.GetComponent<AudioSource>() != null){
			// Pitch runs from 0.9 at rpm 0 to 2.1 at rpm 1; the sound is muted at rpm 0.05 or
			// less.
			mctx.gameObject.GetComponent<AudioSource>().pitch = pitchCoefMin + mctx.rpm *  pitchCoefMax;
			if(mctx.rpm > 0.05f){
				mctx.gameObject.GetComponent<AudioSource>().mute = false;
			} else {
				mctx.gameObject.GetComponent<AudioSource>().mute = true;
			}
		}

		// Each damping force is proportional to one component of the body's local angular velocity
		// and scaled by rpm; the x pair at local z +1 and -1 pushes in opposite directions.
		if(propDampCoef > 0){
			vRot = mctx.body.angularVelocity;
			vRot = mctx.body.transform.InverseTransformDirection(vRot);

			if(zRotDampCoef > 0){
				localLiftPos1.Set(1f, 0f, 0f);
				localLiftVect1.Set(0f, -vRot.z * zRotDampCoef* propDampCoef * mctx.rpm, 0f);
				worldLiftPos1 = mctx.body.transform.TransformPoint(localLiftPos1);
				worldLiftVect1 = mctx.body.transform.TransformDirection(localLiftVect1);
				mctx.body.AddForceAtPosition(worldLiftVect1, worldLiftPos1); 
			}

			if(yRotDampCoef > 0){
				localLiftPos1.Set(1f, 0f, 0f);
				localLiftVect1.Set(0f, 0f, vRot.y * yRotDampCoef * propDampCoef * mctx.rpm);
				worldLiftPos1 = mctx.body.transform.TransformPoint(localLiftPos1);
				worldLiftVect1 = mctx.body.transform.TransformDirection(localLiftVect1);
				mctx.body.AddForceAtPosition(worldLiftVect1, worldLiftPos1); 
			}

			if(xRotDampCoef != 0){
				localLiftPos1.Set(0f, 0, 1f);
				localLiftVect1.Set(0f, vRot.x * xRotDampCoef * propDampCoef * 0.5f * mctx.rpm, 0);
				worldLiftPos1 = mctx.body.transform.TransformPoint(localLiftPos1);
				worldLiftVect1 = mctx.body.transform.TransformDirection(localLiftVect1);
				mctx.body.AddForceAtPosition(worldLiftVect1, worldLiftPos1); 

				localLiftPos1.Set(0f, 0, -1f);
				localLiftVect1.Set(0f, -vRot.x * xRotDampCoef * propDampCoef * 0.5f * mctx.rpm, 0);
				worldLiftPos1 = mctx.body.transform.TransformPoint(localLiftPos1);
				worldLiftVect1 = mctx.body.transform.TransformDirection(localLiftVect1);
				mctx.body.AddForceAtPosition(worldLiftVect1, worldLiftPos1); 
			}

		}

    } 


	/// <summary>
	/// Clamps x into x1..x2 then interpolates, e.g. (0, 10, 6, 9.8, 5) gives 7.9; equal endpoints
	/// return 0, so throttle 0 yields no thrust.
	/// </summary>
	private float linValue(float x1, float x2, float fx1, float fx2, float x){
		if(x > x2){
			x = x2;
		}
		if(x < x1){
			x = x1;
		}
		if(x1 > x2){
			x1 = x2;
		}
		if(x2 == x1){
			return 0;
		}
		return fx1 + (fx2 - fx1)*(x-x1)/(x2-x1);
	}

} 

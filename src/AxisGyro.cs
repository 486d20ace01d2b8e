/*
 * Turns a stick command and a measured rotation rate on one axis into a control output limited to
 * -1..1. It works either as a simulated mechanical flybar or as a gyro with rate damping and
 * heading hold. Both modes integrate the measured rate into rotDistance and keep a second angle,
 * fbRotDistance, held within a fixed band of it; the output grows with the gap between the two.
 * These angles persist across calls, so each instance serves one axis, is fed every step with that
 * step's dt, and is zeroed by reset.
 */
using System;
using UnityEngine;

public class AxisGyro
{
    float debug = 0;

    private string name = "";
    public AxisGyro(string n) { name = n; }

    private float controlSignal = 0;        

    float rotDistance = 0; 
    float fbRotDistance = 0;

    //V2
    private PIDController ratePID;
    private PIDController hhPID;
    private PIDController controlPID;

    private float controlVal = 0;
    private float hhVal = 0;
    private float rateVal = 0;


    public void reset()
    {
        rotDistance = 0; 
        fbRotDistance = 0;
        controlSignal = 0;
    }

    /// <summary>
    /// The flybar angle relaxes toward the body angle plus the paddle command with time constant
    /// massCoef. With dt 0.02, massCoef 0.5, body angle 0 and command 0.1, it moves 0.1 × 0.02 /
    /// 0.5 = 0.004 per step. The output is the gap scaled by maxFlyBarAngle.
    /// </summary>
    public float updateFlyBarAxis(float dt, float rxControl, float rotXSpeedSecRad, float maxPaddleAngle, float maxFlyBarAngle, float massCoef)
    {
        rotDistance += rotXSpeedSecRad * dt;
        rxControl *= maxPaddleAngle;
        fbRotDistance += (rotDistance + rxControl - fbRotDistance) * dt / massCoef;

        if (fbRotDistance > rotDistance + maxFlyBarAngle)
        {
            fbRotDistance = rotDistance + maxFlyBarAngle;
        }
        if (fbRotDistance < rotDistance - maxFlyBarAngle)
        {
            fbRotDistance = rotDistance - maxFlyBarAngle;
        }

        controlSignal = (rotDistance - fbRotDistance) / maxFlyBarAngle;
        if (controlSignal > 1) controlSignal = 1;
        if (controlSignal < -1) controlSignal = -1;
        return controlSignal;
    }
	//------------------------------------------------------------------------------------------

	public float updateGyroAxis(
		float version,
        float dt, 
		float xControl, 
		float rotXSpeedSecRad, 
		
        float minSpeedSecRad,
		float maxSpeedSecRad, 
        float hhMaxSpeedSec,
        float xAngleMax,

        float controlGain,
        float rateGain,
        float hhGain,
        float enableControlMix,
        float enableHeadingHoldMix
       )
    {
		// Selects version 1 or 2 mixing; any other version returns 0 and leaves all state
		// untouched.
		if(version == 1){
	      return updateGyroAxisV1(dt,xControl,rotXSpeedSecRad,minSpeedSecRad,maxSpeedSecRad,hhMaxSpeedSec,xAngleMax,controlGain,rateGain,hhGain,enableControlMix,enableHeadingHoldMix);
		}
		if(version == 2){
			return updateGyroAxisV2(dt,xControl,rotXSpeedSecRad,minSpeedSecRad,maxSpeedSecRad,hhMaxSpeedSec,xAngleMax,controlGain,rateGain,hhGain,enableControlMix,enableHeadingHoldMix);
		}
		return 0;
    }

	public float updateGyroAxisV1(
        float dt, 
		float xControl, 
		float rotXSpeedSecRad,

        float minSpeedSecRad,
        float maxSpeedSecRad,
        float hhMaxSpeedSec,
        float xAngleMax,

        float controlGain,
        float rateGain,
        float hhGain,
        float enableControlMix,
        float enableHeadingHoldMix
       )
    {
        // Rates beyond ±max are clipped and rates below min count as zero, so small readings do
        // not build up in rotDistance.
        if (rotXSpeedSecRad > maxSpeedSecRad) { rotXSpeedSecRad = maxSpeedSecRad; }
        if (rotXSpeedSecRad < -maxSpeedSecRad) { rotXSpeedSecRad = -maxSpeedSecRad; }
        if (Math.Abs(rotXSpeedSecRad) < minSpeedSecRad) { rotXSpeedSecRad = 0; }

        rotDistance += rotXSpeedSecRad * dt;
        // The heading target moves at hhMaxSpeedSec times the stick. It is then kept within
        // xAngleMax of the actual angle, so the hold signal below stays within -1..1.
        fbRotDistance += xControl * dt * hhMaxSpeedSec * 1.0f;

        if (fbRotDistance > rotDistance + xAngleMax)
        {
            fbRotDistance = rotDistance + xAngleMax;
        }
        if (fbRotDistance < rotDistance - xAngleMax)
        {
            fbRotDistance = rotDistance - xAngleMax;
        }

        float hheadingSignal = (fbRotDistance - rotDistance) / xAngleMax;

        // Each mix factor shrinks as stick or hold error grows and scales the rate gain, e.g. half
        // stick halves it. A zero hhGain or a zero enable flag sets that factor to 1.
        float rateMixC = 1 - Math.Abs(xControl);
        float hhMixC = 1 - Math.Abs(hheadingSignal); 

        if (hhGain == 0) 
            hhMixC = 1;

        if (enableControlMix == 0f)
        {
            rateMixC = 1f;
        }
        if (enableHeadingHoldMix == 0f)
        {
            hhMixC = 1f;
        }


        rateGain = rateMixC * hhMixC * rateGain;

        // Each term is weighted by 0.33, and the rate is divided by 6.28 so that one revolution
        // per second counts as one unit before its gain.
        controlSignal = (xControl*controlGain*0.33f +
            hheadingSignal*hhGain*0.33f -
            (rotXSpeedSecRad/ 6.28f)*rateGain*0.33f);

        if (controlSignal > 1) controlSignal = 1;
        if (controlSignal < -1) controlSignal = -1;
        return controlSignal;
    }

    //------------------------------------------------------------------------------------------
	public float updateGyroAxisV2(
        float dt,
		float xControl,
		float rotXSpeedSecRad,

		float minSpeedSecRad,
		float maxSpeedSecRad,
		float hhMaxSpeedSec,
		float xAngleMax,

		float controlGain,
		float rateGain,
		float hhGain,
		float enableControlMix,
		float enableHeadingHoldMix
	)
	{
        // The three controllers are created on the first version 2 call and kept afterwards; reset
        // does not clear them.
        if (ratePID == null)
        {
            ratePID = new PIDController();
            rateVal = 0f;
        }
        if (hhPID == null)
        {
            hhPID = new PIDController();
            hhVal = 0f;
        }
        if (controlPID == null)
        {
            controlPID = new PIDController();
            controlVal = 0f;
        }


        if (rotXSpeedSecRad > maxSpeedSecRad) { rotXSpeedSecRad = maxSpeedSecRad; }
		if (rotXSpeedSecRad < -maxSpeedSecRad) { rotXSpeedSecRad = -maxSpeedSecRad; }
		if (Math.Abs(rotXSpeedSecRad) < minSpeedSecRad) { rotXSpeedSecRad = 0; }

		rotDistance += rotXSpeedSecRad * dt;
        fbRotDistance += xControl * dt * hhMaxSpeedSec * 1f;

        if (fbRotDistance > rotDistance + xAngleMax)
		{
			fbRotDistance = rotDistance + xAngleMax;
		}
		if (fbRotDistance < rotDistance - xAngleMax)
		{
			fbRotDistance = rotDistance - xAngleMax;
		}

		float hheadingSignal = (fbRotDistance - rotDistance) / xAngleMax;

		float rateMixC = 1f - Math.Abs(xControl);
        // Unlike version 1, both mix factors follow the stick alone.
        float hhMixC = 1f - Math.Abs(xControl);

        if (enableControlMix == 0f)
		{
			rateMixC = 1f;
		}
		if (enableHeadingHoldMix == 0f)
		{
			hhMixC = 1f;
		}

        rateGain = rateMixC * rateGain;
        hhGain = hhMixC * hhGain;

        hhPID.pGain = hhGain;
        hhPID.iGain = 0;
        hhPID.dGain = hhGain;
        hhVal = hhPID.updatePID(hheadingSignal, rotDistance);

        ratePID.pGain = rateGain;
        ratePID.iGain = 0;
        ratePID.dGain = 0;
        // The rate error is the stick minus the measured rate normalized by hhMaxSpeedSec: with
        // hhMaxSpeedSec 6 and a rate of 3, half stick gives zero error.
        rateVal = ratePID.updatePID(xControl - (rotXSpeedSecRad / hhMaxSpeedSec), xControl * 1f);

        controlVal = xControl;

		// hhVal is multiplied by the mixed hhGain that was also set as the hold controller's
		// gains, and the sum is then clamped to -1..1.
		controlSignal = controlVal*controlGain*1f + hhVal*hhGain*1f + rateVal * rateGain * 1f;


        if (controlSignal > 1)
            controlSignal = 1;
        if (controlSignal < -1)
            controlSignal = -1;

        return controlSignal;
	}


    public float getControlSignal()
    {
        return controlSignal;
    }



}

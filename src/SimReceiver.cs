/*
 * Sits between a controlling part and the parts that read its channels. Each physics step it reads
 * aileron, elevator, throttle, rudder and channel 6, adds helicopter or plane stabilisation, and
 * feeds each axis through a rate gyro. Start loads the tunable parameters, and setHeliAP or
 * setPlaneAP choose the controller and its coefficients. FixedUpdate then runs that controller,
 * which leaves its results in aCtl, eCtl, tCtl, rCtl and pCtl. getControlData returns those
 * results to downstream callers, or passes the controlling part's values straight through. The PID
 * controllers and the inv flag are shared state: the helper methods read what the controller wrote
 * earlier in the same step.
 */
using System;
using UnityEngine;

public class SimReceiver : SimPart
{
    /// <summary>
    /// Raw channel values read from the controlling part in the current step. When there is no
    /// controlling part they are set to neutral, with throttle at -1.
    /// </summary>
    float controlDataA = 0.0f;
    float controlDataE = 0.0f;
    float controlDataT = 0.0f;
    float controlDataP = 0.0f;
    float controlDataR = 0.0f;

    /// <summary>
    /// Per-axis gyro settings for aileron (A), elevator (E) and rudder (R). Start can override each
    /// one, and each controller passes them unchanged to updateGyroAxis.
    /// </summary>
    float AenableControlMix = 0.0f;
    float AenableHeadingHoldMix = 0.0f;
    float AreverseDirection = 0.0f;
    float EenableControlMix = 0.0f;
    float EenableHeadingHoldMix = 0.0f;
    float EreverseDirection = 0.0f;
    float RenableControlMix = 0.0f;
    float RenableHeadingHoldMix = 0.0f;
    float RreverseDirection = 0.0f;

    float AgyroControlGain = 0.5f;
    float AgyroHeadingHoldGain = 0.75f;
    float AgyroRateGain = 0.75f;
    float AheadingHoldMaxRotationsPerSec = 2.0f;
    float AheadingHoldRangeDegree = 30.0f;
    float AresolutionMaxRotationsPerSec = 5.0f;
    float AresolutionMinRotationsPerSec = 0.0000001f;
    float AsoftwareVersion = 2.0f;

    float EgyroControlGain = 0.5f;
    float EgyroHeadingHoldGain = 0.75f;
    float EgyroRateGain = 0.75f;
    float EheadingHoldMaxRotationsPerSec = 1.0f;
    float EheadingHoldRangeDegree = 30.0f;
    float EresolutionMaxRotationsPerSec = 5.0f;
    float EresolutionMinRotationsPerSec = 0.0000001f;
    float EsoftwareVersion = 2.0f;

    float RgyroControlGain = 0.5f;
    float RgyroHeadingHoldGain = 0.9f;
    float RgyroRateGain = 0.9f;
    float RheadingHoldMaxRotationsPerSec = 1.0f;
    float RheadingHoldRangeDegree = 30.0f;
    float RresolutionMaxRotationsPerSec = 5.0f;
    float RresolutionMinRotationsPerSec = 0.0000001f;
    float RsoftwareVersion = 2.0f;

    /// <summary>
    /// Selector values for controlType. controlType has no initializer, so it starts at 0 and
    /// FixedUpdate runs the helicopter controller until setPlaneAP is called.
    /// </summary>
    float HELI_CONTROL = 0.0f;
    float PLANE_CONTROL = 1.0f;
    float controlType;
    /// <summary>
    /// 0 means pass-through. In getControlData, 1 returns the computed outputs and any other value
    /// returns 0.
    /// </summary>
    float controlMode;

    float autoLevelCoef = 0.5f;
    float autoTurnControl = 0.0f;
    float autoHeightControl = 0.0f;
    float autoDriftCoef = 0.0f;
    float autoDriftCtlZoneCoef = 1.1f;
    float autoLevel = 1.0f;
    float autoHover = 0.0f;
    float autoHoverCoef = 0.0f;
    float autoAileronCoef = 0.0f;
    float autoAileronControl = 1.0f;
    float autoElevatorControl = 0.0f;
    float autoElevatorCoef = 0.0f;

    float propDampingCoef = 1.0f;
    float cyclicGyroCoef = 0;
    /// <summary>
    /// 1 makes an inverted attitude be measured from world down instead of world up. setHeliAP sets
    /// it to 1 and setPlaneAP sets it to 0.
    /// </summary>
    float autoStabInverted = 0;

    Vector3 vAng = default(Vector3);
    float spdSave = 0;
    float desiredHeight = 0;
    float spdOld = 0;
    float cval;
    float flVal;
    float frVal;
    float blVal;
    float brVal;
    /// <summary>
    /// Final per-axis outputs written at the end of each controller step and served by
    /// getControlData.
    /// </summary>
    float eCtl;
    float aCtl;
    float tCtl;
    float pCtl;
    float rCtl;

    /// <summary>
    /// Working copies of the stick values that the stabilisation stages adjust in turn before the
    /// gyro stage.
    /// </summary>
    float eTmp1;
    float aTmp1;
    float tTmp1;
    float pTmp1;
    float rTmp1;
    /// <summary>
    /// True when the aircraft was tilted more than 90 degrees about either local axis at the last
    /// attitude check. The altitude and vertical-speed helpers rely on it being current.
    /// </summary>
    bool inv;

    bool idleUp = false;
    bool throtleHold = false;

    /// <summary>
    /// Shared PID controllers. xPID, zPID, vSpeedPID and vHeightPID have their gains reassigned
    /// just before each use, so whichever controller last set a gain determines its value.
    /// </summary>
    PIDController vSpeedPID = new PIDController();
    PIDController vHeightPID = new PIDController();
    PIDController xPID = new PIDController();
    PIDController xPIDElev = new PIDController();
    PIDController yPID = new PIDController();
    PIDController zPID = new PIDController();

    PIDController xDriftPID = new PIDController();
    PIDController zDriftPID = new PIDController();


    /// <summary>
    /// Altitude-hold (pCtl1) and vertical-speed (pCtl2) contributions in the plane path. The
    /// helicopter path uses them the other way round. Both are fields, so the two paths share them.
    /// </summary>
    float pCtl1 = 0;
    float pCtl2 = 0;
    /// <summary>
    /// levelTime is the number of seconds the climb stick must stay centred before the plane
    /// captures a hold altitude. levelTime1 accumulates that time.
    /// </summary>
    float levelTime = 2.0f;
    float levelTime1 = 0.0f;


    /// <summary>
    /// Multiplying by 2π turns rotations per second into radians per second. With /360 it also
    /// turns degrees into radians, so 30 degrees becomes about 0.524.
    /// </summary>
    float pi2 = Mathf.PI * 2;
    AxisGyro gyroX = new AxisGyro("X-Axis");
    AxisGyro gyroY = new AxisGyro("Y-Axis");
    AxisGyro gyroZ = new AxisGyro("Z-Axis");



    bool heightSet = false;

    /// <summary>
    /// Breakpoint tables for getCurveValue. A Pts array gives stick positions, and the matching Val
    /// array gives outputs. In msVal the span from -0.1 to 0.1 maps to 0, which makes a dead band.
    /// </summary>
    float[] msTrotValPlanes = new float[] { -5f, 0f, 0f, 0, 1f };
    float[] msTrotPts = new float[] { -1f, -0.2f, 0f, 0.5f, 1f };
    float[] msValPlanes = new float[] { -16f, -3f, 0f, 0f, 3f, 16f };
    float[] msVal = new float[] { -6f, -1f, 0f, 0f, 1f, 6f };
    float[] msPts = new float[] { -1f, -0.25f, -0.1f, 0.1f, 0.25f, 1f };
    float channelValue;

    public SimReceiver(string t, string n) : base(t, n)
    {
    }

    public override void Start()
    {
        base.Start();

        if (debug == 1)
        {
            Debug.Log("start receiver name=" + name);
        }
        // Each parameter is read by name, and the field's current initializer value is handed to
        // getParamNum as well.
        controlMode = pr.getParamNum(controlMode, "controlMode");

        AenableControlMix = pr.getParamNum(AenableControlMix, "AenableControlMix");
        AenableHeadingHoldMix = pr.getParamNum(AenableHeadingHoldMix, "AenableHeadingHoldMix");
        AgyroControlGain = pr.getParamNum(AgyroControlGain, "AgyroControlGain");
        AgyroHeadingHoldGain = pr.getParamNum(AgyroHeadingHoldGain, "AgyroHeadingHoldGain");
        AgyroRateGain = pr.getParamNum(AgyroRateGain, "AgyroRateGain");
        AheadingHoldMaxRotationsPerSec = pr.getParamNum(AheadingHoldMaxRotationsPerSec, "AheadingHoldMaxRotationsPerSec");
        AheadingHoldRangeDegree = pr.getParamNum(AheadingHoldRangeDegree, "AheadingHoldRangeDegree");
        AresolutionMaxRotationsPerSec = pr.getParamNum(AresolutionMaxRotationsPerSec, "AresolutionMaxRotationsPerSec");
        AresolutionMinRotationsPerSec = pr.getParamNum(AresolutionMinRotationsPerSec, "AresolutionMinRotationsPerSec");
        AreverseDirection = pr.getParamNum(AreverseDirection, "AreverseDirection");
        AsoftwareVersion = pr.getParamNum(AsoftwareVersion, "AsoftwareVersion");

        EenableControlMix = pr.getParamNum(EenableControlMix, "EenableControlMix");
        EenableHeadingHoldMix = pr.getParamNum(EenableHeadingHoldMix, "EenableHeadingHoldMix");
        EgyroControlGain = pr.getParamNum(EgyroControlGain, "EgyroControlGain");
        EgyroHeadingHoldGain = pr.getParamNum(EgyroHeadingHoldGain, "EgyroHeadingHoldGain");
        EgyroRateGain = pr.getParamNum(EgyroRateGain, "EgyroRateGain");
        EheadingHoldMaxRotationsPerSec = pr.getParamNum(EheadingHoldMaxRotationsPerSec, "EheadingHoldMaxRotationsPerSec");
        EheadingHoldRangeDegree = pr.getParamNum(EheadingHoldRangeDegree, "EheadingHoldRangeDegree");
        EresolutionMaxRotationsPerSec = pr.getParamNum(EresolutionMaxRotationsPerSec, "EresolutionMaxRotationsPerSec");
        EresolutionMinRotationsPerSec = pr.getParamNum(EresolutionMinRotationsPerSec, "EresolutionMinRotationsPerSec");
        EreverseDirection = pr.getParamNum(EreverseDirection, "EreverseDirection");
        EsoftwareVersion = pr.getParamNum(EsoftwareVersion, "EsoftwareVersion");


        RenableControlMix = pr.getParamNum(RenableControlMix, "RenableControlMix");
        RenableHeadingHoldMix = pr.getParamNum(RenableHeadingHoldMix, "RenableHeadingHoldMix");
        RgyroControlGain = pr.getParamNum(RgyroControlGain, "RgyroControlGain");
        RgyroHeadingHoldGain = pr.getParamNum(RgyroHeadingHoldGain, "RgyroHeadingHoldGain");
        RgyroRateGain = pr.getParamNum(RgyroRateGain, "RgyroRateGain");
        RheadingHoldMaxRotationsPerSec = pr.getParamNum(RheadingHoldMaxRotationsPerSec, "RheadingHoldMaxRotationsPerSec");
        RheadingHoldRangeDegree = pr.getParamNum(RheadingHoldRangeDegree, "RheadingHoldRangeDegree");
        RresolutionMaxRotationsPerSec = pr.getParamNum(RresolutionMaxRotationsPerSec, "RresolutionMaxRotationsPerSec");
        RresolutionMinRotationsPerSec = pr.getParamNum(RresolutionMinRotationsPerSec, "RresolutionMinRotationsPerSec");
        RreverseDirection = pr.getParamNum(RreverseDirection, "RreverseDirection");
        RsoftwareVersion = pr.getParamNum(RsoftwareVersion, "RsoftwareVersion");

        autoLevelCoef = pr.getParamNum(autoLevelCoef, "autoLevelCoef");
        autoTurnControl = pr.getParamNum(autoTurnControl, "autoTurnControl");
        autoHeightControl = pr.getParamNum(autoHeightControl, "autoHeightControl");
        autoDriftCoef = pr.getParamNum(autoDriftCoef, "autoDriftCoef");
        autoDriftCtlZoneCoef = pr.getParamNum(autoDriftCtlZoneCoef, "autoDriftCtlZoneCoef");
        autoLevel = pr.getParamNum(autoLevel, "autoLevel");

        autoHover = pr.getParamNum(autoHover, "autoHover");

        // These gains are set once here. The controllers overwrite the gains of the PIDs they use
        // each time those PIDs run.
        setPIDGain();

    }
    void setPIDGain()
    {

        vSpeedPID.iGain = 0.1f;
        vSpeedPID.dGain = 0.1f;
        vSpeedPID.pGain = 0.1f;

        vHeightPID.iGain = 0.1f;
        vHeightPID.dGain = 0.1f;
        vHeightPID.pGain = 0.1f;

        xPID.iGain = 0.002f;
        xPID.dGain = 0.002f;
        xPID.pGain = 0.002f;

        yPID.iGain = 0.005f;
        yPID.dGain = 0.01f;
        yPID.pGain = 0.01f;

        zPID.iGain = 0.002f;
        zPID.dGain = 0.002f;
        zPID.pGain = 0.002f;

        xDriftPID.iGain = 0.2f;
        xDriftPID.dGain = 0.2f;
        xDriftPID.pGain = 0.2f;

        zDriftPID.iGain = 0.01f;
        zDriftPID.dGain = 0.01f;
        zDriftPID.pGain = 0.01f;

    }
    public void setHeliAP(float controlMode, float autoLevelCoef, float autoDriftCoef, float cyclicGyroCoef, float autoHeightControl)
    {
        // Auto-level is switched on only by a positive coefficient. HeliController later clamps
        // the coefficient to the range 0 to 1. The drift coefficient is stored at a quarter of the
        // value given.
        controlType = HELI_CONTROL;
        this.controlMode = controlMode;
        this.autoLevelCoef = autoLevelCoef;
        if (autoLevelCoef > 0.0f)
        {
            this.autoLevel = 1.0f;
        }
        else
        {
            autoLevel = 0.0f;
        }

        this.autoDriftCoef = autoDriftCoef * 0.25f;
        this.cyclicGyroCoef = cyclicGyroCoef;
        this.autoHeightControl = autoHeightControl;

        autoStabInverted = 1;


        Debug.Log(" setHeliAP controlMode=" + controlMode);
    }
    /// <summary>
    /// Selects the plane controller. autoPilotOn becomes controlMode, so 0 gives pass-through. Each
    /// assist is enabled only when its coefficient is above 0.
    /// </summary>
    public void setPlaneAP(float autoPilotOn, float autoAileronCoef, float autoElevatorCoef,float autoHoverCoef, float propDampingCoef, float cyclicGyroCoef)
    {
        controlType = PLANE_CONTROL;
        controlMode = autoPilotOn;
        this.autoAileronCoef = autoAileronCoef;
        if (autoAileronCoef > 0.0f)
        {
            autoAileronControl = 1.0f;

        }
        else
        {
            autoAileronControl = 0.0f;
        }
        this.autoElevatorCoef = autoElevatorCoef;
        if (autoElevatorCoef > 0.0f)
        {
            autoElevatorControl = 1.0f;
        }
        else
        {
            autoElevatorControl = 0.0f;
        }
        // The enable test uses the coefficient before it is scaled. The stored hover coefficient
        // is a quarter of the value given, for example 0.8 becomes 0.2.
        this.autoHoverCoef = autoHoverCoef;
        if (autoHoverCoef > 0.0f)
        {
            autoHover = 1.0f;
        }
        else
        {
            autoHover = 0.0f;
        }
        this.autoHoverCoef = autoHoverCoef * 0.25f;
         
        this.propDampingCoef = propDampingCoef;

        this.cyclicGyroCoef = cyclicGyroCoef;
        autoStabInverted = 0;

    }

    /// <summary>
    /// Runs at most one controller per step. Its outputs remain in the fields until the next step.
    /// </summary>
    public override void FixedUpdate(float fdt)
    {
        if (controlType == HELI_CONTROL)
        {
            HeliController(fdt);
        }
        if (controlType == PLANE_CONTROL)
        {
            PlaneController(fdt);
        }
    }

    /// <summary>
    /// Plane pipeline: read the sticks, measure attitude, apply optional aileron levelling, hover
    /// and elevator altitude assists, then run the gyro stage and blend its output with the
    /// assisted sticks.
    /// </summary>
    public void PlaneController(float fdt)
    {


        // With no controlling part only the raw values are neutralised. The output fields keep
        // their last values.
        if (controllingPart == null)
        {
            controlDataA = 0.0f;
            controlDataE = 0.0f;
            controlDataT = -1.0f;
            controlDataR = 0.0f;
            controlDataP = 0.0f;
            return;
        }

        // Idle-up and throttle-hold count as on only when their channels read exactly 1.0.
        if (controllingPart.getControlData(78) == 1.0f)
        {
            idleUp = true;
        }
        else
        {
            idleUp = false;
        }
        if (controllingPart.getControlData(56) == 1.0f)
        {
            throtleHold = true;
        }
        else
        {
            throtleHold = false;
        }




        // In pass-through mode the outputs are not updated, and getControlData reads the
        // controlling part directly.
        if (controlMode == 0.0f)
        {
            // pass-through mode

            return;

        }
        //normal mode

        controlDataA = controllingPart.getControlData(Const.CH_AL);
        controlDataE = controllingPart.getControlData(Const.CH_EL);
        controlDataT = controllingPart.getControlData(Const.CH_THR);
        controlDataR = controllingPart.getControlData(Const.CH_RUD);
        controlDataP = controllingPart.getControlData(6);


        // Each assist stage below modifies these copies in turn, so the order of the stages
        // matters.
        aTmp1 = controlDataA;
        eTmp1 = controlDataE;
        rTmp1 = controlDataR;
        tTmp1 = controlDataT;
        pTmp1 = controlDataP;



        // autopilot mode


        Vector3 up = new Vector3(0, 1f, 0);
        // up2 is world up expressed in the model's local axes. rg is its projection onto the local
        // x-y plane and gf its projection onto the y-z plane. dLeft and dFwd are their unsigned
        // angles, from 0 to 180 degrees, to local up.
        Vector3 up2 = new Vector3(0, 1f, 0);
        up2 = mctx.gameObject.transform.InverseTransformDirection(up2);


        Vector3 fwd = new Vector3(-1.0f, 0.0f, 0.0f);

        //right direct
        Vector3 rg = new Vector3(up2.x, up2.y, 0);
        ///forward direct
        Vector3 gf = new Vector3(0, up2.y, up2.z);

        float dLeft = Vector3.Angle(rg, up);
        float dFwd = Vector3.Angle(gf, up);


        // la projects up2 onto the local x-z plane and gt onto the x-y plane. Both are normalised,
        // then measured against local -x, giving the nose's tilt angles that the hover assist
        // uses.
        Vector3 gt = new Vector3(up2.x, up2.y, 0);
        Vector3 la = new Vector3(up2.x, 0, up2.z);
        la.Normalize();
        gt.Normalize();
        float dFwdHor = Vector3.Angle(la, fwd);
        float dLeftVer = Vector3.Angle(gt, fwd);



        // Above 90 degrees on either axis the model counts as inverted. With autoStabInverted set,
        // the angles are re-measured from down, so a model upside down and level reads near 0
        // instead of near 180.
        inv = false;
        if ((dLeft > 90.0f) || (dFwd > 90.0f))
        {
            inv = true;
            if (autoStabInverted == 1)
            {
                up = new Vector3(0, -1f, 0);
                dLeft = Vector3.Angle(rg, up);
                dFwd = Vector3.Angle(gf, up);
            }

        }


        // Vector3.Angle is unsigned, so the sign is taken from the side of the projection. For
        // example, rg.x < 0 makes dLeft negative.
        if (rg.x < 0)
        {
            dLeft = -dLeft;
        }

        if (gf.z < 0)
        {
            dFwd = -dFwd;
        }

        if (la.z < 0)
        {
            dFwdHor = -dFwdHor;
        }

        if (gt.y < 0)
        {
            dLeftVer = -dLeftVer;
        }

        dFwd = -dFwd;



        // Blends the stick with a PID driven by a target angle of stick×90 plus the measured
        // angle. Stick 0.5 with dFwd -10 gives 35. With autoAileronCoef 0.3 the result is 70%
        // stick and 30% PID.
        if (autoAileronControl == 1)
        {
            xPID.iGain = 0.0f;
            xPID.dGain = 0.1f;
            xPID.pGain = 0.009f;
            zPID.iGain = 0.0f;
            zPID.dGain = 0.1f;
            zPID.pGain = 0.009f;

            aTmp1 = aTmp1 * (1.0f - autoAileronCoef * 1.0f) + xPID.updatePID(aTmp1 * 90.0f + dFwd, dFwd) * autoAileronCoef;
        }

        if (autoHover == 1.0f)
        {

             // Hover help applies only while the nose is within 45 degrees on both tilt angles.
             // Beyond that the sticks pass through this stage unchanged.
             if ((Math.Abs(dLeftVer)<45.0f)&& (Math.Abs(dFwdHor) < 45.0f))
             {
                xPID.iGain = 0.0f;
                xPID.dGain = 0.2f;
                xPID.pGain = 0.1f;
                zPID.iGain = 0.0f;
                zPID.dGain = 0.2f;
                zPID.pGain = 0.1f;
                 // The angles are negated before use, which reverses the correction direction
                 // compared with the aileron stage.
                 dFwdHor = -dFwdHor;
                 dLeftVer = -dLeftVer;
                eTmp1 = eTmp1 * (1.0f - autoHoverCoef * 1.0f) + (zPID.updatePID(eTmp1 * 90.0f + dLeftVer, dLeftVer)) * autoHoverCoef;

                rTmp1 = rTmp1 * (1.0f - autoHoverCoef * 1.0f) + (xPID.updatePID(rTmp1 * 90.0f + dFwdHor, dFwdHor)) * autoHoverCoef;
             }
        }
        if (autoElevatorControl == 199)
        {
            eTmp1 = autoElevCtrl(dLeft, eTmp1);        
        }
        if (autoElevatorControl == 1)
        {
            // Channel 12 sets the climb rate through msValPlanes, negated, and channel 13 sets a
            // rate of altitude change through msTrotValPlanes. For example, channel 13 at -0.6
            // interpolates between -5 and 0 to give -2.5.
            float pos = 0;
            float cspd = -getCurveValue(controllingPart.getControlData(12), msValPlanes, msPts);
            float trotSpeed = getCurveValue(controllingPart.getControlData(13), msTrotValPlanes, msTrotPts);

            // The climb stick must stay within 0.01 of centre for more than levelTime seconds
            // before the current height is captured once. Any stick movement clears the capture
            // and restarts the timer.
            if (Math.Abs(cspd) < 0.01f)
            {
                levelTime1 += fdt;
                if ((levelTime1 > levelTime) && (heightSet == false))
                {
                    heightSet = true;
                    desiredHeight = mctx.gameObject.transform.position.y;
                }
            }
            else
            {
                heightSet = false;
                levelTime1 = 0;
            }

            pos = cspd;
            pCtl1 = 0;
            pCtl2 = 0;
            // With a captured height, the target drifts at trotSpeed units per second and altitude
            // hold is used. Otherwise the vertical-speed loop chases cspd. Only one of pCtl1 and
            // pCtl2 is non-zero.
            if (heightSet == true)
            {
                desiredHeight += fdt * trotSpeed;
                pCtl1 = autoAltitudeHoldCtrl(desiredHeight);

            }
            else
            {
                pCtl2 = autoVertSpeedCtrl(pos);
            }


            // The blend can exceed ±1 when the PID output is large, so the result is clamped to
            // the stick range.
            eTmp1 = eTmp1 * (1.0f - autoElevatorCoef) + (pCtl1 + pCtl2) * autoElevatorCoef ;
            if (eTmp1 > 1.0f)
            {
                eTmp1 = 1.0f;
            }
            if (eTmp1 < -1.0f)
            {
                eTmp1 = -1.0f;
            }
        }


        // Each axis gyro receives its stick value, the matching local angular velocity (x and y
        // are negated), and rates and ranges converted to radians.
        aCtl = gyroX.updateGyroAxis(AsoftwareVersion, fdt, aTmp1 * 1.0f, -mctx.localAngularVelocity.x, AresolutionMinRotationsPerSec * pi2, AresolutionMaxRotationsPerSec * pi2, AheadingHoldMaxRotationsPerSec * pi2, AheadingHoldRangeDegree * pi2 / 360.0f, AgyroControlGain, AgyroRateGain, AgyroHeadingHoldGain, AenableControlMix, AenableHeadingHoldMix);
        eCtl = gyroZ.updateGyroAxis(EsoftwareVersion, fdt, eTmp1 * 1.0f, mctx.localAngularVelocity.z, EresolutionMinRotationsPerSec * pi2, EresolutionMaxRotationsPerSec * pi2, EheadingHoldMaxRotationsPerSec * pi2, EheadingHoldRangeDegree * pi2 / 360.0f, EgyroControlGain, EgyroRateGain, EgyroHeadingHoldGain, EenableControlMix, EenableHeadingHoldMix);
        rCtl = gyroY.updateGyroAxis(RsoftwareVersion, fdt, rTmp1, -mctx.localAngularVelocity.y, RresolutionMinRotationsPerSec * pi2, RresolutionMaxRotationsPerSec * pi2, RheadingHoldMaxRotationsPerSec * pi2, RheadingHoldRangeDegree * pi2 / 360.0f, RgyroControlGain, RgyroRateGain, RgyroHeadingHoldGain, RenableControlMix, RenableHeadingHoldMix);

        // cyclicGyroCoef mixes gyro output with the assisted stick. At 0 the gyro is bypassed, and
        // at 0.25 the output is a quarter gyro and three quarters stick.
        aCtl = aCtl * cyclicGyroCoef + aTmp1 * (1.0f - cyclicGyroCoef);
        eCtl = eCtl * cyclicGyroCoef + eTmp1 * (1.0f - cyclicGyroCoef);
        rCtl = rCtl * cyclicGyroCoef + rTmp1 * (1.0f - cyclicGyroCoef);

     

        // Throttle and channel 6 are never adjusted in the plane path.
        tCtl = tTmp1;
        pCtl = pTmp1;
    }
    /// <summary>
    /// Returns an elevator correction toward the given world height. The PID receives the height
    /// error and the current height, with the integral limited to ±10. The sign flips when inv is
    /// set, so this must run after the attitude check of the same step.
    /// </summary>
    float autoAltitudeHoldCtrl(float height)
    {
        float curHeight = 0;
        float v = 0;

        vHeightPID.iGain = 0.0055f;
        vHeightPID.dGain = 14.0f;
        vHeightPID.pGain = 0.1f;
        vHeightPID.iMax = 10.0f;
        vHeightPID.iMin = -10.0f;

        curHeight = mctx.gameObject.transform.position.y;
 
        v = -vHeightPID.updatePID(height - curHeight, curHeight);

        if (inv)
        {
            v = -v;
        }
  
       
        return v;

    }
    /// <summary>
    /// Returns an elevator correction toward a target vertical speed. When inverted, both the
    /// target and the output are negated, so the correction still pushes in the right world
    /// direction.
    /// </summary>
    float autoVertSpeedCtrl(float targetVertSpeed)
    {
        float currVertSpeed = 0.0f;
        float v = 0.0f;

        vSpeedPID.iGain = 0.01f;
        vSpeedPID.dGain = 0.5f;
        vSpeedPID.pGain = 0.02f;        
       
        currVertSpeed = mctx.body.velocity.y;
       
        float k = 1.0f;
        if (inv)
        {
            k = (-1.0f);
        }
        v = -(vSpeedPID.updatePID(k * targetVertSpeed - currVertSpeed, currVertSpeed));
        if (inv)
        {
            v = -v;
        }

        return v;
    }
    /// <summary>
    /// Folds an angle into the range ±90 degrees. -120 becomes 60 and 150 becomes -30.
    /// </summary>
    float autoElevCtrl(float xDegree, float eTemp)
    {
        xPIDElev.iGain = 0.0f;
        xPIDElev.dGain = 0.1f;
        xPIDElev.pGain = 0.009f;


        if (xDegree > -180f && xDegree < -90f)
        {
            xDegree = xDegree + 180f;
        }
        if (xDegree > 90f && xDegree < 180f)
        {
            xDegree = xDegree - 180f;
        }

        eTmp1 = eTmp1 * (1.0f - autoElevatorCoef * 1.0f) - xPIDElev.updatePID(-eTmp1 * 90.0f + xDegree, xDegree) * autoElevatorCoef;

        return eTemp;

    }



    /// <summary>
    /// Helicopter pipeline: read the sticks, optionally couple rudder and elevator into turns,
    /// cancel drift, level the attitude, hold height or climb rate through throttle and pitch, then
    /// run the gyro stage.
    /// </summary>
    public void HeliController(float fdt)
    {

        if (controllingPart == null)
        {
            controlDataA = 0.0f;
            controlDataE = 0.0f;
            controlDataT = -1.0f;
            controlDataR = 0.0f;
            controlDataP = 0.0f;
            return;
        }
        float xDegree = 0;
        float zDegree = 0;

       

        if (controllingPart.getControlData(78) == 1.0f)
        {
            idleUp = true;
        }
        else
        {
            idleUp = false;
        }
        if (controllingPart.getControlData(56) == 1.0f)
        {
            throtleHold = true;
        }
        else
        {
            throtleHold = false;
        }
        if (controlMode == 0.0f)
        {
            // pass-through mode

            return;

        }
        //normal mode

        controlDataA = controllingPart.getControlData(Const.CH_AL);
        controlDataE = controllingPart.getControlData(Const.CH_EL);
        controlDataT = controllingPart.getControlData(Const.CH_THR);
        controlDataR = controllingPart.getControlData(Const.CH_RUD);
        controlDataP = controllingPart.getControlData(6);

        // The coefficient is clamped before use because the blends below assume a weight from 0 to
        // 1.
        if (autoLevelCoef > 1.0f)
        {
            autoLevelCoef = 1.0f;
        }
        if (autoLevelCoef < 0f)
        {
            autoLevelCoef = 0f;
        }
        aTmp1 = controlDataA;
        eTmp1 = controlDataE;
        rTmp1 = controlDataR;
        tTmp1 = controlDataT;
        pTmp1 = controlDataP;

        // Coordinated turn. Local forward speed is clamped to ±3 and normalised, so at speed 1.5
        // (0.5 normalised) an aileron of 0.4 adds 0.4×0.5 = 0.2 rudder. The sign comes from the
        // lateral velocity, and elevator drops by |aileron|.
        if ((autoTurnControl == 1.0f)&&(autoLevel==1.0f))
        {

            float zSpeed = mctx.gameObject.transform.InverseTransformDirection(mctx.body.velocity).z;
            float vSpeed = mctx.gameObject.transform.InverseTransformDirection(mctx.body.velocity).x;
            float turnDirect = 1.0f;
            if (vSpeed > 0)
            {
                turnDirect = -1.0f;
            }
            float limt = 3.0f;
            if (zSpeed > limt)
            {
                zSpeed = limt;
            }
            if (zSpeed < -limt)
            {
                zSpeed = -limt;
            }

            zSpeed = zSpeed / limt;

            rTmp1 = rTmp1 + turnDirect * aTmp1 * (1.0f - Math.Abs(zSpeed)) * 1.0f;
            eTmp1 = eTmp1 - Math.Abs(aTmp1) * turnDirect * 1.0f;


        }
        // Drift cancel feeds the local velocity, clamped to ±3 and scaled to ±1, back into
        // elevator (x) and aileron (z). The variables named degree hold velocity here.
        if (autoDriftCoef > 0.0f)
        {
            Vector3 v = mctx.gameObject.transform.InverseTransformDirection(mctx.body.velocity);

            float subzoneSize = autoDriftCtlZoneCoef;
            if (subzoneSize <= 0.0f)
            {
                subzoneSize = 0.001f;
            }
            float e = Math.Abs(eTmp1);
            float a = Math.Abs(aTmp1);
            float xlimt = 3.0f;
            float zlimt = 3.0f;
            xDegree = v.x;
            zDegree = v.z;
            if (xDegree > xlimt)
            {
                xDegree = xlimt;
            }
            if (xDegree < -xlimt)
            {
                xDegree = -xlimt;
            }
            if (zDegree > zlimt)
            {
                zDegree = zlimt;
            }
            if (zDegree < -zlimt)
            {
                zDegree = -zlimt;
            }

            xDegree = xDegree / xlimt;
            zDegree = zDegree / zlimt;

            // The correction fades as either stick leaves centre. With a subzone of 1.1, elevator
            // 0.55 gives 0.5 and aileron 0 gives 1, and the smaller value, 0.5, is used. Sticks
            // beyond 1.1 give 0.
            if (e > subzoneSize)
            {
                e = subzoneSize;
            }
            if (a > subzoneSize)
            {
                a = subzoneSize;
            }

            e = 1.0f - e / subzoneSize;
            a = 1.0f - a / subzoneSize;

            float subzoneCoef = Math.Min(e, a);


            if (autoLevel == 1.0f)
            {

                // inv is recomputed only further down, so here it still holds the previous step's
                // result.
                if (inv)
                {
                    xDegree = -xDegree;
                    zDegree = -zDegree;
                }
                eTmp1 += xDegree * subzoneCoef * autoDriftCoef * autoLevelCoef;
                aTmp1 += zDegree * subzoneCoef * autoDriftCoef * autoLevelCoef;
            }
        }

        // This matches the plane's attitude measurement, except that upright angles are negated
        // afterwards while inverted ones keep their sign.
        Vector3 up2 = new Vector3(0, 1f, 0);
        up2 = mctx.gameObject.transform.InverseTransformDirection(up2);
        Vector3 rg = new Vector3(up2.x, up2.y, 0);
        Vector3 gf = new Vector3(0, up2.y, up2.z);
        Vector3 fwd = new Vector3(0, 1, 0);
        float dLeft = Vector3.Angle(rg, fwd);
        float dFwd = Vector3.Angle(gf, fwd);

        inv = false;
        if ((dLeft > 90.0f) || (dFwd > 90.0f))
        {
            inv = true;
            if (autoStabInverted == 1)
            {
                fwd = new Vector3(0, -1f, 0);
                dLeft = Vector3.Angle(rg, fwd);
                dFwd = Vector3.Angle(gf, fwd);
            }

        }

        if (rg.x < 0)
        {
            dLeft = -dLeft;
        }
        if (gf.z < 0)
        {
            dFwd = -dFwd;
        }


        if (inv == false)
        {
            dFwd = -dFwd;
            dLeft = -dLeft;
        }

        // Same stick×90 plus angle scheme as the plane's aileron assist, applied to both axes.
        // Elevator is levelled with dLeft and aileron with dFwd.
        if (autoLevel == 1)
        {
            xPID.iGain = 0.0f;
            xPID.dGain = 0.1f;
            xPID.pGain = 0.009f;
            zPID.iGain = 0.0f;
            zPID.dGain = 0.1f;
            zPID.pGain = 0.009f;
            eTmp1 = eTmp1 * (1.0f - autoLevelCoef * 1.0f) + zPID.updatePID(eTmp1 * 90.0f + dLeft, dLeft) * autoLevelCoef;

            aTmp1 = aTmp1 * (1.0f - autoLevelCoef * 1.0f) + xPID.updatePID(aTmp1 * 90.0f + dFwd, dFwd) * autoLevelCoef;
        }
        // Height control takes over throttle and channel 6 unless throttle hold is on. Channel 13,
        // through msVal, gives a climb-rate target between -6 and 6, flipped when inverted.
        if ((autoHeightControl == 1.0f) && (throtleHold == false))
        {
            float cspd = 0.0f;
            cspd = getCurveValue(controllingPart.getControlData(13), msVal, msPts);
            if (inv)
            {
                cspd = -cspd;
            }

            vSpeedPID.iGain = 0.1f;
            vSpeedPID.dGain = 1f;
            vSpeedPID.pGain = 0.02f;

            vHeightPID.iGain = 0.022f;
            vHeightPID.dGain = 2.0f;
            vHeightPID.pGain = 1.0f;

            vHeightPID.iMax = 10.0f;
            vHeightPID.iMin = -10.0f;



            float currVertSpeed = mctx.body.velocity.y;

            // While climbing or sinking on the stick, the hold height follows the current height.
            // Once the stick returns to the dead band, that height is held by the height PID.
            if (Math.Abs(cspd) > 0.0f)
            {
                desiredHeight = mctx.gameObject.transform.position.y;
            }
            if (Math.Abs(cspd) == 0.0f)
            {
                pCtl2 = vHeightPID.updatePID(desiredHeight - mctx.gameObject.transform.position.y, (mctx.gameObject.transform.position.y));
            }
            else
            {
                pCtl2 = 0f;
            }
            if (Math.Abs(cspd) > 0.0f)
            {
                // A gentle climb request from slow or falling flight is raised to 2.5. For
                // example, stick 0.2 interpolates to about 0.67 and is bumped to 2.5.
                if ((cspd > 0.0f) && (currVertSpeed < 0.1f) && (cspd < 2.5f))
                {
                    cspd = 2.5f;
                }
                pCtl1 = 2.0f * vSpeedPID.updatePID(cspd - currVertSpeed, currVertSpeed);
            }
            else
            {
                pCtl1 = 0f;
            }

            // Throttle is pinned at full, and the combined correction becomes the collective on
            // channel 6, flipped when inverted and clamped to ±1.
            tTmp1 = 1.0f;
            pTmp1 = pCtl1 + pCtl2;

            if (inv)
            {
                pTmp1 = -pTmp1;
            }

            if (pTmp1 > 1.0f)
            {
                pTmp1 = 1.0f;
            }

            if (pTmp1 < -1.0f)
            {
                pTmp1 = -1.0f;
            }


        }

        aCtl = gyroX.updateGyroAxis(AsoftwareVersion, fdt, aTmp1 * 1.0f, -mctx.localAngularVelocity.x, AresolutionMinRotationsPerSec * pi2, AresolutionMaxRotationsPerSec * pi2, AheadingHoldMaxRotationsPerSec * pi2, AheadingHoldRangeDegree * pi2 / 360.0f, AgyroControlGain, AgyroRateGain, AgyroHeadingHoldGain, AenableControlMix, AenableHeadingHoldMix);
        eCtl = gyroZ.updateGyroAxis(EsoftwareVersion, fdt, eTmp1 * 1.0f, mctx.localAngularVelocity.z, EresolutionMinRotationsPerSec * pi2, EresolutionMaxRotationsPerSec * pi2, EheadingHoldMaxRotationsPerSec * pi2, EheadingHoldRangeDegree * pi2 / 360.0f, EgyroControlGain, EgyroRateGain, EgyroHeadingHoldGain, EenableControlMix, EenableHeadingHoldMix);
        rCtl = gyroY.updateGyroAxis(RsoftwareVersion, fdt, rTmp1, -mctx.localAngularVelocity.y, RresolutionMinRotationsPerSec * pi2, RresolutionMaxRotationsPerSec * pi2, RheadingHoldMaxRotationsPerSec * pi2, RheadingHoldRangeDegree * pi2 / 360.0f, RgyroControlGain, RgyroRateGain, RgyroHeadingHoldGain, RenableControlMix, RenableHeadingHoldMix);

        // Rudder skips the gyro blend here. The Y gyro is still updated each step but its output
        // is discarded.
        aCtl = aCtl * cyclicGyroCoef + aTmp1 * (1.0f - cyclicGyroCoef);
        eCtl = eCtl * cyclicGyroCoef + eTmp1 * (1.0f - cyclicGyroCoef);
        rCtl = rTmp1;

      

        tCtl = tTmp1;
        pCtl = pTmp1;
    }
    /// <summary>
    /// Piecewise-linear lookup that assumes p is ascending and the same length as c. Null,
    /// mismatched or empty tables return the input unchanged. For msVal, 0.5 falls between 0.25 and
    /// 1 and gives 1 + 5×(0.25/0.75) ≈ 2.67.
    /// </summary>
    float getCurveValue(float f, float[] c, float[] p)
    {
        int cnt;
        if (c == null)
        {
            return f;
        }
        if (p == null)
        {
            return f;
        }


        cnt = c.Length;
        if (cnt != p.Length)
        {
            return f;
        }
        if (cnt == 0)
        {
            return f;
        }
        if (cnt == 1)
        {
            return c[0];
        }


        // Inputs outside the table are clamped to the end values. This also ensures the loop below
        // never matches at i = 0, so i-1 stays in range.
        if (f >= p[cnt - 1])
        {
            return c[cnt - 1];
        }
        if (f <= p[0])
        {
            return c[0];
        }

        for (int i = 0; i < cnt; i++)
        {
            if (f < p[i])
            {
                f = (c[i - 1]) + ((c[i] - c[i - 1]) * ((f - p[i - 1]) / (p[i] - p[i - 1])));
                return f;
            }

        }
        return f;

    }


    /// <summary>
    /// Channel values for downstream parts. With no controlling part the five main channels read
    /// neutral and throttle reads -1.
    /// </summary>
    public override float getControlData(float channel)
    {
        if (controllingPart == null)
        {

            if (channel == Const.CH_AL) { channelValue = 0.0f; }
            if (channel == Const.CH_EL) { channelValue = 0.0f; }
            if (channel == Const.CH_THR) { channelValue = -1.0f; }
            if (channel == Const.CH_RUD) { channelValue = 0.0f; }
            if (channel == 6) { channelValue = 0.0f; }

            if (debug == 1)
            {
                Debug.Log("SimReceiver " + name + " ch=" + channel + " controllingPart is NULL return=" + channelValue);
            }

            return channelValue;
        }

        channelValue = 0.0f;

        // Cars, boats and controlMode 0 always get the controlling part's raw value.
        if ((controlMode == 0.0f) || (mctx.modelType == ModelControl.MODELTYPE_CAR) || (mctx.modelType == ModelControl.MODELTYPE_BOAT))
        {
            channelValue = controllingPart.getControlData(channel);
        }

        else if (controlMode == 1.0f)
        {
            // Every other channel is passed through, and the five controlled channels are replaced
            // with this step's computed outputs.
            channelValue = controllingPart.getControlData(channel);
            if (channel == Const.CH_AL) { channelValue = aCtl; }
            if (channel == Const.CH_EL) { channelValue = eCtl; }
            if (channel == Const.CH_THR) { channelValue = tCtl; }
            if (channel == Const.CH_RUD) { channelValue = rCtl; }
            if (channel == 6.0f) { channelValue = pCtl; }
        }


        return channelValue;
    }

}

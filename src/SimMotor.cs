/*
 * Simulates an engine or motor that turns up to four geared driveshafts. Start loads defaults and
 * configuration, and FixedUpdate turns the throttle and a power-versus-RPM curve into torque.
 * FixedUpdate then integrates shaft speed against the load torque and inertia the shafts report,
 * and produces currentRPM. The shaft methods share per-shaft arrays with FixedUpdate: the
 * four-argument getDrifeshaftRPM stores each shaft's load referred to shaft 1, the next
 * FixedUpdate sums it, and getTorque hands it back. Speed is held internally on a maxRPM1 scale
 * and rescaled to maxRPM for output.
 */
using System;

using UnityEngine;

public class SimMotor : SimPart, GearBoxInterface {
    public SimMotor(string t, string n) : base(t, n)
    {
    }

    private ControlDataInterface controllingPartThrot = null;
    private float timeWorking = 0f, throtControl = 0f, currentRPM = 0f, currentMaxPowerWatts = 0f, currentPowerWatts = 0f, currentTorque = 0f, maxPowerWatts = 0f, motorMI = 0f, totalAppliedTorque = 0f, totalRotMI = 0f;
    private float currentVelocity = 0f, currentEnergy = 0f;
    private float currentRPM1 = 0f, curThrot = 0f;
    /// <summary>
    /// Index of the reference shaft, which stays 0 here; loads and inertias on other shafts are
    /// converted through the ratio gearRatio[sid] / gearRatio[sid1].
    /// </summary>
    private int sid1 = 0;
    /// <summary>
    /// Sizes every per-shaft array; callers pass 1-based shaft ids, which must map into 0..shaftN-1
    /// or the shaft methods return 0.
    /// </summary>
    private static int shaftN = 4;
    private string breakPartName = "";

	/* read from file start */
	private float cutoffTrim = 0.08f;
    private float[] gearRatio = new float[shaftN], oneWayBB = new float[shaftN];
    private float engineBrakingCoef = 1f, inputThrotChanel = 1f, maxRPM = 7000f, motorRotatingMass = 0.1f, motorRotatingMassDiam = 1f;
    private string inputThrotName = "none", inputThrotType = "none";
    private float[] powerCurveWatts = new float[]{0f, 90f, 120f, 150f, 150f, 140f};
    /// <summary>
    /// maxRPM1 is the internal speed scale used for the power curve and governor; currentRPM is
    /// rescaled by maxRPM / maxRPM1 for output.
    /// </summary>
    private float maxRPM1 = 2000f, startDelay = 1f;
	/* read from file end */

    public override void Start()
    {
        base.Start();

        timeWorking = 0f;
        currentRPM = 0f;
        currentVelocity = 0f;
        currentPowerWatts = 0f;
        // Full idle until a controlling part supplies a channel value.
        throtControl = -1f;

        // Defaults are ratio 1 on all shafts except 5 on shaft 2; the configuration reads below
        // can override them, so these loops must run first.
        for (int i = 0; i < gearRatio.Length; i++)
        {
            gearRatio[i] = 1f;
            if (i == 1)
                gearRatio[i] = 5f;
        }
        // By default only shaft 1 is one-way (freewheeling).
        for (int i = 0; i < oneWayBB.Length; i++)
        {
            oneWayBB[i] = 0f;
            if (i == 0)
                oneWayBB[i] = 1f;
        }

        for (int i = 0; i < oneWayVelocity.Length; i++)
        {
            oneWayVelocity[i] = 0f;
        }

        for (int i = 0; i < oneWayRPM.Length; i++)
        {
            oneWayRPM[i] = 0f;
        }

        for (int i = 0; i < shaftRPM.Length; i++)
        {
            shaftRPM[i] = 0f;
        }

		transformType = pr.getParamNum(transformType, "transformType");
		breakPartName = pr.getParamVal(breakPartName, "breakPartName");
		cutoffTrim = pr.getParamNum(cutoffTrim, "cutoffTrim");
		debug = pr.getParamNum(debug, "debug");
		gearRatio[0] = pr.getParamNum(gearRatio[0], "driveshaft1GearRatio");
		gearRatio[1] = pr.getParamNum(gearRatio[1], "driveshaft2GearRatio");
		gearRatio[2] = pr.getParamNum(gearRatio[2], "driveshaft3GearRatio");
		gearRatio[3] = pr.getParamNum(gearRatio[3], "driveshaft4GearRatio");
		oneWayBB[0] = pr.getParamNum(oneWayBB[0], "driveshaft1OneWayBB");
		oneWayBB[1] = pr.getParamNum(oneWayBB[1], "driveshaft2OneWayBB");
		oneWayBB[2] = pr.getParamNum(oneWayBB[2], "driveshaft3OneWayBB");
		oneWayBB[3] = pr.getParamNum(oneWayBB[3], "driveshaft4OneWayBB");
		engineBrakingCoef = pr.getParamNum(engineBrakingCoef, "engineBrakingCoef");
		inputThrotChanel = pr.getParamNum(inputThrotChanel, "inputThrotChanel");
		inputThrotName = pr.getParamVal(inputThrotName, "inputThrotName");
		inputThrotType = pr.getParamVal(inputThrotType, "inputThrotType");
		maxRPM = pr.getParamNum(maxRPM, "maxRPM");
		motorRotatingMass = pr.getParamNum(motorRotatingMass, "motorRotatingMass");
		motorRotatingMassDiam = pr.getParamNum(motorRotatingMassDiam, "motorRotatingMassDiam");
		// Computed only after mass and diameter are read, with 0.5 as the solid-disc factor.
		motorMI = computeMI(.5f, motorRotatingMass, motorRotatingMassDiam);
		// Replaces the default curve when the key has entries.
		powerCurveWatts = readArray(pr, "powerCurveWatts") ?? powerCurveWatts;
        // Overwrites the inputName and inputType that base.Start read, so the throttle keys decide
        // which part drives this motor.
        inputName = inputThrotName;
        inputType = inputThrotType;
    }

    public string getBreakPartName() {
        return breakPartName;
    }


    public float getThrotPos()
    {
        return curThrot;
    }

    /// <summary>
    /// Scales output RPM by a per-vehicle-kind coefficient from the model context; the boat case
    /// also adds 30% of the car coefficient, and unknown kinds get 1.
    /// </summary>
    private float getTransEngineCoef() {
        if (transformType == ModelControl.TRANSFORM_HELI_ENG)
            return mctx.transHeliEngine;
        if (transformType == ModelControl.TRANSFORM_PLANE_ENG)
            return mctx.transPlaneEngine;
        if (transformType == ModelControl.TRANSFORM_BOAT_ENG)
            return mctx.transBoatEngine + mctx.transCarEngine * 0.3f;
		if (transformType == ModelControl.TRANSFORM_CAR_ENG)
			return mctx.transCarEngine;
        if (transformType == ModelControl.TRANSFORM_DRONE_ENG)
            return mctx.transDroneEngine;

		return 1f;
	}


	public override void FixedUpdate(float fdt)
    {
        timeWorking += fdt;

        // With startDelay at 1 this makes timeWorking ramp from 0 to 1 over the first second and
        // then hold at 1; it multiplies currentRPM later.
        if (timeWorking > startDelay)
            timeWorking = 1f;

        if (controllingPart != null)
        {
            throtControl = controllingPart.getControlData(inputThrotChanel);
        }

        if (throtControl < -1f)
            throtControl = -1f;
		if (throtControl > 1f)
			throtControl = 1f;
		// The reported throttle position is taken before the cutoff trim, so it can still read 0
		// while the engine keeps idling.
		curThrot = (throtControl + 1f) / 2f;

		if (throtControl < -1f + cutoffTrim)
            throtControl = -1f + cutoffTrim;
		if (throtControl < -1f)
			throtControl = -1f;
		if (throtControl > 1f)
			throtControl = 1f;

		// Keeps the torque formula below from dividing by zero when stopped.
		if (currentRPM1 < 1f)
			currentRPM1 = 1f;

		// The rpm fraction maps onto the curve; at 1000 of 2000 rpm the default curve gives 135 W.
		currentMaxPowerWatts = getCurveValue1NL(currentRPM1 / maxRPM1, powerCurveWatts);
        currentPowerWatts = currentMaxPowerWatts * (throtControl + 1f) / 2f;

		// Governor: power fades from full to zero as speed goes from 95% to 105% of throttle ×
		// maxRPM1. At half throttle and 1000 rpm t is 1.0, so power is halved.
		float t = Math.Abs(currentRPM1) / maxRPM1 / ((throtControl + 1f) / 2f);
		t = 1f - getPropValue(t, 0.95f, 1.05f);
		currentPowerWatts *= t;

		if (debug == 2f)
			UnityEngine.Debug.Log("currentMaxPowerWatts=" + currentMaxPowerWatts + " currentPowerWatts=" + currentPowerWatts + " t=" + t + " throt=" + ((throtControl + 1f) / 2f) + " rpm=" + currentRPM1);

		totalAppliedTorque = 0f;
        totalRotMI = 0f;
        for (int i = 0; i < appliedT.Length; i++)
        {
            totalAppliedTorque += appliedT[i];
            totalRotMI += rotMI[i];
        }

        // Motor inertia is added only when some shaft reported inertia; with none, acceleration is
        // forced to 0 below.
        if (totalRotMI > 0f)
            totalRotMI += motorMI;

        // Watts to horsepower, then hp × 5252 / rpm gives torque in lb-ft.
        currentTorque = currentPowerWatts / 746f * 5252f / Math.Abs(currentRPM1);

		if (debug == 2f)
			UnityEngine.Debug.Log("1currentTorque=" + currentTorque + " currentRPM1=" + currentRPM1 + " totalRotMI=" + totalRotMI);

		// Zero torque means zero throttle power, so braking torque proportional to the curve's
		// maximum power at this speed slows the engine.
		if (currentTorque ==0f && currentRPM1 >= 1f)
            currentTorque = -engineBrakingCoef * (currentMaxPowerWatts / 746f) * 5252f / currentRPM1;

		// Net torque on the reference shaft over total inertia gives angular acceleration; motor
		// torque is first scaled from the internal speed scale and the reference gear ratio.
		float acc = (currentTorque * (maxRPM1 / maxRPM) / gearRatio[sid1] - totalAppliedTorque) / totalRotMI;

		if (debug == 2f)
			UnityEngine.Debug.Log("acc=" + acc);

		if (totalRotMI == 0f)
            acc = 0f;
        if (Single.IsNaN(acc))
            acc = 0f;
        if ((acc == Single.PositiveInfinity) || (acc == Single.NegativeInfinity))
            acc = 0f;
        // Clamps one step's acceleration to ±1000 so a tiny inertia cannot blow up the speed.
        float acc_limit = 1000f;
        if (acc > acc_limit)
            acc = acc_limit;
        if (acc < -acc_limit)
            acc = -acc_limit;

        currentVelocity += acc * fdt;

        // The engine cannot run backwards.
        if (currentVelocity < 0f)
            currentVelocity = 0f;

        currentEnergy = 0.5f * totalRotMI * currentVelocity * currentVelocity;

        // rad/s to rpm: 30·ω/π, e.g. ω = 10π gives 300 rpm.
        currentRPM1 = 30f * currentVelocity / (float)Math.PI;
        currentRPM = currentRPM1 * maxRPM / maxRPM1;

        if (debug == 2f)
            Debug.Log("SimMotor: updCtrls: thr=" + throtControl + " pwr=" + currentPowerWatts + " MI=" + totalRotMI + " tq=" + currentTorque + " p tq=" + totalAppliedTorque + " rpm=" + currentRPM + " pwr=" + (totalAppliedTorque * currentRPM * 745f / 5252f) + " f pwr=" + ((currentTorque - totalAppliedTorque) * currentRPM * 745f / 5252f) + " eng J=" + currentEnergy + " r=" + (currentRPM / maxRPM));

        currentRPM = checkInf(currentRPM);
        currentRPM *= timeWorking;

        currentRPM = getTransEngineCoef() * currentRPM;
    }

    /// <summary>
    /// Probes indices 0 to 99 until the record returns P_ERR, then copies that many values; a
    /// missing index 0 yields null so the caller keeps its default.
    /// </summary>
    private float[] readArray(ParamsRecord pr, string s)
    {
        for (int i = 0; i < 100; i++)
        {
            float f = pr.getParamNum(s, i);
            if (f == ParamsRecord.P_ERR)
            {
                if (i == 0) return null;
                float[] fl = new float[i];
                for (int j = 0; j < i; j++)
                {
                    fl[j] = pr.getParamNum(s, j);
                }
                return fl;
            }
        }
        return null;
    }

    public float getNumberOfDriveshafts()
    {
        return 1f;
    }
    /// <summary>
    /// Returns the load torque stored for the shaft, referred back to that shaft's ratio. A one-way
    /// shaft reports none below 10% throttle, so it can freewheel.
    /// </summary>
    public float getTorque(float shaftIdNumber)
    {
        int sid = (int)(shaftIdNumber - 1f);
        if (sid < 0)
            return 0f;
        if (sid >= shaftN)
            return 0f;
        if (oneWayBB[sid] == 1f)
        {
            if ((throtControl + 1f) / 2f < 0.1f)
                return 0f;
        }
        return (appliedT[sid] * gearRatio[sid1] / gearRatio[sid]);
    }

    /// <summary>
    /// Called with a shaft's inertia and load torque; stores both referred to the reference shaft
    /// for the next FixedUpdate and returns the shaft's current RPM.
    /// </summary>
    public float getDrifeshaftRPM(float shaftIdNumber, float rMI, float appliedTorque, float fdt)
    {
        int sid = (int)(shaftIdNumber - 1f);
        if (sid < 0)
            return 0f;
        if (sid >= shaftN)
            return 0f;

        appliedT[sid] = appliedTorque * gearRatio[sid] / gearRatio[sid1];
        // A one-way shaft cannot pass negative (driving) torque back into the engine.
        if (oneWayBB[sid] == 1f)
        {
            if (appliedTorque < 0f)
                appliedT[sid] = 0f;
        }

        rotMI[sid] = rMI * gearRatio[sid] / gearRatio[sid1];
        // Uses currentRPM from the most recent FixedUpdate.
        shaftRPM[sid] = currentRPM * gearRatio[sid];

        // A one-way shaft tracks its own freewheel speed: it snaps up to the driven speed when the
        // engine is faster, otherwise it coasts down by its own load torque and inertia.
        if (oneWayBB[sid] == 1f)
        {
            if (appliedTorque >= 0f)
            {
                if (oneWayRPM[sid] < shaftRPM[sid])
                {
                    oneWayRPM[sid] = shaftRPM[sid];

                    oneWayVelocity[sid] = oneWayRPM[sid] * (float)Math.PI / 30f;
                }
                else
                {
                    float acc = - appliedTorque / rMI;
                    oneWayVelocity[sid] += acc * fdt;
                    oneWayRPM[sid] = 30f * oneWayVelocity[sid] / (float)Math.PI;
                }
            }
            else
            {
                float acc = - appliedTorque / rMI;
                oneWayVelocity[sid] += acc * fdt;
                oneWayRPM[sid] = 30f * oneWayVelocity[sid] / (float)Math.PI;
            }
            // The shaft turns at the higher of driven and freewheel speed.
            if (oneWayRPM[sid] > shaftRPM[sid])
                shaftRPM[sid] = oneWayRPM[sid];
        }

        if (debug == 1f)
            UnityEngine.Debug.Log(name+" shaft=" + shaftIdNumber + " rpm=" + shaftRPM[sid] + " ow rpm=" + oneWayRPM[sid] + " tq=" + appliedTorque + " pwr=" + (appliedTorque * shaftRPM[sid] * 746f / 5252f) + " g/r=" + gearRatio[sid]);
        return shaftRPM[sid];
    }

    /// <summary>
    /// Read-only variant: refreshes the driven shaft speed without recording any load.
    /// </summary>
    public float getDrifeshaftRPM(float shaftIdNumber)
    {
        int sid = (int)(shaftIdNumber - 1f);
        if (sid < 0)
            return 0f;
        if (sid >= shaftN)
            return 0f;

        shaftRPM[sid] = currentRPM * gearRatio[sid];
        return shaftRPM[sid];
    }
    private float[] appliedT = new float[shaftN], rotMI = new float[shaftN];
    private float[] shaftRPM = new float[shaftN];
    private float[] oneWayVelocity = new float[shaftN];
    private float[] oneWayRPM = new float[shaftN];

    /// <summary>
    /// Clamps f into [min, max] and returns its position there from 0 to 1; with 0.95 and 1.05, f =
    /// 1.0 gives 0.5.
    /// </summary>
    private float getPropValue(float f,float min, float max)
    {
        if (min > max)
            min = max;
        if (f > max)
            f = max;
        if (f < min)
            f = min;
        return ((f - min) / (max - min));
    }

    /// <summary>
    /// Mass in pounds and diameter in inches become kg and metres for k·m·r²; the defaults 0.1 lb
    /// and 1 in give about 3.66e-6 kg·m².
    /// </summary>
    private static float computeMI(float k, float mass, float diam)
    {
        float m = k * mass * 0.45359f;
        float r = diam * 0.0254f / 2f;
        return m * r * r;
    }

    /// <summary>
    /// NaN becomes 0 and infinities become ±1000.
    /// </summary>
    public static float checkInf(float u)
    {
        float r = u;
        if (Single.IsNaN(r))
            r = 0f;
        if (r == Single.PositiveInfinity)
            r = 1000f;
        if (r == Single.NegativeInfinity)
            r = -1000f;
        return r;
    }

    /// <summary>
    /// Returns -10000000 for an empty array.
    /// </summary>
    private float getMax(float[] f)
    {
        float r = -10000000f;
        for (int i=0;i<f.Length;i++)
        {
            if (r < f[i])
                r = f[i];
        }
        return r;
    }

    /// <summary>
    /// Maps an input in 0..1 onto the -1..1 range that the curve lookup expects.
    /// </summary>
    private float getCurveValue1NL(float in1, float[] curve)
    {
        return getCurveValue2NL(2f * in1 - 1f, curve);
    }

    private float getCurveValue1(float in1, float[] curve)
    {
        return getCurveValue2(2f * in1 - 1f, curve);
    }

    /// <summary>
    /// Same lookup, but the result is also clamped to -1..1.
    /// </summary>
    private float getCurveValue2(float in1, float[] curve)
    {
        in1 = getCurveValue2NL(in1, curve);

        if (in1 > 1f)
            in1 = 1f;
        if (in1 < -1f)
            in1 = -1f;

        return in1;
    }

    /// <summary>
    /// Clamps the input to -1..1 and linearly interpolates over evenly spaced curve points. A null
    /// or empty curve returns the clamped input, and a single point is a constant.
    /// </summary>
    private float getCurveValue2NL(float in1, float[] curve)
    {
        if (in1 > 1f)
            in1 = 1f;
        if (in1 < -1f)
            in1 = -1f;

        if (curve == null)
            return in1;
        int crvLen = curve.Length;
        if (crvLen == 0)
            return in1;

        if (crvLen == 1)
        {
            in1 = curve[0];
        }
        else
        {
            // For 6 points and an input of 0, x = 2.5, blending points 2 and 3 halfway.
            float x = (in1 + 1f)/ 2f * (crvLen - 1f);
            int intX = (int)Mathf.Floor(x);
            // Only an input of exactly 1 lands on the last point, which has no right-hand
            // neighbour.
            if (intX == crvLen - 1f) 
                in1 = curve[crvLen - 1];
            else
                in1 = (curve[intX] + (curve[intX + 1] - curve[intX]) * (x - intX));
        }
        return in1;
    }
}

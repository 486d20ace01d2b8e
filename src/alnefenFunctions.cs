using UnityEngine;

public class PIDController {
	public float iMax = 1;
	public float iMin = -1;
	public float iGain = 0.01f;

	public float pGain = 0.5f;
	public float dGain = 0.2f;

	float dState;
	float iState;

	public void reset(){
		dState = 0;
		iState = 0;
	}

	/// <summary>
	/// The integral term is clamped to iMin..iMax before the gain is applied, so with the defaults
	/// the integral contributes at most +/-0.01. The derivative works on the change in position
	/// rather than error, so a step in the setpoint causes no kick; the first call after reset
	/// measures against a previous position of 0.
	/// </summary>
	public float updatePID(float error, float position){
		float cout = 0;
		float pOut = pGain*error;

		iState += error;
		if (iState > iMax) {
			iState = iMax;
		} else if (iState < iMin) {
			iState = iMin;
		}
		float iOut = iGain * iState;
		// dOut is subtracted from the sum: a rising position pushes the output down.
		float dOut = dGain*(position-dState);
		dState = position;

		cout = pOut+iOut-dOut;

		return cout;

	}

	/// <summary>
	/// Same as updatePID, but the result is also clamped to -1 .. 1.
	/// </summary>
	public float updatePID1(float error, float position){
		float cout = 0;
		float iOut = 0;
		float pOut = pGain*error;

		iState += error;
		if (iState > iMax) {
			iState = iMax;
		} else if (iState < iMin) {
			iState = iMin;
		}
		iOut = iGain * iState;
		float dOut = dGain*(position-dState);
		dState = position;

		cout = pOut+iOut-dOut;


		if (cout > 1) {
			cout = 1;
		}
		if (cout < -1) {
			cout = -1;
		}

		return cout;

	}
}


public class PropCalc
{
	public static float debug = 0;

	/**
 * Return prop pitch angle in radians. If prop was not twisted this angle would be constant
 * and equal to the angle read from prop pitch cap dimension.
 * <br><br>
 * According to: https://www.grc.nasa.gov/www/k-12/airplane/propth.html
 * @param diamInch Propeller diameter in inches
 * @param pitchInch Propeller pitch in inches
 * @return Pitch angle in radians
 */
	public static float getPitchRad(float diamInch, float pitchInch)
	{
		return (float)System.Math.Atan(pitchInch / (diamInch * System.Math.PI));
	}


/*
 * Return prop pitch angle in degree. If prop was not twisted this angle would be constant.
 @param diamInch prop diameter in inches
 @param pitchInch prop pitch in inches
 */
	public static float getPitchDegree(float diamInch, float pitchInch)
	{
		float r = getPitchRad(diamInch, pitchInch);
		r = (float)(180D * (r / System.Math.PI));
		return r;
	}




	/**
 * Return prop pitch from prop diameter and pitch angle.
 * @param diamInch - prop diameter in inches
 * @param degree	pitch angle of twisted prop in degrees
 * @return pitch in inches equivalent to the given angle.
 */
	public static float getPitchInch(float diamInch, float degree)
	{


		degree = (float)(degree / 180f * System.Math.PI);



		return (float)(System.Math.Tan(degree) * diamInch * System.Math.PI);




	}

	/**
	 * This function returns a coefficient to adjust the prop lift based on angle of attack.
	 * The input is scaled from range (0 .. PI/2) to (0 .. 1) and the curve is linearly interpolated at that position.
	 * @param inp input angle in radians
	 * @param curve curve definition array
	 * @return the value of the curve
	 */
	public static float getCoefLift(float inp, float[] curve)
	{
		// Maps 0 .. PI/2 onto 0 .. 1; angles outside that range are clamped, so negative angles
		// read the first curve point.
		inp = (inp * 2f) / Mathf.PI;

		if (inp > 1f)
		{
			inp = 1f;
		}
		if (inp < 0f)
		{
			inp = 0f;
		}

		// no curve defined?
		if (curve == null)
		{
			return inp;
		}

		int curveSize = curve.Length;

		if (curveSize == 0)
		{
			return inp;
		}

		if (curveSize == 1)
		{
			inp = curve[0];
		} else
		{
			// Example: five points and inp 0.6 give idx 2.4, so the result is curve[2] +
			// 0.4*(curve[3]-curve[2]). inp 1 lands exactly on the last index and takes the branch
			// below, which avoids reading past the array.
			float idx = inp * (curveSize - 1);
			int x1 = (int)System.Math.Floor(idx);
			if (x1 == (curveSize - 1))
			{
				inp = curve[curveSize - 1];
			} else
			{
				float y1 = curve[x1];
				float y2 = curve[x1 + 1];
				inp = y1 + (y2 - y1) * (idx - x1);
			}
		}
		return inp;
	}




	public float getRelativePropPitch(float pitchInch, float rpm, float speed)
	{
		float p = getPropPitchInch(speed, rpm);
		return pitchInch - p;


	}


	public float getRelativePropPitchDeg(float diam, float pitchDeg, float rpm, float speed)
	{
		float rinch = getPropPitchInch(speed, rpm);
		float rdeg = getPitchDegree(diam, rinch);
		return pitchDeg - rdeg;

	}



	/**
	 * This method calculates the distance traversed per second by a propeller advancing its pitch on every rotation, in meters per second.
	 * <br>v = P [in] x RPM x 0.0254 [m/in] / 60 [s/min]
	 * <br>where:
	 * <br>v - speed in m/s
	 * <br>P - pitch in inches
	 * <br>RPM - Prop speed in revs/min;
	 * @param pitchInch - propeller pitch in inches
	 * @param rpm - prop rotation in revolutions per minute
	 * @return The prop advance in meters per second.
	 */
	public static float getPropSpeedMS(float pitchInch, float rpm) 
	{
		// 0.000947*0.44704 is about 0.000423, close to 0.0254/60. Example: 10 in at 6000 rpm gives
		// about 25.4 m/s.
		return pitchInch*rpm*0.000947f*0.44704f;
	}

	/**
 * Return the propeller pitch that advances at the given speed
 * @param speedMs - velocity speed in meters per second
 * @param rpm - prop rotation speed in revolutions per minute
 * @return pitch in inches, or +/-1000 when the prop is almost stopped
 */
	public static float getPropPitchInch(float speedMs, float rpm)
	{



		// Below 0.1 rpm the division would blow up, so a +/-1000 inch pitch is returned instead;
		// its sign follows speed, and zero speed counts as positive.
		if (System.Math.Abs(rpm) < 0.1f)
		{
			if (speedMs >= 0f)
			{
				return 1000f;
			}
			else
			{
				return -1000f;
			}
		}

		// Metres advanced per revolution converted to inches. Example: 20 m/s at 6000 rpm gives
		// 0.2 m, which is about 7.87 in.
		return  speedMs/(rpm/60f) * 39.37f;







	}





	/**
	 * Calculates the propeller exerted thrust.
	 * @param diamInch propeller diameter in inches
	 * @param deg the propeller pitch angle in degrees
	 * @param rpm current propeller rotation speed in revolutions per minute
	 * @param propLiftAdjustment The propeller lift adjustment
	 * @param propSpeedMs prop speed in metersPerSecond
	 * @param wing the wing airfoil object needed to determine lift and drag coefficient
	 * @return produced propeller thrust in newtons
	 */
	public static float getPropThrustNt(float diamInch, float deg, float rpm, float propLiftAdjustment, float propSpeedMs, Airfoil wing)
	{


		// The diameter is scaled to 75%, and every step below uses the scaled value, including the
		// pitch angle lookup.
		diamInch = diamInch * 0.75f;

		// The base force grows with rpm squared and diameter to the fourth power, so it is the
		// same for either spin direction; the sign is restored afterwards.
		float propThrust = propLiftAdjustment * 5.0835492E-11f * rpm * rpm * diamInch * diamInch * diamInch * diamInch;

		float prp = PropCalc.getPropPitchInch(propSpeedMs, rpm);
		float prd = PropCalc.getPitchDegree(diamInch, prp);


		float angleOfAttack = deg - prd;

		// alpha is the inflow angle. Lift is projected with its cosine and drag with its sine, and
		// the drag part lowers thrust.
		float alpha = prd * (float)System.Math.PI / 180f;

		float p1 = (float)System.Math.Cos(alpha) * wing.computeLiftCoef(angleOfAttack) * propThrust;
		float p2 = -(float)System.Math.Sin(alpha) * (wing.computeDragCoef(angleOfAttack) * propThrust);
		propThrust = p1+p2;

		if (rpm < 0f)
		{
			propThrust = -propThrust;
		}

		// Only infinity is replaced; a NaN result still passes through.
		if (float.IsInfinity (propThrust)) {
			propThrust = 0f;
		}

		return propThrust;
	}

	/**
	 * Calculate the torque needed to turn the prop.
	 * @param diamInch propeller diameter in inches
	 * @param deg propeller pitch angle in degrees
	 * @param rpm current propeller rotation speed in revolutions per minute
	 * @param propDragAdjustment prop drag correction
	 * @param propInducedDragAdjustment The propeller induced drag adjustment
	 * @param propSpeedMs prop speed in metersPerSecond
	 * @param wing the wing airfoil object needed to determine lift and drag coefficient
	 * @return torque needed to turn the prop
	 */
	public static float getPropTorque(float diamInch, float deg, float rpm, float propDragAdjustment, float propInducedDragAdjustment, float propSpeedMs, Airfoil wing)
	{
		// The same 75% diameter and base force as in getPropThrustNt, here scaled by the drag
		// adjustment.
		diamInch = diamInch * 0.75f;


		float force = propDragAdjustment * 5.0835492E-11f * rpm * rpm * diamInch * diamInch * diamInch * diamInch;

		float prp = PropCalc.getPropPitchInch(propSpeedMs, rpm);
		float prd = PropCalc.getPitchDegree(diamInch, prp);


		float angleOfAttack = deg - prd;

		float alpha = prd * (float)System.Math.PI / 180f;

		float Pinduced = 0;

		// Induced drag is only added above 60 rpm, which keeps the division by rpm squared away
		// from zero.
		if (System.Math.Abs(rpm) > 60)
		{
			Pinduced = force * 2f * 100000000f * 0.1f * propInducedDragAdjustment / (rpm * rpm * diamInch * diamInch);
		}

		float final_alpha = alpha;

		// With a near-zero inflow angle the blade pitch angle is used instead, so the lift term
		// does not vanish when the air is still.
		if (Mathf.Abs(prd) < 5f)
		{
			final_alpha = deg * (float)System.Math.PI / 180f;
		}

		float net_Lift = (float)System.Math.Sin(final_alpha) * wing.computeLiftCoef(angleOfAttack) * force;
		float net_Drag = (float)System.Math.Cos(final_alpha) * wing.computeDragCoef(angleOfAttack) * force;

		float net_Torque = net_Lift + net_Drag;


		net_Torque += Pinduced;


		// At low rpm with real airspeed, the whole computed torque is replaced by a windmilling
		// term that scales with blade angle and speed. It is negative for positive speed.
		if (System.Math.Abs(rpm) < 360f && System.Math.Abs(propSpeedMs) > 1f)
		{

			net_Torque = 2.1f * deg * Mathf.Abs(propSpeedMs) / 90f;


			if (propSpeedMs > 0)
			{
				net_Torque = 0f - net_Torque;
			}


		}




		// The sign is only flipped below -360 rpm, because the windmilling branch above sets its
		// own sign.
		if (rpm < -360F)
		{
			net_Torque = -net_Torque;
		}


		force = net_Torque;


		// Force in N is converted to lbf (about 4.44 N per lbf), then multiplied by the scaled
		// radius in feet, giving lb-ft.
		float D = force / 4.4394f;

		D = D * ((diamInch / 2.0f) / 12.0f);

		if (float.IsInfinity(D))
		{
			D = 0;
		}

		return D;

	}

	/**
 * Calculate the power in HP needed to turn the prop, from its torque and RPM.
 * @param diamInch Propeller diameter in inches
 * @param pitchDeg Propeller pitch angle in degrees
 * @param rpm Prop rotation in revolutions per minute
 * @param propDragAdjustment prop drag correction
 * @param propInducedDragAdjustment prop induced drag correction
 * @param propSpeedMs prop speed in metersPerSecond
 * @param wing the wing airfoil object needed to determine lift and drag
 * @return Equivalent engine power in HP unit
 */
	public static float getPropHP(float diamInch, float pitchDeg, float rpm, float propDragAdjustment, float propInducedDragAdjustment, float propSpeedMs, Airfoil wing)
	{
		float torque = getPropTorque(diamInch, pitchDeg, rpm, propDragAdjustment, propInducedDragAdjustment, propSpeedMs, wing);
		// 5252 converts lb-ft and rpm to horsepower. Example: 1 lb-ft at 5252 rpm is 1 HP.
		return (torque * rpm) / 5252;
	}

	/**
 * Say what's HP are we looking for on given prop rpm? 
 * @param t torque
 * @param rpm Prop rotation in revolutions per minute
 * @return prop HP
 */
	public static float getHPFromTorque(float t, float rpm)
	{
		return (t * rpm) / 5252;
	}



	/**
 * Say what's the T torque we need to get HP on given prop speed rpm? 
 * @param hp horsepower
 * @param rpm Prop rotation in revolutions per minute
 * @return torque
 */
	public static float getTorqueFromHP(float hp, float rpm)
	{
		// Negative rpm also returns 0, not only near-zero rpm.
		if (rpm < 0.1f)
		{
			return 0f;
		}

		return (hp * 5252) / rpm;
	}


	/**
 * return amount of N converted from pound unit
 */
	public static float getNtFromLb(float l)
	{
		return l * 4.445213f;
	}

	/**
 * return amount of lb converted from N unit
 */
	public static float getLbFromNt(float n)
	{
		return n / 4.445213f;
	}




}

/*
 * Combines a control input with the measured rotation rate around one body axis to produce a gyro
 * output on channel 1. Start reads the configuration and picks an axis. findControllingPart
 * matches parts by name and type to fill up to two input slots. Each FixedUpdate reads those
 * inputs, passes the first one and the chosen axis rate to that axis's AxisGyro, and clamps the
 * result to -1 .. 1. getControlData then serves the clamped value to other parts.
 */
using UnityEngine;

/**
 * An implementation of SimPart for a gyro system. The gyro senses the aircraft angular velocity
 * around one selected axis (x, y or z) and combines it with the control signal read from
 * a controlling part, producing an output signal on channel 1 clamped to the range -1 .. 1.
 * <br>
 * Parameters read from the part configuration:
 * input1Chanel, input1Name, input1Type, input2Chanel, input2Name, input2Type,
 * resolutionMaxRotationsPerSec, resolutionMinRotationsPerSec, headingHoldMaxRotationsPerSec,
 * headingHoldRangeDegree, gyroControlGain, gyroRateGain, gyroHeadingHoldGain, enableControlMix,
 * enableHeadingHoldMix, gyroAxis, reverseDirection, softwareVersion (1 or 2).
 */
public class SimGyro:SimPart
{
	/// <summary>
	/// There is one AxisGyro per axis, so each axis keeps its own state. FixedUpdate updates only
	/// the one chosen by gyroAxisVal, while reset clears all three.
	/// </summary>
	AxisGyro gyroX=new AxisGyro("X-Axis");
	AxisGyro gyroY=new AxisGyro("Y-Axis");
	AxisGyro gyroZ=new AxisGyro("Z-Axis");

	float controlSignal;
	float controlData1;
	float controlData2;
	float input1Chanel=1;
	string input1Name="none";
	string input1Type="none";
	float input2Chanel=1;
	string input2Name="none";
	string input2Type="none";

	ControlDataInterface controllingPart1;
	ControlDataInterface controllingPart2;

	float softwareVersion=1;
	float pi2=2*Mathf.PI;
	float gyroRateGain=1;
	float gyroHeadingHoldGain=1;
	float enableControlMix=1;
	float enableHeadingHoldMix=1;
	float resolutionMaxRotationsPerSec=5;
	float resolutionMinRotationsPerSec=0.0002f;
	float headingHoldMaxRotationsPerSec=2;
	float headingHoldRangeDegree=30;

	float gyroControlGain;
	float reverseDirection;
	string gyroAxis="y";
	/// <summary>
	/// Axis index: 0 for x, 1 for y, 2 for z. It starts at 1, so y is used when gyroAxis matches no
	/// letter.
	/// </summary>
	float gyroAxisVal=1;
	Vector3 normVect;

	public SimGyro(string t, string n):base(t, n) {}


	public void reset()
	{
		gyroX.reset();
		gyroY.reset();
		gyroZ.reset();

	}

	public override float getNumberOfChannels()
	{
		return 1;
	}


	public override float getControlData(float channel)
	{
		if(channel == 1)
		{
			// Any nonzero reverseDirection negates the output. Since FixedUpdate has already
			// clamped controlSignal, the negated value also stays within -1 .. 1.
			if(reverseDirection == 0)
				return controlSignal;
			else
				return -controlSignal;
		}
		// Only channel 1 exists, so every other channel reads as 0.
		return 0;
	}



	public override  void findControllingPart(ControlDataInterface[] parts)
	{

		if(debug == 1)
		{
			Debug.Log("SimGyro: findControllingPart:  name="+name+" inputName,Type="+input1Name+" "+input1Type);

		}

		if(parts == null)
		{
			return;
		}

		for(int i=0;i<parts.Length;i++)
		{
			if(debug == 1)
			{
				Debug.Log("cpart name="+parts[i].name+" type="+parts[i].type);
			}

			// A part is taken only when both its name and type match. The loop does not stop at a
			// match, so with duplicates the last matching entry in the array wins. One part can
			// fill both slots.
			if((parts[i].name == input1Name) & (parts[i].type == input1Type))
			{
				controllingPart1 = parts[i];
				if(debug == 1)
				{
					Debug.Log("FOUND cpart name="+parts[i].name+" type="+parts[i].type);
				}
			}


			if((parts[i].name == input2Name) & (parts[i].type == input2Type))
			{
				controllingPart2 = parts[i];
			}
		}

	}


	public override void FixedUpdate(float dt)
	{


		// With no matched part, controlData1 keeps its last value, which is 0 if no part was ever
		// found.
		if(controllingPart1 != null)
			controlData1 = controllingPart1.getControlData(input1Chanel);

		if(controllingPart2 != null)
			controlData2 = controllingPart2.getControlData(input2Chanel);

		// Rates are converted from rotations per second to radians per second by multiplying by
		// 2π. Likewise headingHoldRangeDegree becomes radians, so 30 degrees gives 30·2π/360 ≈
		// 0.524.
		if(gyroAxisVal == 0)
		{
			controlSignal = gyroX.updateGyroAxis(softwareVersion,dt,controlData1, mctx.localAngularVelocity.x, resolutionMinRotationsPerSec*pi2,resolutionMaxRotationsPerSec*pi2,headingHoldMaxRotationsPerSec*pi2,headingHoldRangeDegree*pi2/360, gyroControlGain, gyroRateGain, gyroHeadingHoldGain, enableControlMix, enableHeadingHoldMix);
		}

		if(gyroAxisVal == 1)
		{
			// The y rate is negated before it is passed in, unlike x and z.
			controlSignal = gyroY.updateGyroAxis(softwareVersion,dt,controlData1, -mctx.localAngularVelocity.y, resolutionMinRotationsPerSec*pi2,resolutionMaxRotationsPerSec*pi2,headingHoldMaxRotationsPerSec*pi2,headingHoldRangeDegree*pi2/360, gyroControlGain, gyroRateGain, gyroHeadingHoldGain, enableControlMix, enableHeadingHoldMix);
		}
		if(gyroAxisVal == 2)
		{
			controlSignal = gyroZ.updateGyroAxis(softwareVersion,dt,controlData1, mctx.localAngularVelocity.z, resolutionMinRotationsPerSec*pi2,resolutionMaxRotationsPerSec*pi2,headingHoldMaxRotationsPerSec*pi2,headingHoldRangeDegree*pi2/360, gyroControlGain, gyroRateGain, gyroHeadingHoldGain, enableControlMix, enableHeadingHoldMix);
		}

		// Clamp the AxisGyro result, so for example 1.7 becomes 1 and -2 becomes -1.
		if(controlSignal > 1)
		{
			controlSignal = 1;
		}
		if(controlSignal < -1)
		{
			controlSignal = -1;
		}


		if (debug == 1)
			{
				string inputStatus="";
				if(controllingPart1 != null)
				{
					inputStatus = "Found:";
				}
				else
				{
					inputStatus = "Not Found:";
				}
				Debug.Log("gyro "+name+" input="+controlData1+" output: "+controlSignal+" Input: "+inputStatus+" "+input1Name+" "+input1Type+" "+gyroAxisVal);
			}


	}




	public override void Start()
	{
		base.Start();

		input1Chanel = pr.getParamNum(input1Chanel, "input1Chanel");
		input1Name = pr.getParamVal(input1Name, "input1Name");
		input1Type = pr.getParamVal(input1Type, "input1Type");

		input2Chanel = pr.getParamNum(input2Chanel, "input2Chanel");
		input2Name = pr.getParamVal(input2Name, "input2Name");
		input2Type = pr.getParamVal(input2Type, "input2Type");

		resolutionMaxRotationsPerSec = pr.getParamNum(resolutionMaxRotationsPerSec, "resolutionMaxRotationsPerSec");
		resolutionMinRotationsPerSec = pr.getParamNum(resolutionMinRotationsPerSec, "resolutionMinRotationsPerSec");
		headingHoldMaxRotationsPerSec = pr.getParamNum(headingHoldMaxRotationsPerSec, "headingHoldMaxRotationsPerSec");
		headingHoldRangeDegree = pr.getParamNum(headingHoldRangeDegree, "headingHoldRangeDegree");


		gyroControlGain = pr.getParamNum(gyroControlGain, "gyroControlGain");
		gyroRateGain = pr.getParamNum(gyroRateGain, "gyroRateGain");
		gyroHeadingHoldGain = pr.getParamNum(gyroHeadingHoldGain, "gyroHeadingHoldGain");
		enableControlMix = pr.getParamNum(enableControlMix, "enableControlMix");
		enableHeadingHoldMix = pr.getParamNum(enableHeadingHoldMix, "enableHeadingHoldMix");

		gyroAxis = pr.getParamVal(gyroAxis, "gyroAxis");
		reverseDirection = pr.getParamNum(reverseDirection, "reverseDirection");
		softwareVersion = pr.getParamNum(softwareVersion, "softwareVersion");
		
		// Both upper and lower case are accepted. Any other string leaves gyroAxisVal unchanged.
		if((gyroAxis == "x") || (gyroAxis == "X"))
			gyroAxisVal = 0;
		if((gyroAxis == "y") || (gyroAxis == "Y"))
			gyroAxisVal = 1;
		if((gyroAxis == "z") || (gyroAxis == "Z"))
			gyroAxisVal = 2;
		
			
		// Only versions 1 and 2 are accepted. Any other number, such as 3 or 1.5, is replaced by 1
		// before FixedUpdate passes it to AxisGyro.
		if((softwareVersion != 1f)&&(softwareVersion != 2f))
		{
			softwareVersion = 1;
		}

    }

}

using System;
using UnityEngine;
/**
defines objects that store wind behavioural rules to be passed
to a object recieving wind force
wind is split into channels
 - each channel generates wind force of different type to simulate
 parts of physical aerodynamics (registers generator and filters)
*/
public class WindDef
{ //holds wind parameters processed in angular coordinates

	public string name = "";        //wind def name

	//turbulent flow model approximation

	public Vector3 windRotVec;
	public Vector3 windPos;
	public float winGenSpeed;
	public WindCurve[] winGen;
	public WindCurve[] winMask;
	public float winDistScale;
	public WindCurve[] winDist;
	public float winVerDeg;
	public float winVerClip;
	public WindCurve[] winVer;
	public float winHorDeg;
	public float winHorClip;
	public WindCurve[] winHor;


	private bool debugFlag=false;

	/// <summary>
	/// Advances the generator, distortion, vertical and horizontal curves; mask curves are not
	/// advanced, so their distance stays fixed.
	/// </summary>
	public virtual void update(float dt)
	{
		if (winGen != null)
		{
			for (int i=0; i<winGen.Length; i++)
			{
				winGen[i].update(dt);
			}
		}
		if (winDist != null)
		{
			for (int i=0; i<winDist.Length; i++)
			{
				winDist[i].update(dt);

			}
		}
		if (winVer != null)
		{
			for (int i=0; i<winVer.Length; i++)
			{
				winVer[i].update(dt);
			}
		}
		if (winHor != null)
		{
			for (int i=0; i<winHor.Length; i++)
			{
				winHor[i].update(dt);
			}
		}
	}

	public virtual void print()
	{
		if (debugFlag) Debug.Log("winDef name "+name);
		// Converts back to degrees and undoes the Z sign flip from loading.
		if (debugFlag) Debug.Log("rotation:" + windRotVec.x*180/(float)Math.PI + " " +
							 windRotVec.y*180/(float)Math.PI + " " + -windRotVec.z*180/(float)Math.PI);

		if (debugFlag) Debug.Log("position:" + windPos.x + " " +
							 windPos.y + " " + windPos.z);

		if (debugFlag) Debug.Log("winGen windSpeed:" + winGenSpeed);
		printCurves("windGen curves list:",winGen);

		if (debugFlag) Debug.Log("winDist scale:" + winDistScale);
		printCurves("windDist curves list:",winDist);


		if (debugFlag) Debug.Log("winVer: degree=" + winVerDeg +
						   " scale=" + winVerClip);
		printCurves("windVer curves list:",winVer);


		if (debugFlag) Debug.Log("winHor: degree=" + winHorDeg +
						   " scale=" + winHorClip);
		printCurves("windHor curves list:",winHor);


		printCurves("windMask curves list:",winMask);
	}

	private void printCurves(string name, WindCurve[] c)
	{
		int i;
		if (c == null)
		{
			if (debugFlag) Debug.Log(name+" is NULL");
			return;
		}
		if (debugFlag) Debug.Log(name);
		for (i = 0; i< c.Length; i++)
		{
			c[i].print("   ");
		}
	}
}

/*
 * Holds a script loaded by WindCurve.loadScript: its name, description lines and wind definitions.
 * update passes each time step to every definition, which advances its curves; print logs the
 * contents only when debugFlag is set.
 */
using UnityEngine;

//Wind Script loader and access interface
public class WindScript
{
	public string name = "name";
	public string[] description;
	public WindDef[] winDef;
	static bool debugFlag=false;

	public virtual void update(float dt)
	{
		int i;

		if (winDef == null)
		{
			return;
		}
		for (i=0; i<winDef.Length; i++)
		{
			winDef[i].update(dt);
		}
	}

	public virtual void print()
	{

		int i;
		if (debugFlag) Debug.Log("WindScript"); //could add some sort of verbose flag here
		if (debugFlag) Debug.Log("name"+name);
		if (debugFlag) Debug.Log("description:");
		for (i = 0; i < description.Length; i++)
		{
			if (debugFlag) Debug.Log(">>>"+description[i]);
		}
		if (debugFlag) Debug.Log("winDefinitions list:");
		for (i = 0; i < winDef.Length; i++)
		{
			winDef[i].print();
		}
	}
}

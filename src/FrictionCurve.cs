/*
 * Builds a Pacejka-style slip-to-friction curve from four coefficients, stores it as a 1000-entry
 * table at 0.01 slip steps, and answers lookups from that table.
 */
using UnityEngine;

public class FrictionCurve
{

	public float b = 0.714f;
	public float c = 1.4f;
	public float d = 1.0f;
	public float e = -0.2f;
	public float[] curve = new float[0];

	public FrictionCurve(Vector4 frictionVariables)
	{
		b = frictionVariables.x;
		c = frictionVariables.y;
		d = frictionVariables.z;
		e = frictionVariables.w;

		CreateFrictionArray();
	}

	public float GetFriction(float slip)
	{
		float absslip = Mathf.Abs(slip);
		if (absslip > 9f)
		{
			// Any slip magnitude above 9 returns the last entry, which was computed for slip 9.99.
			return curve[999];
		}
		else
		{
			// The index is truncated, not rounded: slip -2.347 gives index 234.
			return curve[(int)(absslip * 100)];
		}
	}

	private void CreateFrictionArray()
	{
		curve = new float[1000];
		for (int i = 0; i < 1000; i++)
		{
			curve[i] = SetFriction(i * 0.01f);
		}
	}

	private float SetFriction(float slip)
	{
		return d * Mathf.Sin(c * Mathf.Atan(b * (1f - e) * slip + e * Mathf.Atan(b * slip)));
	}
}

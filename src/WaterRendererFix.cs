/* 
 * Reassigns the "FX/Water" shader to this object's material, to repair a corrupted water shader.
*/
using UnityEngine;

/// <summary>
/// Reassigns the "FX/Water" shader to this object's material at start.
/// </summary>
public class WaterRendererFix : MonoBehaviour
{


	void Start()
	{
		// Accessing .material creates a per-object material instance, so only this object's
		// renderer is affected.
		if (gameObject.GetComponent<Renderer>() != null) { // for legacy
			if (gameObject.GetComponent<Renderer>().material != null) // for legacy
				gameObject.GetComponent<Renderer>().material.shader = Shader.Find("FX/Water"); // for legacy
		}
	}

	void Update()
	{


	}
}

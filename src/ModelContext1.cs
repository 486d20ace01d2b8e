using UnityEngine;

public class ModelContext1 : MonoBehaviour 
{ 

	/// <summary>
	/// Both methods are empty, so this component has no effect.
	/// </summary>
	private void splashFix(){

	}

	// Use this for initialization
	void Start () {
		
	}
}

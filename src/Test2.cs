using UnityEngine;

/// <summary>
/// Logs, then builds a Test1 with new, which Unity does not attach to any object.
/// </summary>
public class Test2 : Test1 {

	// Use this for initialization
	void Start () {
		Debug.Log("Test2: Start");
		new Test1();
	}

	// Update is called once per frame
	void Update () {

	}
}

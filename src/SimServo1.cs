using UnityEngine;

/// <summary>
/// Empty MonoBehaviour.
/// </summary>
public class SimServo1 : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

   }
}

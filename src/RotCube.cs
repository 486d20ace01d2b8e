/*
 * Spins its object at 90 degrees per second with texture tex, moves it to y 1000 once
 * Context.initState is 3, and quits when Context.noStart is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotCube : MonoBehaviour {
    private float rotSpeed = 90.0f;

    private Context ctx;

    public UnityEngine.Texture tex;

    // Use this for initialization
    void Start () {


    }

    
    // Update is called once per frame
    void Update () {
        GetComponent<Renderer>().material.mainTexture = tex;
        transform.Rotate(Vector3.up, Time.deltaTime * rotSpeed);
        if (Context.getContext().initState == 3)
        {
            transform.position = new Vector3(0, 1000, 0);
        }
        if (Context.noStart) {
            Application.Quit();
        }
    }
}

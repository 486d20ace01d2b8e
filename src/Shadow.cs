using UnityEngine;

public class Shadow : MonoBehaviour
{
    public static float shift = 0.1f;
    public static float useProj = 0f;

    public float height = 10;       // y height above terrain or ground
    public float scale = 1f;        // model diameter (in meters)

    public GameObject shadow;

    private float scale1; // scale factor based on object size
    private float scale2; // scale factor based on object height

    private Context ctx;

    void Start()
    {
        if ( useProj == 1 ) {
            shadow = (GameObject)Instantiate(Resources.Load("BSProj1"));
            shadow.name = this.gameObject.name + "Shadow";
            ctx = Context.getContext();
            return;
        }
        shadow = (GameObject)Instantiate(Resources.Load("Shadow1"));
        shadow.name = this.gameObject.name + "Shadow";
        scale1 = .15f * this.scale;
        ctx = Context.getContext();
    }

    // Update is called once per frame
    void Update()
    {
        if ( this.shadow == null ) return;
        // The projector follows 10 units above the model and is never rescaled.
        if ( useProj == 1 ) {
            shadow.GetComponent<Transform>().position = new Vector3(this.transform.position.x, this.transform.position.y + 10f, this.transform.position.z);
            return;
        }
        RaycastHit hit;
        Vector3 hV;
        // Layer mask 1 limits hits to the Default layer; each hit also updates ctx.groundLevel.
        if (Physics.Raycast(this.transform.position, new Vector3(0, -1, 0), out hit, 1000f, 1))
        {
            hV = hit.point;
            ctx.groundLevel = hV.y;
            // Lifted slightly so the shadow does not flicker against the ground surface.
            hV.y += 0.01f;
            // -10000 sinks the shadow out of view instead of disabling it.
            if ( ctx.mType == ModelControl.M_BOAT ) hV.y = -10000;   // just too confusing to have the shadow in the middle of the water
            if ( hit.collider.name.IndexOf("Water") >= 0) hV.y = -10000;   
            shadow.GetComponent<Transform>().position = hV;
        }
        else
        {
            shadow.GetComponent<Transform>().position = new Vector3(-1000, -1000, -1000);
        }

        float uh = this.transform.position.y;
        if (uh > height) uh = height;
        if (uh < 0) uh = 0;

        // Shrinks linearly with height, floored at 10%: with height 10 and y 5 this gives 0.5, and
        // with scale 1 the final size is 0.15 * 0.5 = 0.075.
        scale2 = (height - uh) / height;
        if (scale2 < .1) scale2 = .1f;
        scale2 = scale1 * scale2;

        shadow.GetComponent<Transform>().localScale = new Vector3(scale2, 1, scale2);


    }
}

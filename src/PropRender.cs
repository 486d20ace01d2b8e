/*
 * Spins this object about rotVect by the root ModelContext's rpm each frame and sets its material
 * alpha from rpm. A type of 1, 2 or 3 in Start replaces the inspector speed, trim and alpha values
 * with a preset.
 */
using UnityEngine;

public class PropRender : MonoBehaviour {

	public float rotspd = 666f;
	public float type = 0;
	public Vector3 rotVect = new Vector3(0, 1, 0);
	public float trim = 0.2f;
	public float tr0;
	public float tr1;
	public float tr2 = 1;
	float t = 0;
    float rot;
    Context ctx;
	private ModelContext mctx;

	// Use this for initialization
	void Start () {
        ctx = Context.getContext();
		mctx = transform.root.gameObject.GetComponent<ModelContext>();
		if(type == 1){
			rotspd = 666;
			trim = 0.3f;
			tr0 = 1;
			tr1 = 0.4f;
			tr2 = 0.1f;
		}
		if(type == 2){
			rotspd = 666;
			trim = 0.2f;
			tr0 = 0;
			tr1 = 0;
			tr2 = 0;
		}
		if(type == 3){
			rotspd = 21;
			trim = 0.1f;
			tr0 = 0;
			tr1 = 0.1f;
			tr2 = 0.2f;
		}
       
	}
	
	// Update is called once per frame
	void Update () {
		if(mctx == null){
			return;
		}
		rot = mctx.rpm * rotspd * Time.deltaTime;
		transform.RotateAroundLocal(rotVect, -rot);
		if(trim < 0){
			trim = 0;
		}
		if(trim > 0.99f){
			trim = 0.99f;
		}
		// Alpha is tr0 up to trim, then runs from tr1 towards tr2 as rpm reaches 1: type 1 at rpm
		// 0.65 gives 0.4 - 0.3 * 0.35 / 0.7 = 0.25.
		if(mctx.rpm <= trim){
			t = tr0;
		} else {
			t = tr1 + (tr2 - tr1) * (mctx.rpm - trim) / (1f - trim);
		}
		setTransp(t);
	}


	public void setTransp(float t){
		try {
			Component p = gameObject.GetComponent<MeshFilter> ();
			Color c = p.GetComponent<Renderer>().material.color;
			c.a = t;
			p.GetComponent<Renderer>().material.SetColor("_Color", c);
		} catch (System.Exception){
		}
	}


}

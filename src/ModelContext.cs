/*
 * Sets up a model's Rigidbody from the current item's parameters, shares the model through the
 * global Context, and in car mode drives four WheelDataNew wheels. Awake raises the physics rate,
 * applies mass, centre of mass and inertia, and switches off the "fmodel" renderers. The wheels
 * are built on the first car physics step; each later FixedUpdate steers, splits torque and
 * applies anti-roll forces. Contacts with a collider named "prop1" set ctx.crashFlag, which cuts
 * car power here and propeller throttle in Propeller1.
 */
using System;
using System.Collections;
using UnityEngine;

public class ModelContext : MonoBehaviour 
{
	private Context ctx;
	public float crashFlag;
	public Hashtable wheels = new Hashtable();
	private Transform transform;
	public Rigidbody body;

	/// <summary>
	/// Local-space centre of mass; setParams may replace it per skill level, and carInit adds it to
	/// the offset of a scene object named "CG".
	/// </summary>
	public Vector3 CG = new Vector3(-0.1F,0,0);
	public Vector3 inertiaTensor = new Vector3(0.1F, 0.1F, 0.1F);
	public float mass = 1f;
	public float liftCoef = 1f;
	public float dragCoef = 1f;
	public float inducedDragCoef = 1f;
	private float waterCoef = 20;
	private float waterLevel = -100;
	/// <summary>
	/// Written each physics step by Propeller1 as half of one plus its control axis, so 0 to 1 for
	/// an axis of -1 to 1; PropRender reads it to spin and fade the propeller.
	/// </summary>
	public float rpm;
	private Wind wind = null;
	private GameItem myGA;
	
		private float steerAngle = 45f;
		private float extraSteerAngle = 10f;
		private float maxTork = 100f;
		private float maxSpeed = 20f;
		private float deltaSpeed = 5f;
		private float steerDiff  = 0.9f;
		private float fRollBarForce  = 15;
		private float bRollBarForce  = 15;
		private float fDrive  = 1;
		private float bDrive  = 1;
	
	/// <summary>
	/// Sets Time.fixedDeltaTime to 1/120 s, about 0.0083 s, in Awake; carInit scales maxTork and
	/// the roll bar forces by 100/physicsFPS.
	/// </summary>
	private float physicsFPS = 120f;
	private float mType = 0;
	private float propLevel = 0; 

	public GameItem getMyGameItem(){
		return myGA;
	}

	public void setMyGameItem(GameItem ga){
		myGA = ga;
	}

	public float getMType(){
		return mType;
	}

	public void setMType(float f){
		mType = f;
	}

	public float getWaterLevel(){
		return waterLevel;
	}

	public void setWaterLevel(float f){
		waterLevel = f;
	}

	public float getPropLevel(){
		return propLevel;
	}

	public void setPropLevel(float f){
		propLevel = f;
	}

	public Wind getWind(){
		return wind;
	}

	public void setWind(Wind w){
		wind = w;
	}

	// Awake is called when the script instance is being loaded.
	void Awake() 
	{
		ctx = Context.getContext();
		transform = gameObject.transform;
		ctx.crashFlag = 0;

		ctx.modelObject = gameObject;

		// see documentation for substeps setting in your Physics settings
		// Tip: Unity default physics fixed step is 0.02 sec (50 times / sec)
		Time.fixedDeltaTime = 1.0f / physicsFPS;	

		ctx.curItem = ctx.getModelGameItem(ctx.curModel);

		// With forceLoadParams the params text comes from a bundled resource when the resource
		// table has one for the product, otherwise it is fetched as params.txt, and it is parsed
		// before setParams reads it.
		if(ctx.forceLoadParams){
			if(ctx.resourceTable[ctx.curItem.productIdentifier] != null){
				ctx.curItem.paramLines = ctx.readResourceText((string)ctx.resourceTable[ctx.curItem.productIdentifier] + "params");
			} else {
				ctx.curItem.paramLines = ctx.getFile(ctx.getAPath(), ctx.webAddress, ctx.appID, ctx.curItem.productIdentifier, ctx.curItem.productLocation, "params.txt");
			}
			ctx.curItem.loadParams();
		}

		setParams(ctx.curItem);

		body = gameObject.GetComponent<Rigidbody>();

		ctx.mobj = GameObject.Find("fmodel");

		gameObject.GetComponent<Rigidbody>().centerOfMass = CG;
		gameObject.GetComponent<Rigidbody>().mass = mass;
		gameObject.GetComponent<Rigidbody>().inertiaTensor = inertiaTensor;
		gameObject.GetComponent<Rigidbody>().inertiaTensorRotation = Quaternion.identity;

		// Passing false switches these renderers off, since hideGO writes its argument to
		// Renderer.enabled.
		hideGO(false, GameObject.Find("fmodel"));

		recalcBounds(gameObject);

		renderFix();

	}

	/// <summary>
	/// Walks go and every descendant depth-first; bounds are recalculated on each shared mesh, so
	/// every object using that mesh sees them.
	/// </summary>
	public void recalcBounds(GameObject go){
		if(go == null){
			return;
		}

		MeshFilter mf = go.GetComponent<MeshFilter>();
		if(mf != null){
			if(mf.sharedMesh != null){
				mf.sharedMesh.RecalculateBounds();
			}
		}

		Transform t = go.transform;
		int n = t.childCount;
		for(int i = 0; i < n; i++){
			recalcBounds(t.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Keeps each current value unless the params give one above GameItem.P_ERR; mass, CG and
	/// inertiaTensor are read at index ctx.curSkill-1, so skill 2 uses index 1, while waterCoef
	/// uses index 0.
	/// </summary>
	public void setParams(GameItem gi){
		if(gi == null){
			return;
		}
		float f = 0;
		f = gi.getParamNum("mass", ctx.curSkill-1);
		if(f > GameItem.P_ERR){
			mass = f;
		}

		CG = gi.getParamVect(CG, "CG", ctx.curSkill-1);

		inertiaTensor = gi.getParamVect(inertiaTensor, "inertiaTensor", ctx.curSkill-1);
		f = gi.getParamNum("waterCoef", 0);
		if(f > GameItem.P_ERR){
			waterCoef = f;
		}

	}

	// Use this for initialization
	void Start () 
	{
		// A kinematic body gets no initial velocity; any other starts moving upward at 1 unit per
		// second.
		if(body.isKinematic){
			return;
		}

		body.velocity = new Vector3(0, 1f, 0);

		if(Context.debugFlag){
			Debug.Log("model context start");
		}

	}

	private void renderFix(){
		Renderer[] renderers;
		Material[] m;

		// Each material's shader is replaced by what Shader.Find returns for the same name;
		// reading r.materials gives the renderer its own material instances. Any exception is
		// logged and ends the whole pass.
		try {
			renderers =   transform.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers) {
				m = r.materials;
				if(m == null){
					continue;
				}
				for (int i = 0; i < m.Length;++i ){
					if(m[i].shader != null){
						m[i].shader = Shader.Find(m[i].shader.name);
					}
				}
			}

		} catch (Exception e) {
			Debug.Log(e.Message);
		}

	}

	int frameCount = 0;
	int collisionStayCount = 0;

	// Update is called once per frame
	void Update () 
	{
		ctx = Context.getContext();
		if(ctx == null){
			return;
		}
		if(ctx.ctl == null){
			return;
		}

		if(body.isKinematic){
			return; //no update
		}

		setWind(ctx.wind);

		frameCount++;

		if(frameCount == 1){
			hideGO(false, GameObject.Find("fmodel"));
		}

		if(mType == ModelControl.M_CAR){
			carUpdate();
		}
	}

	void FixedUpdate()
	{
		ctx.updateModelUse(Time.fixedDeltaTime, body);

		if(mType == ModelControl.M_CAR){
			carFixedUpdate();
		}
	}

	public float getWaterCoef(){
		return waterCoef;
	}

	public void hideFModel(bool hide){
		for(int i = 0; i < gameObject.transform.childCount; i++){
			if(gameObject.transform.GetChild(i).name == "fmodel"){
				hideGO(hide, gameObject.transform.GetChild(i).gameObject);
			}
		}
	}

	/// <summary>
	/// Sets Renderer.enabled to hide on go and every descendant, so true makes them visible and
	/// false hides them.
	/// </summary>
	public void hideGO(bool hide, GameObject go){
		if(go == null){
			return;
		}
		if(go.GetComponent<Renderer>() != null){
			go.GetComponent<Renderer>().enabled = hide;
		}
		for(int i = 0; i < go.transform.childCount; i++){
			hideGO(hide, go.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Once crashFlag is non-zero nothing more is counted; a contact where either collider is named
	/// "prop1" sets it to 1.
	/// </summary>
	void OnCollisionStay(Collision collision) {
		if(collision == null){
			return;
		}
		if(collision.contacts == null){
			return;
		}
		if(collision.contacts.Length == 0){
			return;
		}
		if(ctx.crashFlag != 0){
			return;
		}
		
		collisionStayCount++;
		for (int i = 0; i < collision.contacts.Length; ++i) {
			var contact = collision.contacts[i];
			if(contact.thisCollider.name.Equals("prop1") || contact.otherCollider.name.Equals("prop1")){
				if(ctx.crashFlag == 0){
					ctx.crashFlag = 1;
				}
			}
		}
	}

	public float getPhysicsFPS(){
		return physicsFPS;
	}

    float pitchCoefMax = 0.6f;
    float pitchCoefMin = 0.2f;
	float flipTime = 1f; //time for 360 degs in sec
	private void carInit(){
		string defWheel = "Wheel";
		string lfWheel, rfWheel, lbWheel, rbWheel;

		lfWheel = myGA.getParamVal("LFname");
		rfWheel = myGA.getParamVal("RFname");
		lbWheel = myGA.getParamVal("LBname");
		rbWheel = myGA.getParamVal("RBname");

		if(lfWheel == null){
			lfWheel = defWheel;
		}
		if(rfWheel == null){
			rfWheel = defWheel;
		}
		if(lbWheel == null){
			lbWheel = defWheel;
		}
		if(rbWheel == null){
			rbWheel = defWheel;
		}

		// WheelDataNew finds the wheels under the model's "body" through a ModelControl that holds
		// the model and the car's switch channels.
		ModelControl wheelCtl = gameObject.AddComponent<ModelControl>();
		wheelCtl.model = gameObject;
		wheelCtl.modelType = ModelControl.MODELTYPE_CAR;
		ParamsRecord pr = new ParamsRecord(myGA.paramLines);
		LFWheel = new WheelDataNew(true, lfWheel, "LFWheel", wheelCtl, pr, mass);
		RFWheel = new WheelDataNew(false, rfWheel, "RFWheel", wheelCtl, pr, mass);
		LBWheel = new WheelDataNew(true, lbWheel, "LBWheel", wheelCtl, pr, mass);
		RBWheel = new WheelDataNew(false, rbWheel, "RBWheel", wheelCtl, pr, mass);

		// Starts as complete, then each failing init overwrites the code, so the last failure in
		// the order LF, LB, RF, RB wins: LF and RB both failing gives -4, and any negative value
		// stops carFixedUpdate.
		carComplete = 1;

		if(LFWheel.init() < 0){
			carComplete = -1;
		}

		if(LBWheel.init() < 0){
			carComplete = -2;
		}

		if(RFWheel.init() < 0){
			carComplete = -3;
		}

		if(RBWheel.init() < 0){
			carComplete = -4;
		}

		cgo = GameObject.Find("CG");
		if(cgo != null){
			// The first term is always zero, so the centre of mass becomes the CG marker's offset
			// from the model, in the model's own axes, plus CG.
			gameObject.GetComponent<Rigidbody>().centerOfMass = (gameObject.transform.position - gameObject.transform.position) 
			                                  + gameObject.transform.InverseTransformDirection(cgo.transform.position - gameObject.transform.position) + CG;
		}

        gameObject.GetComponent<Rigidbody>().inertiaTensor = inertiaTensor;
		float f = 0f;
		f = myGA.getParamNum("steerAngle", 0);
		if(f > GameItem.P_ERR){
			steerAngle = f;
		}
		f = myGA.getParamNum("extraSteerAngle", 0);
		if(f > GameItem.P_ERR){
			extraSteerAngle = f;
		}
		f = myGA.getParamNum("maxTork", 0);
		if(f > GameItem.P_ERR){
			maxTork = f;
		}
		f = myGA.getParamNum("maxSpeed", 0);
		if(f > GameItem.P_ERR){
			maxSpeed = f;
		}
		f = myGA.getParamNum("deltaSpeed", 0);
		if(f > GameItem.P_ERR){
			deltaSpeed = f;
		}
		f = myGA.getParamNum("steerDiff", 0);
		if(f > GameItem.P_ERR){
			steerDiff = f;
		}
		f = myGA.getParamNum("fRollBarForce", 0);
		if(f > GameItem.P_ERR){
			fRollBarForce = f;
		}
		f = myGA.getParamNum("bRollBarForce", 0);
		if(f > GameItem.P_ERR){
			bRollBarForce = f;
		}
		f = myGA.getParamNum("fDrive", 0);
		if(f > GameItem.P_ERR){
			fDrive = f;
		}
		f = myGA.getParamNum("bDrive", 0);
		if(f > GameItem.P_ERR){
			bDrive = f;
		}

		// Example: maxTork 100 at 120 physics FPS becomes 100 * 100 / 120, about 83.3; at 100 FPS
		// it is unchanged.
		maxTork = maxTork * 100f / physicsFPS;
		fRollBarForce = fRollBarForce * 100f / physicsFPS;
		bRollBarForce= bRollBarForce * 100f / physicsFPS;

		// Skill 1 cuts steering to 40%, e.g. 45 to 18 degrees, and skill 2 to 70%, 31.5 degrees;
		// other skills keep the full angle.
		if(ctx.curSkill == 1){
			steerAngle *= 0.4f;
		}
		if(ctx.curSkill == 2){
			steerAngle *= 0.7f;
		}
		if(ctx.curSkill == 1){
			steerAngle *= 1;
		}

	}
		
	/// <summary>
	/// 0 means the wheels are not built yet, 1 built and ready, and a negative value marks the
	/// wheel whose init failed; carUpdate runs only at 1.
	/// </summary>
	private float carComplete = 0;
	private WheelDataNew LFWheel, LBWheel;
	private WheelDataNew RFWheel, RBWheel;
	private GameObject cgo;
	private float steer = 0;
	private float pedal = 0;
	float groundSpeed;

	private void carUpdate(){
		if(carComplete < 1){
			return;
		}
		LFWheel.UpdateWheel();
		LBWheel.UpdateWheel();
		RFWheel.UpdateWheel();
		RBWheel.UpdateWheel();

		if(gameObject.GetComponent<AudioSource>() != null){
			pitchCoefMax = 0.6f;
			pitchCoefMin = 0.2f;
			// Pitch follows power (pedal+1)/2: pedal -1 gives 0.2 and is muted, since 0 is not
			// above 0.05; pedal 1 gives 0.2 + 0.6 = 0.8.
			gameObject.GetComponent<AudioSource>().pitch = pitchCoefMin + (pedal + 1f) * 0.5f * pitchCoefMax;
			if((pedal+1f)*0.5f > 0.05f){
				gameObject.GetComponent<AudioSource>().mute = false;
			} else {
				gameObject.GetComponent<AudioSource>().mute = true;
			}
		}

	}

	private void carFixedUpdate(){
		// The wheels are built on the first car physics step, so myGA must be set by then, as
		// carInit reads the wheel names and tuning from it.
		if(carComplete == 0){
			carInit();
		}
		if(carComplete < 0){
			return;
		}
		if(ctx == null){
			return;
		}
		if(ctx.ctl == null){
			return;
		}

		steer = ctx.ctl.getAxis(ControlContext.C_STEER);
		// The right wheel gets the extra angle when steering right and the left wheel when
		// steering left: steer 0.5 with 45 and 10 gives RF 27.5 and LF 22.5 degrees.
		if(steer >= 0){ //right
			RFWheel.setSteerAngle(steer * (steerAngle + extraSteerAngle));
			LFWheel.setSteerAngle(steer * steerAngle);
		} else {
			LFWheel.setSteerAngle(steer * (steerAngle + extraSteerAngle));
			RFWheel.setSteerAngle(steer * steerAngle);
		}

		groundSpeed = gameObject.GetComponent<Rigidbody>().velocity.magnitude;

		setTorque(fDrive, bDrive);

		antiRollBar(LFWheel, RFWheel, fRollBarForce);
		antiRollBar(LBWheel, RBWheel, bRollBarForce);

		RaycastHit hit; 
		if(ctx.mType == ModelControl.M_CAR){
			// Casts straight down from ctx.mobj, the "fmodel" object found in Awake, and passes
			// the collider's object that is hit to setWatObject.
			if (Physics.Raycast(ctx.mobj.transform.position, new Vector3(0f, -1f, 0f), out hit)){
				if(ctx.getGX() != null){
					ctx.getGX().setWatObject(hit.collider.gameObject);
				}
			}
		}
	}

	private void setTorque(float frontCoef, float backCoef){
		pedal = ctx.ctl.getAxis(ControlContext.C_PEDAL);
		// A crash forces pedal -1, so power below becomes 0.
		if(ctx.crashFlag > 0){
			pedal = -1;
		}

		float l = 1f;
		float r = 1f;
		float s = steer;
		if(s > 1){
			s = 1f;
		}else if(s < -1){
			s = -1f;
		}
		// Steering splits torque across the sides: steer 1 with steerDiff 0.9 gives l 1.9 and r
		// 0.1, and neither drops below 0.
		s = s * steerDiff;
		l = 1f + s;
		r = 1f - s;
		if(l < 0){
			l = 0f;
		}
		if(r < 0){
			r = 0f;
		}

		float power = (pedal + 1f)*0.5f;
		// fDrive and bDrive scale the front and back axles, so a value of 0 gives that axle a
		// torque limit of zero.
		LFWheel.setTargetSpeed(power, maxSpeed, deltaSpeed, maxTork * frontCoef * l, groundSpeed);
		RFWheel.setTargetSpeed(power, maxSpeed, deltaSpeed, maxTork * frontCoef * r, groundSpeed);
		LBWheel.setTargetSpeed(power, maxSpeed, deltaSpeed, maxTork * backCoef * l, groundSpeed);
		RBWheel.setTargetSpeed(power, maxSpeed, deltaSpeed, maxTork * backCoef * r, groundSpeed);

	}

	private void antiRollBar(WheelDataNew WheelL, WheelDataNew WheelR, float AntiRoll){
		RaycastHit hit;

		float travelL = 1.0f;
		float travelR = 1.0f;

		if (GetComponent<Collider>() == null){
			return;
		}

 		// travel is the suspension compression as a fraction of the full suspensionTravel; an airborne
 		// wheel keeps 1.0.
 		bool groundedL = WheelL.getCol().GetGroundHit(out hit);

		if (groundedL) {
			travelL = (-WheelL.getCol().transform.InverseTransformPoint(hit.point).y - WheelL.getCol().radius) / WheelL.getCol().suspensionTravel;
		}
		bool groundedR = WheelR.getCol().GetGroundHit(out hit);
		if (groundedR) {
			travelR = (-WheelR.getCol().transform.InverseTransformPoint(hit.point).y - WheelR.getCol().radius) / WheelR.getCol().suspensionTravel;
		}

		// Example: travelL 0.8, travelR 0.4 and AntiRoll 12.5 give 5, applied as -5 along the left
		// wheel's up and +5 along the right's; only grounded wheels receive it.
		float antiRollForce = (travelL - travelR) * AntiRoll;
		// A zero suspensionTravel can yield NaN or infinity, so both reduce to no force.
		if(float.IsNaN(antiRollForce)){
			antiRollForce = 0;
		}
		if(float.IsInfinity(antiRollForce)){
			antiRollForce = 0;
		}
		if (groundedL){
			body.AddForceAtPosition(WheelL.getCol().transform.up * -antiRollForce, WheelL.getCol().transform.position);
		}
		if (groundedR){
			body.AddForceAtPosition(WheelR.getCol().transform.up * antiRollForce, WheelR.getCol().transform.position);
		}
	}

}

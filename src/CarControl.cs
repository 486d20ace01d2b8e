/*
 * Drives a four-wheel car rigidbody from the control axes in mctx. carComplete starts at 0, so the
 * first physics step runs carInit, which builds and inits the four wheels and reads tuning values
 * from pr; pr and mctx must be set before then. Each physics step then steers the front wheels,
 * splits drive torque by axle and side, and applies anti-roll forces. Update refreshes the wheels
 * and the engine sound once carComplete reaches 1.
 */
using UnityEngine;

/// <summary>
/// This script controls the movement of the car object.
/// It must be added to the car parent gameobject, where the physics body 
/// is added.
/// Set up of other input and control scripts done through the ModelControl
/// gameObject.
/// </summary>
public class CarControl : MonoBehaviour
{
	int CAR_MODE = 1;
	public static float P_ERR=-99999;
	
	private ParamsRecord pr_; 
	public ParamsRecord pr {
		get { return pr_; }
		set { pr_ = value; }
	}
	
	private ModelControl mctx_; 
	public ModelControl mctx {
		get { return mctx_; }
		set { mctx_ = value; }
	}

	private int mode;
	/// <summary>
	/// 0 before init, 1 when all wheels init, or a negative code from a failed wheel. carUpdate
	/// skips anything below 1 and carFixedUpdate anything below 0.
	/// </summary>
	private float carComplete;

	private WheelDataNew LFWheel;
	private WheelDataNew LBWheel;
	private WheelDataNew RFWheel;
	private WheelDataNew RBWheel;

	//references
	private GameObject cgo;
	
	//params
	private Vector3 CG=new Vector3(0,-0.3f,0);
	private float mass=1f;
	private Vector3 inertiaTensor = new Vector3(0.5f, 0.5f, 0.5f);
	private float steerAngle = 45f;
	private float extraSteerAngle = 10f;
	private float maxTork=100;
	private float maxSpeed=20f;
	private float deltaSpeed=5;
	private float steerDiff=0.9f;
	private float fRollBarForce=15;
	private float bRollBarForce=15;
	private float fDrive=1;
	private float bDrive=1;
	private float steer;
	private float pedal;
	private float physicsFPS = 120;
	private float groundSpeed;

	private float pitchCoefMax=0.6f;
	private float pitchCoefMin=0.2f;
	private float flipTime=1f;

	void Start ()
	{
	}

	void Update ()
	{
		carUpdate();
	}
	
	void FixedUpdate ()
	{
		carFixedUpdate();
	}
	public float getPhysicsFPS(){
		return physicsFPS;
	}
	public void carInit(){
		try {
		string wName="Wheel";
		mass=pr.getParamNum(mass,"mass");
		CG=pr.getParamVect(CG,"CG",0);
		inertiaTensor=pr.getParamVect(inertiaTensor,"inertiaTensor",0);
		
		// Index 0 of each wheel entry is its name, with "Wheel" used when it is null; index 1 is
		// passed to WheelDataNew unchanged.
		string LFname = pr.getParamVal(null,"LFname",0);
		string RFname = pr.getParamVal(null,"RFname",0);
		string LBname = pr.getParamVal(null,"LBname",0);
		string RBname = pr.getParamVal(null,"RBname",0);
		string LFerName=pr.getParamVal(null,"LFname",1);
		string RFerName=pr.getParamVal(null,"RFname",1);
		string LBerName=pr.getParamVal(null,"LBname",1);
		string RBerName=pr.getParamVal(null,"RBname",1);
		//init
		if(LFname==null)LFname=wName;
		if(RFname==null)RFname=wName;
		if(LBname==null)LBname=wName;
		if(RBname==null)RBname=wName;

        LFWheel=new WheelDataNew(true,LFname,LFerName,mctx,pr,mass); 
        LBWheel=new WheelDataNew(true,LBname,LBerName,mctx,pr,mass); 
        RFWheel=new WheelDataNew(false,RFname,RFerName,mctx,pr,mass); 
        RBWheel=new WheelDataNew(false,RBname,RBerName,mctx,pr,mass); 

        carComplete=1f;
        // All four inits run, and when several fail the last one decides, so LF and RB both
        // failing gives -4.
        if(LFWheel.init()<0)carComplete=-1;
        if(LBWheel.init()<0)carComplete=-2;
        if(RFWheel.init()<0)carComplete=-3;
        if(RBWheel.init()<0)carComplete=-4;
        
		float F_ERR=-99999;
		float p;
		// A value at or below -99999 keeps the field's default.
		p=pr.getParamNum(0,"steerAngle",0);
		if(p>F_ERR)steerAngle=p;

		p=pr.getParamNum(0,"extraSteerAngle",0);
		if(p>F_ERR)extraSteerAngle=p;
		
		p=pr.getParamNum(0,"maxTork",0);
		if(p>F_ERR)maxTork=p;

		p=pr.getParamNum(0,"maxSpeed",0);
		if(p>F_ERR)maxSpeed=p;
		
		p=pr.getParamNum(0,"deltaSpeed",0);
		if(p>F_ERR)deltaSpeed=p;

		p=pr.getParamNum(0,"steerDiff",0);
		if(p>F_ERR)steerDiff=p;

		p=pr.getParamNum(0,"fRollBarForce",0);
		if(p>F_ERR)fRollBarForce=p;
		p=pr.getParamNum(0,"bRollBarForce",0);
		if(p>F_ERR)bRollBarForce=p;
		
		p=pr.getParamNum(0,"fDrive",0);
		if(p>F_ERR)fDrive=p;
		p=pr.getParamNum(0,"bDrive",0);
		if(p>F_ERR)bDrive=p;

		// Scaled by 100/physicsFPS, so the default maxTork of 100 becomes about 83.3 and a roll
		// force of 15 becomes 12.5.
		maxTork=(float)(maxTork*100.0)/physicsFPS;
		fRollBarForce=(float)(fRollBarForce*100.0)/physicsFPS;
		bRollBarForce=(float)(bRollBarForce*100.0)/physicsFPS;

		// Skill 1 cuts the steer angle to 40% and skill 2 to 70%, so 45 degrees becomes 18 or
		// 31.5.
		if(mctx.curSkill==1)steerAngle*=0.4f;
		if(mctx.curSkill==2)steerAngle*=0.7f;
		if(mctx.curSkill==1)steerAngle*=1f;
		}catch(UnityException e){
			// Only UnityException is caught. If one is thrown before carComplete is set,
			// carComplete stays 0 and init is retried on the next physics step.
			Debug.Log("car init exception="+e.Message);
		}
		}
	void carUpdate()
	{
		if(carComplete<1)return;
		
		LFWheel.UpdateWheel();
		LBWheel.UpdateWheel();
		RFWheel.UpdateWheel();
		RBWheel.UpdateWheel();
		if(gameObject.GetComponent<AudioSource>()!=null){
			pitchCoefMax=0.6f;
			pitchCoefMin=0.2f;
			// Throttle t maps pedal from [-1, 1] to 0..1, and pitch is 0.2 + 0.6 t, so pedal 0
			// gives 0.5. The sound is muted while t is 0.05 or less, and pedal is the value last
			// read in setTorque.
			gameObject.GetComponent<AudioSource>().pitch=pitchCoefMin+((pedal+1.0f)/2.0f)*pitchCoefMax;
			if((pedal+1.0f)/2.0f>0.05f)
				gameObject.GetComponent<AudioSource>().mute = false;
			else gameObject.GetComponent<AudioSource>().mute = true;
		}
	}
	float pedal1=-2f;
	void carFixedUpdate()
	{
		if(carComplete==0)carInit();
		if(carComplete<0)return;
		if(mctx.ctl==null)return;

		if(mctx.transCarEngine>0&&mctx.body!=null){
			mctx.body.centerOfMass=CG;
			mctx.body.mass=mass;
			mctx.body.inertiaTensor=inertiaTensor;
			mctx.body.drag= 0;
			mctx.body.angularDrag = 0;
		}

		steer=mctx.ctl.getAxis(ControlContext.C_STEER);
		if(mctx.transGearConv==0)steer=0;
		// The extra angle goes to the right front for steer at or above 0 and to the left front
		// otherwise. Steer 0.5 with angles 45 and 10 gives 27.5 degrees on the right and 22.5 on
		// the left.
		if(steer>=0){
			RFWheel.setSteerAngle(steer*(steerAngle+extraSteerAngle));
			LFWheel.setSteerAngle(steer*(steerAngle));
		}else{
			LFWheel.setSteerAngle(steer*(steerAngle+extraSteerAngle));
			RFWheel.setSteerAngle(steer*(steerAngle));
		}
		groundSpeed=gameObject.GetComponent<Rigidbody>().velocity.magnitude;
		setTorque(fDrive,bDrive);
		antiRollBar(LFWheel, RFWheel, fRollBarForce);
        antiRollBar(LBWheel, RBWheel, bRollBarForce);
    }	
	private void setTorque(float frontCoef,float backCoef){
		pedal=mctx.ctl.getAxis(ControlContext.C_PEDAL);
		
		// pedal1 keeps the first reading, and any later reading equal to it is treated as -1. A
		// crash also forces -1, and -1 gives a target speed of zero.
		if(pedal1==-2)pedal1=pedal;
		else if(pedal==pedal1)pedal=-1;
		
		float crashCoef=1;
		if(mctx.modelCrashFlag>0)pedal=-1;
		
		float leftCoef=1;
		float rightCoef=1;
		float st=steer;
		if(st>1)st=1;
		else if(st<-1)st=-1;
		// Torque split by steering. For example, steer 0.5 with steerDiff 0.9 gives leftCoef 1.45 (left
		// wheels) and rightCoef 0.55 (right wheels), each clamped at 0.
		st*=steerDiff;
		leftCoef=1f+st;
		rightCoef=1f-st;
		if(leftCoef<0)leftCoef=0;
		if(rightCoef<0)rightCoef=0;

		// targetSpeed is the pedal mapped to 0..1. Each wheel gets maxTork times its axle factor
		// (fDrive or bDrive) and its side factor.
		float targetSpeed=((pedal+1.0f)/2.0f);
		if(mctx.transCarEngine==1)mctx.rpm=targetSpeed;

		LFWheel.setTargetSpeed(targetSpeed, maxSpeed, deltaSpeed,(maxTork)*frontCoef*leftCoef*crashCoef,groundSpeed );
		RFWheel.setTargetSpeed(targetSpeed, maxSpeed, deltaSpeed,(maxTork)*frontCoef*rightCoef*crashCoef,groundSpeed );
		LBWheel.setTargetSpeed(targetSpeed, maxSpeed, deltaSpeed,(maxTork)*backCoef*leftCoef*crashCoef,groundSpeed );
		RBWheel.setTargetSpeed(targetSpeed, maxSpeed, deltaSpeed,(maxTork)*backCoef*rightCoef*crashCoef,groundSpeed );
	}
	private void antiRollBar(WheelDataNew WheelL,WheelDataNew WheelR,float AntiRoll) {
  	  	// An airborne wheel counts as fully extended, with travel 1.
  	  	float travelL = 1.0f;
    	float travelR = 1.0f;
    	RaycastHit hit;
   		bool groundedL = WheelL.getCol().GetGroundHit(out hit);
    	if (groundedL)
    	{
    		// Fraction of suspension travel. Contact depth below the wheel centre minus the
    		// radius, divided by the suspension's full travel.
    		travelL = (-WheelL.getCol().transform.InverseTransformPoint(hit.point).y - WheelL.getCol().radius) / WheelL.getCol().suspensionTravel;
    	}
    
    	bool groundedR = WheelR.getCol().GetGroundHit(out hit);
    	if (groundedR)
    	{
    		travelR = (-WheelR.getCol().transform.InverseTransformPoint(hit.point).y - WheelR.getCol().radius) / WheelR.getCol().suspensionTravel;
    	}
      
    	// The more extended side is pushed down and the other up: left travel 0.6 and right travel
    	// 0.2 with AntiRoll 12.5 give a force of 5 each way. Only grounded wheels get force,
    	// applied on mctx.body at the collider positions.
    	float antiRollForce = (travelL - travelR) * AntiRoll;
    	// A zero suspensionTravel can give NaN or infinity. The force is then dropped instead of
    	// being passed to the rigidbody.
    	if (float.IsNaN(antiRollForce))antiRollForce=0;
    	if (float.IsInfinity(antiRollForce))antiRollForce=0;

    	if (groundedL)mctx.body.AddForceAtPosition(WheelL.getCol().transform.up * -antiRollForce,WheelL.getCol().transform.position);
    	if (groundedR)mctx.body.AddForceAtPosition(WheelR.getCol().transform.up * antiRollForce,WheelR.getCol().transform.position);
  	}
}

/*
 * Simulates one propeller or rotor on a Unity model: it turns RPM into thrust, reaction torque,
 * damping and gyroscopic forces on the shared rigid body, and it spins and fades the matching
 * render transforms. Init must run first. It loads every tuning value through pr, finds the render
 * transforms under "body" and loads airfoil data. findControllingPart and findGearBoxPart then
 * link the aileron, elevator and gearbox parts by name and type. Each physics step, FixedUpdate
 * runs computeSpeeds, computePropRPM, applyThrustForce, applyTorqForce, applyStabForces and the
 * gyro method in that order, and each step uses values the earlier ones stored. Update only draws,
 * reading and writing shared engine state on mctx. A dummy prop skips all physics and copies its
 * spin from mctx.
 */
using System;
using UnityEngine;

/// <summary>
/// Most state here is per-instance fields, listed at the end of the class. Cross-part values such
/// as rpm, park state, crash flags and the body are read from and written to mctx.
/// </summary>
public class PhysicsProp: PhysicsPart {

	public PhysicsProp	() {
		// The default type is "propeller", which makes Init read the damping parameters.
		type="propeller";
		name="noname";
	} // end PhysicsProp

	public PhysicsProp	(string t,string n) {
		type=t;
		name=n;
	} // end PhysicsProp

	// METHODS
	public virtual void Start(){
		// A prop whose pr.pType is T_DUMMYPROP is only rendered. Init sets the same flag again, so
		// the result does not depend on whether Start or Init runs first.
		if (pr.pType == pr.T_DUMMYPROP) {
			isDummy = true;
			return;
		} else {
			isDummy = false;
		}
	} // end Start

	public virtual void Init (){
            
		if (pr.pType == pr.T_DUMMYPROP) 
			isDummy = true; 
		else
			isDummy = false;

		// This first inertia uses the field values present before the parameters below are read.
		// computePropRPM replaces it with computeMI whenever a gearbox drives the prop.
		propMI=propMass*propDiamInch*propDiamInch*.5f*.5f*.5f;
		waterDist=pr.getParamNum (waterDist,"waterDist");
		waterCoef=pr.getParamNum (waterCoef,"waterCoef");

		transformType = pr.getParamNum (transformType,"transformType");

		inputAileChanel=pr.getParamNum (inputAileChanel,"inputAileChanel");
		inputAileName=pr.getParamVal (inputAileName,"inputAileName");
		inputAileType=pr.getParamVal (inputAileType,"inputAileType");

		inputElevChanel=pr.getParamNum (inputElevChanel,"inputElevChanel");
		inputElevName=pr.getParamVal (inputElevName,"inputElevName");
		inputElevType=pr.getParamVal (inputElevType,"inputElevType");

		airfoilDataName=pr.getParamVal (airfoilDataName, "airfoilDataName");
		breakPartName = pr.getParamVal (breakPartName,"breakPartName");
		controlSound = pr.getParamNum (controlSound,"controlSound");
		debug = pr.getParamNum (debug,"debug");
		groundDistanceCoef =pr.getParamNum (groundDistanceCoef,"groundDistanceCoef");
		groundLiftCoef =pr.getParamNum (groundLiftCoef,"groundLiftCoef");
		groundDisturbanceCoef =pr.getParamNum (groundDisturbanceCoef,"groundDisturbanceCoef");

		inputMotorDriveshaftNumber=pr.getParamNum (inputMotorDriveshaftNumber,"inputMotorDriveshaftNumber");
		// Index 0 of "inputMotorName" names the main gearbox. Index 1, read with a null default,
		// names an optional second gearbox used in plane-engine mode.
		inputMotorName=pr.getParamVal (inputMotorName,"inputMotorName",0);
		inputMotorName1=pr.getParamVal (null,"inputMotorName",1);
		inputMotorType=pr.getParamVal (inputMotorType,"inputMotorType");

		propAccelerationRPMStart=pr.getParamNum (propAccelerationRPMStart,"propAccelerationRPMStart");
		propAccelerationRotSec=pr.getParamNum (propAccelerationRotSec,"propAccelerationRotSec");
		propAccelerationTorqCoef=pr.getParamNum (propAccelerationTorqCoef,"propAccelerationTorqCoef");

		propConningCoef=pr.getParamNum (propConningCoef,"propConningCoef");
		propConningDragCoef=pr.getParamNum (propConningDragCoef,"propConningDragCoef");

		propDiamInch=pr.getParamNum (propDiamInch,"propDiamInch");
		propDirection=pr.getParamNum (propDirection,"propDirection");
		propDragAdjustment=pr.getParamNum (propDragAdjustment,"propDragAdjustment");
		propInducedDragAdjustment=pr.getParamNum (propInducedDragAdjustment,"propInducedDragAdjustment");

		propLiftAdjustment=pr.getParamNum (propLiftAdjustment,"propLiftAdjustment");
		propMass=pr.getParamNum (propMass,"propMass");
		propMaxRPM=pr.getParamNum (propMaxRPM,"propMaxRPM");

		propPitchDegree=pr.getParamNum (propPitchDegree,"propPitchDegree");
		propPitchDegreeMax=pr.getParamNum (propPitchDegreeMax,"propPitchDegreeMax");
		propPitchDegreeMin=pr.getParamNum (propPitchDegreeMin,"propPitchDegreeMin");

		propPitchInch=pr.getParamNum (propPitchInch,"propPitchInch");
		propStepInch=pr.getParamNum (propStepInch,"propStepInch");

		propPrecessionForce=pr.getParamNum (propPrecessionForce,"propPrecessionForce");
		propTorqCoef=pr.getParamNum (propTorqCoef,"propTorqCoef");
		propVer=pr.getParamNum (propVer,"propVer");
		propTorqMaxSpeed=pr.getParamNum (propTorqMaxSpeed,"propTorqMaxSpeed");
		propWindmillAdjustment=pr.getParamNum (propWindmillAdjustment,"propWindmillAdjustment");

		renderGroupName=pr.getParamVal (renderGroupName,"renderGroupName");
		renderStyle=pr.getParamNum (renderStyle,"renderStyle");
		translationalMaxSpeedMs=pr.getParamNum (translationalMaxSpeedMs,"translationalMaxSpeedMs");
		translationalThrustCoef=pr.getParamNum (translationalThrustCoef,"translationalThrustCoef");
	

		// A dummy prop finds its render transforms by its own name, not by a configured group.
		if (isDummy) {
			renderGroupName = name;		
		}

		// Only "propeller" and "mainrotor" types get damping. Any other type has both damping
		// coefficients forced to zero, which disables applyStabForces.
		if (type == "propeller" || type == "mainrotor") {
			propDampCoef = pr.getParamNum (propDampCoef,"propDampCoef");
			propDampCoef1 = pr.getParamNum (propDampCoef1,"propDampCoef1");
			// Keeps propDampCoef1 within 0..propDampCoef. applyStabForces interpolates between the
			// two, so the damping there never goes above propDampCoef.
			if (propDampCoef1 > propDampCoef)
				propDampCoef1 = propDampCoef;
			if (propDampCoef1 < 0)
				propDampCoef1 = 0;
			xRotDampCoef = pr.getParamNum (xRotDampCoef,"xRotDampCoef");
			yRotDampCoef = pr.getParamNum (xRotDampCoef,"yRotDampCoef");
			zRotDampCoef = pr.getParamNum (xRotDampCoef,"zRotDampCoef");
			dampSpeedMS = pr.getParamNum (dampSpeedMS,"dampSpeedMS");
			dampRotDegSec = pr.getParamNum (dampRotRS,"dampRotDegSec");
			// A positive degrees value is converted as pi*deg/360; for example 90 gives about
			// 0.785. A zero or negative value stores -1, which applyStabForces treats as "rotation
			// factor always 1".
			if (dampRotDegSec > 0)
				dampRotRS = (float)Math.PI * dampRotDegSec / 360f;
			else dampRotRS = -1;
			dampVertDeg = pr.getParamNum (dampVertDeg,"dampVertDeg");
		} else {
			propDampCoef = 0;
			propDampCoef1 = 0;
		}


		// The legacy code picks how initPropRenderer splits the name and which axis Update spins
		// around. Names not listed keep code 0.
		legacyPropName = 0;
		if (renderGroupName == "Prop") legacyPropName = 1;
		if (renderGroupName == "Prop1") legacyPropName = 2;
		if (renderGroupName == "Prop2") legacyPropName = 3;
		if (renderGroupName == "Prop3") legacyPropName = 4;
		if (renderGroupName == "tail")  legacyPropName = 5;
		if (renderGroupName == "tail1")  legacyPropName = 6;
		if (renderGroupName == "rotor")  legacyPropName = 7;
		if (renderGroupName == "rotor1")  legacyPropName = 8;
	
		// init transforms
		initPropRenderer (transform.root.Find ("body"));

		// Dummies stop before airfoil loading, so af keeps the empty Airfoil from its field
		// initialiser.
		if (isDummy)
			return;

		af = new Airfoil ();
		af.readAirfoils (mctx.appDataPath, mctx.modelDirName, airfoilDataName);   

		if (debug==1) {
			Debug.Log ("PhysicsProp: Init "+name);

		}


	} // end Init

	public string getBreakPartName () {
		return breakPartName;
	}

	/// <summary>
	/// Scans all parts, so a later part with the same name and type overrides an earlier one. A
	/// null array leaves earlier links untouched, and unmatched inputs stay null, which FixedUpdate
	/// reads as zero control.
	/// </summary>
	public virtual void findControllingPart (ControlDataInterface [] parts) {

		if (debug == 1) {
			Debug.Log ("PhysicsProp: findControllingPart: "+name);
		}

		if (parts == null)
			return;
	

		// try find ailer
		for (int i=0; i<parts.Length;i++) {

			if (parts [i].name == inputAileName 
				&& parts [i].type == inputAileType) {

				controllingPartAile = parts [i];
				if (debug == 1) {
					Debug.Log (
						"main rotor aile control found: tr name=" + this.name + 
						" inputAileName=" + this.inputAileName + 
						" inputAileType=" + this.inputAileType);	
				}
			}

			if (parts [i].name == inputElevName 
				&& parts [i].type == inputElevType) {

				controllingPartElev = parts [i];
				if (debug == 1) {
					Debug.Log (
						"main rotor elev control found: tr name=" + this.name + 
						" inputElevName=" + this.inputElevName + 
						" inputElevType=" + this.inputElevType);	
				}
			}
		}

	} // end findControllingPart

	/// <summary>
	/// Links the main gearbox (controllingPartGearBox0) and, if a second motor name was configured,
	/// controllingPartGearBox1. Both must share inputMotorType, and each match is cast to
	/// GearBoxInterface.
	/// </summary>
	public virtual void findGearBoxPart (SimPart [] parts) {
		if (debug == 1) {
			Debug.Log ("PhysicsProp: findGearBoxPart: ");
		}

		if (parts == null)
			return;
		

		for (int i=0; i<parts.Length;i++) {

			if (parts [i].name == inputMotorName 
				&& parts [i].type == inputMotorType) {
				if (debug == 1) {
					Debug.Log ("PhysicsProp: findGearBoxPart: FOUND! name=" + this.name + " " + this.type +  " cpart name,type=" + parts [i].name + " " + parts [i].type);
				}
				controllingPartGearBox0 = (GearBoxInterface)parts [i];

			} else {
				if (debug == 1) {
					Debug.Log ("PhysicsProp: findGearBoxPart: look at  name=" + this.name + " " + this.type +  " cpart name,type=" + parts [i].name + " " + parts [i].type);
				}
			}
				

			// The null check keeps a missing second name from matching anything.
			if (inputMotorName1 != null && 
				parts [i].name == inputMotorName1 
				&& parts [i].type == inputMotorType) {

				controllingPartGearBox1 = (GearBoxInterface)parts [i];

			} 
		}

	} // end findGearBoxPart


	/// <summary>
	/// Walks the whole hierarchy below tr, depth first, and keeps the last matching child for each
	/// of the four "_rot" transforms. For legacy codes 2, 3, 6 and 8, the last character is split
	/// off as a suffix, so "Prop1" looks for "PropBlades1_rot". All other names use the full name
	/// with no suffix, so "rotor" looks for "rotorBlades_rot".
	/// </summary>
	private void initPropRenderer (Transform tr){

		string pre = renderGroupName;
		string suf = "";
		if (renderGroupName.Length > 2) {
			pre = renderGroupName.Substring (0, renderGroupName.Length - 1);
			suf = renderGroupName.Substring (renderGroupName.Length - 1);
		}
		if (legacyPropName != 2 && legacyPropName != 3 && legacyPropName != 3 && legacyPropName != 6 && legacyPropName != 8) {
			pre = renderGroupName;
			suf = "";
		}

		if (tr == null)
			return;

		for (int i = 0; i < tr.childCount; i++) {
			if (tr.GetChild (i).name == renderGroupName + "_rot") {
				propTg = tr.GetChild (i);
			}
			if (tr.GetChild (i).name == pre+"Blades"+suf+"_rot") {
				propBladesTg = tr.GetChild (i);
			}
			if (tr.GetChild (i).name == pre+"Head"+suf+"_rot") {
				propHeadTg = tr.GetChild (i);
			}
			if (tr.GetChild (i).name == pre+"Disk"+suf+"_rot") {
				propDiskTg = tr.GetChild (i);
			}
			initPropRenderer (tr.GetChild (i));
		}

	} // end initPropRenderer


	// UPDATE, renders propeller picture


	public void Update (){

		// Normalised speed for drawing and sound. It is clamped to 0..1 below, after the gearbox
		// choice has possibly switched it to propRPM1.
		rpm = propRPM / propMaxRPM;
		float rpmSec = propRPM / 60f;

		// A model that cannot transform always uses the main gearbox. A transforming model uses
		// the second gearbox and propRPM1 while the plane engine is active, and a drone engine
		// prop may also publish that rpm for sound.
		if (mctx.modelTransCapab == 0) {
			controllingPartGearBox = controllingPartGearBox0;
		}	else {
			if (mctx.transDroneConv > 0)
				controllingPartGearBox = controllingPartGearBox0;
			if (mctx.transPlaneEngine > 0) {
				controllingPartGearBox = controllingPartGearBox1;
				rpm = propRPM1 / propMaxRPM;
				rpmSec = propRPM1 / 60f;
				if (transformType == ModelControl.TRANSFORM_DRONE_ENG && controlSound == 1) {
					mctx.rpm = rpm;
					mctx.rpmSec = rpmSec;
				}
			}
		}

		// Falls back to the main gearbox when nothing above picked one, so computePropRPM can
		// still run.
		if (controllingPartGearBox == null) {
			controllingPartGearBox = controllingPartGearBox0;
		}
		if (rpm > 1)
			rpm = 1;
		if (rpm < 0)
			rpm = 0;

		// Publishes the fraction of full water effect found by FixedUpdate. For example,
		// waterCoef1 50 with waterCoef 100 gives 0.5.
		if (mctx.transBoatEngine == 1 && waterCoef != 0) {
			mctx.propWaterCoef = waterCoef1 / waterCoef;
		}
						
		float MaxRotations = 1111720f;
		// Revolutions per second above this threshold are compressed, growing only by the excess
		// divided by propMaxRPM.
		if (rpmSec > MaxRotations) {
			rpmSec = MaxRotations + (rpmSec - MaxRotations) / propMaxRPM;
		}
						
		// Disk and hub colliders are switched on only in the transform modes that
		// updateTransColliders accepts.
		if (propDiskTg != null) 
			updateTransColliders (propDiskTg.gameObject);
		if (propTg != null) 
			updateTransColliders (propTg.gameObject);

		if (getTransEngineCoef () > 0) {

			// The real, sound-controlling prop publishes rpm, rev/s and throttle. Dummy props then
			// copy them back, so they spin in step with that prop.
			if (controlSound == 1 && !isDummy) {
				mctx.rpm = rpm;
				mctx.rpmSec = rpmSec;	
				if (controllingPartGearBox != null) {
					mctx.curThrot = controllingPartGearBox.getThrotPos ();
				}	
			}

			if (isDummy) {
				rpm = mctx.rpm;
				rpmSec = mctx.rpmSec;	
			}
		}

		// Negated by default and restored for propDirection 1, which sets the visual spin sense.
		rpmSec = -rpmSec;
		if (propDirection == 1) {
			rpmSec = -rpmSec;
		}
		// Degrees to turn this frame. For example, 600 rpm is 10 rev/s, so with a 0.02 s frame the
		// prop turns 72 degrees.
		float rotSec = rpmSec * 360f * Time.deltaTime;

		// when mctx.parkProp == 1 the 
		// propeller turns slowly to the parking position,
		// when mctx.parkProp == 2
		// it is fixed there at once
		if (getTransEngineCoef () > 0) {
			// Parking spins at 0.3 rev/s, which is 108 deg/s. Once the angle is within one frame's
			// step of parkDegree it snaps there and stops, which keeps it from overshooting back
			// and forth.
			if (mctx.parkProp == 1) {
				mctx.rpm = 0;
				rpmSec = 0.3f;
				rotSec = rpmSec * 360f * Time.deltaTime;
				if (rotDeg >= mctx.parkDegree - rotSec 
					&& rotDeg <= mctx.parkDegree + rotSec) {
					rpmSec = 0;
					rotDeg = mctx.parkDegree;	
					rotSec = 0;
				}
			}
			if (mctx.parkProp == 2) {
				mctx.rpm = 0;
				rpmSec = 0;
				rotDeg = mctx.parkDegree;	
				rotSec = 0;
			}
		}

		// Keeps rotDeg roughly within 0..360, so the Euler angle stays bounded across frames.
		rotDeg += rotSec;
		if (rotDeg > 360)
			rotDeg -= 360;
		if (rotDeg < 0)
			rotDeg += 360;
		

		if (propTg != null) {
			propTg.transform.localRotation = Quaternion.Euler (0, rotDeg, 0);
		}

		Vector3 rt = new Vector3 (0, rotDeg, 0);
		// Codes 5 and 6 (the "tail" groups) spin about local z. Every other prop spins about local
		// y.
		if (legacyPropName >= 5 && legacyPropName <= 6) {
			rt = new Vector3 (0, 0, rotDeg);
		}

		if (propBladesTg != null) {
			propBladesTg.transform.localRotation = Quaternion.Euler (rt);
		}
		if (propHeadTg != null) {
			propHeadTg.transform.localRotation = Quaternion.Euler (rt);
		}
		if (propDiskTg != null) {
			propDiskTg.transform.localRotation = Quaternion.Euler (rt);
		}

		// t is the fade for the hub and blades, and t1 the fade for the disk. Faster rotation
		// hides the solid blades more and shows the disk. For example, rp 0.85 gives t 0.96 and t1
		// 0.85. Versions above 6 use this prop's own rpm instead of the shared mctx.rpm.
		float t = 1;
		float t1 = 1;
		float rp = mctx.rpm;
		if (mctx.verNumber > 6) {
			rp = rpm;
		}
		if (rp > 0.9f) {
			t = 0.98f;
			t1 = 0.9f;
		} else if (rp > 0.8f) {
			t = 0.96f;
			t1 = 0.85f;
		} else if (rp > 0.7f) {
			t = 0.94f;	
			t1 = 0.8f;
		} else if (rp > 0.6f) {
			t = 0.92f;
			t1 = 0.77f;
		} else if (rp > 0.2f) {
			if (t1 == 0) {
				t = 0.85f;
				t1 = 0.75f;
			} else {
				t = 0.9f;
				t1 = 0.73f;
			}
		} else {
			// Below 0.2 the blades stay opaque and the disk is almost fully faded, and a crash
			// state of 3 forces the same.
			t = 0f;
			t1 = 1;
		}
		if (mctx.modelCrash == 3) {
			t = 0;
			t1 = 1;
		}
		setTransp (propTg, t);
		setTransp (propBladesTg, t);
		setTransp (propDiskTg, t1);

	}// end Update

	/// <summary>
	/// Applies the fade to each child of tr. tr itself is not changed.
	/// </summary>
	private void setTransp (Transform tr, float v) {
		if (tr == null)
			return;
		GameObject go;
		for(int i=0;i<tr.childCount;i++) {
			go=tr.GetChild (i).gameObject;
			setTranspGameObject (go, v);
		}
	} // end setTransp

	/// <summary>
	/// Recurses into all children first, then changes this object's renderer. Materials at full
	/// alpha are left alone, so only materials that are already transparent are faded. Alpha
	/// becomes 1-t with t at least 0.01, so t 0.96 gives alpha 0.04. Any exception is swallowed, so
	/// one bad renderer does not stop the frame.
	/// </summary>
	public void setTranspGameObject	(GameObject go,float t){
		try {
			for (int i = 0; i < go.transform.childCount; i++) {
				GameObject go1 = go.transform.GetChild (i).gameObject;
				setTranspGameObject (go1, t);
			}	

			if (go.GetComponent<Renderer> () == null)
				return;

			Color c=go.GetComponent<Renderer> ().material.GetColor ("_Color");
			if (c.a == 1)
				return;
			if (t < .01)
				t = .01f;
			c.a=1-t;
			// A two-sided standard material cannot fade this way, so it is replaced by a new
			// TransparentVertexLit material. Only the main texture is copied over, with fixed
			// lighting colours.
			if (go.GetComponent<Renderer> ().material.shader.name.Contains ("Custom/Standard2Sided")) {
				Texture t1=go.GetComponent<Renderer>().material.GetTexture ("_MainTex");
				Color c1=go.GetComponent<Renderer>().material.GetColor ("_EmissionColor");
				float g=go.GetComponent<Renderer>().material.GetFloat ("_Glossiness");

				go.GetComponent<Renderer> ().material= new Material (Shader.Find ("Custom/TransparentVertexLit"));
				go.GetComponent<Renderer> ().material.SetColor ("_Ambient", new Color (0, 0, 0));
				go.GetComponent<Renderer> ().material.SetColor ("_SpecColor", new Color (0, 0, 0));
				go.GetComponent<Renderer> ().material.SetColor ("_Emission", new Color (0.4f, 0.4f, 0.4f));
				go.GetComponent<Renderer> ().material.SetFloat ("_Shininess", 0);
				go.GetComponent<Renderer> ().material.SetColor ("_ReflectColor", new Color (0, 0, 0));
				go.GetComponent<Renderer> ().material.SetTexture ("_MainTex", t1);

					
			}
			go.GetComponent<Renderer> ().material.SetColor ("_Color",c);
				
		}	catch (Exception ex) {
		}

	} // end setTranspGameObject


	/// <summary>
	/// A simpler fade that sets alpha 1-t on the MeshFilter's renderer. It skips any shader whose
	/// name contains "Reflect" and swallows exceptions.
	/// </summary>
	public void setTranspGameObject462	(GameObject go,float t){
		try {
			MeshFilter mf=go.GetComponent<MeshFilter> ();
			if (mf.GetComponent<Renderer> ().material.shader.name.IndexOf ("Reflect") >= 0) {
				return;
			}
			Color c=mf.GetComponent<Renderer> ().material.color;
			c.a=1-t;
			mf.GetComponent<Renderer> ().material.SetColor ("_Color",c);
		} catch (Exception ex) {
		}
	} // end setTranspGameObject

	// BELOW IS FORCES BALANCE COMPUTATIONS
	//-------------------------------------
	public float fdt {get;set;}

	/// <summary>
	/// Dummies produce no forces. The step order matters: computeSpeeds uses last step's propRPM,
	/// computePropRPM uses last step's propTorque from applyThrustForce, and applyTorqForce uses
	/// propMountTorque and propTorqueV1 set earlier in this same step.
	/// </summary>
	public void FixedUpdate () {

		if (isDummy)
			return;

		waterCoef1 = 1;
		// For boat engines, thrust scales with depth. A ray is cast from 100 units above the prop
		// down 100 units on layer 15, and the water surface height above the prop is the depth.
		// Depth is capped at waterDist. For example, waterDist 0.2, depth 0.1 and waterCoef 100
		// give 50. A miss, or no waterDist, leaves zero thrust.
		if (transformType == ModelControl.TRANSFORM_BOAT_ENG) {
			waterCoef1 = 0;
			RaycastHit hit;
			if (waterDist > 0) {
				Vector3 op = transform.position + Vector3.up * 100;
				if (Physics.Raycast (op, -Vector3.up, out hit, 100, 1 << 15)) {
					float d = hit.distance - 100;
					if (d < 0) {
						d = -d;
						if (d > waterDist)
							d = waterDist;
						waterCoef1 = (d / waterDist) * waterCoef;
					} else {
						waterCoef1 = 0;
					}
				}
			}
		}

		fdt =Time.deltaTime;
						
		PropCalc.debug=debug;

		// The aileron input is negated. A missing control part contributes zero.
		ailControl=controllingPartAile!=null?-controllingPartAile.getControlData (inputAileChanel):0;
		elevControl=controllingPartElev!=null?controllingPartElev.getControlData (inputElevChanel):0;
	
		// A positive propStepInch fixes the pitch in inches. Otherwise pitch is derived from the
		// diameter and the pitch angle.
		if (propStepInch > 0) {
			propPitchInch=propStepInch;
		} else {
			propPitchInch=PropCalc.getPitchInch (propDiamInch,propPitchDegree);
		}
		computeSpeeds();
		computePropRPM ();
		applyThrustForce ();
		applyTorqForce ();
		applyStabForces ();
		float degSecLimit=10000;
		if (propPrecessionForce > 0)
			applyGyroPrecForces (degSecLimit,propPrecessionForce);
		if (propPrecessionForce < 0)
			applyGyroStabForces (degSecLimit,-propPrecessionForce);
	} // FixedUpdate

	Vector3 pt;

	Vector3 windVect=new Vector3 ();
	Vector3 worldSpeedVect=new Vector3 (); //vector of speed in world coordinate system
	Vector3 localSpeedVect=new Vector3 (); //vector of speed in track local coordinate system
	Vector3 localSpeedVectNorm=new Vector3 ();

	/// <summary>
	/// Velocity is the finite difference of the prop position since the last step, plus wind at
	/// that point. It is then turned into the prop's local frame, where y is the thrust axis.
	/// </summary>
	internal virtual void computeSpeeds() {
						
		pt=transform.TransformPoint(new Vector3());
		if (mctx.getWind () != null) {
			windVect=mctx.getWind ().getWindVect (pt);
		}

		float tfdt= fdt;
		// The step is floored at 1 ms, so a near-zero deltaTime cannot blow up the speed.
		if (tfdt < 0.001f)
			tfdt = 0.001f;
		// ptOld starts with x at 999 as a first-step marker, so no jump from the origin is read as
		// speed.
		if (ptOld.x != 999) {
			worldSpeedVect = (pt - ptOld) / tfdt;
			worldSpeedVect += windVect;
		} else
			ptOld=pt;
		ptOld = pt;

		// get local velocity of the track
		localSpeedVect=transform.InverseTransformDirection (worldSpeedVect);
		localSpeedVectNorm = localSpeedVect;
		localSpeedVectNorm.Normalize ();
		if (debug == 1) {
			Debug.Log ("1worldSpeedVect="+worldSpeedVect+" localSpeedVect="+localSpeedVect);
		}
		frontalSpeedMs=localSpeedVect.y;

	
		// zeroPropPitch is the pitch at which the current forward speed and last step's RPM would
		// give no relative advance. relativePropPitch is how far the set pitch exceeds it.
		zeroPropPitch=PropCalc.getPropPitchInch (frontalSpeedMs,propRPM);

		if (debug == 2) {
			Debug.Log (
				" speed="+worldSpeedVect.magnitude+
				" zeroPropPitch="+zeroPropPitch+
				" propRPM="+propRPM+
				" frontalSpeedMs="+frontalSpeedMs);
		}
		zeroPropPitchDeg=PropCalc.getPitchDegree (propDiamInch,zeroPropPitch);

		relativePropPitch=propPitchInch-zeroPropPitch;
		relativePropPitchDegree=propPitchDegree-zeroPropPitchDeg;

		if (controlSound == 1)
			mctx.relativePropPitchDegree = relativePropPitchDegree;
	} // end computeSpeeds

	public float getPropPosition () {
		return propPosition;
	}

	/// <summary>
	/// Enables the colliders under go only for the listed pairs of active transform mode and engine
	/// type; otherwise they are disabled. Non-transforming models are never touched.
	/// </summary>
	void updateTransColliders (GameObject go) {
		if (go == null)
			return;
		if (mctx.modelTransCapab == 0)
			return;

		if (mctx.transHeliConv == 1 && transformType == ModelControl.TRANSFORM_HELI_ENG) {
			enableColliders (go, true);
			return;
		} 
		if (mctx.transPlaneConv == 1 && transformType == ModelControl.TRANSFORM_PLANE_ENG) {
			enableColliders (go, true);
			return;
		} 
		if (mctx.transPlaneConv == 1 && transformType == ModelControl.TRANSFORM_DRONE_ENG) {
			enableColliders (go, true);
			return;
		} 
		if (mctx.transDroneConv == 1 && transformType == ModelControl.TRANSFORM_DRONE_ENG) {
			enableColliders (go, true);
			return;
		}
		enableColliders (go, false);
	} // end updateTransColliders

	/// <summary>
	/// Sets the same enabled state on every Collider in the subtree.
	/// </summary>
	void enableColliders (GameObject go, bool en) {
		if (go == null)
			return;

		Collider col = go.GetComponent<Collider> ();
		if (col != null)
			col.enabled = en;

		for (int i=0; i<go.transform.childCount; i++) {
			enableColliders (go.transform.GetChild (i).gameObject, en);
		}

	} // end enableColliders

	/// <summary>
	/// Weight of this prop's engine in the current transform state. It is 1 for non-transforming
	/// models, 0 for unknown engine types, and for boats the boat weight plus 0.3 of the car
	/// weight. RPM and sound are scaled by it.
	/// </summary>
	private float getTransEngineCoef () {

		if (mctx.modelTransCapab == 0) {
			return 1;
		}

		if (transformType == ModelControl.TRANSFORM_HELI_ENG) 
			return mctx.transHeliEngine;

		if (transformType == ModelControl.TRANSFORM_PLANE_ENG) 
			return mctx.transPlaneEngine;

		if (transformType == ModelControl.TRANSFORM_BOAT_ENG) 
			return mctx.transBoatEngine+mctx.transCarEngine*.3f;

		if (transformType == ModelControl.TRANSFORM_CAR_ENG) 
			return mctx.transCarEngine;

		if (transformType == ModelControl.TRANSFORM_DRONE_ENG) 
			return mctx.transDroneEngine;

		return 0;

	} // end getTransEngineCoef

	private void computePropRPM () {
						
						
		// A direct throttle link skips the gearbox. Throttle -1..1 maps to 0..propMaxRPM, so 0
		// gives 3000 with the default 6000.
		if (controllingPartThrot != null) {
			throtControl=controllingPartThrot.getControlData (inputMotorDriveshaftNumber);
			float a = (throtControl+1)*0.5f;
			propRPM = propMaxRPM*a;
			propRPM = propMaxRPM*a;
			propRPM = getTransEngineCoef () * propRPM;
			return;
		}

		if (controllingPartGearBox == null)
			return;

		float t = propTorque;

		// A negative (driving) aerodynamic torque is scaled by propWindmillAdjustment before it
		// reaches the gearbox.
		if (propTorque < 0) {
			t = propTorque * propWindmillAdjustment;	
		}

		propMI = computeMI (.5f,
							propMass,
							propDiamInch
		);

		// The gearbox integrates RPM from the inertia, the load torque and the step length. The
		// torque it reports back is later applied to the body as reaction.
		propRPM = 
			controllingPartGearBox.getDrifeshaftRPM (
				inputMotorDriveshaftNumber,
				propMI,
				t,
				fdt
			);

		propMountTorque = controllingPartGearBox.getTorque (inputMotorDriveshaftNumber);

		// An infinite RPM from the gearbox is reset to 0 so it does not feed into the forces.
		if (float.IsInfinity (propRPM)) {
			propRPM = 0;
		}

		// A crashed main rotor keeps a slow 30 rpm. A crashed prop or tail rotor stops at 0. All
		// three remove the mount torque.
		if (mctx.modelCrash > 0 && mctx.mainRotorCrash == 1) {
			propRPM = 30;
			propMountTorque = 0;
		}
		if (mctx.modelCrash > 0 && mctx.propCrash == 1) {
			propRPM = 0;
			propMountTorque = 0;
		}
		if (mctx.modelCrash > 0 && mctx.tailRotorCrash == 1) {
			propRPM = 0;
			propMountTorque = 0;
		}

		// propRPM1 keeps the drone engine's speed before transform weighting, for Update's
		// plane-engine mode.
		if (transformType == ModelControl.TRANSFORM_DRONE_ENG) 
			propRPM1 = propRPM;
		propRPM = getTransEngineCoef () * propRPM;

		// Converts rpm to rad/s (pi/30); 6000 rpm gives about 628 rad/s. propPosition integrates
		// this into an angle kept roughly within 0..2*pi, with the sign set by propDirection.
		propVelocity=propRPM*(float)Math.PI/30.0f;
		if (propDirection==0)
			propPosition-=propVelocity*fdt;
		else
			propPosition+=propVelocity*fdt;
	    if (propPosition>2*Mathf.PI)
			propPosition-=2*Mathf.PI;
		if (propPosition<0) 
			propPosition+=2*Mathf.PI;
		
		// Rotational kinetic energy 0.5*I*w^2, used only in the debug output below.
		propEnergy=0.5f*propMI*propVelocity*propVelocity;
		
		// Balancing propeller rotation rate/Torque/TorqueM/Thrust/HP/EnginePower

		if (debug == 2) 
			Debug.Log (name+" rpm="+propRPM+
				" thrust gm="+(propThrust*1000f/9.8f)+
				" deg="+propPitchDegree+
				" rel deg="+relativePropPitchDegree);

		if (debug == 2) 
			Debug.Log (name+" tq="+propTorque+
				" eng tq="+engineTorque+
				" pwr="+propHP*745.0f+
				" enrgy="+(propEnergy/36000f));

	} // end computePropRPM

	/// <summary>
	/// Inertia k*m*r^2. The diameter in inches becomes a radius in metres, and mass is scaled by
	/// 0.45359, which treats it as pounds. For example, 12 in and 0.01 give r = 0.1524 m and about
	/// 5.27e-5 with k 0.5.
	/// </summary>
	internal static float computeMI (float k,float mass,float diam) {
		float diamInM=diam*0.0254f/2f;
		return k*mass*0.45359f*diamInM*diamInM;
	} // end computeIM

	internal static float computeEnergyJ1 (float k,float mass, float diam, float rpm) {

		// Converts rpm to rad/s before applying 0.5*I*w^2.
		float rpms = rpm/60f*2f*Mathf.PI;
		// energygivenbydiametermassrotationspeed
		float j1=computeMI(k,mass,diam);
		return 0.5f*j1*rpms*rpms;
	} // end computeEnergyJ

	// adds torque while the propeller accelerates
	internal virtual float adjustAccelerationPropTorque (float t) {
		// Coefficient 0 turns the feature off. Below propAccelerationRPMStart the torque is
		// unchanged and oldPropRPM is not updated there.
		if (propAccelerationTorqCoef == 0)
			return t;

		float deltaRPM = 0;
		if (propRPM < propAccelerationRPMStart) {
			if (propRPM < 0)
				propRPM = 0;
			return t;
		}

		// The first call above the start speed only records the RPM, since oldPropRPM is still 0.
		if (oldPropRPM != 0)
			deltaRPM = propRPM - oldPropRPM;
		oldPropRPM = propRPM;

		// Only speeding up adds torque. The rate is capped at propAccelerationRotSec, and the
		// extra torque is smoothed by a running average (0.8 old, 0.2 new) held in avgD.
		if (deltaRPM > 0) {
			float accel = deltaRPM / fdt;
			if (accel > propAccelerationRotSec)
				accel = propAccelerationRotSec;
			float accelTorque = propMI * accel * accel * 0.005f * propAccelerationTorqCoef;
			avgD = 0.8f * avgD + 0.2f * accelTorque;
			t += avgD;
		}
		return t;
	} // end adjustAccelerationPropTorque

	/// <summary>
	/// Hook for subclasses to reshape the aerodynamic torque. Here it returns the value unchanged.
	/// </summary>
	public virtual float adjustPropTorque (float t) {
		return t;
	} // end adjustPropTorque

	// work out thrust
	internal virtual void applyThrustForce (){

		if (debug == 2) {
			Debug.Log ("applyThrustForce "+name+" propPitchDegree="+propPitchDegree+" propRPM="+propRPM+" frontalSpeedMs="+frontalSpeedMs);
		}
		// Thrust and torque both scale by waterCoef1, which is 1 except for boat engines, where it
		// is set by depth.
		propThrust = waterCoef1*propLiftAdjustment*
						PropCalc.getPropThrustNt (propDiamInch,propPitchDegree,propRPM,propLiftAdjustment,
							frontalSpeedMs,af);
						
		propWashSpeedMs = PropCalc.getPropSpeedMS (relativePropPitch,propRPM);
		propTorque=waterCoef1*PropCalc.getPropTorque
						(propDiamInch,propPitchDegree,propRPM,propDragAdjustment,propInducedDragAdjustment,
							frontalSpeedMs,af);
		// In version 1, a tenth of the thrust is kept as propTorqueV1, which applyTorqForce then
		// uses as the mount torque.
		if (propVer == 1) {
			propTorqueV1 = 0.1f * propThrust;
		}
		propTorque = adjustPropTorque (propTorque);

		propHP =PropCalc.getHPFromTorque (propTorque,propRPM);
		if (debug == 2) {
			Debug.Log (name+" thrustNt="+propThrust+
				" torque="+propTorque+" applyThrustForce");
		}

		// forward move - add thrust
		float coef = 1;
		// Uses the squared horizontal local speed. It is capped at translationalMaxSpeedMs, and
		// the thrust is then raised by up to translationalThrustCoef. For example, max 10,
		// coefficient 0.2 and a squared speed of 5 give 1.1x thrust.
		coef = Math.Abs (localSpeedVect.x*localSpeedVect.x + localSpeedVect.z*localSpeedVect.z);
		if (coef > translationalMaxSpeedMs)
			coef = translationalMaxSpeedMs;
		coef = 1 + (coef / translationalMaxSpeedMs) * translationalThrustCoef;
		propThrust *= coef;
		
		if (mctx.mainRotorCrash == 1 || mctx.propCrash == 1) {
			propThrust = 0;
			propTorque = 0;
		}

		Vector3 tPos = new Vector3(0,0,0);
		// Ground effect can raise the thrust, and coning can move the point where it acts. A
		// failure in either is logged and the unmodified values are kept.
		try {
			propThrust = computeGroundEffectAtPos (tPos,propThrust);
			tPos = computeConningAtPos (tPos);
		} catch (Exception ex) {
			Debug.Log (ex.Message);
		}

		Vector3 v = new Vector3 (0, propThrust, 0);

		// Coning adds a horizontal drag against the local direction of motion, proportional to
		// |thrust|. Below 0.1 m/s this drag is zeroed.
		if (propConningCoef != 0 ) {
			float adj=1;
			if (localSpeedVect.magnitude < .1f)
				adj=0;
			v.x=-localSpeedVectNorm.x*Math.Abs(propThrust)*propConningDragCoef*0.03f*adj;
			v.z=-localSpeedVectNorm.z*Math.Abs(propThrust)*propConningDragCoef*0.03f*adj;
		}

		// NaN components are zeroed before the force reaches the physics engine.
		v = checkNum (v);

		v = transform.TransformDirection (v);
		if (debug==1) {
			Debug.Log ("worldSpeed="+worldSpeedVect.magnitude+" trot="+throtControl);
		}
		if (debug== 1) 
			Debug.Log (
					name+
					" pitch="+propPitchInch+
					" rpm="+propRPM+
					" propThrust="+propThrust+
					" thr.mag="+v.magnitude+
					" tork="+propTorque+
					" relPropPitch="+relativePropPitch+
					" propWashSpeed="+propWashSpeedMs
			);

		mctx.body.AddForceAtPosition (v,transform.TransformPoint(tPos));

		// The wash vector takes the thrust direction, is normalised and is then scaled to the wash
		// speed. Through getWorldPropWashVect other parts read it in world axes.
		propWashVect = v;
		propWashVect_.Normalize ();
		propWashVect *= propWashSpeedMs;
	} // end applyThrustForce


	private Vector3 propWashVect_;

	public Vector3 propWashVect {
		get {
			return propWashVect_;
		}
		set {
			propWashVect_ = value;
		}
	}

	// User: get speed vect in World axis
	public Vector3 getPropSpeedVect () {
		return worldSpeedVect;
	}
						
	public Vector3 getWorldPropWashVect () {
		return propWashVect;
	}

	// check for NaN numbers to avoid exceptions in Unity Physics module
	private Vector3 checkNum (Vector3 v) {
		if (float.IsNaN (v.x)) {
			v.x = 0;
		}
		if (float.IsNaN (v.y)) {
			v.y = 0;
		}
		if (float.IsNaN (v.z)) {
			v.z = 0;
		}
		return v;
	}
						
	/// <summary>
	/// Within 1 to 3 times thresDist from the ground, the factor dist falls linearly from 1 to 0.
	/// Thrust is multiplied by 1+(groundLiftCoef-1)*dist. For example, a 12 in prop gives prR 0.15;
	/// with coefficient 1 the ground at 0.3 gives dist 0.5, and groundLiftCoef 1.3 gives 1.15x
	/// thrust.
	/// </summary>
	internal virtual float computeGroundEffectAtPos (Vector3 tPos,float thrust) {
		if (groundDistanceCoef == 0)
			return thrust;
						
		float distToGround=mctx.getGroundDistance (transform.TransformPoint (tPos));
						
		// groundLiftCoef is clamped to at least 1, so ground effect never reduces thrust.
		if (groundLiftCoef < 1)
			groundLiftCoef = 1;
						
		float dist=distToGround;
		float prR=propDiamInch*0.025f*0.5f;
						
		// detect distance to ground
		float thresDist = prR*groundDistanceCoef;
		if (dist > 3*thresDist) 
			dist = 3*thresDist;
		if (dist < thresDist) 
			dist = thresDist;
		dist = 1f - ((dist - thresDist) / (2f*thresDist));

		// detect angle of track plane to horizon
		// the effect works only at A from
		// [ -A .. +A ] && [ 180-A ... 180+A ]
		Vector3 wpUp=new Vector3(0,1,0);
		wpUp=transform.InverseTransformDirection (wpUp);
		Vector3 wUp1=new Vector3(0,1,0);
		float ang=Vector3.Angle (wpUp,wUp1);
		// The effect applies only when the prop is within 30 degrees of upright or of upside down.
		if (Math.Abs (ang) > 30 && Math.Abs (ang) < 150) 
			return thrust;
						
		thrust +=(groundLiftCoef-1)*thrust*dist;
	
		tPos.x+=wpUp.x*prR*.1f*groundDisturbanceCoef*dist;
		tPos.y=0;
		tPos.z+=wpUp.z*prR*.1f*groundDisturbanceCoef*dist;
						
		return thrust;
	} // end computeGroundEffectAtPos

	// The effect generates move sidewards, when track
	// more closer to ground
	internal virtual Vector3 computeConningAtPos (Vector3 tPos) {
		// Moves the thrust point against the horizontal part of the world up direction, seen in
		// local axes, by prR*propConningCoef. The shift is skipped when the prop is tilted between
		// 60 and 120 degrees.
		if (propConningCoef == 0)
			return tPos;

		if (groundLiftCoef < 1)
			groundLiftCoef = 1;
						
		float prR=propDiamInch*0.025f*0.5f;
						
		Vector3 wpUp=new Vector3(0,1,0);
		wpUp=transform.InverseTransformDirection (wpUp);
		// the effect works only at A from
		// [ -A .. +A ] && [ 180-A ... 180+A ]
		Vector3 wUp1=new Vector3(0,1,0);
		float ang=Vector3.Angle (wpUp,wUp1);
		if (Math.Abs (ang) > 60 && Math.Abs (ang) < 120) 
			return tPos;
						
		tPos.x=1*tPos.x-wpUp.x*prR*propConningCoef;
		tPos.y=0;
		tPos.z=1*tPos.z-wpUp.z*prR*propConningCoef;
					
		return tPos;
	} // end computeConningAtPos

	/// <summary>
	/// Two equal and opposite forces along local x, at z = +0.3 and -0.3, form a pure couple about
	/// the thrust axis. They carry the gearbox reaction torque in the sign given by propDirection.
	/// </summary>
	public virtual void applyTorqForce () {
		Vector3 v=new Vector3();
		Vector3 v1=new Vector3();
		Vector3 tPos=new Vector3();
		Vector3 tPos1=new Vector3();
		float multiple=-1;
		if (propDirection==1)
			multiple=1;

		// adjust engine torque according to speed
		float coef = Math.Abs (frontalSpeedMs);
		if (propTorqMaxSpeed > 0) {
			if (coef > propTorqMaxSpeed)
				coef = propTorqMaxSpeed;
			coef = ((propTorqMaxSpeed - coef) / propTorqMaxSpeed * 1f);
		} else {
			coef = 1;
		}
				
		// if alirfoil prop is ver.2, 
		// driveshaft reflects trust, not torque
		if (propVer==1 && propMountTorque != 0)
			propMountTorque = propTorqueV1;

		// apply acceleration
		float t1=coef*adjustAccelerationPropTorque (propMountTorque);

		v=new Vector3(-multiple*t1*0.5f*propTorqCoef*1f,0,0);
		tPos=new Vector3(0,0,0.3f);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(v),
				transform.TransformPoint(tPos)
		);

		// balance torque
		// other place
		tPos1=new Vector3(0,0,-0.3f);
		v1=new Vector3(multiple*t1*0.5f*propTorqCoef*1f,0,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(v1),
				transform.TransformPoint(tPos1)
		);
	} // end applyTorqForce

	/// <summary>
	/// Pitch and yaw rates become couples on the body, scaled by propPrecessionForce times the RPM
	/// fraction. Rates are converted from rad/s to deg/s and divided by degSecLimit. A z rate
	/// beyond the limit adds nothing, while the y rate is clamped to the limit.
	/// </summary>
	public virtual void applyGyroPrecForces (float degSecLimit,float gyroForceMax) {

		Vector3 t=new Vector3(0,0,0);
		Vector3 t1=new Vector3(0,0,0);
		Vector3 tPos=new Vector3(0,0,0);
		Vector3 tPos1=new Vector3(0,0,0);
		float f=0;
						
		float coeff=gyroForceMax*
				(propRPM/propMaxRPM);
						
				// involvement of rotational axis
		f=mctx.localAngularVelocity.z;
		f=(f/(float)(Math.PI))*180.0f;
		if (f > degSecLimit)
			f=degSecLimit*0;
		if (f < -degSecLimit)
			f=-degSecLimit*0;
		f=f/degSecLimit;
		f*=coeff;
						
		// A z-axis rate gives opposite vertical forces at local z = +1 and -1.
		tPos=new Vector3(0,0,1);
		t=new Vector3(0,-f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t),
				transform.TransformPoint(tPos)
		);
							
		tPos1=new Vector3(0,0,-1);
		t1=new Vector3(0,f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t1),
				transform.TransformPoint(tPos1)
		);
						
		f=mctx.localAngularVelocity.y;
		f=(f/(float)(Math.PI))*180.0f;
		if (f > degSecLimit)
			f=degSecLimit;
		if (f < -degSecLimit)
			f=-degSecLimit;
		f=f/degSecLimit;
		f*=coeff;
						
		// A y-axis rate gives opposite vertical forces at local x = +1 and -1.
		tPos=new Vector3(1,0,0);
		t=new Vector3(0,-f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t),
				transform.TransformPoint(tPos)
		);
							
		tPos1=new Vector3(-1,0,0);
		t1=new Vector3(0,f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t1),
				transform.TransformPoint(tPos1)
		);
	} // end applyGyroPrecForces


	private float propDampAdjustmentCoef=1;
	/// <summary>
	/// Scales both damping coefficients from outside. Negative values are raised to 0, which turns
	/// damping off.
	/// </summary>
	public void setPropDampingAdjustment (float f) {
		if (f < 0)
			f = 0;
		this.propDampAdjustmentCoef = f;
	} // end setPropDampingAdjustment

	/// <summary>
	/// Adds couples against the body's own angular velocity, mainly when it is near level, slow and
	/// not rotating. Each positive limit gives a factor that falls linearly from 1 at zero to 0 at
	/// the limit; a negative limit gives 1, and zero gives 0.
	/// </summary>
	public virtual void applyStabForces () {		
		Vector3 t=new Vector3();
		Vector3 t1=new Vector3();
		Vector3 tPos=new Vector3();
		Vector3 tPos1=new Vector3();
		Vector3 localAngVel=new Vector3();
				
		float cAngleVert=Vector3.Angle (transform.InverseTransformDirection (Vector3.up),Vector3.up);
		
		// localAngVel is still the zero vector here, so cRotationDegreeSec starts at 0 and the rotation
		// factor becomes 1 whenever dampRotRS is positive or negative.
		float cRotationDegreeSec= localAngVel.magnitude;

		float cSpeedMS=mctx.body.velocity.magnitude;
		if (dampRotRS > 0) {
			if (cRotationDegreeSec > dampRotRS)
				cRotationDegreeSec = dampRotRS;
			cRotationDegreeSec = 1 - (cRotationDegreeSec / dampRotRS);
		} else {
			if (dampRotRS < 0)
				cRotationDegreeSec = 1;
			else 
				cRotationDegreeSec = 0;
		}
		if (dampSpeedMS > 0) {
			if (cSpeedMS > dampSpeedMS)
				cSpeedMS = dampSpeedMS;
			cSpeedMS = 1 - (cSpeedMS / dampSpeedMS);
		} else {
			if (dampSpeedMS < 0)
				cSpeedMS = 1;
			else
				cSpeedMS = 0;
		}
		if (dampVertDeg > 0) {
			if (cAngleVert > dampVertDeg)
				cAngleVert = dampVertDeg;
			cAngleVert = 1 - (cAngleVert / dampVertDeg);
		} else {
			if (dampVertDeg < 0)
				cAngleVert = 1;
			else
				cAngleVert = 0;
		}

		// this is factor of damping
		// Maximum damping when almost stabilized			
		float dampCoef=Math.Min(cAngleVert,
							Math.Min(cRotationDegreeSec,cSpeedMS)
					);

		// try to reduce damping when large control actions
		// ee, ae - elev|aile coeff 0-1
		// general damping
		float dampCoef2=propDampCoef1*propDampAdjustmentCoef+
				(propDampCoef*propDampAdjustmentCoef-propDampCoef1*propDampAdjustmentCoef)*dampCoef;
		
		if (dampCoef2 > 0) {
				
			// Stick deflection lowers the damping of the matching axis: elevator for z, aileron
			// for x. Yaw is not affected by either.
			float eco =1-Math.Abs (ailControl);
			float eco1=1-Math.Abs (elevControl);

			// The body's angular velocity is taken in body axes. Each pair of forces at plus and
			// minus one unit then gives a couple against that axis, scaled by the shared mctx.rpm.
			localAngVel = mctx.body.angularVelocity;
			localAngVel = mctx.body.transform.InverseTransformDirection (localAngVel);

			// z axis
			if (zRotDampCoef > 0) {
				
				t.Set (1, 0, 0);
				t1.Set (0, -localAngVel.z * zRotDampCoef * dampCoef2 * mctx.rpm * eco1 * 0.5f, 0);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
				
				t.Set (-1, 0, 0);
				t1.Set (0, localAngVel.z * zRotDampCoef * dampCoef2 * mctx.rpm * eco1 * 0.5f, 0);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
			}
			// y axis
			if (yRotDampCoef > 0) {
				t.Set (1, 0, 0);
				t1.Set (0, 0, localAngVel.y * yRotDampCoef * dampCoef2 * mctx.rpm * 0.5f);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
				
				t.Set (-1, 0, 0);
				t1.Set (0, 0, -localAngVel.y * yRotDampCoef * dampCoef2 * mctx.rpm * 0.5f);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
			}
			// x axis
			if (xRotDampCoef != 0) {
				t.Set (0, 0, 1);
				t1.Set (0, localAngVel.x * xRotDampCoef * dampCoef2 * 0.5f * mctx.rpm * eco, 0);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
				
				t.Set (0, 0, -1);
				t1.Set (0, -localAngVel.x * xRotDampCoef * dampCoef2 * 0.5f * mctx.rpm * eco, 0);
				tPos = mctx.body.transform.TransformPoint (t);
				tPos1 = mctx.body.transform.TransformDirection (t1);
				mctx.body.AddForceAtPosition (tPos1, tPos);
			}
		}
	} // end applyStabForces


	// it's balance the model while propeller rotate
	public virtual void applyGyroStabForces (float degSecLimit,float gyroForceMax) {

		Vector3 t=new Vector3(0,0,0);
		Vector3 t1=new Vector3(0,0,0);
		Vector3 tPos=new Vector3(0,0,0);
		Vector3 tPos1=new Vector3(0,0,0);
		float f=0;

		float coeff=gyroForceMax*
						(propRPM/propMaxRPM);


		f=mctx.localAngularVelocity.z;
		f=(f/(float)(Math.PI))*180.0f;
		if (f > degSecLimit)
			f=degSecLimit*0;
		if (f < -degSecLimit)
			f=-degSecLimit*0;
		f=f/degSecLimit;
		f*=coeff;
						
		// Only the unit offset assigned on the next line is used.
		tPos=new Vector3(propDiamInch/2f,0,0);
		tPos=new Vector3(1,0,0);
		t=new Vector3(0,-f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t),
				transform.TransformPoint(tPos)
		);
							
		tPos1=new Vector3(-propDiamInch/2f,0,0);
		tPos1=new Vector3(-1,0,0);
		t1=new Vector3(0,f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t1),
				transform.TransformPoint(tPos1)
		);
						
		f=mctx.localAngularVelocity.y;
		f=(f/(float)(Math.PI))*180.0f;
		if (f > degSecLimit)
			f=degSecLimit;
		if (f < -degSecLimit)
			f=-degSecLimit;
		f=f/degSecLimit;
		f*=coeff;
						
		tPos=new Vector3(0,0,propDiamInch/2f);
		tPos=new Vector3(0,0,1);
		t=new Vector3(0,f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t),
				transform.TransformPoint(tPos)
		);
							
		tPos1=new Vector3(0,0,-propDiamInch/2f);
		tPos1=new Vector3(0,0,-1);
		t1=new Vector3(0,-f,0);
		mctx.body.AddForceAtPosition(
				transform.TransformDirection(t1),
				transform.TransformPoint(tPos1)
		);
	} // end applyGyroStabForces
	/// <summary>
	/// Defaults below are used when pr has no value for the matching parameter name.
	/// </summary>
	internal float driveshaftNumber=1;
	internal string airfoilDataName="NACA-0009";
	private float inputAileChanel=1;
	private string inputAileName="none";
	private string inputAileType="none";
	private float inputElevChanel=1;
	private string inputElevName="none";
	private string inputElevType="none";
	internal string breakPartName="";
	internal float controlSound=1;
	internal float groundDisturbanceCoef=1;
	internal float groundDistanceCoef=1;
	internal float groundLiftCoef=1.3f;
	internal float inputMotorDriveshaftNumber=1;
	internal string inputMotorName="none";
	internal string inputMotorName1="none";
	internal string inputMotorType="none";
	internal float propAccelerationRPMStart=500;
	internal float propAccelerationRotSec=500;
	internal float propDiamInch=12;
	internal float propDragAdjustment=1;
	internal float propInducedDragAdjustment=1;
	internal float propLiftAdjustment=1;
	internal float propMass=0.01f;
	internal float propMaxRPM=6000;
	internal float propPitchDegree=6;
	internal float propPitchDegreeMax=16;
	internal float propPitchDegreeMin=-16;
	internal float propPitchInch=6;
	internal float propStepInch=-1;
	internal float propPrecessionForce=0.2f;
	internal float propTorqCoef=1.0f;
	internal float propWindmillAdjustment=1;
	internal string renderGroupName="none";
	internal float translationalMaxSpeedMs=10;
	/// <summary>
	/// Full-depth multiplier for boat thrust. waterCoef1 holds the value for the current depth,
	/// reset every physics step.
	/// </summary>
	public float waterCoef=100;
	private float waterCoef1=1;

	internal float propConningCoef=0;
	internal float propConningDragCoef=0;
	internal float propDirection=0;
	/// <summary>
	/// Depth over which boat thrust grows to its full value. Zero gives no boat thrust.
	/// </summary>
	public float waterDist=0; // calculate coeff for acqua at this height

	public float propDampCoef=1; // damping coefficient used for rot/min
	private float propDampCoef1=1; // used for rot/min=0
	public float zRotDampCoef=1;
	public float yRotDampCoef=1;
	public float xRotDampCoef=1;	
	/// <summary>
	/// The limits below stay at -1 unless a damped type sets them; -1 means that factor is always
	/// 1.
	/// </summary>
	private float dampSpeedMS=-1;
	internal float propVer=0;
	private float dampRotRS=-1;
	private float dampVertDeg=-1; // AngleVert
	private float propTorqMaxSpeed=0;
	private float dampRotDegSec=-1;
	/// <summary>
	/// airfoilIndex, renderDiam, qq, controlData1 and controlData2 are assigned nowhere in this
	/// class.
	/// </summary>
	internal float airfoilIndex=3;


	internal float throtControl=0;
	/// <summary>
	/// RPM after weighting by the transform engine factor. It is what the thrust and render code
	/// read.
	/// </summary>
	internal float propRPM=0;
	internal float propRPM1=0;
	internal float propPosition=0;
	internal float propEnergy=0;
	internal float propVelocity=0;
	internal float propMI=0;
	internal float engineTorque=0;
	internal float propHP=0;
	internal float propTorque=0;
	internal float propTorqueV1=0;
	internal float propMountTorque=0;
	/// <summary>
	/// Thrust in newtons from the last applyThrustForce, also used by gyro scaling and debug
	/// output.
	/// </summary>
	internal float propThrust=0;
	internal float propWashSpeedMs=0;
	internal float frontalSpeedMs=0;
	internal float relativePropPitch=0;
	internal float relativePropPitchDegree=0;
	internal float renderDiam;
	internal float zeroPropPitch=0;
	internal float zeroPropPitchDeg=0;
	private float renderStyle=0;
	internal float translationalThrustCoef=0;
	internal float qq;
	internal float avgD;
	internal float oldPropRPM;

	// if isDummy==true - use dummy prop

	private bool isDummy=false;
	private Transform propTg;
	private Transform propBladesTg;
	private Transform propDiskTg;
	private Transform propHeadTg;

	/// <summary>
	/// Codes 1 to 8 for "Prop", "Prop1", "Prop2", "Prop3", "tail", "tail1", "rotor" and "rotor1".
	/// Zero means none of them.
	/// </summary>
	private float legacyPropName=0;
	/// <summary>
	/// Visual blade angle in degrees, kept between frames so spinning and parking continue
	/// smoothly.
	/// </summary>
	private float rotDeg=0;
	private float rpm=0;
	private float controlData1=0;
	private float controlData2=0;
	private float elevControl=0;
	private float ailControl=0;
	private Airfoil af=new Airfoil();
	/// <summary>
	/// The gearbox Update picked for this frame, from controllingPartGearBox0 or
	/// controllingPartGearBox1. computePropRPM reads it.
	/// </summary>
	internal GearBoxInterface controllingPartGearBox;
	internal GearBoxInterface controllingPartGearBox0;
	internal GearBoxInterface controllingPartGearBox1; // turbojet engine

	//controlData1 - position of mctx.control stick (of helicopter) (A-ile,E-elev)
	internal float propAccelerationTorqCoef=0;

	private ControlDataInterface controllingPartAile;
	private ControlDataInterface controllingPartElev;
	/// <summary>
	/// Not assigned in this class. When set from outside, computePropRPM uses it in place of the
	/// gearbox.
	/// </summary>
	internal ControlDataInterface controllingPartThrot;

	/// <summary>
	/// An x of 999 marks "no previous position yet" for computeSpeeds.
	/// </summary>
	private Vector3 ptOld=new Vector3 (999,0,0); //previous point of track position in space


	} // end of PhysicsProp

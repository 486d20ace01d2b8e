/*
 * Applies lift and drag from a mesh-shaped surface to the body held by the root object's
 * ModelContext, and can add lift from a named propeller's wash. Start measures the mesh's x–z box
 * for a center and an area, then scales the area by wingSizeCoef. Each physics step, updateForces
 * derives the airflow from the center's motion and the wind, turns it into an attack angle, reads
 * lift and drag coefficients from interpolated tables and applies both forces. When washCoef is
 * positive, updatePropForces repeats the angle and lift steps using a flow taken from the
 * Propeller1 found by name, and applies lift only. Both passes write the same angle, speed and
 * force fields, so once the wash pass gets past its early returns those fields hold its values.
 */
using System;
using UnityEngine;


public class Surface1 : MonoBehaviour
{
	private GameObject propObject;
	private Propeller1 prop;
	/// <summary>
	/// GameObject.Find returns an active object with this name, or null.
	/// </summary>
	public string propObjectName = "propeller1";
	/// <summary>
	/// At zero or below the propeller-wash pass is skipped; otherwise it scales the wash flow, so
	/// wash lift grows with its square.
	/// </summary>
	public float washCoef;

	private Vector3 centerMove;	
	/// <summary>
	/// Applied once in Start, after getMeshInfo has set wingSize.
	/// </summary>
	public float wingSizeCoef = 1;
	private float lX= 9999, hX=-9999, lZ=9999, hZ=-9999, lY = 9999, hY=-9999;
	private float wingSize;
	private Vector3 ptOld = new Vector3(999,0,0); 
	/// <summary>
	/// Kept across steps and passes: near 90° attack the last computed direction is reused.
	/// </summary>
	private Vector3 localLiftVect = new Vector3(0,1,0);
	private float liftCoef = 1.0f;
	private float dragCoef = 1.0f;
	private float inducedDragCoef = 1.0f;
	
	private float liftPosXCoef = 0.25f;
	private float liftPosZCoef = 0.25f;

	Vector3 pt;	
	private ModelContext mctx;		
	
	private int stepCount = 0;	
	
	private Vector3 worldSpeedVect;
	private Vector3 localSpeedVect;
	private Vector3 localSpeedVectNorml;
	private Vector3 worldLiftVect;
	private Vector3 localDragVect;
	private Vector3 worldDragVect;
	
	private Vector3 vect1;

	private float liftPosXLocked = 0;
	private float liftPosZLocked = 0;	
	private Vector3 localLiftPos;	
	private Vector3 worldLiftPos;	
	private float mySpeedMs;	
	private float lift;
	private float drag;
	private float oneDeg = 0.017453292f;
	private float alfaDeg = 0;
	private float alfa90 = 0;
	private float s1 = 0;
	private float attackAngle = 0;
	private int k;

	private Vector3 thrustVect;
	private Vector3[] vects;
	private int vnum = 100;
	private int vind = 0;
	private int vcnt = 0;

	private Vector3 windVect;

	private float[] lInd;
	private float[] lData;

	void Start() {
		// Without a ModelContext on the root, FixedUpdate returns at once and no force is applied.
		mctx = transform.root.gameObject.GetComponent<ModelContext>(); 
		getMeshInfo();
		wingSize = wingSize * wingSizeCoef;

		propObject = GameObject.Find(propObjectName);
		if (propObject != null) {
			prop = propObject.GetComponent<Propeller1>();
		}
	}

	void FixedUpdate () {	
		if (mctx == null) return;
		stepCount++;

		// Searched every step so a propeller that appears later is found; when the search fails,
		// prop keeps its previous value.
		propObject = GameObject.Find(propObjectName);
		if (propObject != null) {
			prop = propObject.GetComponent<Propeller1>();
		}

		if (prop == null && Context.debugFlag) {
			Debug.Log("name " + gameObject.name + " prop is null !!!" + stepCount);
		}

		updateForces();
		// The wash pass runs after updateForces and adds a separate lift force computed from the
		// wash flow alone.
		if (washCoef > 0f) {
			updatePropForces();
		}
	}

	private void addVect(Vector3 v) {
		if (vects == null) {
			vects = new Vector3[vnum];
		}
		vects[vind] = v;
		vind++;
		vcnt++;
		if (vind > vnum - 1) vind = 0;
	}

	private Vector3 getVect(int j) {
		if (j < 1) j = 1;
		if (j > vnum) j = vnum;
		if (j > vcnt) j = 1;

		int ind = vind - j;
		if (ind >= 0) {
			return vects[ind];
		}
		return vects[vnum + ind];
	}

	void updatePropForces() {
		if (prop == null) return;
		// A negative thrust means no wash lift this step; zero thrust still proceeds.
		if (prop.thrust < 0f) return;

		// The propeller's worldLiftVect, reversed and scaled by propWashCoef and washCoef, serves
		// as the airflow; e.g. a combined factor of 0.5 on a vector of length 100 gives flow speed
		// 50.
		thrustVect = -prop.propWashCoef * washCoef * prop.worldLiftVect;

		localSpeedVect = this.transform.InverseTransformDirection(thrustVect);
		localSpeedVectNorml = localSpeedVect;
		localSpeedVectNorml.Normalize();	

		alfaDeg = (float)(-Math.Asin(localSpeedVectNorml.y) / oneDeg);
		float dir = localSpeedVect.z;

		if (Math.Abs(localSpeedVect.x) > Math.Abs(localSpeedVect.z)) {
			dir = localSpeedVect.x;
		}

		if (Math.Sign(dir) < 0) {
			if (alfaDeg > 0) {
				alfaDeg = 90 + (90 - alfaDeg);
			} else {
				alfaDeg = -(180 + alfaDeg);
			}				
		}

		attackAngle = -alfaDeg;

		alfa90 = this.attackAngle; 				
		if (attackAngle > 90f) {
			alfa90 = -180+attackAngle;
		} else if (attackAngle < -90) {
			alfa90 = 180 + attackAngle;										
		}
		
		if (Math.Abs(attackAngle) < 89.9f || Math.Abs(attackAngle) > 90.1f) {
			this.vect1 = Vector3.Cross(localSpeedVectNorml, Vector3.up);  				
			this.localLiftVect = Vector3.Cross(localSpeedVectNorml, vect1);
			this.localLiftVect = -this.localLiftVect;						
		}			

		this.localDragVect = this.localSpeedVect;

		float s = 1-Math.Abs(this.alfa90) / 90;

		float siX  = s;
		if (this.liftPosXLocked == 1) siX = 1;
		
		float siZ = s;
		if (this.liftPosZLocked == 1) siZ = 1;

		float kX = this.liftPosXCoef;
		float kZ = this.liftPosZCoef;		
		this.localLiftPos = new Vector3(localSpeedVectNorml.x, 0, localSpeedVectNorml.z);				
		this.localLiftPos.Normalize();

		this.localLiftPos.x = -(this.localLiftPos.x * this.lX * siX * kX) + centerMove.x; 						
		this.localLiftPos.y = 0;
		this.localLiftPos.z = -(this.localLiftPos.z * this.lZ * siZ * kZ) + centerMove.z; 

		float ls1 = this.getLiftCoefV4(this.attackAngle); 		

		this.mySpeedMs = this.localSpeedVect.magnitude;
		float localliftCoef = this.liftCoef * 0.3f * mctx.liftCoef;

		// Only lift is applied for the wash; this overwrites the lift, speed and angle fields that
		// updateForces set this step.
		this.lift = wingSize * this.mySpeedMs * this.mySpeedMs * localliftCoef * ls1;

		this.localLiftVect.Normalize();
		this.localDragVect.Normalize();

		this.localLiftVect *= this.lift;				

		this.localLiftPos *= 0f;

		this.worldLiftPos = this.transform.TransformPoint(this.localLiftPos);			
		this.worldLiftVect = this.transform.TransformDirection(this.localLiftVect);

		mctx.body.AddForceAtPosition(this.worldLiftVect, this.worldLiftPos); 
	}

	void updateForces() {

		this.pt = centerMove;
		pt = this.transform.TransformPoint(pt);

		if (mctx.getWind() != null ) {
			windVect = mctx.getWind().getWindVect(pt);
		}
			
		float dtime = Time.deltaTime;	
		// The 0.01 s floor keeps a very small step from inflating the speed.
		if (dtime < 0.01f) dtime = 0.01f;

		if (ptOld.x != 999) {				
			// Airflow is the center's negated velocity minus the wind, e.g. 0.4 m moved in 0.02 s
			// gives 20 m/s; on the first step the vector is still zero.
			worldSpeedVect = -(this.pt - ptOld) / dtime;
			worldSpeedVect += (-windVect);
		} else {				
			ptOld = this.pt;				
		}
		ptOld = this.pt;

		localSpeedVect = this.transform.InverseTransformDirection(worldSpeedVect);
		localSpeedVectNorml = localSpeedVect;
		localSpeedVectNorml.Normalize();	

		alfaDeg = (float)(-Math.Asin(localSpeedVectNorml.y) / oneDeg);
		float dir = localSpeedVect.z;

		if (Math.Abs(localSpeedVect.x) > Math.Abs(localSpeedVect.z)) {
			dir = localSpeedVect.x;
		}

		// Backward flow is mirrored: an arcsine angle of 30° becomes 150°, and -30° becomes -150°,
		// keeping attackAngle within -180 to 180.
		if (Math.Sign(dir) < 0) {
			if (alfaDeg > 0) {
				alfaDeg = 90 + (90 - alfaDeg);
			} else {
				alfaDeg = -(180 + alfaDeg);
			}				
		}

		attackAngle = -alfaDeg;

		alfa90 = this.attackAngle; 				
		if (attackAngle > 90f) {
			alfa90 = -180+attackAngle;
		} else if (attackAngle < -90) {
			alfa90 = 180 + attackAngle;										
		}
		
		// The double cross product with local up gives a lift direction normal to the flow; within
		// 0.1° of 90° that product degenerates, so the previous direction stays.
		if (Math.Abs(attackAngle) < 89.9f || Math.Abs(attackAngle) > 90.1f) {
			this.vect1 = Vector3.Cross(localSpeedVectNorml, Vector3.up);  				
			this.localLiftVect = Vector3.Cross(localSpeedVectNorml, vect1);
			this.localLiftVect = -this.localLiftVect;						
		}			

		this.localDragVect = this.localSpeedVect;

		float s = 1-Math.Abs(this.alfa90) / 90;

		float siX  = s;
		if (this.liftPosXLocked == 1) siX = 1;
		
		float siZ = s;
		if (this.liftPosZLocked == 1) siZ = 1;

		float kX = this.liftPosXCoef;
		float kZ = this.liftPosZCoef;		
		this.localLiftPos = new Vector3(localSpeedVectNorml.x, 0, localSpeedVectNorml.z);				
		this.localLiftPos.Normalize();

		this.localLiftPos.x = -(this.localLiftPos.x * this.lX * siX * kX) + centerMove.x; 						
		this.localLiftPos.y = 0;
		this.localLiftPos.z = -(this.localLiftPos.z * this.lZ * siZ * kZ) + centerMove.z; 

		float ls1 = this.getLiftCoefV4(this.attackAngle); 		
		float ds1 = this.getDragCoefV4(this.attackAngle);

		this.mySpeedMs = this.localSpeedVect.magnitude;
		// Every surface on the body shares the ModelContext factors, each multiplied with this
		// surface's own value and 0.3.
		float localliftCoef = this.liftCoef * 0.3f * mctx.liftCoef;
		float localdragCoef = this.dragCoef * 0.3f * mctx.dragCoef;
		float localinducedDragCoef = this.inducedDragCoef * 0.3f * mctx.inducedDragCoef;
		
		// Example: area 3, speed 10, coefficients 1, attack 12° (table lift ≈ 0.767, drag ≈ 0.131)
		// gives lift ≈ 300·0.3·0.767 ≈ 69 and drag ≈ 300·(0.039 + 0.012) ≈ 15.4.
		this.lift = wingSize * this.mySpeedMs * this.mySpeedMs * localliftCoef * ls1;
		this.drag = wingSize * this.mySpeedMs * this.mySpeedMs * (localdragCoef * ds1 + localinducedDragCoef * 0.04f);

		this.localLiftVect.Normalize();
		this.localDragVect.Normalize();

		this.localLiftVect *= this.lift;				
		this.localDragVect *= this.drag;

		this.localLiftPos *= 0f;

		this.worldLiftPos = this.transform.TransformPoint(this.localLiftPos);			
		this.worldLiftVect = this.transform.TransformDirection(this.localLiftVect);
		this.worldDragVect = this.transform.TransformDirection(this.localDragVect);										

		mctx.body.AddForceAtPosition(this.worldLiftVect, this.worldLiftPos); 
		mctx.body.AddForceAtPosition(this.worldDragVect, this.worldLiftPos);
	}

	/// <summary>
	/// Takes the x–z bounding box of the unscaled shared-mesh vertices and zeroes the y extent; the
	/// area is width times depth before wingSizeCoef, e.g. 4 by 1 gives 4.
	/// </summary>
	private void getMeshInfo() {
		
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		
		Vector3[] meshVertices = mesh.vertices;
		int allVertCount = mesh.vertexCount;
		for (int i = 0; i < allVertCount; i++) {					
			if (meshVertices[i].x < lX) lX = meshVertices[i].x;
			if (meshVertices[i].x > hX) hX = meshVertices[i].x;

			if (meshVertices[i].y < lY) lY = meshVertices[i].y;
			if (meshVertices[i].y > hY) hY = meshVertices[i].y;

			if (meshVertices[i].z < lZ) lZ = meshVertices[i].z;
			if (meshVertices[i].z > hZ) hZ = meshVertices[i].z;
		}
		
		lY = hY;
		lY = 0;
		hY = 0;
			
		centerMove.x = (lX + hX)/2;
		centerMove.y = (lY + hY)/2;
		centerMove.z = (lZ + hZ)/2;
		
		lX = lX - centerMove.x;	hX = hX - centerMove.x;
		lY = lY - centerMove.y;	hY = hY - centerMove.y;
		lZ = lZ - centerMove.z;	hZ = hZ - centerMove.z;

		this.wingSize = (hX-lX) * (hZ - lZ); // площадь крыла в квадратных метрах
	}

	/// <summary>
	/// Coefficient tables indexed by attack angle in degrees from 0 to 180; each index array pairs
	/// by position with the data array after it, and the Neg tables repeat the Pos values.
	/// </summary>
	private float[] customLiftIndex180Pos = {0f, 5f, 10f, 16f, 20f, 25f, 30f, 45f, 50f, 60f, 80f, 90f, 100f, 120f, 130f, 135f, 150f, 155f, 160f, 164f, 170f, 175f, 180f};
	private float[] customLiftData180Pos = {0f, 0.49f, 0.8f, 0.7f, 0.75f, 0.85f, 1.0f, 1.1f, 1.05f, 0.9f, 0.35f, 0f, 0.35f, 0.9f, 1.05f, 1.1f, 1.0f, 0.85f, 0.75f, 0.7f, 0.8f, 0.49f, 0f};

	private float[] customDragIndex180Pos = {0f, 10f, 11f, 20f, 25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f, 130f, 150f, 155f, 160f, 169f, 170f, 180f};
	private float[] customDragData180Pos = {0f, 0.02f, 0.11f, 0.3f, 0.4f, 0.6f, 1.3f, 1.5f, 1.7f, 1.8f, 1.81f, 1.8f, 1.7f, 1.5f, 1.3f, 0.6f, 0.4f, 0.3f, 0.11f, 0.02f, 0f};		

	private float[] customLiftIndex180Neg= {0f, 5f, 10f, 16f, 20f, 25f, 30f, 45f, 50f, 60f, 80f, 90f, 100f, 120f, 130f, 135f, 150f, 155f, 160f, 164f, 170f, 175f, 180f};
	private float[] customLiftData180Neg= {0f, 0.49f, 0.8f, 0.7f, 0.75f, 0.85f, 1.0f, 1.1f, 1.05f, 0.9f, 0.35f, 0f, 0.35f, 0.9f, 1.05f, 1.1f, 1.0f, 0.85f, 0.75f, 0.7f, 0.8f, 0.49f, 0f};

	private float[] customDragIndex180Neg = {0f, 10f, 11f, 20f, 25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f, 130f, 150f, 155f, 160f, 169f, 170f, 180f};
	private float[] customDragData180Neg = {0f, 0.02f, 0.11f, 0.3f, 0.4f, 0.6f, 1.3f, 1.5f, 1.7f, 1.8f, 1.81f, 1.8f, 1.7f, 1.5f, 1.3f, 0.6f, 0.4f, 0.3f, 0.11f, 0.02f, 0f};

	/// <summary>
	/// Piecewise-linear lookup: the first index above |angle| and the one before it bracket the
	/// value, e.g. 22° maps to 0.75 + 2·0.02 = 0.79. Negative angles return the negated result, and
	/// 180° returns 0.
	/// </summary>
	private float getLiftCoefV4(float angle) {
		this.lInd = this.customLiftIndex180Pos;
		this.lData = this.customLiftData180Pos;
		float mult0 =1;
		if (angle < 0f) {
			mult0 =-1;
			angle = -angle;
			this.lInd = this.customLiftIndex180Neg;
			this.lData = this.customLiftData180Neg;
		}

		if (angle < 0f) angle = 0;
		if (angle > 180) angle = 180;

		float ret = 0;
		for (int i=0; i<this.lInd.Length;i++) {
			if  (angle < this.lInd[i]) {				
				float mult = (this.lData[i] - this.lData[i-1])/(this.lInd[i]-this.lInd[i-1]);
				ret = this.lData[i-1] + (angle-this.lInd[i-1]) * mult;
				return ret * mult0;
			}
		}
		return ret * mult0;
	}

	/// <summary>
	/// Same bracketing but no sign change, and the table values are never negative, so drag never
	/// is either; positive angles of 180 or more return 0.
	/// </summary>
	private float getDragCoefV4(float angle) {
		lInd = customDragIndex180Pos;
		lData = customDragData180Pos;
		if (angle < 0f) {
			angle = -angle;
			lInd = customDragIndex180Neg;
			lData = customDragData180Neg;
			
			if (angle < 0f) angle = 0;
			if (angle > 180) angle = 180;
		}

		float ret = 0;
		for (int i=0; i<lInd.Length;i++) {
			if  (angle < lInd[i]) {				
				float mult = (lData[i] - lData[i-1])/(lInd[i]-lInd[i-1]);
				ret = lData[i-1] + (angle-lInd[i-1]) * mult;
				return ret;
			}
		}
		return ret;
	}
}

/*
 * Turns a mesh-shaped surface into lift and drag on the body held by the root object's
 * ModelContext. Start measures the mesh's x–z bounding box to get a center point and an area. Each
 * physics step, updateForces estimates the airflow at that center from its motion since the last
 * step and from the wind. It turns the flow into an attack angle, reads lift and drag coefficients
 * from interpolated tables, and applies both forces with AddForceAtPosition. Fields carry the
 * previous center position and lift direction from step to step.
 */
using System;
using UnityEngine;


public class Surface : MonoBehaviour
{				
	/// <summary>
	/// Local center of the mesh's x–z bounding box; its motion in world space defines the airflow.
	/// </summary>
	private Vector3 centerMove;	
	/// <summary>
	/// These start at opposite extremes so the first vertex replaces them; after getMeshInfo they
	/// are offsets from centerMove.
	/// </summary>
	private float lX= 9999, hX=-9999, lZ=9999, hZ=-9999, lY = 9999, hY=-9999;
	private float wingSize=1;
	private Vector3 ptOld = new Vector3(999,0,0); 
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

	private Vector3 windVect;

	private float[] lInd;
	private float[] lData;

	void Start() {
		
		getMeshInfo();
		// FixedUpdate does nothing while this is null, so without a ModelContext on the root this
		// surface applies no force.
		mctx = transform.root.gameObject.GetComponent<ModelContext>(); 
	}

	void FixedUpdate () {	
		if (mctx == null) return;
		stepCount++;
		updateForces();			
	}

	int k;
	void updateForces() {

		this.pt = centerMove;
		pt = this.transform.TransformPoint(pt);

		if (mctx.getWind() != null ) {
			windVect = mctx.getWind().getWindVect(pt);
		}
			
		float dtime = Time.deltaTime;	
		// Flooring the step at 0.01 s keeps a tiny delta from inflating the speed.
		if (dtime < 0.01f) dtime = 0.01f;

		if (ptOld.x != 999) {				
			// Airflow is the negated rate of motion minus the wind, e.g. 0.3 m in 0.02 s gives 15
			// m/s opposite the motion. On the first step the vector keeps its zero default, so no
			// force results.
			worldSpeedVect = -(this.pt - ptOld) / dtime;
			worldSpeedVect += (-windVect);

		} else {				
			ptOld = this.pt;				
		} // if (this.ptOld.x != 999) {						
		ptOld = this.pt;

		localSpeedVect = this.transform.InverseTransformDirection(worldSpeedVect);
		localSpeedVectNorml = localSpeedVect;
		localSpeedVectNorml.Normalize();	

		// Flow angle out of the local x–z plane, with the sign flipped: a normalized y of 0.5
		// gives -30.
		alfaDeg = (float)(-Math.Asin(localSpeedVectNorml.y) / oneDeg);
		float prop = localSpeedVect.z;

		if (Math.Abs(localSpeedVect.x) > Math.Abs(localSpeedVect.z)) {
			prop = localSpeedVect.x;
		}

		// Flow running backward along the dominant horizontal axis is mirrored past 90°, e.g. -30
		// becomes -150, so attackAngle spans -180 to 180.
		if (Math.Sign(prop) < 0) {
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
		
		if ( 
			// если атака 90, то не нужно изменять localLiftVect
			(Math.Abs(attackAngle) < 89.9f || Math.Abs(attackAngle) > 90.1f)  
		   ) {
			
			// Crossing the flow with up, and then with that result, gives a lift direction at
			// right angles to the flow; near 90° the product nearly vanishes, so the old direction
			// stays.
			this.vect1 = Vector3.Cross(localSpeedVectNorml, Vector3.up);  				
			this.localLiftVect = Vector3.Cross(localSpeedVectNorml, vect1);
			this.localLiftVect = -this.localLiftVect;						
		}			

		this.localDragVect = this.localSpeedVect;

		// side factor mult {		
		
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
		// Each coefficient is this surface's value times 0.3 times the shared ModelContext value.
		float localliftCoef = this.liftCoef * 0.3f * mctx.liftCoef;

		float localdragCoef = this.dragCoef * 0.3f * mctx.dragCoef;
		float localinducedDragCoef = this.inducedDragCoef * 0.3f * mctx.inducedDragCoef;
		
		// Example: area 2, speed 20, coefficients 1, attack 30° (table lift 1.0, drag 0.6) gives
		// lift 2·400·0.3 = 240 and drag 2·400·(0.18 + 0.012) = 153.6.
		this.lift = wingSize * this.mySpeedMs * this.mySpeedMs * localliftCoef * ls1;
		this.drag = wingSize * this.mySpeedMs * this.mySpeedMs * (localdragCoef * ds1 + localinducedDragCoef * 0.04f);
		


		// end side factor mult	}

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
	/// Takes the bounding box of the shared mesh's unscaled vertices, then forces y to zero, so
	/// only x and z set centerMove and the area. For example, x from -3 to 3 and z from -0.5 to 0.5
	/// give an area of 6.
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
	/// Angles in degrees, ascending from 0 to 180, paired by position with coefficients; the lift
	/// curve is mirrored about 90°, where it is zero.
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
	/// Interpolates between the first table angle above |angle| and the one before it; negative
	/// input uses the Neg tables and flips the sign, e.g. 12° gives 0.8 - 2·0.1/6 ≈ 0.767. Since
	/// the tables start at 0, i = 0 never matches, and 180 returns 0.
	/// </summary>
	private float getLiftCoefV4(float angle) {		// расч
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
	/// Same interpolation without a sign flip; a positive angle of 180 or more returns 0.
	/// </summary>
	private float getDragCoefV4(float angle) {		// расч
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

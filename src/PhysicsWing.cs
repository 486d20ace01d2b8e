/*
 * Turns one part of a vehicle into a lift/drag surface, a floating hull piece, or a wheel on a
 * moving joint, and optionally drives water-spray particle emitters. Init loads every setting from
 * the part parameters (`pr`) and from the model's `ModelControl` (`mctx`). Start then picks a role
 * from those settings: a floater dummy gets a `BuoyancyForce`, an axis part is reparented and, if
 * its name holds "wheel", gets a `UniversalWheel` with a sphere collider, and anything else
 * measures its mesh and selects an airfoil table. Start's branches read fields that Init fills, so
 * the configured behaviour depends on Init having run first. Each frame, Update steers the jets,
 * toggles colliders by the hull conversion and moves wheel visuals. Each physics step, FixedUpdate
 * retunes the wheel, refreshes buoyancy, or computes lift and drag and applies them to
 * `mctx.body`.
 */
using UnityEngine;

public class PhysicsWing : PhysicsPart {
    GameObject propObject;
    public string propObjectName = "propeller1";
    public float washCoef=0f;

    /// <summary>
    /// Local-space centre of the mesh bounding box in X and Z (Y is forced to 0), set by
    /// getMeshInfo; it is the point whose motion gives the airflow and the base of the lift
    /// position.
    /// </summary>
    private Vector3 centerMove = new Vector3(0f,0f,0f);
    private float lX = 9999.0f;
    private float hX = -9999.0f;
    private float lZ = 9999.0f;
    private float hZ = -9999.0f;
    private float lY = 9999.0f;
    private float hY = -9999.0f;
    /// <summary>
    /// Plan area from getMeshInfo (X span times Z span times model scale), then multiplied once by
    /// wingSizeCoef in Start; a value of 0 gives zero lift and drag.
    /// </summary>
    private float wingSize=0f;
    /// <summary>
    /// World position of centerMove for the current step; 999 in x marks a value not yet computed.
    /// </summary>
    private Vector3 pt= new Vector3(999f,0f,0f);
    /// <summary>
    /// Debug mode selector: 1 draws force lines, 2 logs angles and coefficients, 5 logs the water
    /// raycast.
    /// </summary>
    private float debug=0f;
    private float propWashCoef=0f;
    /// <summary>
    /// 0, 1 and 2 select the built-in tables for the three NACA names checked in Start; 3 means the
    /// table is read from file by name.
    /// </summary>
    private float airfoilIndex=3f;
    public float groundEffectEnabled=0f;
    private float liftPosZCoef;
    private float controlSound;
    /// <summary>
    /// 1 or 2 weakens forces when the flow has positive or negative local z; any other positive
    /// value strengthens them (see updateForces).
    /// </summary>
    public float sideBlocked=0f;
    /// <summary>
    /// The value 2, together with jointCreate 1 and jointCreateAxis above 0, sends Start down the
    /// axis/wheel path.
    /// </summary>
    private float advanced=0f;
    private float jointCreateAxis;
    private float jointAxisType;
    private float wheelVisualPos=0f;
    /// <summary>
    /// When 1, the suspension moves the wheel's great-grandparent instead of the wheel mesh, and
    /// the collider object is moved back by the same amount.
    /// </summary>
    private float wheelSuspParent=0f;
    public float wingSizeCoef=1f;
    private float liftCoef=1f;
    private float dragCoef=1f;
    public float inducedDragCoef=1f;
    private float jointInitPos;
    private float jointAxis1Acc;
    private float jointAxis1Velocity;
    private float jointAxis2Acc;
    private float jointAxis2Velocity;

    private string airfoilDataName="NACA-0009";
    private float wheelSpring=0f;
    private float wheelDamping=0f;
    private float wheelSpringCompressCoef=0f;
    private float jointColisionEnabled=0f;
    private float jointPartRetractable=0f;

    /// <summary>
    /// Extra lift fraction at zero height; it fades linearly to nothing at groundEffectMaxHeight.
    /// </summary>
    public float groundEffectExtraLiftCoef=0.5f;
    public float groundEffectMaxHeight=1f;
    /// <summary>
    /// Fraction of the half span by which the lift point moves toward the flow direction along X
    /// (liftPosZCoef does the same along Z, and defaults to 0).
    /// </summary>
    private float liftPosXCoef=0.5f;
    /// <summary>
    /// When 1, the X shift keeps full size at every angle; otherwise it shrinks to zero as the
    /// angle nears 90 degrees. The Z lock works the same way.
    /// </summary>
    private float liftPosXLocked=1f;
    private float liftPosZLocked=1f;
    private float maxSpeed=100f;
    /// <summary>
    /// Name matched against props in findPropWashProps to pick the propeller whose wash feeds this
    /// surface.
    /// </summary>
    private string thrustWashName="";

    /// <summary>
    /// Previous step's pt, used for the finite-difference speed; 999 in x means no sample yet.
    /// </summary>
    private Vector3 ptOld = new Vector3(999f,0f,0f);
    public float objectDamping;
    public float objectBounce;

    private string renderGroupName="";
    private string breakPartName="";

    private float jointCreate=1f;
    private float wheelRadiusCoef=1f;
    private float wheelSuspCoef=1f;
    private float wheelVisualRotationCoef=1f;
    private float wheelVisualSuspCoef=1f;
    private float wheelBraking=0.1f;

    private float jointAxis1MinPos=v999;
    private float jointAxis1MaxPos=v999;
    private float jointSpringConst=10f; 
    private float jointDampCoef=1f;

    private float jointBreakLinearForce=1000000f;
    private float jointBreatRotationalForce=1000000f;
    private float jointPartMass=0.1f;
    private float jointPartMaterial=1f;
    /// <summary>
    /// Base name of the joint; Start searches for this name plus "_rot" under the body.
    /// </summary>
    private string jointAttachToName="LArm";

    private bool retracted=false;

    public float objectBSpeed=1000f;
    public float objectFSpeed=1000f;
    public float objectFriction=2f;
    public float objectFrictionOrt=2f;
    public float objectSpring=100f;

    /// <summary>
    /// Clamped to 0.0001..20 inside updateForces; times rotSpeedLimit it gives the relative speed
    /// at which prop wash fades to zero.
    /// </summary>
    private float propWashDistanceCoef=0.4f;
    private static float v999=999f;

    private float rotSpeedLimit=10f;
    /// <summary>
    /// Visual wheel mesh object found in Start; its largest half extent becomes wcr.
    /// </summary>
    private GameObject wheel;
    /// <summary>
    /// Wheel radius from the mesh: the largest half extent of its bounds, or 0.1 without a mesh.
    /// </summary>
    private float wcr;
    /// <summary>
    /// Generated collider object carrying the UniversalWheel and the sphere collider; it sits under
    /// a mover object parented to the joint.
    /// </summary>
    private GameObject wgo;
    private GameObject wgoS;
    private WheelCollider wc;
    private JointSpring wcJS;
    private UniversalWheel uw;


    /// <summary>
    /// Runtime lift multiplier applied near the end of updateForces; negative input is raised to 0,
    /// so -0.5 stores 0.
    /// </summary>
    public void setVarLiftCoef(float f){
        if(f<0f){
            f=0f;
        }
        variableLiftCoef=f;
    }
    /// <summary>
    /// Runtime drag multiplier with the same floor at 0.
    /// </summary>
    public void setVarDragCoef(float f){
        if(f<0f){
            f=0f;
        }
        variableDragCoef=f;
    }

    /// <summary>
    /// World velocity of pt, found by finite difference between steps rather than read from the
    /// rigidbody.
    /// </summary>
    private Vector3 worldSpeedVect= new Vector3(0f,0f,0f);
    /// <summary>
    /// worldSpeedVect plus the wind and prop-wash vector; this is the airflow the coefficients use.
    /// </summary>
    private Vector3 worldSpeedVectRel;
    private Vector3 localSpeedVect= new Vector3(0f,0f,0f);
    private Vector3 localSpeedVectNorml= new Vector3(0f,0f,0f);
    private Vector3 worldLiftVect= new Vector3(0f,0f,0f);
    private Vector3 localDragVect= new Vector3(0f,0f,0f);
    private Vector3 worldDragVect= new Vector3(0f,0f,0f);
    private Vector3 vect1= new Vector3(0f,0f,0f);
    private Vector3 localLiftPos= new Vector3(0f,0f,0f);
    private Vector3 worldLiftPos= new Vector3(0f,0f,0f);
    /// <summary>
    /// Lift direction; it keeps its last value (up at first) in steps where updateForces skips
    /// recomputing it near 0 or 90 degrees.
    /// </summary>
    private Vector3 localLiftVect= new Vector3(0f,1f,0f);
    private float mySpeedMs=0f;
    public float lift;
    public float drag;
    /// <summary>
    /// Signed flow angle in degrees; after unfolding it spans -180..180.
    /// </summary>
    private float alfaDeg=0f;
    /// <summary>
    /// alfaDeg folded back into -90..90 for the built-in symmetric tables.
    /// </summary>
    private float alfa90=0f;

    private Airfoil af= new Airfoil();

    private float s1=0f;
    /// <summary>
    /// Angle used to look up file-loaded airfoil tables: 180 - alfaDeg for positive angles, -180 -
    /// alfaDeg otherwise.
    /// </summary>
    private float attackAngle=0f;
    private float oneDeg = Mathf.Deg2Rad;

    private float variableLiftCoef1=1f;
    private float variableDragCoef1=1f;
    public float variableLiftCoef=1f;
    private float variableDragCoef=1f;
    private int k=0;

    private float[] customLiftIndex180Pos = { 0f, 5f, 10f, 16f, 20f, 25f,30f, 45f, 50f, 60f, 
                                           80f, 90f, 100f, 120f, 130f, 135f, 150f,155f, 160f, 164f, 170f, 175f, 180f };
    private float[] customLiftData180Pos = { 0f,0.49f, 0.8f, 0.7f, 0.75f, 0.85f, 1f, 1.1f, 1.05f, 0.9f, 
                                           0.35f, 0f, 0.35f, 0.9f, 1.05f, 1.1f, 1f, 0.85f, 0.75f, 0.7f,0.8f, 0.49f, 0f };
    private float[] customDragIndex180Pos = {    0f,  10f, 11f,  20f,    25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 
                                            110f, 120f,130f, 150f, 155f, 160f, 169f, 170f, 180f    };
    private float[] customDragData180Pos = {      0f,0.02f, 0.11f, 0.3f,  0.4f, 0.6f, 1.3f,1.5f,1.7f,1.8f,1.81f,1.8f,
                                             1.7f,1.5f,1.3f,0.6f,0.4f, 0.3f, 0.11f, 0.02f, 0f   };

    private float[] customLiftIndex180Neg = { 0f, 5f, 10f, 16f, 20f, 25f,30f, 45f, 50f, 60f, 
                                           80f, 90f, 100f, 120f, 130f, 135f, 150f,155f, 160f, 164f, 170f, 175f, 180f };
    private float[] customLiftData180Neg = { 0f,0.49f, 0.8f, 0.7f, 0.75f, 0.85f, 1f, 1.1f, 1.05f, 0.9f, 
                                           0.35f, 0f, 0.35f, 0.9f, 1.05f, 1.1f, 1f, 0.85f, 0.75f, 0.7f,0.8f, 0.49f, 0f };
    private float[] customDragIndex180Neg = {    0f,  10f, 11f,  20f,    25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 
                                            110f, 120f,130f, 150f, 155f, 160f, 169f, 170f, 180f    };
    private float[] customDragData180Neg = {      0f,0.02f, 0.11f, 0.3f,  0.4f, 0.6f, 1.3f,1.5f,1.7f,1.8f,1.81f,1.8f,
                                             1.7f,1.5f,1.3f,0.6f,0.4f, 0.3f, 0.11f, 0.02f, 0f   };


    private bool isWheel=false;
    private bool isAxis=false;
    /// <summary>
    /// Set in Start when the part type is the dummy-surface type; dummies apply no aerodynamic
    /// force.
    /// </summary>
    public bool isDummy=false;


    private Vector3 thrustVect;
    private Vector3 windVect= new Vector3(0f,0f,0f);
    private GroundSensor gs;
    /// <summary>
    /// Buoyancy settings for floater dummies, read in Start and pushed into BuoyancyForce again on
    /// every physics step.
    /// </summary>
    private float wFloatLiftCoef=1f;
    private float wFloatDragCoef;
    private float wFloatAngularDragCoef;
    private Vector3 wFloatPos = new Vector3(0f, 0f, 0f);
    private Vector3 wFloatScale = new Vector3(1f, 1f, 1f);
    private Vector3 wFloatRot = new Vector3(0f, 0f, 0f);
    private SphereCollider wheelSphereCollider;
    /// <summary>
    /// Number of water-jet emitters; every per-jet array below has this length.
    /// </summary>
    private int waterJet=0;

    /// <summary>
    /// Ring buffer of vectors: vnum slots, vind is the next write slot, vcnt counts all writes so
    /// far.
    /// </summary>
    private int vnum=100;
    private Vector3[] vects;
    private int vind=0;
    private int vcnt=0;
    private float[] wOption;
    private Vector3[] waterLoc;
    private Vector3[] waterRot;
    private SphereCollider waterSpereCol;
    private ParticleSystem[] psysArr;
    private ParticleSystem psys;
    /// <summary>
    /// Local y of the wheel collider under its mover at creation, the base for the counter-move in
    /// updateWheelPos.
    /// </summary>
    private float ySave = 0f;
    private bool attached=true;
    private GameObject[] waterJetObj;
    /// <summary>
    /// Per-step force scale: 1 normally; for boat wings it comes from the immersion depth and is 0
    /// out of water.
    /// </summary>
    private float waterCoef1=1f;
    private Vector3[] wControlMode;
    private Vector3[] wStartColor;
    private Vector3[] wEndColor;
    private float[] wStartAlpha;
    private float[] wEndAlpha;
    private string[] wName; 
    private float[] wGravity; 
    private float[] wConeAngle;
    private float[] wEmitRadius;
    private float[] wMaxPart; 
    private float[] wPartRate;
    private float[] wStartSize;
    private float[] wExpandRate;
    private float[] wStartSpeed;
    private float[] wLifetime;
    /// <summary>
    /// Accumulated visual wheel angle in degrees.
    /// </summary>
    private float wrot=0f;
    private RaycastHit hit; 
    private float carFlag=0f;
    /// <summary>
    /// Immersion depth at which a boat wing reaches its full waterCoef.
    /// </summary>
    public float waterDist=0f;
    /// <summary>
    /// 1 discards negative lift; -1 discards positive lift together with its drag.
    /// </summary>
    public float oneSided=0f;
    public float waterCoef=0f;
    public float floater=0f;
    /// <summary>
    /// A radius above 0 makes Start add a sphere collider that is active only while the hull
    /// conversion is exactly 1.
    /// </summary>
    public float wColRadius=0f;
    public Vector3 wColCenter;
    private PhysicsProp thrustWash;
    /// <summary>
    /// Count of physics steps that reached updateForces; it appears only in debug logs.
    /// </summary>
    private int i=0;
    /// <summary>
    /// Chooses the part's role. The floater and axis branches return early, so only ordinary
    /// surfaces reach the mesh and airfoil setup at the end.
    /// </summary>
    void Start(){
        if(pr.pType==pr.T_DUMMYSURFACE){
            isDummy=true;
        }else{
            isDummy=false;
        }
        // Jets are built and given a zero-input state right away, so emitters exist before the
        // first Update.
        waterJet=(int) pr.getParamNum(waterJet,"waterJet");
        if(waterJet>0){
            initJetSystem();
            setJetSystem(0f);
        }
        if(wColRadius>0f){
            waterSpereCol= gameObject.AddComponent<SphereCollider>();
            waterSpereCol.radius=wColRadius;
            waterSpereCol.center=wColCenter;
        }
        // A floater dummy turns its first child's box collider into a buoyancy trigger and then
        // skips all wing setup.
        if(floater==1f && isDummy){
            wFloatDragCoef=pr.getParamNum(0f,"wFloatDragCoef");
            wFloatAngularDragCoef=pr.getParamNum(1f,"wFloatAngularDragCoef");
            wFloatLiftCoef=pr.getParamNum(0f,"wFloatLiftCoef");
            wFloatPos=pr.getParamVect(wFloatPos,"wFloatPos",0);
            wFloatPos=pr.getParamVect(wFloatPos,"wFloatPos",0);
            wFloatRot=pr.getParamVect(wFloatRot,"wFloatRot",0);
            wFloatScale=pr.getParamVect(wFloatScale,"wFloatScale",0);

            gameObject.transform.localRotation=Quaternion.Euler(wFloatRot);
            Transform ch=gameObject.transform.GetChild(0);
            if(ch!=null){
                BoxCollider bc=ch.gameObject.GetComponent<BoxCollider>();
                if(bc!=null){                    
                    bc.isTrigger=true;
                    BuoyancyForce bf= gameObject.AddComponent<BuoyancyForce>();
                    bf.setRigidbody(mctx.body);
                    bf.BuoyancyCollider=bc;
                    bf.WeightFactor=wFloatLiftCoef;
                    bf.DragScalar =wFloatDragCoef;
                    bf.AngularDragScalar =wFloatAngularDragCoef;
                    
                    // The box is scaled per axis after being handed to BuoyancyForce, e.g. size
                    // (2,1,4) with scale (1,0.5,1) becomes (2,0.5,4), then it is recentred at
                    // wFloatPos.
                    bc.size=Vector3.Scale(bc.size,wFloatScale);
                    bc.center=wFloatPos;
                }
            }
            return;
        }
    
        // Axis path: the joint pivot is named jointAttachToName + "_rot" and is searched under the
        // root's "body"; non-dummies also look for a counterpart under "fmodel".
        if ( advanced==2f  && jointCreate==1f &&  jointCreateAxis>0f ){ 
            isAxis=true;
            string s = jointAttachToName + "_rot";
            Transform rot = null;
            Transform body0 = null;
            Transform fmodel0 = null;
            Transform move0 = null;
            body0 = gameObject.transform.root.gameObject.transform.Find("body");
            fmodel0 = gameObject.transform.root.gameObject.transform.Find("fmodel");
            if(body0!=null){
                rot = findChild(body0, s);
            }
            if(!isDummy && fmodel0!=null){
                move0=findChild(fmodel0, s);
            }
            // Without a named pivot, a dummy pivots on its great-grandparent and a non-dummy on
            // the body itself.
            if(rot==null){
                if(isDummy){
                    rot = transform.parent.parent.parent;
                }
                if(!isDummy){
                    rot = body0;
                }
            }

            // The grandparent's name identifies the body object that must follow the pivot; if it
            // is missing, Start stops here with isAxis already set, which also skips the mesh and
            // airfoil setup below.
            string name2 = transform.parent.parent.name ; 
            Transform partAttachTo;
            partAttachTo = findChild(body0, name2);
            if ( partAttachTo == null){
                Debug.Log("Liftsurface start: Corresponding body object not found for "+name2);
                return;
            } 
            if ((partAttachTo!=null)  && (rot!=null) ){
                partAttachTo.parent=rot;
            }
            if (!isDummy && move0!=null ){
                transform.parent.parent.parent=move0;
            }
            // The wheel mesh is taken as the first child of the first child of that body object.
            Transform tr0t=partAttachTo.GetChild(0).GetChild(0); 

            wheel = tr0t.gameObject;
            // wcr takes the largest half extent, e.g. extents (0.05,0.3,0.3) give 0.3; 0.1 remains
            // when there is no mesh.
            wcr=0.1f;
            MeshFilter mf = wheel.gameObject.GetComponent<MeshFilter>();
            if(mf!=null){                
                Mesh m= mf.sharedMesh;
                if(m!=null){
                    wcr=m.bounds.extents.x;
                    if(wcr < m.bounds.extents.y){
                        wcr=m.bounds.extents.y;
                    }
                    if(wcr < m.bounds.extents.z){
                        wcr=m.bounds.extents.z;
                    }
                }
            }
            // Colliders on the visual wheel are removed so that only the generated sphere collider
            // meets the ground.
            foreach(Collider col in wheel.GetComponents<Collider>()){
                Destroy(col);
            }
            isWheel=false;
            // The name test is case-sensitive, so both capitalisations are checked.
            if(name2.IndexOf("Wheel")>=0){
                isWheel=true;;
            }
            if(name2.IndexOf("wheel")>=0){
                isWheel=true;;
            }
            if(isWheel){
                // The collider object copies the wheel's pose and is placed under a new mover
                // parented to the pivot, so it turns with the joint while it can be shifted on its
                // own local y.
                wgo = new GameObject();
                wgo.name=transform.name+"-col";
                wgo.transform.position=tr0t.position+new Vector3(0f,0f,0f);
                wgo.transform.rotation=tr0t.rotation;

                GameObject movep = new GameObject();
                movep.transform.position=wgo.transform.position;
                movep.transform.rotation=wgo.transform.rotation;
                movep.transform.parent=rot;
                movep.transform.name=wgo.transform.name+"1";
                wgo.transform.parent=movep.transform;
                // Read after parenting, so this is the height relative to the mover.
                ySave=wgo.transform.localPosition.y;

                wgo.transform.localEulerAngles = new Vector3(0f,90f,0f);


                uw = wgo.AddComponent<UniversalWheel>();
                Debug.Log("name="+name+" UniversalWheel added");

                wheelSphereCollider = wgo.AddComponent<SphereCollider>();
                // Contact sphere is 10% larger than the wheel's physics radius; e.g. wcr 0.3 and
                // coef 1 give a sphere of 0.33 and a uw.radius of 0.3.
                wheelSphereCollider.radius = wheelRadiusCoef*wcr*1.1f;

                // If the material fails to load, the failure is only logged and the collider keeps
                // its default material.
                PhysicMaterial phm = (PhysicMaterial) Resources.Load("Common/Materials/WheelColMat");


                if(phm==null){
                    Debug.Log("falied to load wheel colider material "+ "Common/Materials/WheelColMat");
                }

                if(phm!=null){
                    wheelSphereCollider.material=phm;
                }

                wgo.layer=12;
                setWheelParams();
            }
        }
        // Every axis part stops here, wheel or not.
        if(isAxis){
            return;
        }

        // getMeshInfo sets wingSize, so it must run before the wingSizeCoef multiply at the end.
        getMeshInfo();
        af= new Airfoil();
        airfoilIndex=3f;
        if(airfoilDataName=="NACA-0009"){
            airfoilIndex=0f;
        }
        if(airfoilDataName=="NACA-0012"){
            airfoilIndex=1f;
        }
        if(airfoilDataName=="NACA-0015"){
            airfoilIndex=2f;
        }
        // Any other airfoil name is loaded from the model directory by that name.
        if(airfoilIndex==3f){
            af.readAirfoils(mctx.appDataPath,mctx.modelDirName,airfoilDataName);
        }
        wingSize=wingSize*wingSizeCoef;
    }

    /// <summary>
    /// Allocates one slot per jet in every array, reads indexed parameters with defaults, and
    /// creates a "WaterJetN" child with a ParticleSystem for each.
    /// </summary>
    private void initJetSystem(){
        if(waterJet==0){
            return;
        }
        wOption= new float[waterJet];
        waterLoc= new Vector3[waterJet];
        waterRot= new Vector3[waterJet];
        psysArr= new ParticleSystem[waterJet];
        wName= new string[waterJet];
        wStartColor= new Vector3[waterJet];
        wEndColor= new Vector3[waterJet];
        wStartAlpha= new float[waterJet];
        wEndAlpha= new float[waterJet];
        wControlMode= new Vector3[waterJet];
        
        wGravity=new float[waterJet]; 
        wConeAngle= new float[waterJet];
        wEmitRadius= new float[waterJet];
        wMaxPart= new float[waterJet]; 
        wPartRate= new float[waterJet];
        wStartSize= new float[waterJet];
        wExpandRate= new float[waterJet];
        wStartSpeed= new float[waterJet];
        wLifetime= new float[waterJet];

        waterJetObj= new GameObject[waterJet];
          
        for(int w=0;w<waterJet;w++){
            waterLoc[w]=pr.getParamVect(waterLoc[w],"waterLoc",w); 
            waterRot[w]=pr.getParamVect(waterRot[w],"waterRot",w); 
            wControlMode[w]=pr.getParamVect(wControlMode[w],"wControlMode",w);
            wStartColor[w]=pr.getParamVect(new Vector3(1f,1f,1f),"wStartColor",w);
            wEndColor[w]=pr.getParamVect(new Vector3(1f,1f,1f),"wEndColor",w);
            wStartAlpha[w]= pr.getParamNum(1f,"wStartAlpha",w);
            wEndAlpha[w]= pr.getParamNum(0.1f,"wEndAlpha",w);
            wOption[w]=pr.getParamNum(0f,"wOption",w);      
            wName[w]=pr.getParamVal("Splash","wName",w);     
            wGravity[w]=pr.getParamNum(-9f,"wGravity",w);   
            wConeAngle[w]=pr.getParamNum(10f,"wConeAngle",w);  
            wEmitRadius[w]=pr.getParamNum(0.1f,"wEmitRadius",w);   
            wMaxPart[w]=pr.getParamNum(1000f,"wMaxPart",w);    
            wPartRate[w]=pr.getParamNum(100f,"wPartRate",w);   
            wStartSize[w]=pr.getParamNum(0.1f,"wStartSize",w);   
            wExpandRate[w]=pr.getParamNum(1f,"wExpandRate",w);   
            wStartSpeed[w]=pr.getParamNum(6f,"wStartSpeed",w);  
            wLifetime[w]=pr.getParamNum(5f,"wLifetime",w); 
        }

        for(int w=0;w<waterJet;w++){
            waterJetObj[w]= new GameObject();
            waterJetObj[w].transform.parent=gameObject.transform;
            waterJetObj[w].name="WaterJet"+(w+1);
            waterJetObj[w].transform.localPosition=waterLoc[w];
            Vector3 tmp= new Vector3(0f,90f,0f);
            // Base orientation is 90 degrees about Y; the configured rotation is then applied with
            // its axes remapped (x gets -z, z gets x). setJetSystem repeats this and scales the x
            // part.
            waterJetObj[w].transform.localRotation=Quaternion.Euler(tmp);

            tmp.x=-waterRot[w].z;
            tmp.y=waterRot[w].y;
            tmp.z=waterRot[w].x;
            waterJetObj[w].transform.Rotate(tmp);
            psysArr[w]=waterJetObj[w].AddComponent<ParticleSystem>();
            psys= psysArr[w];

            string name="Common/Particles/"+wName[w];
            Debug.Log("Try loading material  material "+name);
            Material mat=null;
            // A failed load leaves mat null; it is logged and still assigned to the renderer.
            try {
               mat= (Material) Resources.Load(name);
            }
            catch (System.Exception err) {
                Debug.Log("Load material error:  "+err.Message);
            }

            if (mat==null){
                Debug.Log(" load null material "+name);
            }
            ParticleSystemRenderer psr = waterJetObj[w].GetComponent<ParticleSystemRenderer>(); 
            if(psr!=null){
                psr.material=mat;
                psr.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
                psr.receiveShadows=false;
                psr.maxParticleSize=10f;
                psr.minParticleSize=0.01f;
            }

            if(psr==null){
                Debug.Log(" particle system renderer is null");
            }
                // Initial settings only; setJetSystem overwrites lifetime, size and speed on every
                // call.
                psys.loop=true;
                psys.startLifetime =wLifetime[w];
                psys.startSize = wStartSize[w];
                psys.startSpeed =wStartSpeed[w];
                psys.simulationSpace=ParticleSystemSimulationSpace.World;


        }
    }

    /// <summary>
    /// Recomputes every particle setting from the incoming value (Update passes mctx.rpm).
    /// wControlMode.x picks the input, and y..z is the range mapped onto 0..1 by getVal.
    /// </summary>
    private void setJetSystem(float trot){

        float cff=1f;
        float cff1=1f;
        if(waterJet==0){
            return;
        }
        for(int w=0;w<waterJet;w++){
            psys= psysArr[w];
            cff=1f;
            cff1=1f;


            // Body speed converted from m/s to mph (factor 2.23694), used by the speed-driven
            // modes.
            float vv1=mctx.gameObject.GetComponent<Rigidbody>().velocity.magnitude*2.23694f;
            // Mode 0 runs at full level. Modes 1 and 2 scale every setting by the mapped throttle
            // or speed through cff1. Modes 3, 4 and 5 leave cff1 at 1, so only settings given as
            // negative values follow the input. Mode 5 takes the larger of the mapped throttle and
            // the mapped speed.
            if(wControlMode[w].x==0){
                trot=1f;
            }else
            if(wControlMode[w].x==1){
                trot=getVal(trot,wControlMode[w].y,wControlMode[w].z,0f,1f);
                trot*=mctx.propWaterCoef;
                cff1=trot;
            }else
            if(wControlMode[w].x==2){
                trot=getVal(vv1,wControlMode[w].y,wControlMode[w].z,0f,1f);
                cff1=trot;
            }else
            if(wControlMode[w].x==3){
                trot=getVal(trot,wControlMode[w].y,wControlMode[w].z,0f,1f);
                trot*=mctx.propWaterCoef;

            }else
            if(wControlMode[w].x==4){
                trot=getVal(vv1,wControlMode[w].y,wControlMode[w].z,0f,1f);
            }else
            if(wControlMode[w].x==5){
                trot=getVal(trot,0.02f,1f,0f,1f);
                float tr2=getVal(vv1,wControlMode[w].y,wControlMode[w].z,0f,1f);
                if(trot<tr2){
                    trot=tr2;
                }
                trot*=mctx.propWaterCoef;
            }

            // Option 1 shuts throttle-driven jets off when the hull is converted but the model is
            // not over water.
            if(wOption[w]==1f){ 
                if(mctx.transHullConv>0){
                    if(wControlMode[w].x==1 || wControlMode[w].x==3 || wControlMode[w].x==5){
                        if(!mctx.overWater){
                            trot=0f;
                            cff1=0f;
                        }
                    }
                }
            }

            // Any positive option also shuts the jet off while the hull conversion is 0.
            if(wOption[w]>0f){ 
                if(mctx.transHullConv==0){
                    trot=0f;
                    cff1=0f;
                }
            }

            Vector3 vv= new Vector3(0f,90f,0f);
            waterJetObj[w].transform.localRotation=Quaternion.Euler(vv);
            // A negative configured value means the setting follows trot: negative times -trot
            // gives a positive value. A positive value is scaled by cff1. E.g. rate -200 with trot
            // 0.5 gives 100; rate 200 in mode 3 stays 200.
            if(waterRot[w].z<0){
                cff=-trot;
            }else{
                cff=cff1;
            }
            vv.x=-waterRot[w].z*cff;
            vv.y=waterRot[w].y;
            vv.z=waterRot[w].x;
            waterJetObj[w].transform.Rotate(vv);

            ParticleSystem.ForceOverLifetimeModule flm = psys.forceOverLifetime;
            flm.space=ParticleSystemSimulationSpace.World;
            flm.y=new ParticleSystem.MinMaxCurve(wGravity[w]);
            flm.enabled=true;

            ParticleSystem.ShapeModule shape= psys.shape;
            if(wConeAngle[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            shape.angle=wConeAngle[w]*cff;
            if(wEmitRadius[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            shape.radius = wEmitRadius[w]*cff;
            psys.maxParticles=(int)wMaxPart[w];
            psys.startSize = wStartSize[w];
            ParticleSystem.EmissionModule em=psys.emission;
            if(wPartRate[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            em.rate= new ParticleSystem.MinMaxCurve(wPartRate[w]*cff);
            if(wStartSpeed[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            // 20% of the base speed is always kept; e.g. base 6 with cff 0.5 gives 1.2 + 3 = 4.2,
            // and with cff 0 gives 1.2.
            psys.startSpeed =wStartSpeed[w]*0.2f+wStartSpeed[w]*cff;
            ParticleSystem.SizeOverLifetimeModule lifetime=psys.sizeOverLifetime;
            lifetime.enabled=true;
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0f,1f);
            if(wExpandRate[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            // Particle size goes from 1x at birth to wExpandRate*cff at the end of its life.
            curve.AddKey(1f,wExpandRate[w]*cff);
            lifetime.size=new ParticleSystem.MinMaxCurve(1f,curve);
            if(wLifetime[w]<0f){
                cff=-trot;
            }else{
                cff=cff1;
            }
            psys.startLifetime =wLifetime[w]*cff;
            psys.simulationSpace=ParticleSystemSimulationSpace.World;

            ParticleSystem.RotationOverLifetimeModule rlm = psys.rotationOverLifetime;
            rlm.separateAxes =true;
            rlm.z=new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            rlm.enabled = true;



            ParticleSystem.ColorOverLifetimeModule clm = psys.colorOverLifetime;
            Gradient grad = new Gradient();
            // The start and end vectors are read as RGB, with separate alpha keys.
            grad.SetKeys(
                new GradientColorKey[]{
                    new GradientColorKey(new Color(wStartColor[w].x,wStartColor[w].y,wStartColor[w].z), 0.0f), 
                    new GradientColorKey(new Color(wEndColor[w].x,wEndColor[w].y,wEndColor[w].z), 1.0f)
                }, 
                new GradientAlphaKey[]{
                    new GradientAlphaKey(wStartAlpha[w], 0.0f),
                    new GradientAlphaKey(wEndAlpha[w], 1.0f)
                }
                );
            clm.color= new ParticleSystem.MinMaxGradient(grad);
            clm.enabled=true;
        }

    }

    /// <summary>
    /// Copies the configuration into the UniversalWheel; radius and suspension travel scale with
    /// wcr, and the force target is the root rigidbody. updateWheelForces overwrites the friction
    /// and spring values on each physics step.
    /// </summary>
    private void setWheelParams(){

        uw.mass = 0.01f;
        uw.radius = wheelRadiusCoef*wcr;
        uw.suspensionTravel=wheelSuspCoef*wcr; 
        uw.springRate=wheelSpring; 
        uw.springPreload=wheelSpringCompressCoef; 
        uw.damping=wheelDamping; 
        uw.rigidBody=gameObject.transform.root.gameObject.GetComponent<Rigidbody>(); 
        uw.forwardFrictionCoef=0.3f;
        uw.forwardSlipCoef=0.3f;
        uw.sidewayFrictionCoef=1.0123f;
        uw.sidewaySlipCoef=1f;
    }
    public string getBreakPartName(){
        return breakPartName;
    }


    /// <summary>
    /// Joins names from this node up to the root with "-", child first, e.g. "Wheel-Gear-Plane".
    /// </summary>
    private string getFullName(Transform tr){
        string ss=tr.name;
        Transform t=tr.parent;
        while(t!=null){
            ss=ss+"-"+t.name;
            t=t.parent;
        }
        return ss;
    }

    /// <summary>
    /// Moves the visual wheel to the current suspension compression and spins it by the wheel RPM.
    /// </summary>
    void updateWheelPos(){

        if(mctx.modelTransCapab>0){
            return;
        }
        if(wheel==null){
            return;
        }
        GameObject wg=wheel;
        GameObject wsp;
        // With wheelSuspParent 1 the moved object is the wheel's great-grandparent, which is the
        // pivot once Start has reparented the body object under it; the collider's mover also
        // hangs from that pivot.
        if(wheelSuspParent==1f){
            wsp= wheel.transform.parent.parent.parent.gameObject;
        }else{
            wsp= wheel;
        }

        if(uw==null){
            return;
        }
        float rp=0f;
        rp=-uw.SuspensionTravel;

        Vector3 vv=wsp.transform.localPosition;
        // Visual height is wheelVisualPos minus travel times coef; e.g. 0.2 - 0.05*1 = 0.15.
        vv.y=wheelVisualPos + rp*wheelVisualSuspCoef;
        wsp.transform.localPosition=vv;

        // The collider object is shifted the opposite way, e.g. ySave - 0.15, so moving the shared
        // parent does not lift the contact sphere.
        if(wheelSuspParent==1f){
            vv=uw.gameObject.transform.localPosition;
            vv.y=ySave-(wheelVisualPos + rp*wheelVisualSuspCoef);
            uw.gameObject.transform.localPosition=vv;
        }

        float wspd=uw.radius*Mathf.PI*2*(uw.RPM/60f);
        if(wspd<0){
            wspd=-wspd;
        }
        // RPM*360/60 gives degrees per second; e.g. 60 RPM at 0.02 s per frame adds 7.2 degrees.
        wrot+=Time.deltaTime*uw.RPM*wheelVisualRotationCoef*360f/60f; 
        wg.transform.localRotation=Quaternion.Euler(0.0f, 0f, -wrot);
    }



    /// <summary>
    /// Retunes the wheel on each physics step from horizontal speed and throttle.
    /// </summary>
    void updateWheelForces(){
        if( mctx.body==null){
            return;
        }
        if(mctx.modelTransCapab>0){
            return;
        }
        if((mctx.modelTransCapab & 8)>0 ){
            if(mctx.transCarEngine>0){
                carFlag=1f;
                return;
            }else{
                if(carFlag==1f){
                    carFlag=0f;
                    setWheelParams();
                }
            }
        }

        if( uw==null){
            return;
        }
        Vector3 v= mctx.body.velocity;
        v.y=0f;
        float vspeed=v.magnitude;

        // Throttle is capped at 0.3 here; this capped value is used only in the braking test
        // below.
        float throt=mctx.curThrot;
        float throtMax=0.3f;
        if(throt>throtMax){
            throt=throtMax;
        }
        uw.suspensionTravel=wheelSuspCoef*wcr; 
        uw.springRate=wheelSpring; 
        uw.springPreload=wheelSpringCompressCoef; 
        uw.damping=wheelDamping; 
        // Forward friction falls from 0.4 at rest to 0.2 at 5 m/s, and throttle 0..0.4 blends it
        // further toward 0.2; e.g. 2.5 m/s gives 0.3, then throttle 0.2 gives 0.25.
        uw.forwardFrictionCoef=getVal(vspeed,0f,5f,0.4f,0.2f);
        uw.forwardFrictionCoef=getVal(mctx.curThrot,0f,0.4f,uw.forwardFrictionCoef,0.2f);
        uw.forwardSlipCoef=1f;
        uw.sidewayFrictionCoef=1.01456f;
        uw.sidewaySlipCoef=1f;
        // The brake is applied only when the model is nearly stopped and the throttle is low.
        if(vspeed<0.3f && throt<0.1f){
            uw.axisBrake=100f*wheelBraking;
        }
        // These overwrite the assignments above: the spring stiffens from 1x to 5x wheelSpring and
        // damping fades to 0 between 0 and 5 m/s; e.g. wheelSpring 10 at 2.5 m/s gives 30.
        uw.springRate=getVal(vspeed,0f,5f,wheelSpring*1f,wheelSpring*5f);
        uw.damping=getVal(vspeed,0f,5f,wheelDamping*1f,wheelDamping*0f);
    }

    /// <summary>
    /// Clamps f to x1..x2 and maps it linearly onto fx1..fx2, which also works when fx1 &gt; fx2;
    /// e.g. getVal(2.5,0,5,0.4,0.2) = 0.3.
    /// </summary>
    float getVal(float f,float x1, float x2, float fx1,float fx2){
        if(f>x2)f=x2;
        if(f<x1)f=x1;
        f=(f-x1)/( x2 - x1);
        return fx1+(fx2-fx1)*f;
    }
    /// <summary>
    /// Binds mctx to the root's ModelControl and reads every setting. Each read passes the current
    /// field as its default, so unset keys keep the values above.
    /// </summary>
    public virtual void Init() {
        mctx=(gameObject.transform.root.gameObject.GetComponent<ModelControl>());
        float mass=mctx.pr.getParamNum(1f,"modelMass");

        // Wheel defaults scale with the model mass (e.g. mass 2 gives spring 20, damping 2,
        // braking 0.2) and are replaced by any explicit wheel parameter below.
        wheelSpring=mass*10f;
        wheelDamping=mass*1f;
        wheelBraking=mass*0.1f;
        wheelSpringCompressCoef=0.04f;

        debug= pr.getParamNum(debug,"debug");

        floater=pr.getParamNum(floater,"floater");
        wColRadius=pr.getParamNum(wColRadius,"wColRadius");
        wColCenter=pr.getParamVect(wColCenter,"wColCenter",0);
        waterDist=pr.getParamNum(waterDist,"waterDist");

        waterCoef=pr.getParamNum(waterCoef,"waterCoef");
        oneSided=pr.getParamNum(oneSided,"oneSided");

        
        advanced=pr.getParamNum(advanced,"advanced");
        jointCreate=pr.getParamNum(jointCreate,"jointCreate");
        jointCreateAxis=pr.getParamNum(jointCreateAxis,"jointCreateAxis");
        
        jointAxisType=pr.getParamNum(jointAxisType,"jointAxisType");

        jointAttachToName=pr.getParamVal(jointAttachToName,"jointAttachToName");
        jointSpringConst=pr.getParamNum(jointSpringConst,"jointSpringConst");
        jointDampCoef=pr.getParamNum(jointDampCoef,"jointDampCoef");

        liftCoef=1f*pr.getParamNum(liftCoef,"liftCoef");
        dragCoef=1f*pr.getParamNum(dragCoef,"dragCoef");
        inducedDragCoef=1f*pr.getParamNum(inducedDragCoef,"inducedDragCoef");

        transformType=pr.getParamNum(transformType,"transformType");
        propWashCoef=pr.getParamNum(propWashCoef,"propWashCoef");
        propWashDistanceCoef=pr.getParamNum(propWashDistanceCoef,"propWashDistanceCoef");

        thrustWashName=pr.getParamVal(thrustWashName,"thrustWashName");
        airfoilDataName=pr.getParamVal(airfoilDataName,"airfoilDataName");
        renderGroupName=pr.getParamVal(renderGroupName,"renderGroupName");
        breakPartName=pr.getParamVal(breakPartName,"breakPartName");
        groundEffectEnabled=pr.getParamNum(groundEffectEnabled,"groundEffectEnabled");
        groundEffectExtraLiftCoef=pr.getParamNum(groundEffectExtraLiftCoef,"groundEffectExtraLiftCoef");
        groundEffectMaxHeight=pr.getParamNum(groundEffectMaxHeight,"groundEffectMaxHeight");
        liftPosXCoef=pr.getParamNum(liftPosXCoef,"liftPosXCoef");
        liftPosZCoef=pr.getParamNum(liftPosZCoef,"liftPosZCoef");
        liftPosXLocked=pr.getParamNum(liftPosXLocked,"liftPosXLocked");
        liftPosZLocked=pr.getParamNum(liftPosZLocked,"liftPosZLocked");
        sideBlocked=pr.getParamNum(sideBlocked,"sideBlocked");

        wheelSpring=pr.getParamNum(wheelSpring,"wheelSpring");  
        wheelSpringCompressCoef=pr.getParamNum(wheelSpringCompressCoef,"wheelSpringCompressCoef"); 
        wheelDamping=pr.getParamNum(wheelDamping,"wheelDamping"); 
        wheelBraking=pr.getParamNum(wheelBraking,"wheelBraking"); 
        wheelVisualPos=pr.getParamNum(wheelVisualPos,"wheelVisualPos"); 
        wheelRadiusCoef=pr.getParamNum(wheelRadiusCoef,"wheelRadiusCoef"); 
        wheelSuspCoef=pr.getParamNum(wheelSuspCoef,"wheelSuspCoef"); 
        wheelVisualRotationCoef=pr.getParamNum(wheelVisualRotationCoef,"wheelVisualRotationCoef"); 
        wheelVisualSuspCoef=pr.getParamNum(wheelVisualSuspCoef,"wheelVisualSuspCoef"); 
        wheelSuspParent=pr.getParamNum(wheelSuspParent,"wheelSuspParent"); 


        // A "dragsphere" makes no lift and takes no prop wash, and its constant induced drag is 25
        // times dragCoef, e.g. 25 for dragCoef 1.
        if (type=="dragsphere"){ 
            inducedDragCoef=25f*dragCoef;
            propWashCoef=0f;
            liftCoef=0f;
        }
    }

    /// <summary>
    /// Keeps the last prop whose name equals thrustWashName; with no match thrustWash stays as it
    /// was, and prop wash is skipped while it is null.
    /// </summary>
    public void findPropWashProps(PhysicsProp[] props){
        for(int w=0;w<props.Length;w++){
            if(props[w].name == thrustWashName){
                thrustWash=props[w];
            }
        } 
    }

    /// <summary>
    /// Depth-first search: Find on t first, then each child recursively in order; it returns the
    /// first match, or null for a null start or no match.
    /// </summary>
    Transform findChild(Transform t, string s)
    {
        if (t == null) return null;
        Transform rt=null;
        rt = t.Find(s);
        if (rt != null)  return rt;
        for (int i = 0; i < t.childCount; i++)
        {
            rt = findChild(t.GetChild(i), s);
            if (rt != null) return rt;
        }
        return null;
    }

    /// <summary>
    /// Jets follow the rpm every frame. A hull conversion of exactly 1 enables the water sphere and
    /// disables the wheel sphere; any other value does the reverse.
    /// </summary>
    private void Update() {
        if(waterJet>0){
            setJetSystem(mctx.rpm);
        }
        if(mctx.transHullConv==1f){
            if(waterSpereCol!=null){
                waterSpereCol.enabled=true;
            }
            if(wheelSphereCollider!=null){
                wheelSphereCollider.enabled=false;
            }
        }else{
            if(waterSpereCol!=null){
                waterSpereCol.enabled=false;
            }
            if(wheelSphereCollider!=null){
                wheelSphereCollider.enabled=true;
            }
        }

        if(!isWheel){
 
            return;
        }
        updateWheelPos();
    }
 
    /// <summary>
    /// Dispatches by role: wheels get only wheel forces, dummies get no aerodynamics, and every
    /// other part runs updateForces.
    /// </summary>
    public void FixedUpdate(){
        if (mctx==null){
            return;
        }
    
        if(isWheel){
            updateWheelForces();
            return;
        }

        // The buoyancy coefficients are rewritten every step; while the hull conversion is 0,
        // linear drag is multiplied by 10.
        if(floater==1f && isDummy){
            BuoyancyForce bf=gameObject.GetComponent<BuoyancyForce>();
            if(bf==null){
                return;
            }
            bf.WeightFactor=wFloatLiftCoef;
            bf.DragScalar =wFloatDragCoef;
            bf.AngularDragScalar =wFloatAngularDragCoef;
        //non hull water hack!!!
            if(mctx.transHullConv==0){
                bf.DragScalar =wFloatDragCoef*10f;
                bf.AngularDragScalar =wFloatAngularDragCoef*1f;

            }
            

        }


        if(isDummy){
            return;
        }
        i++;
        updateForces();
    }

    /// <summary>
    /// Returns the j-th most recent vector: j is clamped to 1..vnum and falls back to 1 when fewer
    /// than j were stored. E.g. vind 2 and j 3 give index -1, which wraps to vects[99].
    /// </summary>
    private Vector3 getVect(int j){
        if(j<1){
            j=1;
        }
        if(j>vnum){
            j=vnum;
        }
        int jv=0;
        if(j>vcnt){
            j=1;
        }
        jv=vind-j;
        if(jv>=0){
            return vects[jv];
        }else{
            return vects[vnum+jv];
        }
    }
    private bool isAttached(){
        return attached;
    }

    /// <summary>
    /// Allocates the buffer on first use and writes at vind, which wraps from vnum-1 to 0; vcnt
    /// keeps counting past vnum.
    /// </summary>
    private void addVect(Vector3 v){
        if(vects==null){
            vects=new Vector3[vnum];
        }
        vects[vind]=v;
        vind++;
        vcnt++;
        if(vind>vnum-1){
            vind=0;
        }
    }

    
    /// <summary>
    /// Computes this surface's lift and drag for one physics step from its own finite-difference
    /// velocity plus wind and prop wash, and applies both at a shifted point on mctx.body.
    /// </summary>
    private void updateForces() {

        waterCoef1=1f;
        // A boat wing works only while submerged. A ray is cast down from 100 units above the
        // point, over 200 units, against layer mask 32768.
        if (transformType == ModelControl.TRANSFORM_BOAT_WING){
            waterCoef1=0f;
            if(waterDist>0){
                bool hit=false;
                RaycastHit hitInfo;
                hit = Physics.Raycast(transform.position + Vector3.up * (100f),   -Vector3.up, out hitInfo,200f, 32768);
                if(debug==5f){
                    Debug.Log("2name="+name+" hit="+hit);
                }
                if(hit){
                    // Hit distance minus 100 is negative when the surface is above the point; e.g.
                    // distance 99.7 means depth 0.3, so with waterDist 0.5 and waterCoef 1 the
                    // factor is 0.6 before scaleWaterCoef. Depth beyond waterDist is capped there.
                    float dist=hitInfo.distance - 100f;
                    if(debug==5f){
                        Debug.Log("name="+name+" hitInfo.distance="+hitInfo.distance+" dist="+dist+ " collided with " + hitInfo.collider.name+" layer="+hitInfo.collider.gameObject.layer);
                    }
                    if(dist<0){
                        dist=-dist;
                        waterCoef1=0f;
                        if(dist>waterDist){
                            dist=waterDist;
                        }
                        waterCoef1=dist/waterDist*waterCoef;
                        waterCoef1*=mctx.scaleWaterCoef;
                        if(debug==5f){
                            Debug.Log("name="+name+" dist="+dist+" coef="+dist/waterDist+" waterCoef1="+waterCoef1);
                        }
                    }
                    
                }
            }
        }

        pt =centerMove;
        pt=transform.TransformPoint(pt);
         float groundEffectCoef=0f;
        // Height is clamped to 0..max, then extra = coef*(1 - h/max); e.g. max 1, h 0.25 and coef
        // 0.5 give 0.375, which later raises lift by 37.5%.
        if(groundEffectEnabled==1f){
            float dist1=mctx.getGroundDistance(pt);
            if(dist1>groundEffectMaxHeight){
                dist1=groundEffectMaxHeight;
            }
            if(dist1<0f){
                dist1=0f;
            }
            dist1=1f-dist1/groundEffectMaxHeight;
            groundEffectCoef=groundEffectExtraLiftCoef*dist1;
        }
        
        if(mctx.getWind()!=null){
            windVect=mctx.getWind().getWindVect(pt);
        }
        if(thrustWash!=null && isAttached()){
            // Wash starts at 0.4*propWashCoef and drops as this point's speed differs from the
            // body's speed. With distance coef 0.4 the limit is 4, so a difference of 1 keeps 0.75
            // of it.
            float propWashCoef1=0.4f*propWashCoef;
            if(propWashDistanceCoef!=0f){
                Vector3 v= worldSpeedVect-mctx.body.velocity;
                if(propWashDistanceCoef<0.0001f){
                    propWashDistanceCoef=0.0001f;
                }
                if(propWashDistanceCoef>20f){
                    propWashDistanceCoef=20f;
                }

                float lim=rotSpeedLimit*propWashDistanceCoef;
                float lim2=v.magnitude;
                if(lim2>lim){
                    lim2=lim;
                }
                propWashCoef1*=(1-lim2/lim);
            }
            windVect+=thrustWash.getWorldPropWashVect()*propWashCoef1;
        }


        // Keeps the divisor at least 0.01 s.
        float tt1=Time.deltaTime;
        if(tt1<0.01f){
            tt1=0.01f;
        }
        // On the first step only ptOld is seeded, so the speed stays zero until the next step.
        if(ptOld.x!=999f){
            worldSpeedVect = (pt-ptOld)/tt1;
            worldSpeedVectRel=worldSpeedVect+windVect;
        }else{
            ptOld=pt;
        }
        ptOld=pt;
        localSpeedVect = transform.InverseTransformDirection(worldSpeedVectRel);
        localSpeedVectNorml=localSpeedVect;
        localSpeedVectNorml.Normalize();

        // The angle is -asin of the normalised local y flow. If the larger of the x and z flow
        // components is negative, it is mirrored past 90 degrees, e.g. 30 becomes 150 and -30
        // becomes -150. With zero flow, everything stays at 0.
        alfaDeg = -(float) System.Math.Asin(localSpeedVectNorml.y) / oneDeg;
        float inPlaneSpeed=localSpeedVect.z;
        if(System.Math.Abs(localSpeedVect.x)>System.Math.Abs(localSpeedVect.z)){
            inPlaneSpeed=localSpeedVect.x;
        }
        if(System.Math.Sign(inPlaneSpeed)<0){
            if(alfaDeg>0){
                alfaDeg=90f+(90f-alfaDeg);
            }else{
                alfaDeg=-(180f+alfaDeg);    
            }
        }
        // Folds back into -90..90, e.g. 150 becomes -30 and -150 becomes 30.
        alfa90=alfaDeg;
        if (alfaDeg > 90.0){
           alfa90= -180.0f+alfaDeg;
        }else if (alfaDeg < -90.0){
            alfa90=180+alfaDeg;
        }
        // E.g. alfaDeg 10 gives 170 and -10 gives -170.
        if(alfaDeg>0){
            attackAngle=180f-alfaDeg;
        }else{
            attackAngle=-180f-alfaDeg;
        }
        
        if(debug==2f){
            Debug.Log("attackAngle="+attackAngle+" alfa90="+alfa90+"     "+i);
        }
        

        // 1 at 0 degrees and 0 at 90 degrees; e.g. alfa90 45 gives 0.5.
        float alfaCoefX=1f-System.Math.Abs(alfa90)/90.0f;
        float alfaCoefZ=alfaCoefX;
        if(liftPosXLocked==1f)
            alfaCoefX=1f;
        if(liftPosZLocked==1f)
            alfaCoefZ=1f;
        float liftPosXCoef1=liftPosXCoef;
        float liftPosZCoef1=liftPosZCoef;

        //lift vect 
        
        localLiftPos= new Vector3( localSpeedVectNorml.x, 0, localSpeedVectNorml.z);
        // Unit flow direction in the local XZ plane; v1 keeps it for the sideBlocked test.
        localLiftPos.Normalize();

        Vector3 v1=localLiftPos;

        // lX is minus half the span, so the point moves along the flow direction; e.g. flow
        // (0,0,1), lZ -0.5 and Z coef 0.25 move it 0.125 past centerMove.z.
        localLiftPos.x=-localLiftPos.x*lX*alfaCoefX*liftPosXCoef1 + centerMove.x ;

        localLiftPos.y = 0.0f;
        localLiftPos.z=-localLiftPos.z*lZ*alfaCoefZ*liftPosZCoef1 + centerMove.z;
        if(debug==2f){
            Debug.Log("centerMove.x="+centerMove.x+" centerMove.z="+centerMove.z+" lX="+lX+" lZ="+lZ+" alfaCoefX="+alfaCoefX);
        }
        //lift Coeficient
        float cLift=0f;
        float cDrag=0f;
        // Built-in tables are looked up by |alfa90|, with lift signed by alfaDeg and drag
        // symmetric; file tables are looked up by attackAngle.
        if(airfoilIndex<3f){
            cLift=af.getLiftCoefV3(System.Math.Abs(alfa90),(int)airfoilIndex)*System.Math.Sign(alfaDeg);
            cDrag=af.getDragCoefV3(System.Math.Abs(alfa90),(int)airfoilIndex);
            if(debug==2f){
                Debug.Log("111 cLift="+cLift+" cDrag="+cDrag+" attackAngle="+attackAngle+" airfoilIndex="+airfoilIndex);
            }
        }else{
            cLift=af.getLiftCoefV4(attackAngle,(int)airfoilIndex);
            cDrag=af.getDragCoefV4(attackAngle,(int)airfoilIndex);
            if(debug==2f){
                Debug.Log("111 cLift="+cLift+" cDrag="+cDrag+" attackAngle="+attackAngle+" airfoilIndex="+airfoilIndex);
            }
        }

        // lift = waterCoef1*S*v^2*k1*cL, e.g. S 1, v 10, k1 0.8 and cL 0.5 give 40. Drag adds a
        // constant induced term of 0.04*k3.
        mySpeedMs= localSpeedVect.magnitude;
        float k1=(0.8f*liftCoef*mctx.liftCoef);
        float k2=(0.8f*dragCoef*mctx.dragCoef);
        float k3=(0.8f*inducedDragCoef*mctx.inducedDragCoef);
        
        lift= waterCoef1*wingSize*mySpeedMs*mySpeedMs*k1*cLift;
        drag= waterCoef1*wingSize*mySpeedMs*mySpeedMs*(k2*cDrag+k3*0.04f);
        if(oneSided==1 && lift<0){
            lift=0f;
        }
        if(oneSided==-1 && lift>0){
            lift=0f;
            drag=0f;
        }
        // ground effect

        if(groundEffectEnabled==1f){
            lift+=lift*groundEffectCoef;
        }
        // Mode 1 scales by 1 - z when flow z is positive (z 0.6 leaves 0.4); mode 2 scales by 1 +
        // z when it is negative; other positive modes boost by 1 + |z|.
        if(sideBlocked>0){
            if(sideBlocked==1f){
                if(v1.z>0f){
                    lift*=1f-v1.z;
                    drag*=1f-v1.z;
                }
            }else if(sideBlocked==2f){
                if(v1.z<0f){
                    lift*=1f+v1.z;
                    drag*=1f+v1.z;
                }
            }else{
                lift*=1f+System.Math.Abs(v1.z);
                drag*=1f+System.Math.Abs(v1.z);
            }
        }
        lift*=variableLiftCoef;
        drag*=variableDragCoef;
        float k5=1f;
        float k6=1f;

        // Each transform type is scaled by its mode's conversion factor from ModelControl; any
        // other type keeps 1.
        if(transformType==ModelControl.TRANSFORM_HELI_WING){
            k5=mctx.transHeliConv;
            k6=mctx.transHeliConv;
        }else if(transformType==ModelControl.TRANSFORM_PLANE_WING){
            k5=mctx.transPlaneConv;
            k6=mctx.transPlaneConv;
        }else if(transformType==ModelControl.TRANSFORM_BOAT_WING){
            k5=mctx.transHullConv;
            k6=mctx.transHullConv;
        }else if(transformType==ModelControl.TRANSFORM_CAR_WING){
            k5=mctx.transGearConv;
            k6=mctx.transGearConv;
        }else if(transformType==ModelControl.TRANSFORM_DRONE_WING ){
            k5=mctx.transDroneConv;
            k6=mctx.transDroneConv;
        }
        lift*=k5;
        drag*=k6;

        if(debug==2f){
            Debug.Log("name="+name+" 3 lift="+lift);
        }

        //lift vect perpendicular local speed in YZ plane
        if(System.Math.Abs(alfa90)<89.99f && System.Math.Abs(alfa90)>0.01f){
            //vect1 x=0 Z=0 perpendicular to XZ plane
            vect1=Vector3.Cross(localSpeedVectNorml ,Vector3.up);
            // Lift is perpendicular to the flow within the plane of the flow and local up, flipped
            // to point upward; a negative lift value reverses it.
            localLiftVect=Vector3.Cross(localSpeedVectNorml ,vect1);
            if(localLiftVect.y<0f){
                localLiftVect=-localLiftVect;
            }
        }
        // Drag opposes the local airflow. Normalising a zero vector gives zero, so zero speed adds
        // no force.
        localDragVect =-localSpeedVect;


        localLiftVect.Normalize();
        localDragVect.Normalize();

        localLiftVect*=lift;
        localDragVect*=drag;


        worldLiftPos = transform.TransformPoint(localLiftPos);
        worldLiftVect = transform.TransformDirection(localLiftVect);
        worldDragVect = transform.TransformDirection(localDragVect);

        // Both forces act at the same shifted point, so the shift also produces a turning moment.
        mctx.body.AddForceAtPosition(worldLiftVect,worldLiftPos); 
        mctx.body.AddForceAtPosition(worldDragVect,worldLiftPos); 

        

        // Scaled only for the debug lines drawn below; the forces were already applied.
        worldLiftVect*=0.1f; 
        worldDragVect*=0.1f;

        if(debug==1f){
            Debug.DrawLine(worldLiftPos,worldLiftPos+worldLiftVect,Color.white);
        }
        if(debug==1f){
            Debug.DrawLine(worldLiftPos,worldLiftPos+worldDragVect,Color.yellow);
        }

    }

    /// <summary>
    /// Computes the local bounding box of the shared mesh and sets centerMove, the half extents and
    /// wingSize. Without a mesh the sentinels remain and wingSize stays 0.
    /// </summary>
    private void getMeshInfo(){
        MeshFilter mf = GetComponent<MeshFilter>();
        if(mf==null){
            return;
        }
        Mesh m= mf.sharedMesh;
        if(m==null){
            return;
        }
        Vector3[] verts=m.vertices;
        int cnt=m.vertexCount;
        for(int n=0;n<cnt;n++){
            if(verts[n].x<lX){
                lX=verts[n].x;
            }
            if(verts[n].x>hX){
                hX=verts[n].x;
            }
            if(verts[n].y<lY){
                lY=verts[n].y;
            }
            if(verts[n].y>hY){
                hY=verts[n].y;
            }
            if(verts[n].z<lZ){
                lZ=verts[n].z;
            }
            if(verts[n].z>hZ){
                hZ=verts[n].z;
            }
        }
        // Y is zeroed so the centre lies in the mesh's y = 0 plane; e.g. x from -2 to 2 and z from
        // -0.5 to 0.5 give centre 0, lX -2 and area 4 before model scale.
        lY=0f;
        hY=0f;
        centerMove.x=(lX+hX)/2f;
        centerMove.y=(lY+hY)/2f;
        centerMove.z=(lZ+hZ)/2f;
        lX-=centerMove.x;
        hX-=centerMove.x;
        lY-=centerMove.y;
        hY-=centerMove.y;
        lZ-=centerMove.z;
        hZ-=centerMove.z;
        wingSize=(hX-lX)*(hZ-lZ);
        wingSize=wingSize*mctx.fmodelObj.transform.localScale.x*mctx.fmodelObj.transform.localScale.z;
    }
}

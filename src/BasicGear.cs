/*
 * Drives one landing-gear leg. On start it reads tuning values by name, classifies the leg by its
 * GameObject name, and builds a child wheel object with a UniversalWheel and a small sphere
 * collider tied to the root Rigidbody. Each physics step it steers the parent transform from a
 * receiver channel for tail and nose legs, and sets the wheel brake from the throttle. The
 * ModelControl on the root supplies both the receivers and the throttle.
 */
using UnityEngine;
using System;

public class BasicGear : PhysicsPart
{
    private float mainGearBSpeed = 0;
    private float mainGearBounce = 0;
    private float mainGearDamping = 100;
    private float mainGearFSpeed = 10;
    private float mainGearFriction = 0.08f;
    private float mainGearFrictionOrt = 1.1f;
    private float mainGearSpring = 100;
    private float tailGearBounce = 0.6f;
    private float tailGearControlChannel = 3;
    private float tailGearFriction = 0.08f;
    private float tailGearFrictionOrt = 1.1f;
    private float tailGearSpring = 100;
    private float tailGearTurnRatio = 1;
    private float noseGearBounce = 0.6f;
    private float noseGearControlChannel = 3;
    private float noseGearFriction = 0.08f;
    private float noseGearFrictionOrt = 1.1f;
    private float noseGearSpring = 100;
    private float noseGearTurnRatio = 1;
    private float jointSpringConst = 300;

    public float radius = 0.02f;        //radius of wheel    
    public float travel = 0.02f;        //suspension travel

    private MeshCollider mc;
    private WheelCollider wc;

    private SimPart[] receivers;
    private ControlDataInterface[] parts_;
    public ControlDataInterface[] parts
    {
        get
        {
            return parts_;
        }

        set
        {
            parts_ = value;
        }
    }

    public ModelControl mctx;

    private float gearType = 0;
    private float jointDampCoef = 0;

    //----------------------------------------------
    private UniversalWheel uw;
    private GameObject uwga;
    void Start()
    {
        mainGearBSpeed = pr.getParamNum(mainGearBSpeed, "mainGearBSpeed");
        mainGearBounce = pr.getParamNum(mainGearBounce, "mainGearBounce");
        mainGearDamping = pr.getParamNum(mainGearDamping, "mainGearDamping");
        mainGearFSpeed = pr.getParamNum(mainGearFSpeed, "mainGearFSpeed");
        mainGearFriction = pr.getParamNum(mainGearFriction, "mainGearFriction");
        mainGearFrictionOrt = pr.getParamNum(mainGearFrictionOrt, "mainGearFrictionOrt");
        mainGearSpring = pr.getParamNum(mainGearSpring, "mainGearSpring");
        tailGearBounce = pr.getParamNum(tailGearBounce, "tailGearBounce");
        tailGearControlChannel = pr.getParamNum(tailGearControlChannel, "tailGearControlChannel");
        tailGearFriction = pr.getParamNum(tailGearFriction, "tailGearFriction");
        tailGearFrictionOrt = pr.getParamNum(tailGearFrictionOrt, "tailGearFrictionOrt");
        tailGearSpring = pr.getParamNum(tailGearSpring, "tailGearSpring");
        tailGearTurnRatio = pr.getParamNum(tailGearTurnRatio, "tailGearTurnRatio");
        noseGearBounce = pr.getParamNum(noseGearBounce, "noseGearBounce");
        noseGearControlChannel = pr.getParamNum(noseGearControlChannel, "noseGearControlChannel");
        noseGearFriction = pr.getParamNum(noseGearFriction, "noseGearFriction");
        noseGearFrictionOrt = pr.getParamNum(noseGearFrictionOrt, "noseGearFrictionOrt");
        noseGearSpring = pr.getParamNum(noseGearSpring, "noseGearSpring");
        noseGearTurnRatio = pr.getParamNum(noseGearTurnRatio, "noseGearTurnRatio");

        // The leg type comes from the exact GameObject name: both main legs give 1, the tail 2 and
        // the nose 3. Any other name leaves 0, which FixedUpdate does not steer.
        if (this.gameObject.name.Equals("maingear1"))
        {
            gearType = 1;
        }
        if (this.gameObject.name.Equals("maingear2"))
        {
            gearType = 1;
        }
        if (this.gameObject.name.Equals("tailgear"))
        {
            gearType = 2;
        }
        if (this.gameObject.name.Equals("nosegear"))
        {
            gearType = 3;
        }
        // The wheel lives on a new child object placed at the leg and turned 90 degrees about Y,
        // so it turns with the leg when FixedUpdate rotates the leg's parent.
        uwga = new GameObject();
        uwga.transform.rotation = this.gameObject.transform.rotation;
        uwga.transform.position = this.gameObject.transform.position;
        uwga.transform.parent = this.gameObject.transform;
        uwga.transform.localEulerAngles = new Vector3(0, 90, 0);
        uw = uwga.AddComponent<UniversalWheel>();
        uw.mass = 0.01f;
        uw.radius = radius;
        uw.suspensionTravel = travel;
        // The spring rate comes from the tail-gear setting for every leg type.
        uw.springRate = tailGearSpring;
        Debug.Log("Basic Gear: Add Universal Wheel");
        uw.springPreload = 0;
        uw.damping = tailGearBounce;
        uw.axisBrake = 10;
        uw.damping = 3;
        uw.rigidBody = this.gameObject.transform.root.gameObject.GetComponent<Rigidbody>();
        uw.forwardFrictionCoef = 1;
        uw.forwardSlipCoef = 1;
        uw.sidewayFrictionCoef = 1.123f;
        uw.sidewaySlipCoef = 1;
        // The sphere collider is half the wheel radius and sits on layer 12; the material is
        // applied only when it loads.
        SphereCollider sp2 = uwga.AddComponent<SphereCollider>();
        sp2.radius = radius / 2;
        PhysicMaterial pm2 = (PhysicMaterial)Resources.Load("Common/Materials/WheelColMat");
        if (pm2 == null) { Debug.Log("falied to load wheel colider material Common/Materials/WheelColMat"); }
        if (pm2 != null) { sp2.material = pm2; }
        sp2.gameObject.layer = 12;

        mctx = transform.root.gameObject.GetComponent<ModelControl>();
        receivers = mctx.getReceivers();
    }




    void FixedUpdate()
    {
        // A leg without a parent has nothing to steer and gets no brake update this step.
        if (gameObject.transform.parent == null) return;

        if (receivers != null)
        {
            float rf = 0;
            if (gearType == 2)
            {
                // Channel setting 1 reads control data 1 and setting 3 reads 4; any other setting
                // leaves rf at 0, so the leg points straight. The tail uses the turn ratio
                // directly as degrees per unit.
                if (tailGearControlChannel == 1) rf = receivers[0].getControlData(1f);
                if (tailGearControlChannel == 3) rf = receivers[0].getControlData(4f);
                rf = rf * tailGearTurnRatio * 1;
                gameObject.transform.parent.localEulerAngles = new Vector3(0, 0 + rf, 0);
            }

            if (gearType == 3)
            {
                if (noseGearControlChannel == 1) rf = receivers[0].getControlData(1f);
                if (noseGearControlChannel == 3) rf = receivers[0].getControlData(4f);
                // The nose scales by 45, so a value of 0.5 with ratio 1 yaws the parent 22.5
                // degrees.
                rf = rf * noseGearTurnRatio * 45;
                gameObject.transform.parent.localEulerAngles = new Vector3(0, 0 + rf, 0);
            }
        }else
        {
            // Receivers that were unavailable at Start are fetched again each step, so steering
            // begins once ModelControl returns them.
            receivers = mctx.getReceivers();
        }
  

        // The wheel's brake holds the model while the throttle is closed and lets it roll under power.
        float thr = mctx.curThrot;
        uw.axisBrake = thr > 0 ? 0 : 10;

    }

}

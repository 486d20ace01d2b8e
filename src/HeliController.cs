/*
 * Flies a physics-driven helicopter from controller axes and keeps its rotor visuals in step.
 * Start registers the object in the shared Context, finds the rotor parts by hierarchy path, fixes
 * the body's inertia and applies tuning values from the current model's GameItem. Each FixedUpdate
 * derives velocity from the change in position, adds wind drag, then turns the stick axes into
 * thrust and torques through lagging rotor-direction vectors. It then spins and fades the rotor
 * meshes and handles firing. The crash state lives in ctx.crashFlag: once it is set, audio is
 * muted, thrust is zeroed and the rotors are shown stopped.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HeliController : MonoBehaviour
{

    /// <summary>
    /// ctl is refreshed from ctx.ctl at the start of every FixedUpdate, so a controller swapped in
    /// the context takes effect on the next step.
    /// </summary>
    Context ctx = null;
    Controller ctl = null;

    public float cyclicCoef = 1f;
    public float tailCoef = 6f;
    public float thrustCoef = 2f;
    public float pitchCoefAudio = 1f;
    public float pitchCoefThrust = 2.1f;
    public float pitchThrustSpd = 10f;
    /// <summary>
    /// Start overwrites cyclicMix and transLiftCoef, so any values set for them in the inspector
    /// are replaced.
    /// </summary>
    public float cyclicMix = 0.2f;
    public float transLiftCoef = 2.2f;
    public float transLiftSpeed = 5f;
    public float flybarTiltAngle = 30f;
    public float coningCoef = 1f;
    public float cyclicDampCoef = 10f;
    public float tailDampCoef = 6f;

    GameObject heliObj;
    Rigidbody heliBody;
    Vector3 heliPos;
    Vector3 vForce;
    Vector3 fForce;
    Vector3 hForce;

    Vector3 rForce;

    float pTemp1 = 1f;
    float pTemp2 = 1f;

    Transform transMainRot1;
    Transform transMainRot2;

    Transform transTailRot1;

    Transform rotorBlades1;
    Transform rotorDisk1;
    Transform rotorHead1;
    Transform tailDisk1;
    Transform tailBlades1;

    Transform rotorBlades2;
    Transform rotorDisk2;
    Transform rotorHead2;
    Transform tailDisk2;
    Transform tailBlades2;

    /// <summary>
    /// 0 maps the collective axis straight to signed thrust. Any other value uses (pitch + flag) /
    /// 2 instead. Rotor speed and transparency only take their special branches when it is exactly
    /// 1.
    /// </summary>
    public float fixedPithFlag = 0f;

    /// <summary>
    /// An x of 999 marks that there is no previous position yet; Start and the first FixedUpdate
    /// replace it with the current position.
    /// </summary>
    Vector3 oldPos = new Vector3(999f, 0f, 0f);

    float mix = 0f;

    Vector3 movedUp = new Vector3(0f, -1f, 0f);

    /// <summary>
    /// These are world-space directions that lag the body. Each step they are taken to local space,
    /// damped toward the Param rest axes, nudged by the sticks, clamped and converted back.
    /// </summary>
    Vector3 mainDir = new Vector3(0f, 1f, 0f);
    Vector3 tailDir = new Vector3(1f, 0f, 0f);
    Vector3 mainDirParam = new Vector3(0f, 1f, 0f);
    Vector3 tailDirParam = new Vector3(1f, 0f, 0f);

    Vector3 speedVect;
    float speed;
    Vector3 speedVectHor = new Vector3(0f, 0f, 0f);
    float transLift;

    float thrust;
    float rot;

    public GameObject rocket;

    Vector3 worldSpeedVect;
    Vector3 worldDragVect;
    Vector3 worldDragPos = new Vector3(0f, 0f, 0f);
    Vector3 localDragPos = new Vector3(0f, 0f, 0f);
    float dragCoef = 1f;
    int k;
    float airSpeed;
    float groundSpeed;

    /// <summary>
    /// Recursively puts tr and every descendant on the given layer; a null transform ends that
    /// branch.
    /// </summary>
    void setColLayer(Transform tr, int layer)
    {

        if (tr == null)
        {
            return;
        }

        tr.gameObject.layer = layer;
        for (int n = 0; n < tr.childCount; n++)
        {
            Transform tt = tr.GetChild(n);
            setColLayer(tt, layer);
        }

    }

    void Start()
    {
        ctx = Context.getContext();
        ctx.modelObject = this.gameObject;

        // GetChild(0) throws when the object has no children, so the model needs at least one
        // child.
        ctx.mobj = this.transform.GetChild(0).gameObject;

        setColLayer(this.transform, 12);

        ctl = ctx.ctl;
        ctx.crashFlag = 0f;

        heliObj = this.gameObject;
        heliBody = heliObj.GetComponent<Rigidbody>();
        // Find returns null for a missing path. Every rotor use is null-checked, so an absent part
        // simply isn't animated or faded.
        transMainRot1 = this.transform.Find("body/Rotor1A/Rotor1B");
        transMainRot2 = this.transform.Find("body/Rotor2A/Rotor2B");
        transTailRot1 = this.transform.Find("body/Rotor3A/Rotor3B");

        // Each lookup runs only if the field is still unset.
        if (rotorBlades1 == null)
        {
            rotorBlades1 = this.transform.Find("body/rotorBlades_mov/rotorBlades_rot");
        }
        if (rotorHead1 == null)
        {
            rotorHead1 = this.transform.Find("body/rotorHead_mov/rotorHead_rot");
        }

        if (rotorDisk1 == null)
        {
            rotorDisk1 = this.transform.Find("body/rotorDisk_mov/rotorDisk_rot");
        }

        if (tailBlades1 == null)
        {
            tailBlades1 = this.transform.Find("body/tailBlades_mov/tailBlades_rot");
        }
        if (tailDisk1 == null)
        {
            tailDisk1 = this.transform.Find("body/tailDisk_mov/tailDisk_rot");
        }

        if (rotorBlades2 == null)
        {
            rotorBlades2 = this.transform.Find("body/rotorBlades1_mov/rotorBlades1_rot");
        }
        if (rotorHead2 == null)
        {
            rotorHead2 = this.transform.Find("body/rotorHead1_mov/rotorHead1_rot");
        }

        if (rotorDisk2 == null)
        {
            rotorDisk2 = this.transform.Find("body/rotorDisk1_mov/rotorDisk1_rot");
        }

        if (tailBlades2 == null)
        {
            tailBlades2 = this.transform.Find("body/tailBlades1_mov/tailBlades1_rot");
        }
        if (tailDisk2 == null)
        {
            tailDisk2 = this.transform.Find("body/tailDisk1_mov/tailDisk1_rot");
        }

        heliPos = heliObj.transform.localPosition;

        oldPos = heliPos;
        // A small uniform inertia tensor with identity rotation and the centre of mass at the
        // pivot means torques act equally about every axis.
        heliBody.inertiaTensor = new Vector3(0.05f, 0.05f, 0.05f);
        heliBody.inertiaTensorRotation = Quaternion.identity;
        heliBody.centerOfMass = new Vector3(0, 0, 0);

        // The lagging rotor and tail directions start aligned with the body's current up and right
        // axes.
        mainDir = heliObj.transform.TransformDirection(mainDirParam);
        tailDir = heliObj.transform.TransformDirection(tailDirParam);

        cyclicMix = -0.1f;
        transLiftCoef = 0.3f;

        // With forceLoadParams set, the param text is read either from the resource named in
        // resourceTable plus "params" or from params.txt through ctx.getFile, then parsed by
        // loadParams. setParams runs in both cases.
        GameItem gi = ctx.getModelGameItem(ctx.curModel);
        if (ctx.forceLoadParams == true)
        {
            if (ctx.resourceTable[gi.productIdentifier] != null)
            {

                gi.paramLines = ctx.readResourceText((string)ctx.resourceTable[gi.productIdentifier] + "params");

            }
            else
            {

                gi.paramLines = ctx.getFile(ctx.getAPath(), ctx.webAddress, ctx.appID, gi.productIdentifier, gi.productLocation, "params.txt");
            }

            gi.loadParams();
        }

        setParams(gi);
        renderFix();
    }

    /// <summary>
    /// Reassigns each material's shader to the one Shader.Find returns for the same name. Reading
    /// renderer.materials gives each renderer its own material instances. Any exception is only
    /// logged.
    /// </summary>
    void renderFix()
    {

        try
        {

            Renderer[] rendererComponents = transform.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderComponent in rendererComponents)
            {
                Material[] material = renderComponent.materials;
                if (material != null)
                {
                    for (int i = 0; i < material.Length; i++)
                    {
                        if (material[i].shader != null)
                        {
                            material[i].shader = Shader.Find(material[i].shader.name);
                        }
                    }
                }
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }


    }

    /// <summary>
    /// Skill-dependent values are read at index curSkill - 1, so skill 2 reads index 1. A value is
    /// applied only when it is above GameItem.P_ERR, so missing entries keep the current setting.
    /// dragCenter and dragCoef always use index 0.
    /// </summary>
    public void setParams(GameItem gi)
    {
        if (gi == null)
        {
            return;
        }

        float f = 0f;

        f = gi.getParamNum("cyclicCoef", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) cyclicCoef = f;

        f = gi.getParamNum("tailCoef", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) tailCoef = f;

        f = gi.getParamNum("coningCoef", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) coningCoef = f;

        f = gi.getParamNum("thrustCoef", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) thrustCoef = f;

        f = gi.getParamNum("pitchCoefThrust", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) pitchCoefThrust = f;

        f = gi.getParamNum("pitchThrustSpd", ctx.curSkill - 1);
        if (f > GameItem.P_ERR) pitchThrustSpd = f;

        localDragPos = gi.getParamVect(localDragPos, "dragCenter", 0);

        f = gi.getParamNum("dragCoef", 0);
        if (f > GameItem.P_ERR) dragCoef = f;


        if (Context.debugFlag == true)
        {
            Debug.Log("---setParams-------->cyclicCoef=" + cyclicCoef);
        }
    }

    void FixedUpdate()
    {

        ctl = ctx.ctl;
        if (ctx == null)
        {
            return;
        }

        if (heliObj == null)
        {
            return;
        }

        if (ctl == null)
        {
            return;
        }

        // Reports this step's time and the rigidbody to the context before any forces are applied.
        ctx.updateModelUse(Time.deltaTime, heliBody);

        // Dropping below ctx.groundLevel sets the crash flag, but only if it isn't already set.
        if (this.transform.position.y < ctx.groundLevel)
        {
            Debug.Log("---------------------under water");
            if (ctx.crashFlag == 0f)
            {
                ctx.crashFlag = 1f;
            }
        }

        // Axis 3 is the collective; the cyclic uses axes 1 and 2, the tail uses axis 4 and firing
        // uses axis 5.
        float pitch = ctl.getAxis(3);
        // crash is a 1/0 multiplier. In a crash the collective is forced to -1.
        float crash = 1f;
        if (ctx.crashFlag > 0f)
        {

            if (this.gameObject.GetComponent<AudioSource>() != null)
            {
                this.gameObject.GetComponent<AudioSource>().mute = true;
            }

            pitch = -1f;
            crash = 0f;
        }


        heliPos = heliObj.transform.localPosition;
        if (oldPos.x == 999f)
        {
            oldPos = heliPos;
        }

        // Falls back to 0.016 when deltaTime is 0, which keeps the velocity division finite.
        float delta = 0.016f;
        delta = UnityEngine.Time.deltaTime;
        if (delta == 0f)
        {
            delta = 0.016f;
        }

        // Velocity is old minus new position, so speedVect points opposite the motion. Adding the
        // wind and pushing along it as drag therefore opposes travel through the air.
        speedVect.x = (oldPos.x - heliPos.x) / delta;
        speedVect.y = (oldPos.y - heliPos.y) / delta;
        speedVect.z = (oldPos.z - heliPos.z) / delta;

        // groundSpeed is taken before wind is added; airSpeed includes the wind.
        groundSpeed = speedVect.magnitude;

        if (ctx.wind != null)
        {
            speedVect = speedVect + ctx.wind.getWindVect(heliPos);
            airSpeed = speedVect.magnitude;
            worldDragVect = speedVect;
            worldDragVect.Normalize();
            // Drag magnitude is airSpeed * 0.1 * dragCoef; at 20 m/s with dragCoef 1 that gives 2.
            // It is applied at the transformed dragCenter, so an offset centre also yields torque.
            // Without ctx.wind no drag is applied.
            worldDragVect = worldDragVect * airSpeed * 0.1f * dragCoef;
            worldDragPos = heliObj.transform.TransformPoint(localDragPos);
            heliBody.AddForceAtPosition(worldDragVect, worldDragPos);

        }

        oldPos = heliPos;

        // From here on speedVect is in body space and still has the reversed sign.
        speedVect = heliObj.transform.InverseTransformDirection(speedVect);
        speed = speedVect.magnitude;

        speedVectHor = speedVect;
        speedVectHor.y = 0f;
        // Horizontal body speed is clamped to transLiftSpeed, then scaled. With speed 5 and coef
        // 0.3, moving at 2.5 gives 0.15, and anything at 5 or above gives 0.3.
        transLift = speedVectHor.magnitude;

        if (transLift > transLiftSpeed)
            transLift = transLiftSpeed;

        transLift = (transLift / transLiftSpeed) * transLiftCoef;

        // Local vertical speed is clamped to ±pitchThrustSpd, normalised and scaled. Because of
        // the reversed sign, sinking adds thrust and climbing removes it. With limits 10 and 2.1,
        // sinking at 5 gives 1.05, adding about 10.3 to thrust.
        pTemp1 = speedVect.y;
        if (pTemp1 > 0f && pTemp1 > pitchThrustSpd)
            pTemp1 = pitchThrustSpd;

        if (pTemp1 < 0f && pTemp1 < -pitchThrustSpd)
            pTemp1 = -pitchThrustSpd;

        pTemp1 = pTemp1 / pitchThrustSpd;
        pTemp1 = pTemp1 * pitchCoefThrust;

        // World up in body space. The tilt it shows becomes coning torques that grow with
        // coningCoef.
        movedUp = heliObj.transform.InverseTransformDirection(Vector3.up);//local space

        float coneRight = -movedUp.x * 1f * coningCoef;
        float conePitch = movedUp.z * 1f * coningCoef;

        mainDir = heliObj.transform.InverseTransformDirection(mainDir);//local space
        // Scaling x and z by (1 - cyclicDampCoef * dt) before normalising pulls the direction back
        // toward local up. At dt 0.02 and coef 10 the sideways parts shrink by 20% per step.
        mainDir.x = mainDir.x * 1f - mainDir.x * cyclicDampCoef * UnityEngine.Time.deltaTime;
        mainDir.z = mainDir.z * 1f - mainDir.z * cyclicDampCoef * UnityEngine.Time.deltaTime;

        mainDir.x = mainDir.x + ctl.getAxis(2) * 3f * cyclicCoef * UnityEngine.Time.deltaTime;//roll
        mainDir.z = mainDir.z - ctl.getAxis(1) * 3f * cyclicCoef * UnityEngine.Time.deltaTime;//pitch

        mainDir.Normalize();

        // Beyond flybarTiltAngle the direction is lerped back by (ta1 - limit) / ta1. With a 30°
        // limit, 40° gives 0.25, which brings it back to about 30°.
        float ta1 = Vector3.Angle(mainDir, mainDirParam);

        if (ta1 > flybarTiltAngle)
        {

            mainDir = Vector3.Lerp(mainDir, mainDirParam, (ta1 - flybarTiltAngle) / ta1);
        }

        // The local x and z of the lagged rotor direction become the roll and pitch torque inputs.
        float roll = mainDir.x;
        float pith = mainDir.z;

        mainDir = heliObj.transform.TransformDirection(mainDir);

        // The tail follows the same scheme using only z, with tailDampCoef, a fixed gain of 6 and
        // a fixed 20° clamp.
        tailDir = heliObj.transform.InverseTransformDirection(tailDir);
        tailDir.z = tailDir.z * 1f - tailDir.z * tailDampCoef * UnityEngine.Time.deltaTime;

        tailDir.z = tailDir.z - ctl.getAxis(4) * 6f * UnityEngine.Time.deltaTime;

        tailDir.Normalize();

        float rollZ = tailDir.z;

        float ta2 = Vector3.Angle(tailDir, tailDirParam);

        if (ta2 > 20f)
        {

            tailDir = Vector3.Lerp(tailDir, tailDirParam, (ta2 - 20f) / ta2);
        }

        tailDir = heliObj.transform.TransformDirection(tailDir);

        movedUp = heliObj.transform.InverseTransformDirection(movedUp);

        // Cyclic deflection scales thrust. With cyclicMix -0.1, full stick on both axes gives
        // -0.2, leaving 80% of thrustCoef.
        mix = (Math.Abs(ctl.getAxis(1)) + Math.Abs(ctl.getAxis(2))) * cyclicMix;

        float th = 1f;
        if (fixedPithFlag == 0f)
        {
            thrust = 9.81f * pitch * (thrustCoef + thrustCoef * mix);
            thrust = thrust + 9.81f * pTemp1;
            // Math.Sign makes translational lift add to thrust in whichever direction it already
            // points; zero thrust gets none.
            thrust = thrust + Math.Sign(thrust) * 9.81f * transLift;
            heliObj.GetComponent<AudioSource>().pitch = 1f + pitch * thrustCoef * 0.1f * pitchCoefAudio;
        }
        else
        {
            // With flag 1, pitch 0 gives th 0.5 and pitch 1 gives 1. Values under 0.1, such as
            // pitch -0.9 giving 0.05, snap to 0 so the rotor produces nothing.
            th = (pitch + 1f * fixedPithFlag) / 2f;
            if (th < 0.1f) th = 0f;
            thrust = 9.81f * th * (thrustCoef + thrustCoef * mix);
            thrust = thrust + 9.81f * pTemp1 * th;
            thrust = thrust + Math.Sign(thrust) * 9.81f * transLift * th;
            heliObj.GetComponent<AudioSource>().pitch = 1f + pitch * thrustCoef * 0.1f * pitchCoefAudio;
        }

        thrust = thrust * crash;

        vForce = new Vector3(0, thrust, 0);

        // Thrust is a body-up force. The pitch, roll and yaw torques below use gains of 20, 10 and
        // tailCoef * 2, and none of them are applied in a crash.
        if (crash == 1)
            heliBody.AddRelativeForce(vForce);

        hForce = new Vector3(pith * 20f + conePitch, 0, 0);
        if (crash == 1)
            heliBody.AddRelativeTorque(hForce);

        hForce = new Vector3(0, 0, -roll * 10f + coneRight);
        if (crash == 1)
            heliBody.AddRelativeTorque(hForce);

        rForce = new Vector3(0, -rollZ * tailCoef * 2f, 0);
        if (crash == 1)
            heliBody.AddRelativeTorque(rForce);


        // The per-step rotor spin angle. At flag 1 it becomes deg * (th + 0.6), so th 0.5 spins
        // 1.1 times as fast. A crash stops it.
        float deg = 23.0776f * Time.deltaTime;

        if (fixedPithFlag == 1)
        {
            deg = deg * (th + 0.1f) + deg * 0.5f;
        }

        deg = crash * deg;

        // The two main rotors turn in opposite directions, and every part of set 2 turns opposite
        // its counterpart in set 1. Tail parts spin about local z, and discs turn at 0.7 of the
        // rate.
        if (transMainRot1 != null)
        transMainRot1.RotateAroundLocal(new Vector3(0, 1, 0), -deg);
        if (transMainRot2 != null)
        transMainRot2.RotateAroundLocal(new Vector3(0, 1, 0), deg);
        if (transTailRot1 != null)
        transTailRot1.RotateAroundLocal(new Vector3(0, 1, 0), deg);

        if (rotorBlades1!=null)
            rotorBlades1.RotateAroundLocal(new Vector3(0, 1, 0), deg);

        if (rotorHead1 != null)
            rotorHead1.RotateAroundLocal(new Vector3(0, 1, 0), deg);

        if (rotorDisk1 != null)
            rotorDisk1.RotateAroundLocal(new Vector3(0, 1, 0), deg * 0.7f);

        if (tailBlades1 != null)
            tailBlades1.RotateAroundLocal(new Vector3(0, 0, 1), deg);

        if (tailDisk1 != null)
            tailDisk1.RotateAroundLocal(new Vector3(0, 0, 1), deg);


        if (rotorBlades2 != null)
            rotorBlades2.RotateAroundLocal(new Vector3(0, 1, 0), -deg);

        if (rotorHead2 != null)
            rotorHead2.RotateAroundLocal(new Vector3(0, 1, 0), -deg);

        if (rotorDisk2 != null)
            rotorDisk2.RotateAroundLocal(new Vector3(0, 1, 0), -deg * 0.7f);

        if (tailBlades2 != null)
            tailBlades2.RotateAroundLocal(new Vector3(0, 0, 1), -deg);

        if (tailDisk2 != null)
            tailDisk2.RotateAroundLocal(new Vector3(0, 0, 1), -deg);



        // Alpha falls as collective rises: pitch 0 gives 0.15 after the 0.75 factor and ±1 gives
        // 0.075. Blades, heads and tail blades use 0.7, 1.6 and 0.4 times that value.
        float t = 0.2f - Math.Abs(pitch) * 0.1f;

        if (fixedPithFlag == 1f)
        {
            t = 0.2f - (pitch + 1f) * 0.05f;
        }

        t = t * 0.75f;

        // In fixed-pitch mode with the stick at or near the bottom (pitch + 1 ≤ 0.2), the rotors
        // are drawn stopped: solid blades and heads and invisible discs. A flag other than 0 or 1
        // leaves alpha unchanged.
        if (fixedPithFlag == 1f)
        {
            if (pitch + 1f > 0.2f)
            {

                setTransp(rotorBlades1, t * 0.7f);
                setTransp(rotorHead1, t * 1.6f);
                setTransp(rotorDisk1, t);
                setTransp(tailDisk1, t);
                setTransp(tailBlades1, t * 0.4f);

                setTransp(rotorBlades2, t * 0.7f);
                setTransp(rotorHead2, t * 1.6f);
                setTransp(rotorDisk2, t);
                setTransp(tailDisk2, t);
                setTransp(tailBlades2, t * 0.4f);

            }
            else
            {

                setTransp(rotorBlades1, 1f);
                setTransp(rotorHead1, 1f);
                setTransp(rotorDisk1, 0f);
                setTransp(tailDisk1, 0f);
                setTransp(tailBlades1, 1f);

                setTransp(rotorBlades2, 1f);
                setTransp(rotorHead2, 1f);
                setTransp(rotorDisk2, 0f);
                setTransp(tailDisk2, 0f);
                setTransp(tailBlades2, 1f);
            }
        }

        if (fixedPithFlag == 0f)
        {

            setTransp(rotorBlades1, t * 0.7f);
            setTransp(rotorHead1, t * 1.6f);
            setTransp(rotorDisk1, t);
            setTransp(tailDisk1, t);
            setTransp(tailBlades1, t * 0.4f);

            setTransp(rotorBlades2, t * 0.7f);
            setTransp(rotorHead2, t * 1.6f);
            setTransp(rotorDisk2, t);
            setTransp(tailDisk2, t);
            setTransp(tailBlades2, t * 0.4f);
        }

        // This runs last, so the stopped look wins over any earlier setting during a crash.
        if (crash == 0f)
        {

            setTransp(rotorBlades1, 1f);
            setTransp(rotorHead1, 1f);
            setTransp(rotorDisk1, 0f);
            setTransp(tailDisk1, 0f);
            setTransp(tailBlades1, 1f);

            setTransp(rotorBlades2, 1f);
            setTransp(rotorHead2, 1f);
            setTransp(rotorDisk2, 0f);
            setTransp(tailDisk2, 0f);
            setTransp(tailBlades2, 1f);
        }


        // There are two triggers: the one-shot ctx.fire flag, and axis 5 reading 1, which is reset
        // to 0 so one press fires once.
        if (ctx.fire == true)
        {

            ctx.fire = false;
            fire();
        }

        if (ctx.ctl.getAxis(5) == 1f)
        {
            if (Context.debugFlag == true) Debug.Log("" + ctx.ctl.getAxis(5));
            ctl.setAxis(5, 0f);
            fire();
        }


    }

    /// <summary>
    /// Sets the alpha of each direct child's material through _Color. Every child must have a
    /// MeshFilter and Renderer, since their absence throws.
    /// </summary>
    public void setTransp(Transform tr, float t)
    {

        if (tr == null)
        {
            return;
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            Transform tc = tr.GetChild(i);
            MeshFilter mf = tc.gameObject.GetComponent<MeshFilter>();
            Color c = mf.GetComponent<Renderer>().material.color;

            c.a = t;
            mf.GetComponent<Renderer>().material.SetColor("_Color", c);
        }

    }

    /// <summary>
    /// Spawns a rocket at the helicopter's pose that ignores collisions with every object tagged
    /// "tag1". It launches at local (15, 2, 0) converted to world space.
    /// </summary>
    public void fire()
    {
        Quaternion rotation = Quaternion.identity;
        Vector3 position = new Vector3(0f, -1f, 0f);
        GameObject rm = Instantiate(rocket, transform.position, transform.rotation);
        if (Context.debugFlag == true) Debug.Log("==fire========");
        GameObject[] heli =
            GameObject.FindGameObjectsWithTag("tag1");
        foreach (GameObject o in heli)
            Physics.IgnoreCollision(rm.GetComponent<Collider>(), o.GetComponent<Collider>());

        rm.GetComponent<Rigidbody>().velocity = transform.TransformDirection(15f, 2f, 0f);

    }

    /// <summary>
    /// Only the first contact is checked, and nothing happens once crashed. A main rotor collider
    /// named mainrotor or mainrotor1 crashes on any contact when crashTest is set, and otherwise
    /// only when it touches FloorCube.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {

        if (ctx.crashFlag > 0f)
        {
            return;
        }

        ContactPoint contact = collision.contacts[0];

        if (contact.thisCollider.name.Equals("mainrotor") || contact.thisCollider.name.Equals("mainrotor1"))
        {

            if (ctx.crashTest == true)
                ctx.crashFlag = 1f;


            if (contact.otherCollider.name.Equals("FloorCube"))
            {
                ctx.crashFlag = 1f;
            }
        }
    }

    /// <summary>
    /// Walks the hierarchy recursively, lengthening the prefix at each level. Logging happens only
    /// with debugFlag, but the walk always runs.
    /// </summary>
    void printNodes(Transform t, string s)
    {

        foreach (Transform tf in t)
        {

            if (Context.debugFlag == true) Debug.Log("" + s + "Transform=" + tf.name + " object=" + tf.gameObject.name);

            printMeshes(tf);

            printNodes(tf.transform, s + "------>");
        }

    }

    /// <summary>
    /// Logs each MeshFilter on t together with its index.
    /// </summary>
    void printMeshes(Transform t)
    {

        Component[] meshComponents = t.GetComponents(typeof(MeshFilter));
        MeshFilter[] mfs = new MeshFilter[meshComponents.Length];
        int i = 0;
        foreach (Component comp in meshComponents)
        {

            mfs[i] = (MeshFilter)comp;
            if (Context.debugFlag == true) Debug.Log("" + "transform=" + t.name + " mesh=" + comp.name + " " + i);
            i++;
        }

    }

    /// <summary>
    /// Reaches the MeshFilters through the object's Rigidbody, so go must have one.
    /// </summary>
    void printComponents(GameObject go)
    {
        Component[] meshComponents = go.GetComponent<Rigidbody>().GetComponents(typeof(MeshFilter));
        MeshFilter[] mfs = new MeshFilter[meshComponents.Length];
        int i = 0;
        foreach (Component comp in meshComponents)
        {

            if (Context.debugFlag == true) Debug.Log("" + "object=" + go.name + " comp=" + comp.name + " comp type=" + comp.GetType().ToString() + " " + i);
            i++;
        }

    }


}

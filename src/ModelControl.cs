using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root component of a model built from its files. It reads the model's definition (the
/// item's params: the model's own keys, then one section a part, each opened by a line
/// "part Class type name [object]"), adds each physics part to the object of the geometry that it
/// names and keeps each simulated part as a plain object, joins them, steps the simulated parts
/// each physics step and keeps the model state that the parts read and write.
/// </summary>
public class ModelControl : MonoBehaviour
{
    // Model kinds (GameItem.mType).
    public const int M_HELI = 1;
    public const int M_PLANE = 2;
    public const int M_BOAT = 3;
    public const int M_CAR = 4;
    // Model types (GameItem.modelType).
    public const int MODELTYPE_HELI = 0;
    public const int MODELTYPE_PLANE = 1;
    public const int MODELTYPE_CAR = 2;
    public const int MODELTYPE_BOAT = 3;
    // The form of a transforming model that a part belongs to (its transformType); 0 is every form.
    public const int TRANSFORM_HELI_WING = 1;
    public const int TRANSFORM_PLANE_WING = 2;
    public const int TRANSFORM_BOAT_WING = 3;
    public const int TRANSFORM_CAR_WING = 4;
    public const int TRANSFORM_DRONE_WING = 5;
    public const int TRANSFORM_HELI_ENG = 11;
    public const int TRANSFORM_PLANE_ENG = 12;
    public const int TRANSFORM_BOAT_ENG = 13;
    public const int TRANSFORM_CAR_ENG = 14;
    public const int TRANSFORM_DRONE_ENG = 15;

    public Rigidbody body;
    public ParamsRecord pr;
    public GameObject model;
    public GameObject fmodelObj;
    public string appDataPath = "";
    public string modelDirName = "";
    public float verNumber;
    public int modelType;
    public float planeType;
    public Controller ctl;
    public float throttleHold = 0;
    public float idleUp = 0;

    // What the parts read and write.
    public float rpm;
    public float rpmSec;
    public float curThrot;
    public float relativePropPitchDegree;
    public float propWaterCoef = 1;
    public float scaleWaterCoef = 1;
    public bool overWater = false;
    public float liftCoef = 1;
    public float dragCoef = 1;
    public float inducedDragCoef = 1;
    public float curSkill = 1;
    // The model's switch channels from cbaseCar on: +1 a suspension flag, +2 the suspension travel.
    public float[] sChan = { 0, 0, 1 };
    public int cbaseCar = 0;
    public Vector3 localAngularVelocity;
    public float parkProp = 0;
    public float parkDegree = 0;
    public float modelCrash = 0;
    public float modelCrashFlag = 0;
    public float mainRotorCrash = 0;
    public float propCrash = 0;
    public float tailRotorCrash = 0;
    // Speed of an impact (m/s) that crashes the model.
    public float crashSpeed = 4;
    // Smoke: 0 off, 1 and 2 on.
    public float smokeFlag = 0;
    public ParticleSystem smoke1System;

    // Transforming models: the forms it has (bits 1 heli, 2 plane, 4 boat, 8 car, 16 drone), its
    // form now, how far each form is reached and how much each engine drives.
    public int modelTransCapab = 0;
    public float modelTransState = 0;
    public float transHeliSwitch = 0;
    public float transPlaneSwitch = 0;
    public float transBoatSwitch = 0;
    public float transCarSwitch = 0;
    public float transDroneSwitch = 0;
    public float transHeliConv = 1;
    public float transPlaneConv = 1;
    public float transBoatConv = 1;
    public float transCarConv = 1;
    public float transDroneConv = 1;
    // The parts' names of the boat and car forms' conversions.
    public float transHullConv { get { return transBoatConv; } }
    public float transGearConv { get { return transCarConv; } }
    // Seconds that a change of form takes.
    public float transTime = 2;
    public float transHeliEngine = 1;
    public float transPlaneEngine = 1;
    public float transBoatEngine = 1;
    public float transCarEngine = 1;
    public float transDroneEngine = 1;

    private List<SimPart> simParts = new List<SimPart>();
    private List<PhysicsPart> physicsParts = new List<PhysicsPart>();
    private SoundControl sound;

    /// <summary>
    /// Builds the model of an item: its geometry is the child "body" of this object. Sounds come
    /// from the item's folder, or from Resources for the stock models (soundFolder then names it).
    /// </summary>
    public void init(GameItem gi, string folder, string soundFolder)
    {
        appDataPath = folder;
        modelDirName = "";
        model = gameObject;
        fmodelObj = transform.Find("body").gameObject;
        modelType = (int)gi.getParamNum("modelType", 0);
        if (modelType == GameItem.P_ERR) modelType = kindToType(gi.mType);
        planeType = gi.modelSubType;
        ctl = Context.getContext().ctl;
        curSkill = Context.getContext().curSkill;

        // The model's own keys come before the first part.
        List<string> own = new List<string>();
        int i = 0;
        string[] lines = gi.paramLines ?? new string[0];
        while (i < lines.Length && !isPartLine(lines[i])) own.Add(lines[i++]);
        pr = new ParamsRecord(own.ToArray());
        verNumber = pr.getParamNum(7, "verNumber");

        foreach (Transform t in GetComponentsInChildren<Transform>()) t.gameObject.layer = 12;
        body = gameObject.AddComponent<Rigidbody>();
        body.mass = pr.getParamNum(1, "modelMass");
        body.centerOfMass = pr.getParamVect(Vector3.zero, "CG", 0);
        Vector3 it = pr.getParamVect(Vector3.zero, "inertiaTensor", 0);
        if (it != Vector3.zero) body.inertiaTensor = it;
        addCollider();
        GameObject smoke = new GameObject("smoke1");
        smoke.transform.SetParent(transform, false);
        smoke1System = smoke.AddComponent<ParticleSystem>();

        while (i < lines.Length) {
            string[] w = lines[i++].Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> keys = new List<string>();
            while (i < lines.Length && !isPartLine(lines[i])) keys.Add(lines[i++]);
            addPart(w, new ParamsRecord(keys.ToArray()));
        }
        joinParts();
        initForms();

        sound = new SoundControl();
        sound.setParams(soundFolder != null ? 1 : 0, this, soundFolder ?? folder, "", gameObject, modelType == MODELTYPE_HELI ? 0 : 1,
            modelType == MODELTYPE_CAR || modelType == MODELTYPE_BOAT ? 1 : 0);
        sound.loadSound();
    }

    private static int kindToType(float mType)
    {
        if (mType == M_PLANE) return MODELTYPE_PLANE;
        if (mType == M_CAR) return MODELTYPE_CAR;
        if (mType == M_BOAT) return MODELTYPE_BOAT;
        return MODELTYPE_HELI;
    }

    private static bool isPartLine(string line)
    {
        return line.TrimStart().StartsWith("part ");
    }

    /// A box around the geometry, for the model to stand on the ground.
    private void addCollider()
    {
        Bounds b = new Bounds();
        bool first = true;
        foreach (MeshFilter mf in GetComponentsInChildren<MeshFilter>()) {
            if (mf.sharedMesh == null) continue;
            foreach (Vector3 v in mf.sharedMesh.vertices) {
                Vector3 p = transform.InverseTransformPoint(mf.transform.TransformPoint(v));
                if (first) b = new Bounds(p, Vector3.zero); else b.Encapsulate(p);
                first = false;
            }
        }
        BoxCollider bc = gameObject.AddComponent<BoxCollider>();
        bc.center = b.center;
        bc.size = b.size;
    }

    /// One part of the definition: "part Class type name [object]".
    private void addPart(string[] w, ParamsRecord ppr)
    {
        Type t = w.Length >= 4 ? Type.GetType(w[1]) : null;
        if (t == null) {
            Debug.Log("ModelControl: unknown part " + string.Join(" ", w));
            return;
        }
        if (w[2] == "dummyprop") ppr.pType = ppr.T_DUMMYPROP;
        if (w[2] == "dummysurface") ppr.pType = ppr.T_DUMMYSURFACE;
        if (typeof(PhysicsPart).IsAssignableFrom(t)) {
            Transform host = w.Length > 4 ? findTransform(w[4], model.transform) : model.transform;
            if (host == null) {
                Debug.Log("ModelControl: no object " + w[4] + " for part " + w[3]);
                return;
            }
            // A floater surface floats by the box of its first child.
            if (ppr.pType == ppr.T_DUMMYSURFACE && host.childCount > 0 && host.GetChild(0).GetComponent<BoxCollider>() == null)
                host.GetChild(0).gameObject.AddComponent<BoxCollider>();
            PhysicsPart p = (PhysicsPart)host.gameObject.AddComponent(t);
            p.type = w[2];
            p.name = w[3];
            p.pr = ppr;
            p.mctx = this;
            physicsParts.Add(p);
            t.GetMethod("Init")?.Invoke(p, null);
        } else if (t == typeof(CarControl)) {
            // The car's drive goes on the model's root, where its body is.
            CarControl car = gameObject.AddComponent<CarControl>();
            car.pr = ppr;
            car.mctx = this;
            // Each wheel's "<name>-col" rolls on a raycast wheel of its wheel mesh's radius.
            foreach (string key in new string[] { "LFname", "RFname", "LBname", "RBname" }) {
                string wn = ppr.getParamVal("Wheel", key, 0);
                Transform col = findTransform(wn + "-col", transform), wheel = findTransform(wn, transform);
                if (col == null || col.GetComponent<UniversalWheel>() != null) continue;
                UniversalWheel uw = col.gameObject.AddComponent<UniversalWheel>();
                MeshFilter mf = wheel == null ? null : wheel.GetComponent<MeshFilter>();
                if (mf != null && mf.sharedMesh != null) uw.radius = mf.sharedMesh.bounds.extents.y;
            }
        } else {
            SimPart s = (SimPart)Activator.CreateInstance(t, w[2], w[3]);
            s.pr = ppr;
            s.mctx = this;
            s.Start();
            simParts.Add(s);
        }
    }

    /// Each part finds the parts that drive it; the simulated parts then step in an order where a
    /// part's inputs come before it.
    private void joinParts()
    {
        List<ControlDataInterface> all = new List<ControlDataInterface>(simParts);
        all.AddRange(physicsParts.ToArray());
        ControlDataInterface[] parts = all.ToArray();
        foreach (SimPart s in simParts) s.findControllingPart(parts);
        PhysicsProp[] props = getProps();
        foreach (PhysicsPart p in physicsParts) {
            p.GetType().GetMethod("findControllingPart")?.Invoke(p, new object[] { parts });
            if (p is PhysicsProp pp) pp.findGearBoxPart(simParts.ToArray());
            p.GetType().GetMethod("findPropWashProps")?.Invoke(p, new object[] { props });
        }
        List<SimPart> ordered = new List<SimPart>();
        foreach (SimPart s in simParts) addInOrder(s, ordered, new HashSet<SimPart>());
        simParts = ordered;
    }

    private void addInOrder(SimPart s, List<SimPart> ordered, HashSet<SimPart> seen)
    {
        if (ordered.Contains(s) || !seen.Add(s)) return;
        foreach (SimPart input in inputsOf(s)) if (simParts.Contains(input)) addInOrder(input, ordered, seen);
        ordered.Add(s);
    }

    /// The simulated parts that a part reads: its controlling part, and a gyro's second input.
    private static IEnumerable<SimPart> inputsOf(SimPart s)
    {
        if (s.controllingPart != null) yield return s.controllingPart;
        foreach (System.Reflection.FieldInfo f in s.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            if (typeof(ControlDataInterface).IsAssignableFrom(f.FieldType) && f.GetValue(s) is SimPart input) yield return input;
    }

    // The forms of a transforming model by their bits: heli, plane, boat, car, drone.
    private static readonly int[] formBits = { 1, 2, 4, 8, 16 };
    private static readonly float[] wingForms = { TRANSFORM_HELI_WING, TRANSFORM_PLANE_WING, TRANSFORM_BOAT_WING, TRANSFORM_CAR_WING, TRANSFORM_DRONE_WING };
    private static readonly float[] engineForms = { TRANSFORM_HELI_ENG, TRANSFORM_PLANE_ENG, TRANSFORM_BOAT_ENG, TRANSFORM_CAR_ENG, TRANSFORM_DRONE_ENG };

    /// A model is transforming when its parts belong to two forms or more: it has those forms, and
    /// starts in the first of them, wholly converted.
    private void initForms()
    {
        foreach (PhysicsPart p in physicsParts) addForm(p.transformType);
        foreach (SimPart s in simParts) addForm(s.transformType);
        Context.getContext().modelTransState = 0;
        // Parts of a single form make no transforming model.
        if ((modelTransCapab & (modelTransCapab - 1)) == 0) modelTransCapab = 0;
        if (modelTransCapab == 0) return;
        modelTransState = Array.Find(formBits, b => (modelTransCapab & b) != 0);
        float[] conv = new float[5];
        for (int i = 0; i < 5; i++) conv[i] = formBits[i] == modelTransState ? 1 : 0;
        setForms(conv);
        setSwitch(Array.IndexOf(formBits, (int)modelTransState), 1);
        Context.getContext().modelTransState = modelTransState;
    }

    private void addForm(float transformType)
    {
        for (int i = 0; i < 5; i++)
            if (transformType == wingForms[i] || transformType == engineForms[i]) modelTransCapab |= formBits[i];
    }

    private float[] getForms() { return new float[] { transHeliConv, transPlaneConv, transBoatConv, transCarConv, transDroneConv }; }

    /// The conversions of the forms; each form's engine runs only in its whole form.
    private void setForms(float[] c)
    {
        transHeliConv = c[0]; transPlaneConv = c[1]; transBoatConv = c[2]; transCarConv = c[3]; transDroneConv = c[4];
        transHeliEngine = c[0] == 1 ? 1 : 0;
        transPlaneEngine = c[1] == 1 ? 1 : 0;
        transBoatEngine = c[2] == 1 ? 1 : 0;
        transCarEngine = c[3] == 1 ? 1 : 0;
        transDroneEngine = c[4] == 1 ? 1 : 0;
    }

    private float getSwitch(int i) { return new float[] { transHeliSwitch, transPlaneSwitch, transBoatSwitch, transCarSwitch, transDroneSwitch }[i]; }

    private void setSwitch(int i, float v)
    {
        if (i == 0) transHeliSwitch = v;
        if (i == 1) transPlaneSwitch = v;
        if (i == 2) transBoatSwitch = v;
        if (i == 3) transCarSwitch = v;
        if (i == 4) transDroneSwitch = v;
    }

    /// A requested form (switch 2) becomes the model's form: the conversions move to it over
    /// transTime, and its switch turns to 1 once it is reached.
    private void updateForms(float dt)
    {
        for (int i = 0; i < 5; i++)
            if (getSwitch(i) == 2 && (modelTransCapab & formBits[i]) != 0) modelTransState = formBits[i];
        float[] conv = getForms();
        for (int i = 0; i < 5; i++) conv[i] = Mathf.MoveTowards(conv[i], formBits[i] == modelTransState ? 1 : 0, dt / transTime);
        setForms(conv);
        int cur = Array.IndexOf(formBits, (int)modelTransState);
        if (conv[cur] == 1 && getSwitch(cur) == 2) setSwitch(cur, 1);
    }

    void FixedUpdate()
    {
        if (body == null) return;
        if (modelTransCapab > 0) {
            updateForms(Time.fixedDeltaTime);
            Context.getContext().modelTransState = modelTransState;
        }
        Context ctx = Context.getContext();
        throttleHold = ctx.throttleHold;
        idleUp = ctx.idleUp;
        RaycastHit hit;
        ctx.groundDistance = getGroundDistance(transform.position, out hit);
        // The object under a boat or a car: the track game finds the model's tile by it.
        if ((ctx.mType == M_BOAT || ctx.mType == M_CAR) && hit.collider != null) ctx.getGX().setWatObject(hit.collider.gameObject);
        localAngularVelocity = transform.InverseTransformDirection(body.angularVelocity);
        foreach (SimPart s in simParts) s.FixedUpdate(Time.fixedDeltaTime);
    }

    void Update()
    {
        foreach (SimPart s in simParts) s.Update(Time.deltaTime);
        if (sound != null) sound.Update(Time.deltaTime);
    }

    /// A hard impact (the speed into the surface) crashes the model: modelCrash 2 starts the
    /// crash sound, modelCrashFlag 1 tells the play scene.
    void OnCollisionEnter(Collision collision)
    {
        float impact = collision.contacts.Length > 0 ? Mathf.Abs(Vector3.Dot(collision.relativeVelocity, collision.contacts[0].normal)) : 0;
        if (modelCrashFlag == 0 && impact > crashSpeed) {
            modelCrash = 2;
            modelCrashFlag = 1;
        }
    }

    public Wind getWind() { return Context.getContext().wind; }

    /// Height of a point above what lies under it, the model itself left out (1000 over nothing).
    public float getGroundDistance(Vector3 p)
    {
        RaycastHit hit;
        return getGroundDistance(p, out hit);
    }

    /// The same, with what lies under the point (no collider over nothing); a bundle model's step uses it too.
    internal static float getGroundDistance(Vector3 p, out RaycastHit hit)
    {
        if (Physics.Raycast(p, Vector3.down, out hit, 1000, ~(1 << 12))) return hit.distance;
        return 1000;
    }

    public SimReceiver[] getReceivers() { return simParts.FindAll(s => s is SimReceiver).ConvertAll(s => (SimReceiver)s).ToArray(); }
    public PhysicsProp[] getProps() { return physicsParts.FindAll(p => p is PhysicsProp).ConvertAll(p => (PhysicsProp)p).ToArray(); }

    /// Mutes or unmutes every sound of the model.
    public void muteSound(bool mute)
    {
        if (sound != null) sound.muteSound(mute);
        foreach (AudioSource a in GetComponentsInChildren<AudioSource>(true)) a.mute = mute;
    }

    /// The object of that name at any depth under root.
    public Transform findTransform(string name, Transform root)
    {
        if (root.name == name) return root;
        foreach (Transform c in root) {
            Transform t = findTransform(name, c);
            if (t != null) return t;
        }
        return null;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A raycast wheel. Each physics step it casts a ray down the transform's -up over radius +
/// suspensionTravel; on a hit it pushes rigidBody off the ground at the contact point with its spring
/// and damper, and drives it with tyre friction from two FrictionCurve tables along the ground's
/// share of transform.forward (rolling) and transform.right (sideways). It spins from axisTorque,
/// axisBrake and the ground, and places visualWheel. The wheels of one body are solved together.
/// </summary>
public class UniversalWheel : MonoBehaviour
{
    public float mass = 0.01f;                 // kg; the spin inertia is 0.5·mass·radius²
    public float radius = 0.1f;                // m
    public float suspensionTravel = 0.05f;     // m, the configured maximum travel
    public float springRate = 100f;            // N/m
    public float springPreload = 0f;           // N, added to the spring while in contact
    public float damping = 5f;                 // N per m/s of compression speed
    public float forwardFrictionCoef = 1f;     // scales the rolling-way force
    public float forwardSlipCoef = 1f;         // scales the rolling-way slip speed before the table
    public float sidewayFrictionCoef = 1f;
    public float sidewaySlipCoef = 1f;
    public float axisTorque;                   // drive torque, N·m; positive rolls forward
    public float axisBrake;                    // brake torque, N·m; it stops the spin, never reverses it
    public Rigidbody rigidBody;                // when not set, the Rigidbody of the nearest parent
    public Transform visualWheel;
    // Flags set by WheelDataNew.UpdateWheel (switch channel on, travel above 10%); nothing reads them.
    public bool param1, param2;

    // Slip is a sliding speed in m/s times the slip coefficient. The forward table peaks at slip
    // 0.89, the sideways one (FrictionCurve's own defaults) at 2.68; both fall off slowly beyond.
    static readonly FrictionCurve forwardCurve = new FrictionCurve(new Vector4(1.5f, 1.5f, 1f, -1f));
    static readonly FrictionCurve sidewayCurve = new FrictionCurve(new Vector4(0.714f, 1.4f, 1f, -0.2f));
    static readonly float forwardPeak = peakSlip(forwardCurve), sidewayPeak = peakSlip(sidewayCurve);
    const int modelLayer = 12, sweeps = 10;
    const float learn = 0.1f;

    /// <summary>
    /// Shared by the wheels of one body: its velocities as the step began, their change predicted so
    /// far, and the change per step from other forces (air, colliders, scripts), learnt slowly.
    /// </summary>
    class BodyStep { public float time = -1f; public Vector3 v0, w0, dv, dw, extV, extW; }

    BodyStep step = new BodyStep();
    RaycastHit hit;
    bool contact;
    float travel, compression, rate, impulse, spin, nextSpin, spinAngle;
    Vector3 normal, r, arm, turn, tyreForce, restPos;
    Quaternion restRot;
    Transform restOf;

    /// <summary>Spin in rev/min, positive when rolling forward.</summary>
    public float RPM { get { return spin * 30f / Mathf.PI; } }

    /// <summary>The current travel: hit.distance − radius, or suspensionTravel in the air.</summary>
    public float SuspensionTravel { get { return travel; } }

    public bool GetGroundHit(out RaycastHit groundHit) { groundHit = hit; return contact; }

    void Start() { travel = suspensionTravel; }

    void FixedUpdate()
    {
        if (rigidBody == null) rigidBody = parentBody();
        if (rigidBody == null || radius <= 0f) return;
        float dt = Time.fixedDeltaTime;
        // The first wheel of a body to run in a step solves all of them; each applies its own.
        if (step.time != Time.time) solveBody(dt);
        if (contact) rigidBody.AddForceAtPosition(normal * (impulse / dt) + tyreForce, hit.point);
        spin = contact ? nextSpin : freeSpin(dt);
        // At most 100 m/s at the tread, so that an unloaded wheel under a large torque stays finite.
        spin = Mathf.Clamp(spin, -100f / radius, 100f / radius);
    }

    void Update()
    {
        if (visualWheel == null) return;
        // A visual wheel that holds this object would carry the ray with it, so it is left alone.
        for (Transform t = transform; t != null; t = t.parent) if (t == visualWheel) return;
        if (restOf != visualWheel)
        {
            // Its pose when first seen, relative to this object, is its pose at zero travel.
            restOf = visualWheel;
            restPos = transform.InverseTransformPoint(visualWheel.position);
            restRot = Quaternion.Inverse(transform.rotation) * visualWheel.rotation;
        }
        spinAngle = (spinAngle + spin * Time.deltaTime * Mathf.Rad2Deg) % 360f;
        visualWheel.position = transform.TransformPoint(restPos) - transform.up * travel;
        visualWheel.rotation = transform.rotation * Quaternion.AngleAxis(spinAngle, Vector3.right) * restRot;
    }

    Rigidbody parentBody()
    {
        Transform t = transform;
        while (t != null && t.gameObject.GetComponent<Rigidbody>() == null) t = t.parent;
        return t == null ? null : t.gameObject.GetComponent<Rigidbody>();
    }

    float getInertia() { return 0.5f * Mathf.Max(mass, 1e-4f) * radius * radius; }

    /// <summary>The spin after a step off the ground (or unloaded): driven, then braked towards 0.</summary>
    float freeSpin(float dt) { return Mathf.MoveTowards(spin + axisTorque * dt / getInertia(), 0f, axisBrake * dt / getInertia()); }

    /// <summary>
    /// Casts the ray, skipping layer 12 (the model's own colliders) and triggers, and measures the
    /// compression and its speed: from the last step while in contact, else from the body's motion.
    /// </summary>
    void sense(float dt, Vector3 com)
    {
        bool was = contact;
        Vector3 up = transform.up, from = transform.position;
        float left = radius + suspensionTravel, done = 0f;
        RaycastHit h;
        contact = false;
        while (left > 0f && Physics.Raycast(from, -up, out h, left, ~(1 << modelLayer)))
        {
            if (!h.collider.isTrigger) { h.distance += done; hit = h; contact = true; break; }
            float past = h.distance + 1e-4f;
            from -= up * past; left -= past; done += past;
        }
        if (!contact || !was) { impulse = 0f; tyreForce = Vector3.zero; }
        if (!contact) { travel = suspensionTravel; compression = rate = 0f; return; }
        normal = hit.normal;
        r = hit.point - com;
        arm = Vector3.Cross(r, normal);
        turn = getTurn(arm);
        float x = radius + suspensionTravel - hit.distance, most = (radius + suspensionTravel) / dt;
        Vector3 v = rigidBody.velocity + Vector3.Cross(rigidBody.angularVelocity, r);
        rate = Mathf.Clamp(was ? (x - compression) / dt : -Vector3.Dot(v, normal), -most, most);
        compression = x;
        travel = hit.distance - radius;
    }

    /// <summary>
    /// Finds the forces of all the body's wheels together, implicitly: for the body's motion at the
    /// end of the step under gravity, the learnt other forces and all the wheel forces (sequential
    /// impulses, started from the last step's). Each suspension force is springPreload +
    /// springRate·compression + damping·compression speed, both at the end of the step, and never
    /// pulls; at rest it equals the wheel's load. The tyre forces are then found from the slips at
    /// the end of the step, and the springs and tyres once more with each other.
    /// </summary>
    void solveBody(float dt)
    {
        Rigidbody rb = rigidBody;
        BodyStep st = step;
        if (Mathf.Abs(Time.time - st.time - dt) < 0.5f * dt)
        {
            st.extV += (rb.velocity - st.v0 - st.dv) * learn;
            st.extW += (rb.angularVelocity - st.w0 - st.dw) * learn;
        }
        else st.extV = st.extW = Vector3.zero;
        st.time = Time.time;
        st.v0 = rb.velocity; st.w0 = rb.angularVelocity;
        st.dv = (rb.useGravity ? Physics.gravity * dt : Vector3.zero) + st.extV;
        st.dw = st.extW;
        Vector3 com = rb.transform.TransformPoint(rb.centerOfMass);
        float im = 1f / Mathf.Max(rb.mass, 1e-6f);
        List<UniversalWheel> ws = new List<UniversalWheel>(rb.GetComponentsInChildren<UniversalWheel>());
        if (!ws.Contains(this)) ws.Add(this);
        ws.RemoveAll(w => w.rigidBody != rb || !w.isActiveAndEnabled);
        foreach (UniversalWheel w in ws)
        {
            w.step = st;
            w.sense(dt, com);
            st.dv += (w.normal * w.impulse + w.tyreForce * dt) * im;
            st.dw += w.turn * w.impulse + getTurn(Vector3.Cross(w.r, w.tyreForce)) * dt;
        }
        ws.RemoveAll(w => !w.contact);
        for (int pass = 0; pass < 2; pass++)
        {
            for (int s = 0; s < sweeps; s++)
                foreach (UniversalWheel w in ws)
                {
                    // u: the contact's speed off the ground at the end of the step; the spring and
                    // damper then give cs·(target − u).
                    float cs = w.damping + w.springRate * dt, p = Mathf.Max(w.springPreload, 0f) * dt;
                    if (cs > 0f)
                    {
                        float u = Vector3.Dot(w.normal, st.dv) + Vector3.Dot(st.dw, w.arm) - w.rate;
                        float target = (w.springPreload + w.springRate * w.compression) / cs, soft = 1f / (dt * cs);
                        p = Mathf.Max(w.impulse + (target - soft * w.impulse - u) / (im + Vector3.Dot(w.arm, w.turn) + soft), 0f);
                    }
                    st.dv += w.normal * ((p - w.impulse) * im);
                    st.dw += w.turn * (p - w.impulse);
                    w.impulse = p;
                }
            foreach (UniversalWheel w in ws)
            {
                Vector3 f = w.tyre(dt, im) - w.tyreForce;
                st.dv += f * (dt * im);
                st.dw += getTurn(Vector3.Cross(w.r, f)) * dt;
                w.tyreForce += f;
            }
        }
    }

    /// <summary>
    /// This step's tyre force and the spin that goes with it (nextSpin), from the slips at the end of
    /// the step that the forces found so far give.
    /// </summary>
    Vector3 tyre(float dt, float im)
    {
        float load = impulse / dt, inertia = getInertia();
        Vector3 fwd = transform.forward - normal * Vector3.Dot(transform.forward, normal);
        nextSpin = freeSpin(dt);
        if (load <= 0f || fwd.magnitude < 1e-3f) return Vector3.zero;
        fwd.Normalize();
        Vector3 side = Vector3.Cross(normal, fwd);
        // The contact's speed at the end of the step, without this tyre's own force.
        Vector3 v = step.v0 + step.dv + Vector3.Cross(step.w0 + step.dw, r);
        v -= (tyreForce * im + Vector3.Cross(getTurn(Vector3.Cross(r, tyreForce)), r)) * dt;
        float vF = Vector3.Dot(v, fwd), vS = Vector3.Dot(v, side);
        // The slip speed that a friction coefficient of 1 takes away in one step: load·dt over the
        // mass that the body shows at the contact along that way (the spin adds radius²/inertia).
        float kFwd = load * dt * inverseMass(fwd, im), kSpin = load * dt * radius * radius / inertia;
        float torque = axisTorque, fx = 0f, spin1 = 0f;
        bool locked = false;
        if (axisBrake > 0f)
        {
            // Held still, the tyre slides at -vF; the brake holds it if it can take that torque.
            fx = friction(forwardCurve, forwardPeak, -vF, kFwd, forwardFrictionCoef, forwardSlipCoef, load);
            float hold = inertia * spin / dt + axisTorque - fx * radius;
            locked = Mathf.Abs(hold) <= axisBrake;
            if (!locked) torque -= axisBrake * Mathf.Sign(hold);
        }
        if (!locked)
        {
            spin1 = spin + torque * dt / inertia;
            fx = friction(forwardCurve, forwardPeak, spin1 * radius - vF, kFwd + kSpin, forwardFrictionCoef, forwardSlipCoef, load);
        }
        float fy = -friction(sidewayCurve, sidewayPeak, vS, load * dt * inverseMass(side, im), sidewayFrictionCoef, sidewaySlipCoef, load);
        // Together the two stay within the friction ellipse.
        float ex = forwardFrictionCoef > 0f ? fx / (load * forwardFrictionCoef) : 0f;
        float ey = sidewayFrictionCoef > 0f ? fy / (load * sidewayFrictionCoef) : 0f;
        float e = Mathf.Sqrt(ex * ex + ey * ey);
        if (e > 1f) { fx /= e; fy /= e; }
        nextSpin = locked ? 0f : spin1 - fx * radius * dt / inertia;
        return fwd * fx + side * fy;
    }

    /// <summary>
    /// The tyre force for a slip speed s0 (m/s), found implicitly: the slip s left after the step
    /// solves s = s0 − k·μ(s), with μ(s) = coef·curve(|s|·slipCoef); the force is load·(s0 − s)/k,
    /// so it never carries the slip past zero. Where the wheel could grip or spin, it grips.
    /// </summary>
    static float friction(FrictionCurve c, float peak, float s0, float k, float coef, float slipCoef, float load)
    {
        float a = Mathf.Abs(s0);
        if (a == 0f || k <= 0f || coef <= 0f || slipCoef <= 0f) return 0f;
        float lo = 0f, hi = a, p = peak / slipCoef;
        if (p < a && p + k * mu(c, p, coef, slipCoef) >= a) hi = p;
        for (int i = 0; i < 24; i++)
        {
            float m = 0.5f * (lo + hi);
            if (m + k * mu(c, m, coef, slipCoef) < a) lo = m; else hi = m;
        }
        return Mathf.Sign(s0) * load * (a - hi) / k;
    }

    /// <summary>The friction coefficient at a slip speed, read between the table's 0.01 steps.</summary>
    static float mu(FrictionCurve c, float s, float coef, float slipCoef)
    {
        // Entry i is read at slip (i + 0.5)·0.01, so that rounding cannot pick its neighbour.
        float x = s * slipCoef * 100f, i = Mathf.Floor(x);
        float a = c.GetFriction((i + 0.5f) * 0.01f), b = c.GetFriction((i + 1.5f) * 0.01f);
        return coef * (a + (b - a) * (x - i));
    }

    static float peakSlip(FrictionCurve c)
    {
        int best = 0;
        for (int i = 1; i < 1000; i++) if (c.GetFriction((i + 0.5f) * 0.01f) > c.GetFriction((best + 0.5f) * 0.01f)) best = i;
        return best * 0.01f;
    }

    /// <summary>The body's change of turn rate per unit of angular impulse t (world).</summary>
    Vector3 getTurn(Vector3 t)
    {
        Quaternion q = rigidBody.transform.rotation * rigidBody.inertiaTensorRotation;
        Vector3 it = rigidBody.inertiaTensor, l = Quaternion.Inverse(q) * t;
        return q * new Vector3(it.x > 0 ? l.x / it.x : 0, it.y > 0 ? l.y / it.y : 0, it.z > 0 ? l.z / it.z : 0);
    }

    /// <summary>The body's speed change at the contact along d per unit of impulse there along d.</summary>
    float inverseMass(Vector3 d, float im)
    {
        Vector3 a = Vector3.Cross(r, d);
        return im + Vector3.Dot(a, getTurn(a));
    }
}

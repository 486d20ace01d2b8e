// Stand-in for BuoyancyForce, the floating component of a third-party buoyancy engine asset (the
// "Buoyancy Toolkit"): not the project's code, a plain working replacement. setRigidbody is the
// project's own extension of the asset.
// Each physics step, for the enabled FluidVolumes of the scene (stubs/FluidVolume.cs), the immersed part
// of BuoyancyCollider (a box, sampled as 8x8 columns along its most upright axis, each immersed by the
// length of its middle line below the surface; or a sphere, whose immersed cap is exact) gives the body:
// - an upward force, weighted as the asset does: WeightFactor x the body's weight x the immersed share of
//   the collider's volume (1: a fully immersed collider just carries the body; 2: it floats half
//   immersed), at the centre of the immersed part, so that a tipped body is righted;
// - a linear drag -DragScalar x immersed share x mass x velocity, and an angular drag
//   -AngularDragScalar x immersed share x inertia x angular velocity. A body's drag from all its
//   BuoyancyForces is capped in each step at what stops it (as the engine's own drag, v *= 1 - drag dt).
using System.Collections.Generic;
using UnityEngine;

public class BuoyancyForce : MonoBehaviour
{
	const int Samples = 8;   // columns along each of a box collider's two most level axes

	/// The collider whose immersed part floats the body (a box or a sphere; usually a trigger).
	public Collider BuoyancyCollider;
	/// The buoyancy of the fully immersed collider, in units of the body's weight.
	public float WeightFactor = 1.5f;
	/// Linear drag (1/s) when fully immersed.
	public float DragScalar = 1f;
	/// Angular drag (1/s) when fully immersed.
	public float AngularDragScalar = 1f;

	Rigidbody body;

	/// The project's extension: the body that the forces go to (else the nearest one on this object or above).
	public void setRigidbody(Rigidbody rb) { body = rb; }

	internal Rigidbody Body()
	{
		if (body) return body;
		for (Transform t = transform; t != null; t = t.parent) {
			Rigidbody b = t.gameObject.GetComponent<Rigidbody>();
			if (b) return b;
		}
		return null;
	}

	// The drag rate (1/s) already given to each body in this step, by frame, so that several floats
	// together do not overshoot.
	static readonly Dictionary<Rigidbody, KeyValuePair<int, Vector2>> dragGiven = new Dictionary<Rigidbody, KeyValuePair<int, Vector2>>(ReferenceEqualityComparer.Instance);

	void Awake()
	{
		if (BuoyancyCollider == null) BuoyancyCollider = GetComponent<Collider>();
	}

	void FixedUpdate()
	{
		Rigidbody rb = Body();
		Collider col = BuoyancyCollider;
		if (!rb || rb.isKinematic || !col || !col.gameObject.activeInHierarchy) return;
		List<FluidVolume> vols = FluidVolume.LiveVolumes();
		if (vols.Count == 0) return;
		FluidVolume.Water[] water = new FluidVolume.Water[vols.Count];
		for (int i = 0; i < water.Length; i++) water[i] = new FluidVolume.Water(vols[i]);

		float volume, immersed;
		Vector3 centre;
		if (col is BoxCollider box) Box(box, water, out volume, out immersed, out centre);
		else if (col is SphereCollider sphere) Sphere(sphere, water, out volume, out immersed, out centre);
		else return;
		if (volume <= 0 || immersed <= 0) return;
		float share = Mathf.Clamp(immersed / volume, 0, 1);

		float mass = rb.mass > 0 ? rb.mass : 1;
		float g = Physics.gravity.magnitude;
		Vector3 up = g > 0 ? -Physics.gravity / g : Vector3.up;
		rb.AddForceAtPosition(up * (WeightFactor * mass * g * share), centre);

		// Drag, capped per body and step at 1/dt (it then stops the body, no more).
		float dt = Time.fixedDeltaTime;
		KeyValuePair<int, Vector2> given;
		Vector2 used = dragGiven.TryGetValue(rb, out given) && given.Key == Time.frameCount ? given.Value : Vector2.zero;
		float k = System.Math.Max(0, System.Math.Min(DragScalar * share, 1 / dt - used.x));
		float ka = System.Math.Max(0, System.Math.Min(AngularDragScalar * share, 1 / dt - used.y));
		dragGiven[rb] = new KeyValuePair<int, Vector2>(Time.frameCount, new Vector2(used.x + k, used.y + ka));
		if (dragGiven.Count > 64) Prune();
		if (k > 0) rb.AddForce(rb.velocity * (-k * mass));
		if (ka > 0) {
			// -ka I w, in the body's principal axes, so that it slows the turn by ka w dt.
			Quaternion q = rb.transform.rotation * rb.inertiaTensorRotation;
			Vector3 lw = Quaternion.Inverse(q) * rb.angularVelocity;
			rb.AddTorque(q * Vector3.Scale(rb.inertiaTensor, lw) * -ka);
		}
	}

	static void Prune()
	{
		List<Rigidbody> old = new List<Rigidbody>();
		foreach (KeyValuePair<Rigidbody, KeyValuePair<int, Vector2>> kv in dragGiven)
			if (!kv.Key || kv.Value.Key != Time.frameCount) old.Add(kv.Key);
		foreach (Rigidbody r in old) dragGiven.Remove(r);
	}

	/// The box as Samples x Samples columns along its axis nearest to the vertical: a column is immersed
	/// by the length of its middle line that lies between the bottom and the surface of the deepest
	/// volume there (exact for a plane that cuts the column's sides), at that length's midpoint.
	static void Box(BoxCollider b, FluidVolume.Water[] water, out float volume, out float immersed, out Vector3 centre)
	{
		Transform t = b.transform;
		Vector3 ls = t.lossyScale;
		Quaternion q = t.rotation;
		Vector3 c = t.TransformPoint(b.center);
		Vector3[] ax = { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
		float[] h = { System.Math.Abs(b.size.x * ls.x) * 0.5f, System.Math.Abs(b.size.y * ls.y) * 0.5f, System.Math.Abs(b.size.z * ls.z) * 0.5f };
		volume = 8 * h[0] * h[1] * h[2];
		immersed = 0;
		centre = c;
		if (volume <= 0) return;
		int v = 0;
		for (int i = 1; i < 3; i++) if (System.Math.Abs(ax[i].y) > System.Math.Abs(ax[v].y)) v = i;
		int u = (v + 1) % 3, w = (v + 2) % 3;
		Vector3 av = ax[v];
		float s = av.y;   // at least 1/sqrt(3) in size
		float area = 4 * h[u] * h[w] / (Samples * Samples);
		Vector3 moment = Vector3.zero;
		for (int i = 0; i < Samples; i++)
			for (int k = 0; k < Samples; k++) {
				Vector3 p = c + ax[u] * (h[u] * ((2 * i + 1f) / Samples - 1)) + ax[w] * (h[w] * ((2 * k + 1f) / Samples - 1));
				float best = 0;
				Vector3 mid = p;
				foreach (FluidVolume.Water wa in water) {
					// The part of p + av t, |t| <= h[v], whose height is between the bottom and the surface.
					float t0 = (wa.bottom - p.y) / s, t1 = (wa.top - p.y) / s;
					if (t0 > t1) { float x = t0; t0 = t1; t1 = x; }
					t0 = System.Math.Max(t0, -h[v]);
					t1 = System.Math.Min(t1, h[v]);
					if (t1 - t0 <= best) continue;
					Vector3 m = p + av * ((t0 + t1) * 0.5f);
					if (!wa.Over(m)) continue;
					best = t1 - t0;
					mid = m;
				}
				if (best <= 0) continue;
				immersed += area * best;
				moment += mid * (area * best);
			}
		if (immersed > 0) centre = moment / immersed;
	}

	/// The sphere's immersed part: the slice between the bottom and the surface of the deepest volume
	/// over its centre, from the caps' volumes and centres.
	static void Sphere(SphereCollider s, FluidVolume.Water[] water, out float volume, out float immersed, out Vector3 centre)
	{
		Transform t = s.transform;
		Vector3 ls = t.lossyScale;
		float r = System.Math.Abs(s.radius) * System.Math.Max(System.Math.Abs(ls.x), System.Math.Max(System.Math.Abs(ls.y), System.Math.Abs(ls.z)));
		Vector3 c = t.TransformPoint(s.center);
		volume = 4f / 3f * (float)System.Math.PI * r * r * r;
		immersed = 0;
		centre = c;
		if (r <= 0) return;
		float bestY = 0;
		foreach (FluidVolume.Water w in water) {
			if (!w.Over(c)) continue;
			float vTop, yTop, vBot, yBot;
			Cap(r, w.top - (c.y - r), out vTop, out yTop);
			Cap(r, w.bottom - (c.y - r), out vBot, out yBot);
			float v = vTop - vBot;
			if (v > immersed) {
				immersed = v;
				bestY = (vTop * yTop - vBot * yBot) / v;   // above the sphere's lowest point
			}
		}
		if (immersed > 0) centre = new Vector3(c.x, c.y - r + bestY, c.z);
	}

	/// The volume of a sphere's lowest part up to height hgt, and the height of its centre.
	static void Cap(float r, float hgt, out float v, out float y)
	{
		float x = System.Math.Max(0, System.Math.Min(hgt, 2 * r));
		v = (float)System.Math.PI * x * x * (3 * r - x) / 3;
		y = x > 0 ? r - 3 * (2 * r - x) * (2 * r - x) / (4 * (3 * r - x)) : 0;
	}
}

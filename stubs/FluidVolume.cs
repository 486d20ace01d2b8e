// Stand-in for FluidVolume and FluidVolumeMessage, the water volume of a third-party buoyancy engine
// asset (the "Buoyancy Toolkit"): not the project's code, a plain working replacement.
// A FluidVolume sits on a water object with a trigger BoxCollider; its surface is the top of that box.
// Each physics step it finds the colliders of the scene's bodies that touch the box (the collider's
// world bounds overlap it, as a Unity trigger would report) and, when one starts or stops touching,
// sends "OnFluidVolumeEnter" / "OnFluidVolumeExit" with a FluidVolumeMessage to the scripts of the
// collider's object and of each of its parents (SendMessageUpwards, as the asset does), and to the
// body's object if it is not among them. BuoyancyForce does the floating (stubs/BuoyancyForce.cs).
using System.Collections.Generic;
using UnityEngine;

/// What a FluidVolume sends with OnFluidVolumeEnter/Exit: the volume and the collider that came in or left.
public struct FluidVolumeMessage
{
	public FluidVolume fluidVolume;
	public Collider collider;

	internal FluidVolumeMessage(FluidVolume fluidVolume, Collider collider)
	{
		this.fluidVolume = fluidVolume;
		this.collider = collider;
	}
}

public class FluidVolume : MonoBehaviour
{
	// The volumes of the scene (added on Awake, dropped on OnDestroy); BuoyancyForce reads them.
	static readonly List<FluidVolume> all = new List<FluidVolume>();

	// The colliders touching this volume, with the body that carries each (made on Awake, so that a copy
	// made by Instantiate has its own).
	Dictionary<Collider, Rigidbody> inside;

	void Awake()
	{
		inside = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
		if (!all.Exists(v => ReferenceEquals(v, this))) all.Add(this);
	}
	void OnDestroy() { all.RemoveAll(v => ReferenceEquals(v, this)); }

	/// The point on the surface straight above or below worldPoint: its y is the top of the box.
	public Vector3 ProjectPointOntoSurface(Vector3 worldPoint)
	{
		return new Vector3(worldPoint.x, SurfaceY(), worldPoint.z);
	}

	internal BoxCollider Box() { return GetComponent<BoxCollider>(); }

	internal float SurfaceY()
	{
		BoxCollider b = Box();
		return b != null ? b.bounds.max.y : transform.position.y;
	}

	/// Whether the volume acts: enabled, active, with an enabled trigger box (a solid box, as TileObject
	/// makes in car mode, is ground, not water).
	internal bool Live()
	{
		if (!this || !enabled || !gameObject.activeInHierarchy) return false;
		BoxCollider b = Box();
		return b != null && b.enabled && b.isTrigger;
	}

	/// The volumes that act now.
	internal static List<FluidVolume> LiveVolumes()
	{
		List<FluidVolume> l = new List<FluidVolume>();
		all.RemoveAll(v => !v);
		foreach (FluidVolume v in all) if (v.Live()) l.Add(v);
		return l;
	}

	/// The water box in a frozen form for one step: world-to-local matrix, centre and half sizes in the
	/// box's own (unscaled) frame, the surface and the bottom heights.
	internal struct Water
	{
		public Matrix4x4 toLocal;
		public Vector3 center, half;
		public float top, bottom;

		public Water(FluidVolume v)
		{
			BoxCollider b = v.Box();
			toLocal = b.transform.worldToLocalMatrix;
			center = b.center;
			half = new Vector3(System.Math.Abs(b.size.x), System.Math.Abs(b.size.y), System.Math.Abs(b.size.z)) * 0.5f;
			Bounds wb = b.bounds;
			top = wb.max.y;
			bottom = wb.min.y;
		}

		/// Whether the world point is over (or under) the box's horizontal extent.
		public bool Over(Vector3 p)
		{
			Vector3 l = toLocal.MultiplyPoint3x4(p) - center;
			return System.Math.Abs(l.x) <= half.x && System.Math.Abs(l.z) <= half.z;
		}

		/// Whether a world box (axis-aligned bounds) touches the water box.
		public bool Touches(Bounds wb)
		{
			Vector3 mn = wb.min, mx = wb.max;
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			for (int i = 0; i < 8; i++) {
				Vector3 p = new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z);
				Vector3 l = toLocal.MultiplyPoint3x4(p) - center;
				if (i == 0) { lo = l; hi = l; continue; }
				lo = new Vector3(System.Math.Min(lo.x, l.x), System.Math.Min(lo.y, l.y), System.Math.Min(lo.z, l.z));
				hi = new Vector3(System.Math.Max(hi.x, l.x), System.Math.Max(hi.y, l.y), System.Math.Max(hi.z, l.z));
			}
			return lo.x <= half.x && hi.x >= -half.x && lo.y <= half.y && hi.y >= -half.y && lo.z <= half.z && hi.z >= -half.z;
		}
	}

	// The colliders of the scene's bodies, found once a frame and shared by the volumes.
	static int candidatesFrame = -1;
	static readonly List<KeyValuePair<Collider, Rigidbody>> candidates = new List<KeyValuePair<Collider, Rigidbody>>();

	/// Each body's box and sphere colliders (triggers too: floats are triggers) on its object and below,
	/// down to objects with their own body; and each BuoyancyForce's collider with its body.
	static List<KeyValuePair<Collider, Rigidbody>> Candidates()
	{
		if (candidatesFrame == Time.frameCount) return candidates;
		candidatesFrame = Time.frameCount;
		candidates.Clear();
		HashSet<Collider> seen = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
		foreach (GameObject g in PlayerLoop.AllObjects()) {
			if (!g.activeInHierarchy) continue;
			foreach (Rigidbody rb in g.GetComponents<Rigidbody>()) AddBodyColliders(rb, seen);
			foreach (BuoyancyForce bf in g.GetComponents<BuoyancyForce>()) {
				if (!bf.enabled) continue;
				Collider c = bf.BuoyancyCollider;
				Rigidbody rb = bf.Body();
				if (c != null && rb != null && Usable(c) && seen.Add(c)) candidates.Add(new KeyValuePair<Collider, Rigidbody>(c, rb));
			}
		}
		return candidates;
	}

	static void AddBodyColliders(Rigidbody rb, HashSet<Collider> seen)
	{
		Stack<Transform> st = new Stack<Transform>();
		st.Push(rb.transform);
		while (st.Count > 0) {
			Transform t = st.Pop();
			if (t != rb.transform && t.gameObject.GetComponent<Rigidbody>() != null) continue;
			if (!t.gameObject.activeInHierarchy) continue;
			foreach (Collider c in t.gameObject.GetComponents<Collider>())
				if (Usable(c) && seen.Add(c)) candidates.Add(new KeyValuePair<Collider, Rigidbody>(c, rb));
			foreach (Transform k in t) st.Push(k);
		}
	}

	static bool Usable(Collider c)
	{
		return c && c.enabled && (c is BoxCollider || c is SphereCollider) && c.gameObject.activeInHierarchy
			&& c.gameObject.GetComponent<FluidVolume>() == null;
	}

	void FixedUpdate()
	{
		if (!Live() || inside == null) return;
		Water w = new Water(this);
		Dictionary<Collider, Rigidbody> now = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
		foreach (KeyValuePair<Collider, Rigidbody> kv in Candidates())
			if (kv.Key && kv.Value && w.Touches(kv.Key.bounds)) now[kv.Key] = kv.Value;

		List<KeyValuePair<Collider, Rigidbody>> entered = new List<KeyValuePair<Collider, Rigidbody>>();
		List<KeyValuePair<Collider, Rigidbody>> left = new List<KeyValuePair<Collider, Rigidbody>>();
		foreach (KeyValuePair<Collider, Rigidbody> kv in now) if (!inside.ContainsKey(kv.Key)) entered.Add(kv);
		foreach (KeyValuePair<Collider, Rigidbody> kv in inside) if (!now.ContainsKey(kv.Key)) left.Add(kv);
		inside.Clear();
		foreach (KeyValuePair<Collider, Rigidbody> kv in now) inside[kv.Key] = kv.Value;

		// Out first, so that a collider that moves from one object's reach to another's keeps counts right.
		foreach (KeyValuePair<Collider, Rigidbody> kv in left) Send("OnFluidVolumeExit", kv.Key, kv.Value);
		foreach (KeyValuePair<Collider, Rigidbody> kv in entered) Send("OnFluidVolumeEnter", kv.Key, kv.Value);
	}

	/// The message to the scripts of the collider's object and its parents, and of the body's object.
	void Send(string method, Collider c, Rigidbody body)
	{
		FluidVolumeMessage msg = new FluidVolumeMessage(this, c);
		List<GameObject> to = new List<GameObject>();
		if (c.gameObject) for (Transform t = c.transform; t != null; t = t.parent) to.Add(t.gameObject);
		if (body && body.gameObject && !to.Exists(g => ReferenceEquals(g, body.gameObject))) to.Add(body.gameObject);
		foreach (GameObject g in to) {
			if (!g) continue;
			foreach (MonoBehaviour m in g.GetComponents<MonoBehaviour>())
				if (m) PlayerLoop.Invoke(m, method, msg);
		}
	}
}

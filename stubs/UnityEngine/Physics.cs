// Stand-in for the Unity engine: the physics (bodies, colliders, raycasts and contacts).
// A Rigidbody integrates its forces once per frame (Physics.Step, semi-implicit Euler, damping as PhysX:
// v *= Clamp01(1 - drag * dt)); its box and sphere colliders are then kept out of the colliders that
// belong to no body or to a kinematic one, by impulses at the contact points and a push along the normals.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial material;

		/// The world box that holds the collider.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// The local bounds of the object's mesh, that a new collider fits itself to.
		internal Bounds MeshBounds() {
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf == null || mf.sharedMesh == null ? new Bounds(Vector3.zero, Vector3.one) : mf.sharedMesh.bounds;
		}

		/// The body that moves this collider: the nearest Rigidbody on its object or above.
		internal Rigidbody Body() {
			for (Transform t = transform; t != null; t = t.parent) {
				Rigidbody b = t.gameObject.GetComponent<Rigidbody>();
				if (b != null) return b;
			}
			return null;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void OnAdded() { Bounds b = MeshBounds(); center = b.center; size = b.size; }

		public override Bounds bounds {
			get {
				Physics.Shape s = Physics.Shape.Of(this);
				return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override void OnAdded() {
			Bounds b = MeshBounds();
			center = b.center;
			radius = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z));
		}

		public override Bounds bounds {
			get { Physics.Shape s = Physics.Shape.Of(this); return new Bounds(s.c, Vector3.one * (2 * s.r)); }
		}
	}

	// Declared by the game's scripts only; they take no part in the physics.
	public class MeshCollider : Collider { }
	public class WheelCollider : Collider { }
	public class ConfigurableJoint : Component { }
	public struct JointSpring { }
	public class PhysicMaterial : Object { }

	public class Rigidbody : Component
	{
		public float mass = 1;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		/// Of the centre of mass, world, m/s.
		public Vector3 velocity;
		/// World, rad/s.
		public Vector3 angularVelocity;
		public Quaternion inertiaTensorRotation = Quaternion.identity;

		Vector3 com, inertia;
		bool comSet, inertiaSet;
		internal Vector3 force, torque;
		// The colliders' centre (local) and size, worked out once a frame while not set.
		int autoFrame = -1;
		Vector3 autoCenter, autoSize;
		bool autoAny, autoSphere;

		void Auto() {
			if (autoFrame == Time.frameCount) return;
			autoFrame = Time.frameCount;
			Bounds b;
			autoAny = Physics.ColliderBounds(this, out b, out autoSphere);
			autoCenter = autoAny ? transform.InverseTransformPoint(b.center) : Vector3.zero;
			autoSize = b.size;
		}

		/// Local (the transform's space); until it is set, the centre of the colliders' bounds.
		public Vector3 centerOfMass {
			get { if (comSet) return com; Auto(); return autoCenter; }
			set { com = value; comSet = true; }
		}

		/// Principal moments (kg m^2); until it is set, those of a solid box (or a lone sphere) of the colliders' size.
		public Vector3 inertiaTensor {
			get {
				if (inertiaSet) return inertia;
				Auto();
				Vector3 s = autoSize;
				if (!autoAny) return Vector3.one;
				if (autoSphere) return Vector3.one * (0.1f * mass * s.x * s.x);
				return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			}
			set { inertia = value; inertiaSet = true; }
		}

		internal Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public void AddForce(Vector3 f) { if (!isKinematic) force += f; }
		public void AddRelativeForce(Vector3 f) { AddForce(transform.TransformDirection(f)); }
		public void AddTorque(Vector3 t) { if (!isKinematic) torque += t; }
		public void AddRelativeTorque(Vector3 t) { AddTorque(transform.TransformDirection(t)); }
		/// A force at a world point: the force, and its torque about the centre of mass.
		public void AddForceAtPosition(Vector3 f, Vector3 position) {
			if (isKinematic) return;
			force += f;
			torque += Vector3.Cross(position - worldCenterOfMass, f);
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public ContactPoint[] contacts = new ContactPoint[0];
		public Collider collider;
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Vector3 relativeVelocity;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float MaxAngularVelocity = 7;   // Unity's default Rigidbody.maxAngularVelocity
		const float Friction = 0.6f;          // Unity's default material
		const int MaxIterations = 100;
		const float Margin = 0.01f;           // Unity's default contactOffset

		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore) {
			if (a == null || b == null) return;
			if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
			return Raycast(origin, direction, out hit, float.PositiveInfinity, ~(1 << 2));   // all layers but "Ignore Raycast"
		}
		/// The nearest box or sphere collider (triggers too, as Unity's default) of the layers in layerMask
		/// along the ray, within maxDistance. A collider that holds the origin is not hit (as Unity).
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = new RaycastHit();
			Vector3 d = direction.normalized;
			if (d.magnitude == 0) return false;
			float best = maxDistance;
			foreach (GameObject g in PlayerLoop.AllObjects()) {
				if ((layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy) continue;
				foreach (Component c in g.components) {
					if (!(c is Collider col) || !Live(col, true)) continue;
					float t; Vector3 n;
					if (!Shape.Of(col).Ray(origin, d, out t, out n) || t > best) continue;
					best = t;
					hit.point = origin + d * t;
					hit.normal = n;
					hit.distance = t;
					hit.collider = col;
				}
			}
			return hit.collider != null;
		}

		/// A box or sphere collider in world space.
		internal struct Shape
		{
			public Collider col;
			public bool box;
			public Vector3 c, h, min, max;   // centre, box half sizes, world bounds
			public Quaternion q;
			public float r;

			public static Shape Of(Collider col) {
				Transform t = col.transform;
				Vector3 ls = t.lossyScale;
				Shape s = new Shape { col = col, q = t.rotation };
				if (col is BoxCollider b) {
					s.box = true;
					s.c = t.TransformPoint(b.center);
					s.h = new Vector3(Math.Abs(b.size.x * ls.x), Math.Abs(b.size.y * ls.y), Math.Abs(b.size.z * ls.z)) * 0.5f;
					Vector3 e = Vector3.zero;
					for (int i = 0; i < 3; i++) e += Abs(s.q * Axis(i)) * s.h.Get(i);
					s.min = s.c - e; s.max = s.c + e;
				} else {
					SphereCollider sc = (SphereCollider)col;
					s.c = t.TransformPoint(sc.center);
					s.r = Math.Abs(sc.radius) * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
					s.min = s.c - Vector3.one * s.r; s.max = s.c + Vector3.one * s.r;
				}
				return s;
			}

			public Vector3 Local(Vector3 p) { return Quaternion.Inverse(q) * (p - c); }
			public Shape Grown(float d) {
				Shape g = this;
				g.h += Vector3.one * d; g.r += d;
				g.min -= Vector3.one * d; g.max += Vector3.one * d;
				return g;
			}
			public Vector3[] Corners() {
				Vector3[] k = new Vector3[8];
				for (int i = 0; i < 8; i++)
					k[i] = c + q * new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
				return k;
			}

			/// Distance along the unit direction d to the surface, from outside only.
			public bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n) {
				t = 0; n = Vector3.zero;
				if (!box) {
					Vector3 m = o - c;
					float bq = Vector3.Dot(m, d), cq = Vector3.Dot(m, m) - r * r;
					if (cq <= 0 || bq > 0) return false;
					float disc = bq * bq - cq;
					if (disc < 0) return false;
					t = -bq - (float)Math.Sqrt(disc);
					n = (o + d * t - c).normalized;
					return true;
				}
				Vector3 lo = Local(o), ld = Quaternion.Inverse(q) * d;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1;
				for (int i = 0; i < 3; i++) {
					float oi = lo.Get(i), di = ld.Get(i), hi = h.Get(i);
					if (Math.Abs(di) < 1e-12f) { if (Math.Abs(oi) > hi) return false; continue; }
					float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
					if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
					if (t1 > tmin) { tmin = t1; axis = i; }
					if (t2 < tmax) tmax = t2;
				}
				if (axis < 0 || tmin > tmax || tmin < 0) return false;
				t = tmin;
				n = q * (Axis(axis) * -Math.Sign(ld.Get(axis)));
				return true;
			}

			/// A point of a body that moved from p0 to p1 against this box: the face it went in by (or the
			/// nearest face when it was already in), the world normal out of it and how deep p1 is.
			public bool Point(Vector3 p0, Vector3 p1, out Vector3 n, out float depth) {
				n = Vector3.zero; depth = 0;
				Vector3 a = Local(p0), b = Local(p1);
				float tmin = 0, tmax = 1;
				int axis = -1;
				for (int i = 0; i < 3; i++) {
					float ai = a.Get(i), di = b.Get(i) - ai, hi = h.Get(i);
					if (Math.Abs(ai) >= hi - 1e-4f && ai * di < 0) {
						// Outside this slab (or on it) at the start and going in: the time it comes in.
						float tin = Math.Max(0, (Math.Abs(ai) - hi) / Math.Abs(di));
						if (tin > 1) return false;
						if (axis < 0 || tin > tmin) { tmin = tin; axis = i; }
					} else if (Math.Abs(ai) > hi) return false;
					if (Math.Abs(di) > 1e-12f) tmax = Math.Min(tmax, (Math.Sign(di) * hi - ai) / di);
				}
				if (tmin > tmax + 1e-6f) return false;
				float sg;
				if (axis < 0) {
					// In already at the start: the face it was nearest to then.
					float least = float.PositiveInfinity;
					for (int i = 0; i < 3; i++) { float pen = h.Get(i) - Math.Abs(a.Get(i)); if (pen < least) { least = pen; axis = i; } }
				}
				sg = a.Get(axis) < 0 ? -1 : 1;
				depth = h.Get(axis) - sg * b.Get(axis);
				if (depth < 0) return false;
				n = q * (Axis(axis) * sg);
				return true;
			}

			/// The point of this box nearest to p, and whether p is inside.
			public Vector3 Closest(Vector3 p, out bool inside) {
				Vector3 l = Local(p);
				Vector3 k = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
				inside = k == l;
				return c + q * k;
			}
		}

		static Vector3 Axis(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }
		static float Get(this Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

		static bool Live(Collider c, bool triggers) {
			return c.enabled && !c.destroyed && (triggers || !c.isTrigger) && (c is BoxCollider || c is SphereCollider) && c.gameObject.activeInHierarchy;
		}

		/// The solid colliders that a body moves: on its object and below, down to objects with their own body.
		static List<Collider> BodyColliders(Rigidbody b) {
			List<Collider> l = new List<Collider>();
			Stack<Transform> st = new Stack<Transform>();
			st.Push(b.transform);
			while (st.Count > 0) {
				Transform t = st.Pop();
				if (t != b.transform && t.gameObject.GetComponent<Rigidbody>() != null) continue;
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components) if (c is Collider col && Live(col, false)) l.Add(col);
				foreach (Transform k in t.children) st.Push(k);
			}
			return l;
		}

		/// The bounds of a body's colliders in its own axes (unscaled, centre in world space); sphere when
		/// there is just one collider, a sphere.
		internal static bool ColliderBounds(Rigidbody body, out Bounds bounds, out bool sphere) {
			bounds = new Bounds();
			bool any = false;
			Quaternion inv = Quaternion.Inverse(body.transform.rotation);
			Vector3 o = body.transform.position;
			List<Collider> cols = BodyColliders(body);
			sphere = cols.Count == 1 && cols[0] is SphereCollider;
			foreach (Collider col in cols) {
				Shape s = Shape.Of(col);
				Vector3[] pts = s.box ? s.Corners() : new Vector3[] { s.c - body.transform.rotation * Vector3.one * s.r, s.c + body.transform.rotation * Vector3.one * s.r };
				foreach (Vector3 p in pts) {
					Vector3 l = inv * (p - o);
					if (!any) { bounds = new Bounds(l, Vector3.zero); any = true; } else bounds.Encapsulate(l);
				}
			}
			if (any) bounds = new Bounds(o + body.transform.rotation * bounds.center, bounds.size);
			return any;
		}

		/// A body's mass and inverse world inertia tensor (rows a, b, c) for one step.
		struct Mass
		{
			public float m;
			Vector3 a, b, c;
			public Mass(Rigidbody body) {
				m = body.mass > 0 ? body.mass : 1;
				Quaternion q = body.transform.rotation * body.inertiaTensorRotation;
				Vector3 i = body.inertiaTensor;
				Vector3 inv = new Vector3(i.x > 0 ? 1 / i.x : 0, i.y > 0 ? 1 / i.y : 0, i.z > 0 ? 1 / i.z : 0);
				// R diag(inv) R^T, R's columns being the principal axes.
				Vector3 x = q * Vector3.right, y = q * Vector3.up, z = q * Vector3.forward;
				a = x * (inv.x * x.x) + y * (inv.y * y.x) + z * (inv.z * z.x);
				b = x * (inv.x * x.y) + y * (inv.y * y.y) + z * (inv.z * z.y);
				c = x * (inv.x * x.z) + y * (inv.y * y.z) + z * (inv.z * z.z);
			}
			/// The angular velocity that the world torque (or angular impulse) t gives.
			public Vector3 Turn(Vector3 t) { return new Vector3(Vector3.Dot(a, t), Vector3.Dot(b, t), Vector3.Dot(c, t)); }
		}

		struct Contact
		{
			public Collider mine, other;
			public Vector3 point, normal, r, t1, t2, wn, w1, w2;   // wn, w1, w2: turn per unit impulse along normal, t1, t2
			public float depth, k, k1, k2, impulse, f1, f2, push;   // k: impulse per unit of point speed
		}

		/// One physics step: every active, non-kinematic body integrates its forces and moves, then is kept
		/// out of the static colliders; OnCollisionEnter/Stay go to the bodies' scripts at the end.
		internal static void Step(float dt) {
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Shape> statics = new List<Shape>();
			foreach (GameObject g in PlayerLoop.AllObjects())
				if (g.activeInHierarchy)
					foreach (Component c in g.components) {
						if (c is Rigidbody rb && !rb.destroyed) bodies.Add(rb);
						else if (c is Collider col && Live(col, false)) {
							Rigidbody owner = col.Body();
							if (owner == null || owner.isKinematic) statics.Add(Shape.Of(col));
						}
					}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			List<KeyValuePair<Rigidbody, Collision>> messages = new List<KeyValuePair<Rigidbody, Collision>>();
			foreach (Rigidbody b in bodies) {
				if (b.isKinematic) { b.force = b.torque = Vector3.zero; continue; }
				Transform t = b.transform;
				Vector3 pos0 = t.position;
				Quaternion rot0 = t.rotation;
				Mass mass = new Mass(b);

				// Velocities: forces, gravity, then damping as PhysX: v *= Clamp01(1 - drag * dt).
				b.velocity += (b.force / mass.m + (b.useGravity ? gravity : Vector3.zero)) * dt;
				b.velocity *= Clamp01(1 - b.drag * dt);
				b.angularVelocity += mass.Turn(b.torque) * dt;
				b.angularVelocity *= Clamp01(1 - b.angularDrag * dt);
				if (b.angularVelocity.magnitude > MaxAngularVelocity) b.angularVelocity = b.angularVelocity.normalized * MaxAngularVelocity;
				b.force = b.torque = Vector3.zero;

				// Positions: the centre of mass moves with the velocity, the body turns about it.
				Vector3 com0 = b.worldCenterOfMass;
				Quaternion turn = Turn(b.angularVelocity, dt);
				Vector3 com1 = com0 + b.velocity * dt;
				t.rotation = Normalize(turn * rot0);
				t.position = com1 - turn * (com0 - pos0);

				Contact[] cs = Contacts(b, pos0, rot0, statics).ToArray();
				if (cs.Length == 0) continue;
				Vector3 v0 = b.velocity;
				Solve(b, cs, com1, new Mass(b), dt);
				Unpush(b, pos0, rot0, statics);
				foreach (Contact c in cs) {
					if (!now.Add((c.mine, c.other))) continue;
					Collision col = new Collision { collider = c.other, relativeVelocity = -v0 };
					col.contacts = Array.ConvertAll(Array.FindAll(cs, x => x.mine == c.mine && x.other == c.other),
						x => new ContactPoint { point = x.point, normal = x.normal, thisCollider = x.mine, otherCollider = x.other });
					messages.Add(new KeyValuePair<Rigidbody, Collision>(b, col));
				}
			}
			HashSet<(Collider, Collider)> before = touching;
			touching = now;
			foreach (KeyValuePair<Rigidbody, Collision> msg in messages) {
				if (!msg.Key) continue;
				string name = before.Contains((msg.Value.contacts[0].thisCollider, msg.Value.collider)) ? "OnCollisionStay" : "OnCollisionEnter";
				foreach (Component c in msg.Key.gameObject.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed) PlayerLoop.Invoke(c, name, msg.Value);
			}
		}

		/// The points of a body's colliders that are in (or went through) a static collider, or within Margin
		/// of it (depth < 0). pos0 and rot0: where the body was before it moved.
		static List<Contact> Contacts(Rigidbody b, Vector3 pos0, Quaternion rot0, List<Shape> statics) {
			List<Contact> l = new List<Contact>();
			Transform t = b.transform;
			Vector3 pos1 = t.position;
			Quaternion back = rot0 * Quaternion.Inverse(t.rotation);
			foreach (Collider col in BodyColliders(b)) {
				Shape s = Shape.Of(col);
				Vector3 p0c = pos0 + back * (s.c - pos1);   // where its centre was before
				Vector3 lo = Min(s.min, s.min + p0c - s.c) - Vector3.one * Margin, hi = Max(s.max, s.max + p0c - s.c) + Vector3.one * Margin;
				foreach (Shape o in statics) {
					if (lo.x > o.max.x || lo.y > o.max.y || lo.z > o.max.z || hi.x < o.min.x || hi.y < o.min.y || hi.z < o.min.z) continue;
					if (ignored.Count > 0 && ignored.Contains((col, o.col))) continue;
					Vector3 n; float depth;
					bool inside;
					if (s.box && o.box) {
						Shape og = o.Grown(Margin), sg = s.Grown(Margin);
						foreach (Vector3 p1 in s.Corners())
							if (og.Point(pos0 + back * (p1 - pos1), p1, out n, out depth)) Add(l, col, o.col, p1 + n * (depth - Margin), n, depth - Margin);
						foreach (Vector3 p in o.Corners())
							if (sg.Point(p, p, out n, out depth)) Add(l, col, o.col, p, -n, depth - Margin);
					} else if (o.box) {
						Vector3 k = o.Closest(s.c, out inside);
						float dist = (s.c - k).magnitude;
						if (!inside && dist > 1e-6f) {
							if (dist < s.r + Margin) Add(l, col, o.col, k, (s.c - k) / dist, s.r - dist);
							// Through the box in one step: the centre as a point against the box grown by the radius.
							else if ((s.c - p0c).magnitude > s.r && o.Grown(s.r).Point(p0c, s.c, out n, out depth)) Add(l, col, o.col, s.c + n * (depth - s.r), n, depth);
						} else if (o.Point(p0c, s.c, out n, out depth)) Add(l, col, o.col, s.c + n * depth, n, depth + s.r);
					} else if (s.box) {
						Vector3 k = s.Closest(o.c, out inside);
						float dist = (k - o.c).magnitude;
						if (dist < o.r + Margin) Add(l, col, o.col, k, dist > 1e-6f ? (k - o.c) / dist : (s.c - o.c).normalized, o.r - dist);
					} else {
						Vector3 d = s.c - o.c;
						float dist = d.magnitude;
						if (dist < s.r + o.r + Margin) Add(l, col, o.col, o.c + d.normalized * o.r, d.normalized, s.r + o.r - dist);
					}
				}
			}
			return l;
		}

		static void Add(List<Contact> l, Collider mine, Collider other, Vector3 point, Vector3 normal, float depth) {
			l.Add(new Contact { mine = mine, other = other, point = point, normal = normal, depth = depth });
		}

		/// Impulses at the contacts (no bounce, Coulomb friction) that stop the points going in; then the
		/// same on a separate velocity that, applied over one step, moves and turns the body out of the colliders.
		/// Each is swept over the contacts until it settles.
		static void Solve(Rigidbody b, Contact[] cs, Vector3 com, Mass mass, float dt) {
			for (int i = 0; i < cs.Length; i++) {
				ref Contact c = ref cs[i];
				c.r = c.point - com;
				c.t1 = Vector3.Cross(c.normal, Math.Abs(c.normal.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
				c.t2 = Vector3.Cross(c.normal, c.t1);
				c.wn = mass.Turn(Vector3.Cross(c.r, c.normal));
				c.w1 = mass.Turn(Vector3.Cross(c.r, c.t1));
				c.w2 = mass.Turn(Vector3.Cross(c.r, c.t2));
				c.k = 1 / (1 / mass.m + Vector3.Dot(c.normal, Vector3.Cross(c.wn, c.r)));
				c.k1 = 1 / (1 / mass.m + Vector3.Dot(c.t1, Vector3.Cross(c.w1, c.r)));
				c.k2 = 1 / (1 / mass.m + Vector3.Dot(c.t2, Vector3.Cross(c.w2, c.r)));
			}
			Vector3 v = b.velocity, w = b.angularVelocity;
			float im = 1 / mass.m, tol = 1e-6f * mass.m * gravity.magnitude * dt, change = float.PositiveInfinity;
			for (int it = 0; it < MaxIterations && change > tol; it++) {
				change = 0;
				for (int i = 0; i < cs.Length; i++) {
					ref Contact c = ref cs[i];
					// A point short of the surface may close the gap in this step, no more.
					float j = Math.Max(c.impulse + (Math.Min(c.depth, 0) / dt - Vector3.Dot(v + Vector3.Cross(w, c.r), c.normal)) * c.k, 0);
					change = Math.Max(change, Math.Abs(j - c.impulse));
					v += c.normal * ((j - c.impulse) * im); w += c.wn * (j - c.impulse);
					c.impulse = j;
					// Friction within the cone of the normal impulse.
					Vector3 vp = v + Vector3.Cross(w, c.r);
					float f1 = c.f1 - Vector3.Dot(vp, c.t1) * c.k1, f2 = c.f2 - Vector3.Dot(vp, c.t2) * c.k2;
					float fm = (float)Math.Sqrt(f1 * f1 + f2 * f2), max = Friction * c.impulse;
					if (fm > max) { f1 *= max / fm; f2 *= max / fm; }
					change = Math.Max(change, Math.Abs(f1 - c.f1) + Math.Abs(f2 - c.f2));
					v += (c.t1 * (f1 - c.f1) + c.t2 * (f2 - c.f2)) * im; w += c.w1 * (f1 - c.f1) + c.w2 * (f2 - c.f2);
					c.f1 = f1; c.f2 = f2;
				}
			}
			b.velocity = v;
			b.angularVelocity = w;
			// Out of the colliders: each point at depth/dt along its normal (one short of the surface
			// not further in than its gap).
			Vector3 pv = Vector3.zero, pw = Vector3.zero;
			change = float.PositiveInfinity;
			for (int it = 0; it < MaxIterations && change > 1e-7f * mass.m; it++) {
				change = 0;
				for (int i = 0; i < cs.Length; i++) {
					ref Contact c = ref cs[i];
					float j = Math.Max(c.push + (c.depth / dt - Vector3.Dot(pv + Vector3.Cross(pw, c.r), c.normal)) * c.k, 0);
					change = Math.Max(change, Math.Abs(j - c.push) * dt);
					pv += c.normal * ((j - c.push) * im); pw += c.wn * (j - c.push);
					c.push = j;
				}
			}
			Transform t = b.transform;
			Quaternion turn = Turn(pw, dt);
			Vector3 pos = t.position;
			t.rotation = Normalize(turn * t.rotation);
			t.position = com + pv * dt + turn * (pos - com);
		}

		/// A plain push out, deepest point first, for what is still in after Solve (or was turned in by it).
		static void Unpush(Rigidbody b, Vector3 pos0, Quaternion rot0, List<Shape> statics) {
			List<Contact> left = Contacts(b, pos0, rot0, statics);
			left.Sort((x, y) => y.depth.CompareTo(x.depth));
			Vector3 push = Vector3.zero;
			foreach (Contact c in left) {
				float rest = c.depth - Vector3.Dot(push, c.normal);
				if (rest > 0) push += c.normal * rest;
			}
			b.transform.position += push;
		}

		static Quaternion Turn(Vector3 w, float dt) { return Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w); }

		static float Clamp01(float f) { return f < 0 ? 0 : f > 1 ? 1 : f; }
		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		static Quaternion Normalize(Quaternion q) {
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return n > 0 ? new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n) : Quaternion.identity;
		}
	}
}

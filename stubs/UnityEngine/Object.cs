// Stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objName;
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = !a, bn = !b;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && !this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		internal virtual void OnDestroyed() { destroyed = true; }

		/// <summary>
		/// Destroy acts at once, so the object reads as null on the very next line. Unity instead
		/// destroys it after the current Update loop.
		/// </summary>
		public static void Destroy(Object o) { if (o) o.OnDestroyed(); }
		/// <summary>
		/// The delay t is ignored and the object goes at once. Unity destroys it only after t
		/// seconds.
		/// </summary>
		public static void Destroy(Object o, float t) { Destroy(o); }
		public static void DestroyImmediate(Object o) { Destroy(o); }

		/// A copy of a game object (or of a component's game object) with its whole hierarchy; references
		/// inside the copied hierarchy point at the copies. Other objects are copied by value.
		public static void DontDestroyOnLoad(Object o) {
			GameObject g = o is Component c ? c.gameObject : o as GameObject;
			if (g != null) PlayerLoop.kept.Add(g.transform.root.gameObject);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T copy = Instantiate(original);
			Transform t = copy is Component c ? c.transform : (copy as GameObject).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object {
			if (original is GameObject g) return (T)(Object)CloneTree(g);
			if (original is Component c) {
				int i = c.go.components.IndexOf(c);
				return (T)(Object)CloneTree(c.go).components[i];
			}
			return (T)original.Clone();
		}

		internal virtual Object Clone() { Object o = (Object)MemberwiseClone(); return o; }

		static GameObject CloneTree(GameObject original) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneObjects(original, null, map);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Value is Component c && !(c is Transform)) PlayerLoop.Added(c, false);
			return copy;
		}
		static GameObject CloneObjects(GameObject o, Transform parent, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(o.name);
			RectTransform.CopyTo(o.transform, g);
			g.tag = o.tag;
			g.layer = o.layer;
			g.SetActive(o.activeSelf);
			if (parent != null) g.transform.SetParent(parent, false);
			g.transform.localPosition = o.transform.localPosition;
			g.transform.localRotation = o.transform.localRotation;
			g.transform.localScale = o.transform.localScale;
			map[o] = g;
			map[o.transform] = g.transform;
			foreach (Component c in o.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform t in o.transform.children) CloneObjects(t.gameObject, g.transform, map);
			return g;
		}
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object v = f.GetValue(from);
					if (v is Object ov && map.TryGetValue(ov, out Object nv)) v = nv;
					else if (v is Array a && a.GetType().GetElementType().IsSubclassOf(typeof(Object))) {
						Array na = (Array)a.Clone();
						for (int i = 0; i < na.Length; i++)
							if (na.GetValue(i) is Object e && map.TryGetValue(e, out Object ne)) na.SetValue(ne, i);
						v = na;
					}
					f.SetValue(to, v);
				}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool isActive = true;

		public Transform transform { get; private set; }
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			if (!PlayerLoop.assetMode) PlayerLoop.roots.Add(this);
		}
		public GameObject(string name, params Type[] types) : this(name) {
			foreach (Type t in types) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return isActive; } }
		public bool activeInHierarchy { get { return isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) { isActive = value; }
		/// The engine's older name of activeSelf / SetActive.
		public bool active { get { return isActive; } set { isActive = value; } }

		public Component AddComponent(Type t) {
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			if (c is Transform nt) {
				// A RectTransform takes the place of the object's Transform.
				Transform old = transform;
				nt.localPosition = old.localPosition;
				nt.localRotation = old.localRotation;
				nt.localScale = old.localScale;
				transform = nt;
				components[0] = nt;
				Transform p = old.parent;
				if (p != null) p.children[p.children.IndexOf(old)] = nt;
				nt.Adopt(p, old.children);
				return c;
			}
			components.Add(c);
			if (!PlayerLoop.assetMode) PlayerLoop.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t) {
			foreach (Component c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) {
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() {
			List<T> l = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T t) l.Add(t);
			return l.ToArray();
		}
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string method) { SendMessage(method, null); }
		/// <summary>
		/// A message that no component answers is passed over silently. Unity's SendMessage by
		/// default logs an error when there is no receiver.
		/// </summary>
		public void SendMessage(string method, object value) {
			foreach (Component c in components.ToArray()) if (!c.destroyed) PlayerLoop.Invoke(c, method, value);
		}

		public static GameObject Find(string name) {
			if (name.Contains("/")) {
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject r in PlayerLoop.Roots())
					if (r.name == parts[0] && r.activeSelf) {
						Transform t = r.transform.Find(parts[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in PlayerLoop.AllObjects()) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		/// The active objects of the scene with that tag.
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject g in PlayerLoop.AllObjects()) if (g.tag == tag && g.activeInHierarchy) l.Add(g);
			return l.ToArray();
		}

		internal override void OnDestroyed() {
			if (destroyed) return;
			base.OnDestroyed();
			foreach (Component c in components.ToArray()) c.OnDestroyed();
			foreach (Transform t in transform.children.ToArray()) t.gameObject.OnDestroyed();
			if (transform.parent != null) transform.parent.children.Remove(transform);
			PlayerLoop.roots.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component[] GetComponents(Type t) { return Array.FindAll(go.GetComponents<Component>(), c => t.IsInstanceOfType(c)); }
		public T GetComponentInChildren<T>() { T[] a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		/// The object's own components and those of its active children (all with includeInactive),
		/// as the engine of this game searched them.
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> l = new List<T>(GetComponents<T>());
			foreach (Transform c in transform.children) Collect(c, l, includeInactive);
			return l.ToArray();
		}
		static void Collect<T>(Transform t, List<T> l, bool includeInactive) {
			if (!includeInactive && !t.gameObject.activeSelf) return;
			l.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform c in t.children) Collect(c, l, includeInactive);
		}
		public void SendMessage(string method) { go.SendMessage(method, null); }
		public void SendMessage(string method, object value) { go.SendMessage(method, value); }
		/// The message to this object and each of its parents.
		public void SendMessageUpwards(string method) { SendMessageUpwards(method, null); }
		public void SendMessageUpwards(string method, object value) {
			for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(method, value);
		}

		internal virtual void OnAdded() { }

		internal override void OnDestroyed() {
			if (destroyed) return;
			base.OnDestroyed();
			if (this is Transform) return;
			go.components.Remove(this);
			PlayerLoop.Invoke(this, "OnDestroy", null);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine c = new Coroutine(this, routine);
			PlayerLoop.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopAllCoroutines() { PlayerLoop.coroutines.RemoveAll(c => c.owner == this); }
		/// <summary>
		/// The delay is ignored and the method runs at once. Unity calls it after the given time in
		/// seconds.
		/// </summary>
		public void Invoke(string method, float time) { PlayerLoop.Invoke(this, method, null); }
	}

	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }
	public class WaitForSeconds : YieldInstruction {
		internal float until;
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	/// A running coroutine: it goes on each frame once what it waits for has come.
	public class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waiting;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		bool Ready() {
			if (waiting is WWW w) return w.isDone;
			if (waiting is WaitForSeconds s) return Time.time >= s.until;
			if (waiting is Coroutine c) return c.done;
			return true;
		}

		internal void Step() {
			while (!done && Ready()) {
				waiting = null;
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
					stack.Clear();
				}
				if (!more) {
					if (stack.Count > 0) stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				if (top.Current is IEnumerator inner) { stack.Push(inner); continue; }
				waiting = top.Current;
				return;
			}
		}
	}

	public class Transform : Component, System.Collections.IEnumerable
	{
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentT; }
			set { SetParent(value, true); }
		}

		internal void Adopt(Transform p, List<Transform> kids) {
			parentT = p;
			children.AddRange(kids);
			foreach (Transform k in kids) k.parentT = this;
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentT != null) parentT.children.Remove(this);
			else PlayerLoop.roots.Remove(gameObject);
			parentT = p;
			if (p != null) p.children.Add(this);
			else PlayerLoop.roots.Add(gameObject);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public System.Collections.IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentT == null ? m : parentT.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 lossyScale {
			get {
				if (parentT == null) return localScale;
				Vector3 p = parentT.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public void LookAt(Vector3 target) {
			Vector3 d = target - position;
			if (d.magnitude > 0) rotation = Quaternion.LookRotation(d, Vector3.up);
		}
		public void LookAt(Transform target) { LookAt(target.position); }
		/// Turns by Euler angles (degrees) about the object's own axes.
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		/// Turns by an angle (degrees) about an axis of the object's own frame.
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
		/// The engine's older form: an angle in radians about an axis of the object's own frame.
		public void RotateAroundLocal(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg); }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
		public Vector3 InverseTransformVector(Vector3 v) { return worldToLocalMatrix.MultiplyVector(v); }
	}

	/// The objects of the running scene, and the calls of the player loop by name.
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Component> starting = new List<Component>();
		internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		/// While set, new objects are assets: outside the scene, and their components not woken.
		internal static bool assetMode;
		/// Builds the objects of a level; the host sets it. Application.LoadLevel runs it at the end of the frame.
		public static Action<int> sceneBuilder;
		internal static int pendingLevel = -1;

		public static GameObject[] Roots() { return roots.ToArray(); }

		public static List<GameObject> AllObjects() {
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject r in roots.ToArray()) Add(r.transform, l);
			return l;
		}
		static void Add(Transform t, List<GameObject> l) {
			l.Add(t.gameObject);
			foreach (Transform c in t.children) Add(c, l);
		}

		/// A component joins the scene: a new one fits itself to its object, a copy keeps its values.
		internal static void Added(Component c, bool fresh = true) {
			if (fresh) c.OnAdded();
			if (c is MonoBehaviour) {
				// Awake is sent even when the object is inactive. Unity holds Awake back until the
				// object is first activated.
				Invoke(c, "Awake", null);
				starting.Add(c);
			}
		}

		/// Calls a message method (public or not) on a component; false when it has none.
		public static bool Invoke(Component c, string method, object value) {
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != method) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length > 1) continue;
					try {
						m.Invoke(c, ps.Length == 0 ? null : new object[] { value });
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException);
					}
					return true;
				}
			}
			return false;
		}

		static void Call(string method, bool skipStarting) {
			foreach (GameObject g in AllObjects())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is Behaviour b && b.enabled && !c.destroyed && !(skipStarting && starting.Contains(c))) Invoke(c, method, null);
		}

		/// One frame: Start for the components added since the last one, FixedUpdate, Update, the
		/// coroutines, LateUpdate, OnPreCull and OnGUI; then the level that was asked for, if any.
		public static void Frame() {
			// Each frame counts as exactly fixedDeltaTime, scaled by timeScale. Unity measures
			// deltaTime from real elapsed time.
			Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
			Time.unscaledDeltaTime = Time.fixedDeltaTime;
			foreach (Component c in starting.ToArray()) {
				starting.Remove(c);
				if (c && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy) Invoke(c, "Start", null);
				else if (c) starting.Add(c);
			}
			// FixedUpdate runs exactly once a frame. In Unity it may run zero or several times a
			// frame to keep pace with real time.
			if (Time.timeScale > 0) { Call("FixedUpdate", true); Physics.Step(Time.fixedDeltaTime); }
			Call("Update", true);
			foreach (Coroutine co in coroutines.ToArray()) {
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
				co.Step();
				if (co.done) coroutines.Remove(co);
			}
			Call("LateUpdate", true);
			Call("OnPreCull", true);
			GUI.BeginFrame();
			// OnGUI is called once a frame. Unity calls it once for each GUI event, often several
			// times a frame.
			Call("OnGUI", true);
			Time.time += Time.deltaTime;
			Time.unscaledTime += Time.unscaledDeltaTime;
			Time.frameCount++;
			if (pendingLevel >= 0) {
				int level = pendingLevel;
				pendingLevel = -1;
				LoadNow(level);
			}
		}

		/// A new start: every object goes, those kept on load too, with the input, the time and the quit request.
		public static void Reset() {
			kept.Clear();
			LoadNow(-1);
			starting.Clear();
			coroutines.Clear();
			pendingLevel = -1;
			Application.quitRequested = false;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			Input.Reset();
			PlayerPrefs.Reload();
		}

		/// The end of the program: OnApplicationQuit on every component.
		public static void Quit() {
			foreach (GameObject g in AllObjects())
				foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Invoke(c, "OnApplicationQuit", null);
		}

		/// Destroys the scene's objects (except those kept on load) and builds the level.
		public static void LoadNow(int level) {
			foreach (GameObject g in roots.ToArray()) if (!kept.Contains(g)) Object.Destroy(g);
			starting.RemoveAll(c => !c);
			coroutines.RemoveAll(c => !c.owner);
			Application.loadedLevel = level;
			if (sceneBuilder != null && level >= 0) sceneBuilder(level);
			foreach (GameObject g in AllObjects())
				foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Invoke(c, "OnLevelWasLoaded", level);
		}
	}
}

// Stand-in for the Unity engine: prefabs, sprites and materials written as text, the assets that
// Resources.Load makes of them, and AssetBundle (a product file that holds named prefabs in the same form).
//
// The prefab form: one statement a line; blank lines and lines starting with # are skipped.
//   object NAME          the root object (first statement)
//   child PATH           a descendant, by its path under the root ("Fill Area/Fill"); made if missing
//   component TYPE       adds a component to the current object (full or short type name, engine or game
//                        script); "component RectTransform" turns its Transform into a RectTransform
//   KEY VALUE            sets a field or property of the current component; on an object (before any
//                        component): active, tag, layer, name, position, rotation (Euler degrees), scale
// Values: numbers, true/false, enum names, "quoted strings" (\n for a new line), Vector2/3/4, Rect and
// Color as numbers separated by spaces, RectOffset as left right top bottom, @PATH for an object of the
// prefab (@ alone is the root; a component field gets that object's component of its type),
// res:PATH for a resource (Resources.Load), bundle:NAME for an asset of an earlier section of the same
// bundle, Cube for the built-in cube mesh, null; arrays and lists as items separated by ';'.
// A .sprite file (texture res:PATH, rect x y w h) and a .mat file (color r g b a, mainTexture res:PATH,
// renderQueue N) are KEY VALUE lines of a Sprite and a Material; an image asked for as a Sprite is a
// Sprite of the whole image.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
	/// Reads the text forms of prefabs, sprites and materials into assets (outside the scene).
	internal static class Prefab
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		/// Resources.Load's part: a .prefab gives its root object, or the root's component of the type asked
		/// for; a .sprite, or an image asked for as a Sprite, gives a Sprite; a .mat gives a Material.
		/// Each file is read once. Null when the file is none of these or has nothing of that type.
		internal static Object Asset(string file, Type type) {
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			Object o;
			if (ext == ".prefab") o = Cached(file, () => Load(File.ReadAllText(file), name));
			else if (ext == ".sprite") o = Cached(file, () => SetMembers(new Sprite { name = name }, File.ReadAllText(file), name));
			else if (ext == ".mat") o = Cached(file, () => SetMembers(NewMaterial(name), File.ReadAllText(file), name));
			else if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && type == typeof(Sprite)) o = Cached(file + "#sprite", () => SpriteOf(File.ReadAllBytes(file), name));
			else return null;
			return Pick(o, type);
		}

		static Object Cached(string key, Func<Object> make) {
			if (cache.TryGetValue(key, out Object o) && o) return o;
			o = make();
			if (o != null) cache[key] = o;
			return o;
		}

		/// The asset as the type asked for: itself, or a prefab root's component of that type.
		internal static Object Pick(Object o, Type type) {
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
			return null;
		}

		/// A Sprite covering the whole of an image.
		internal static Sprite SpriteOf(byte[] image, string name) {
			Texture2D t = new Texture2D(2, 2);
			t.LoadImage(image);
			t.name = name;
			Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}

		static Material NewMaterial(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

		/// A plain asset (a Sprite or a Material) from KEY VALUE lines.
		internal static Object SetMembers(Object o, string text, string source) {
			int n = 0;
			foreach (string raw in text.Split('\n')) {
				n++;
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				Split(line, out string key, out string value);
				try {
					SetMember(o, key, value, null);
				} catch (Exception e) {
					Debug.LogError(source + " line " + n + ": " + e.Message);
				}
			}
			if (o is Sprite s) {
				if (s.texture == null) s.texture = new Texture2D(4, 4) { name = s.name };
				if (s.rect.width == 0 || s.rect.height == 0) s.rect = new Rect(0, 0, s.texture.width, s.texture.height);
			}
			return o;
		}

		/// Builds a prefab as an asset: its objects are not in the scene and its components are not woken.
		internal static GameObject Load(string text) { return Load(text, "prefab"); }

		internal static GameObject Load(string text, string source) {
			bool was = PlayerLoop.assetMode;
			PlayerLoop.assetMode = true;
			try {
				return Build(text, source);
			} finally {
				PlayerLoop.assetMode = was;
			}
		}

		struct Setting { public object target; public string key, value; public int line; }

		static GameObject Build(string text, string source) {
			GameObject root = null;
			object target = null;
			List<Setting> settings = new List<Setting>();
			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				Split(line, out string key, out string value);
				try {
					if (key == "object") {
						if (root != null) throw new FormatException("a prefab has one root object; use child PATH");
						root = new GameObject(Unquote(value));
						target = root;
					} else if (root == null) {
						throw new FormatException("the first statement must be: object NAME");
					} else if (key == "child") {
						target = Child(root, Unquote(value));
					} else if (key == "component") {
						GameObject g = target is Component c ? c.gameObject : (GameObject)target;
						target = AddComponent(g, value);
					} else {
						settings.Add(new Setting { target = target, key = key, value = value, line = i + 1 });
					}
				} catch (Exception e) {
					Debug.LogError(source + " line " + (i + 1) + ": " + e.Message);
				}
			}
			// Values are set once every object and component exists, so that references may point forward.
			foreach (Setting s in settings) {
				try {
					if (s.target is GameObject g) SetObject(g, s.key, s.value);
					else SetMember(s.target, s.key, s.value, root);
				} catch (Exception e) {
					Debug.LogError(source + " line " + s.line + ": " + (e is TargetInvocationException t ? t.InnerException : e).Message);
				}
			}
			return root;
		}

		static void Split(string line, out string key, out string value) {
			int sp = line.IndexOfAny(new[] { ' ', '\t' });
			key = sp < 0 ? line : line.Substring(0, sp);
			value = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		}

		static GameObject Child(GameObject root, string path) {
			Transform t = root.transform;
			foreach (string part in path.Split('/')) {
				Transform found = t.Find(part);
				if (found == null) {
					GameObject g = new GameObject(part);
					g.transform.SetParent(t, false);
					found = g.transform;
				}
				t = found;
			}
			return t.gameObject;
		}

		static Component AddComponent(GameObject g, string typeName) {
			Type t = FindType(typeName);
			if (t == null || !typeof(Component).IsAssignableFrom(t)) throw new FormatException("no component type " + typeName);
			if (typeof(Transform).IsAssignableFrom(t)) return t.IsInstanceOfType(g.transform) ? g.transform : g.AddComponent(t);
			Component c = g.AddComponent(t);
			if (c is Graphic || c is Selectable || c is Canvas) RectTransform.Ensure(g);
			return c;
		}

		/// A type by its full name, else by its short name (a component type), in the loaded assemblies.
		internal static Type FindType(string name) {
			if (types.TryGetValue(name, out Type found)) return found;
			List<Assembly> asms = Assemblies();
			foreach (Assembly a in asms) {
				found = a.GetType(name);
				if (found != null) break;
			}
			if (found == null)
				foreach (Assembly a in asms) {
					string an = a.GetName().Name;
					if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
					Type[] ts;
					try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
					foreach (Type t in ts)
						if (t.Name == name && typeof(Component).IsAssignableFrom(t)) {
							if (found == null) found = t;
							else Debug.LogWarning("prefab: component name " + name + " is ambiguous (" + found.FullName + ", " + t.FullName + "); " + found.FullName + " is used");
						}
				}
			if (found != null) types[name] = found;
			return found;
		}

		static bool referencesLoaded;
		static List<Assembly> Assemblies() {
			if (!referencesLoaded) {
				referencesLoaded = true;
				Assembly entry = Assembly.GetEntryAssembly();
				if (entry != null)
					foreach (AssemblyName n in entry.GetReferencedAssemblies())
						try { Assembly.Load(n); } catch (Exception) { }
			}
			List<Assembly> l = new List<Assembly> { typeof(Object).Assembly };
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) if (a != l[0]) l.Add(a);
			return l;
		}

		static void SetObject(GameObject g, string key, string value) {
			switch (key) {
				case "active": g.SetActive((bool)Convert(value, typeof(bool), null)); break;
				case "tag": g.tag = Unquote(value); break;
				case "layer": g.layer = int.Parse(value, CultureInfo.InvariantCulture); break;
				case "name": g.name = Unquote(value); break;
				case "position": case "localPosition": g.transform.localPosition = (Vector3)Convert(value, typeof(Vector3), null); break;
				case "rotation": case "localRotation": case "localEulerAngles": g.transform.localRotation = (Quaternion)Convert(value, typeof(Quaternion), null); break;
				case "scale": case "localScale": g.transform.localScale = (Vector3)Convert(value, typeof(Vector3), null); break;
				default: throw new FormatException("an object has no " + key + " (add a component line first?)");
			}
		}

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// Sets a field or a property (with a setter) of the target by name (exact, else in any case).
		internal static void SetMember(object target, string key, string value, GameObject root) {
			foreach (bool anyCase in new[] { false, true }) {
				StringComparison cmp = anyCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
				for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
						if (string.Equals(f.Name, key, cmp)) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
					foreach (PropertyInfo p in t.GetProperties(Members | BindingFlags.DeclaredOnly))
						if (string.Equals(p.Name, key, cmp) && p.CanWrite && p.GetIndexParameters().Length == 0) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
				}
			}
			throw new FormatException(target.GetType().Name + " has no field or property " + key);
		}

		/// The engine's built-in cube mesh: 1 m a side, centred on the origin.
		static Mesh Cube() {
			Vector3[] v = new Vector3[8];
			for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
			Mesh m = new Mesh { name = "Cube", vertices = v };
			m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
			m.RecalculateBounds();
			m.RecalculateNormals();
			return m;
		}

		/// A value of the text form as the type t.
		internal static object Convert(string s, Type t, GameObject root) {
			if (t == typeof(string)) return Unquote(s);
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				string[] items = s.Trim().Length == 0 ? new string[0] : s.Split(';');
				IList l = t.IsArray ? Array.CreateInstance(e, items.Length) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Length; i++) {
					object v = Convert(items[i].Trim(), e, root);
					if (t.IsArray) l[i] = v; else l.Add(v);
				}
				return l;
			}
			if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? true
				: s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase) ? (object)false : throw new FormatException("not a bool: " + s);
			if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
			if (t.IsPrimitive) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2)) { float[] f = Floats(s, 2, 2); return new Vector2(f[0], f[1]); }
			if (t == typeof(Vector3)) { float[] f = Floats(s, 2, 3); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0); }
			if (t == typeof(Vector4)) { float[] f = Floats(s, 4, 4); return new Vector4(f[0], f[1], f[2], f[3]); }
			if (t == typeof(Rect)) { float[] f = Floats(s, 4, 4); return new Rect(f[0], f[1], f[2], f[3]); }
			if (t == typeof(Quaternion)) {
				float[] f = Floats(s, 3, 4);
				return f.Length == 3 ? Quaternion.Euler(new Vector3(f[0], f[1], f[2])) : new Quaternion(f[0], f[1], f[2], f[3]);
			}
			if (t == typeof(Color)) {
				if (s.StartsWith("#")) {
					uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
					if (s.Length == 7) v = (v << 8) | 0xFF;
					return new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
				}
				float[] f = Floats(s, 3, 4);
				return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1);
			}
			if (t == typeof(RectOffset)) { float[] f = Floats(s, 4, 4); return new RectOffset((int)f[0], (int)f[1], (int)f[2], (int)f[3]); }
			if (t == typeof(Shader)) return Shader.Find(Unquote(s));
			if (t == typeof(Mesh) && s == "Cube") return Cube();
			if (typeof(Object).IsAssignableFrom(t)) {
				if (s == "null" || s.Length == 0) return null;
				if (s.StartsWith("res:")) {
					Object o = Resources.Load(s.Substring(4), t);
					if (o == null) throw new FormatException("no resource " + s.Substring(4) + " of type " + t.Name);
					return o;
				}
				if (s.StartsWith("bundle:")) {
					Object o = AssetBundle.loading == null ? null : AssetBundle.loading.LoadAsset(s.Substring(7), t);
					if (o == null) throw new FormatException("no asset " + s.Substring(7) + " of type " + t.Name + " before it in the bundle");
					return o;
				}
				if (s.StartsWith("@")) {
					if (root == null) throw new FormatException("@ references are for prefabs only");
					string path = s.Substring(1).Trim();
					Transform tr = path.Length == 0 ? root.transform : root.transform.Find(path);
					if (tr == null) throw new FormatException("no object " + path + " in the prefab");
					if (t.IsInstanceOfType(tr.gameObject)) return tr.gameObject;
					Component c = typeof(Component).IsAssignableFrom(t) ? tr.gameObject.GetComponent(t) : null;
					if (c == null) throw new FormatException("no " + t.Name + " on " + path);
					return c;
				}
				throw new FormatException("a reference is @PATH, res:PATH or null: " + s);
			}
			throw new FormatException("no text form for " + t.Name);
		}

		static float[] Floats(string s, int min, int max) {
			string[] parts = s.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < min || parts.Length > max) throw new FormatException("expected " + (min == max ? "" + min : min + " to " + max) + " numbers: " + s);
			return parts.Select(p => float.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
		}

		/// The text of a value: quotes around it are dropped, and \n, \t, \" and \\ stand for themselves.
		internal static string Unquote(string s) {
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
			if (s.IndexOf('\\') < 0) return s;
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					b.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
				} else b.Append(c);
			}
			return b.ToString();
		}
	}

	/// A downloaded product file: named prefabs (and materials) in the text form, each section starting
	/// with a line "prefab NAME" or "material NAME".
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		[ThreadStatic] internal static AssetBundle loading;     // the bundle whose sections are being read

		/// The bundle in these bytes; null (and an error in the log) when they are not a bundle.
		public static AssetBundle LoadFromMemory(byte[] binary) {
			if (binary == null || binary.Length == 0 || Array.IndexOf(binary, (byte)0) >= 0) {
				Debug.LogError("AssetBundle: the data is not an asset bundle");
				return null;
			}
			AssetBundle b = new AssetBundle { name = "" };
			loading = b;
			string kind = null, section = null;
			StringBuilder text = new StringBuilder();
			foreach (string raw in Encoding.UTF8.GetString(binary).Split('\n')) {
				string line = raw.Trim();
				int sp = line.IndexOf(' ');
				string key = sp < 0 ? line : line.Substring(0, sp);
				if (sp > 0 && (key == "prefab" || key == "material")) {
					b.Add(kind, section, text.ToString());
					kind = key;
					section = Prefab.Unquote(line.Substring(sp + 1).Trim());
					text.Clear();
				} else if (kind != null) {
					text.Append(raw).Append('\n');
				} else if (line.Length > 0 && line[0] != '#') {
					Debug.LogError("AssetBundle: the data is not an asset bundle (it must start with: prefab NAME)");
					loading = null;
					return null;
				}
			}
			b.Add(kind, section, text.ToString());
			loading = null;
			return b;
		}

		void Add(string kind, string section, string text) {
			if (kind == null) return;
			Object o = kind == "prefab" ? Prefab.Load(text, "bundle prefab " + section)
				: Prefab.SetMembers(new Material(Shader.Find("Standard")) { name = section }, text, "bundle material " + section);
			if (o != null) assets[section] = o;
		}

		/// The asset of that name as that type (a prefab gives its root object or the root's component); else null.
		public Object LoadAsset(string name, Type type) {
			return assets.TryGetValue(name, out Object o) ? Prefab.Pick(o, type) : null;
		}

		/// Forgets the assets; with true they are also destroyed.
		public void Unload(bool unloadAllLoadedObjects) {
			if (unloadAllLoadedObjects) foreach (Object o in assets.Values) Forget(o);
			assets.Clear();
		}
		static void Forget(Object o) {
			o.destroyed = true;
			if (o is GameObject g) {
				foreach (Component c in g.components) c.destroyed = true;
				foreach (Transform t in g.transform.children) Forget(t.gameObject);
			}
		}
	}

	/// WWW.assetBundle, for the stand-in's WWW: the downloaded bytes read as a bundle (once per download).
	public static class WWWAssetBundle
	{
		static readonly ConditionalWeakTable<WWW, AssetBundle> bundles = new ConditionalWeakTable<WWW, AssetBundle>();

		extension(WWW www) {
			public AssetBundle assetBundle {
				get {
					if (bundles.TryGetValue(www, out AssetBundle b)) return b;
					byte[] data = www.bytes;
					b = www.error == null ? AssetBundle.LoadFromMemory(data) : null;
					if (b != null) bundles.AddOrUpdate(www, b);
					return b;
				}
			}
		}
	}
}

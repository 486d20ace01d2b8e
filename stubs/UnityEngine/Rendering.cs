// Stand-in for the Unity engine: meshes, renderers, materials, shaders and textures. They keep their
// values and draw nothing; mesh normals and bounds are computed, and a texture writes a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Mesh, renderer, material and texture classes that keep the values set on them and render
	/// nothing. A Mesh checks triangle indices against its vertices and computes bounds and normals
	/// from them. Mesh filters and renderers copy their shared mesh or materials on the first read
	/// of the instance properties. A Texture2D takes its size from PNG or JPEG headers and encodes
	/// its colour array as a PNG.
	/// </summary>
	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Bounds bounds;

		public Mesh() { name = ""; }

		/// With 16-bit indices (the default) a mesh takes at most 65535 vertices; the engine refuses more.
		public Rendering.IndexFormat indexFormat;

		public Vector3[] vertices {
			get { return (Vector3[])verts.Clone(); }
			set {
				if (indexFormat == Rendering.IndexFormat.UInt16 && value.Length > 65535) { Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65000 vertices."); return; }
				verts = (Vector3[])value.Clone();
				if (normals.Length != verts.Length) Array.Resize(ref normals, normals.Length == 0 ? 0 : verts.Length);
				if (uv.Length != verts.Length) Array.Resize(ref uv, uv.Length == 0 ? 0 : verts.Length);
			}
		}
		public int vertexCount { get { return verts.Length; } }

		public int subMeshCount {
			get { return subMeshes.Count; }
			set {
				while (subMeshes.Count < value) subMeshes.Add(new int[0]);
				if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
			}
		}
		public int[] triangles {
			get { List<int> l = new List<int>(); foreach (int[] s in subMeshes) l.AddRange(s); return l.ToArray(); }
			set { subMeshes = new List<int[]> { Checked(value) }; }
		}
		public void SetTriangles(int[] tris, int submesh) { subMeshes[submesh] = Checked(tris); }
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }

		int[] Checked(int[] tris) {
			foreach (int i in tris)
				if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh: triangle index " + i + " out of bounds (" + verts.Length + " vertices)");
			return (int[])tris.Clone();
		}

		public void RecalculateBounds() {
			if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}

		public void RecalculateNormals() {
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] s in subMeshes)
				for (int i = 0; i + 2 < s.Length; i += 3) {
					Vector3 fn = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
					n[s[i]] += fn; n[s[i + 1]] += fn; n[s[i + 2]] += fn;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}

		/// This mesh becomes all the given meshes, each moved by its matrix, in one submesh.
		public void CombineMeshes(CombineInstance[] combine) {
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> u = new List<Vector2>();
			List<int> t = new List<int>();
			foreach (CombineInstance c in combine) {
				if (c.mesh == null) continue;
				int b = v.Count;
				Vector3[] cv = c.mesh.vertices;
				for (int i = 0; i < cv.Length; i++) {
					v.Add(c.transform.MultiplyPoint3x4(cv[i]));
					n.Add(i < c.mesh.normals.Length ? c.transform.MultiplyVector(c.mesh.normals[i]).normalized : Vector3.zero);
					u.Add(i < c.mesh.uv.Length ? c.mesh.uv[i] : Vector2.zero);
				}
				foreach (int i in c.mesh.triangles) t.Add(b + i);
			}
			vertices = v.ToArray();
			normals = n.ToArray();
			uv = u.ToArray();
			triangles = t.ToArray();
			RecalculateBounds();
		}

		internal override Object Clone() {
			Mesh m = (Mesh)base.Clone();
			m.subMeshes = new List<int[]>(subMeshes);
			m.normals = (Vector3[])normals.Clone();
			m.uv = (Vector2[])uv.Clone();
			return m;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool instanced;

		public Mesh sharedMesh { get { return shared; } set { shared = value; instanced = false; } }
		/// The filter's own copy of the shared mesh, made on first use as in the engine.
		public Mesh mesh {
			get {
				if (shared != null && !instanced) { shared = Instantiate(shared); instanced = true; }
				else if (shared == null) { shared = new Mesh(); instanced = true; }
				return shared;
			}
			set { shared = value; instanced = true; }
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		public bool enabled = true;
		public Bounds bounds {
			get {
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds lb = mf.sharedMesh.bounds;
				Bounds b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); instanced = false; } }
		/// The renderer's own copies of its shared materials, made on first use as in the engine.
		public Material[] materials {
			get {
				if (!instanced) {
					for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = Instantiate(shared[i]);
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); instanced = true; }
		}
		public Material material {
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		/// Any shader name is found: the stand-in draws nothing.
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		Dictionary<string, string> tags = new Dictionary<string, string>();
		HashSet<string> keywords = new HashSet<string>();

		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source) {
			Material c = (Material)source.Clone();
			shader = c.shader; renderQueue = c.renderQueue; props = c.props; tags = c.tags; keywords = c.keywords;
			name = source.name;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string n, Color c) { props[n] = c; }
		public Color GetColor(string n) { return props.TryGetValue(n, out object v) ? (Color)v : Color.white; }
		public void SetFloat(string n, float f) { props[n] = f; }
		public float GetFloat(string n) { return props.TryGetValue(n, out object v) ? Convert.ToSingle(v) : 0; }
		public void SetInt(string n, int i) { props[n] = (float)i; }
		public int GetInt(string n) { return (int)GetFloat(n); }
		public void SetTexture(string n, Texture t) { props[n] = t; }
		public Texture GetTexture(string n) { return props.TryGetValue(n, out object v) ? v as Texture : null; }
		/// <summary>
		/// True only for names set through this material's setters, unlike Unity, which also
		/// answers from the properties its shader declares.
		/// </summary>
		public bool HasProperty(string n) { return props.ContainsKey(n); }
		public void SetOverrideTag(string tag, string value) { tags[tag] = value; }
		/// <summary>
		/// Only tags set by SetOverrideTag are seen here, and searchFallbacks is ignored; Unity
		/// also reads the tags of the shader itself.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks) { return tags.TryGetValue(tag, out string v) ? v : ""; }
		public void EnableKeyword(string k) { keywords.Add(k); }
		public void DisableKeyword(string k) { keywords.Remove(k); }
		public bool IsKeywordEnabled(string k) { return keywords.Contains(k); }

		internal override Object Clone() {
			Material m = (Material)base.Clone();
			m.props = new Dictionary<string, object>(props);
			m.tags = new Dictionary<string, string>(tags);
			m.keywords = new HashSet<string>(keywords);
			return m;
		}
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored in this stub, and pixels are kept as float
		/// Colors. So GetPixel gives back exactly what SetPixel stored, unlike Unity, which stores
		/// the pixels in the given format and rounds them to it, for example to 8 bits a channel
		/// for RGBA32.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			name = "";
			Resize(width, height);
		}

		void Resize(int w, int h) {
			width = w;
			height = h;
			pixels = new Color[w * h];
		}

		public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
		/// Reads the active render target, which the stand-in never draws: the pixels stay blank.
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>
		/// Coordinates outside the texture throw here, or land in another row when only x is out of
		/// range. Unity instead clamps or repeats them according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		/// <summary>
		/// An empty body in this stub: pixels set by SetPixel are already what GetPixel and
		/// EncodeToPNG read, whereas Unity needs Apply to upload them to the GPU.
		/// </summary>
		public void Apply() { }

		/// Takes PNG or JPEG bytes: the texture gets the image's size (its pixels stay blank).
		public bool LoadImage(byte[] data) {
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				Resize(BigEndian(data, 16), BigEndian(data, 20));
				return true;
			}
			if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8) {
				for (int i = 2; i + 9 < data.Length; ) {
					if (data[i] != 0xFF) return false;
					int marker = data[i + 1];
					int len = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
		static int BigEndian(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

		/// A real PNG (8-bit RGBA) of the texture's pixels.
		public byte[] EncodeToPNG() {
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) {
					Color c = pixels[y * width + x];
					raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			byte[] ihdr = new byte[13];
			PutBigEndian(ihdr, 0, width);
			PutBigEndian(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static byte Byte(float f) { return (byte)Math.Round(Math.Clamp(f, 0, 1) * 255); }
		static void PutBigEndian(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] head = new byte[8];
			PutBigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head);
			s.Write(data);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++) {
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] c = new byte[4];
			PutBigEndian(c, 0, (int)~crc);
			s.Write(c);
		}

		internal override Object Clone() {
			Texture2D t = (Texture2D)base.Clone();
			t.pixels = (Color[])pixels.Clone();
			return t;
		}
	}

	public class Cubemap : Texture { }
}

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
}

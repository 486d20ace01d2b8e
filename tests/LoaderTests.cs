using System.Collections;
using System.IO;
using com.evnero.loaders.ac3d;
using UnityEngine;
using Xunit;

/// The model loaders: AC3D and Wavefront files into game object trees, and colliders for them.
public class LoaderTests
{
	// A door on a hinge: the marker door.XYZObject (corner (1,0,0); Y 1 unit up, X 2 units along x,
	// Z 3 units along z), a red panel door.panel under it, and a textured body of a red quad, a blue
// triangle and a line, with a wheel as its kid.
	internal const string Ac3d = @"AC3Db
MATERIAL ""red"" rgb 1 0 0  amb 0.2 0.2 0.2  emis 0 0 0  spec 0.5 0.5 0.5  shi 10  trans 0
MATERIAL ""blue"" rgb 0 0 1  amb 0.2 0.2 0.2  emis 0 0 0  spec 0.5 0.5 0.5  shi 10  trans 0
OBJECT world
kids 3
OBJECT poly
name ""body""
loc 0 0 0
texture ""tex.png""
numvert 5
0 0 0
1 0 0
1 1 0
0 1 0
0 0 2
numsurf 3
SURF 0x20
mat 0
refs 4
0 0 0
1 1 0
2 1 1
3 0 1
SURF 0x20
mat 1
refs 3
0 0 0
1 1 0
4 0 1
SURF 0x02
mat 1
refs 2
0 0 0
4 0 0
kids 1
OBJECT poly
name ""wheel""
numvert 3
0 0 0
0 1 0
0 0 1
numsurf 1
SURF 0x20
mat 0
refs 3
0 0 0
1 0 0
2 0 0
kids 0
OBJECT poly
name ""door.XYZObject""
numvert 4
1 0 0
1 1 0
3 0 0
1 0 3
numsurf 1
SURF 0x20
refs 4
0 0 0
1 0 0
2 0 0
3 0 0
kids 0
OBJECT poly
name ""door.panel""
numvert 3
1 0 0
1 1 0
1 1 1
numsurf 1
SURF 0x20
mat 0
refs 3
0 0 0
1 0 0
2 0 0
kids 0
";

	internal static string Folder() {
		string d = Path.Combine(Path.GetTempPath(), "simtest-" + Path.GetRandomFileName());
		Directory.CreateDirectory(d);
		File.WriteAllBytes(Path.Combine(d, "tex.png"), new Texture2D(4, 2).EncodeToPNG());
		return d;
	}

	static string Obj = @"mtllib car.mtl
o body
v 0 0 0
v 1 0 0
v 1 1 0
v 0 1 0
v 0 0 2
vt 0 0
vt 1 0
vt 1 1
vt 0 1
f 5 1 2
usemtl paint
f 1/1 2/2 3/3 4/4
usemtl glass
f 1/1 2/2 5/1
o door.XYZObject
v 1 0 0
v 1 1 0
v 3 0 0
v 1 0 3
usemtl paint
f 6 7 8 9
o door.panel
v 1 0 0
v 1 1 0
v 1 1 1
usemtl paint
f 10 11 12
";

	static string Mtl = @"newmtl paint
Kd 1 0 0
Ks 0.2 0.2 0.2
Ns 250
map_Kd tex.png
newmtl glass
Kd 0 0 1
d 0.5
";

	static Mesh MeshOf(Transform t) { return t.GetComponent<MeshFilter>().sharedMesh; }

	/// The pivot convention shared by both formats: door.XYZObject becomes door_mov at the marker's
	/// corner, holding door_rot with the part renamed panel, and the marker is drawn no more.
	static void AssertPivot(GameObject go, Hashtable ht) {
		Transform mov = go.transform.Find("door_mov");
		Assert.Equal(new Vector3(1, 0, 0), mov.localPosition);
		Assert.Null(mov.GetComponent<MeshFilter>());
		Transform rot = mov.Find("door_rot");
		Assert.True(ht.ContainsKey("door_rot"));
		Transform panel = rot.Find("panel");
		Assert.Equal(3, MeshOf(panel).vertexCount);
		// The panel stays where the file put it (z mirrored for the left-handed engine), and its
		// normals stay unit directions.
		Assert.Contains(MeshOf(panel).vertices, v => panel.TransformPoint(v) == new Vector3(1, 1, -1));
		foreach (Vector3 n in MeshOf(panel).normals) Assert.Equal(1, n.magnitude, 3);
	}

	[Fact]
	public void Ac3dFileLoadsIntoGameObjectTree() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.ac"), Ac3d);
		AC3DModel model = new AC3DLoader().load(Path.Combine(d, "car.ac"));
		AC3DModel.shaderType = AC3DModel.SHAD_STD_SPEC_ACMAT;
		GameObject go = model.createGameObject();
		AC3DModel.shaderType = AC3DModel.SHAD_STD_SPEC;

		Assert.Equal("car", go.name);
		Assert.Equal(2, go.transform.childCount);
		Transform body = go.transform.Find("body");
		Mesh m = MeshOf(body);
		// The quad is split in two triangles, the triangle is kept and the line is dropped; one
		// submesh a material.
		Assert.Equal(2, m.subMeshCount);
		Assert.Equal(6, m.GetTriangles(0).Length);
		Assert.Equal(3, m.GetTriangles(1).Length);
		Assert.Equal(m.vertexCount, m.uv.Length);
		Material[] mats = body.GetComponent<MeshRenderer>().sharedMaterials;
		// trans 0: opaque.
		Assert.Equal(new Color(1, 0, 0, 1), mats[0].color);
		Assert.Equal(new Color(0, 0, 1, 1), mats[1].color);
		Assert.Equal(4, mats[0].mainTexture.width);
		Assert.Equal(3, MeshOf(body.Find("wheel")).vertexCount);
		AssertPivot(go, model.ht);
	}

	[Fact]
	public void ObjFileWithMtlLoadsIntoGameObjectTree() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.obj"), Obj);
		File.WriteAllText(Path.Combine(d, "car.mtl"), Mtl);
		Hashtable ht;
		GameObject go = MyObjLoader.Instance.loadModel(Path.Combine(d, "car.obj"), out ht);

		Transform body = go.transform.Find("body");
		Mesh m = MeshOf(body);
		// The face before any usemtl, then one submesh for each material.
		Assert.Equal(3, m.subMeshCount);
		Assert.Equal(3, m.GetTriangles(0).Length);
		Assert.Equal(6, m.GetTriangles(1).Length);
		Assert.Equal(3, m.GetTriangles(2).Length);
		Material[] mats = body.GetComponent<MeshRenderer>().sharedMaterials;
		Assert.Equal("paint", mats[1].name);
		Assert.Equal(new Color(1, 0, 0), mats[1].color);
		Assert.Equal(4, mats[1].mainTexture.width);
		Assert.Equal(2, mats[1].mainTexture.height);
		Assert.Equal(new Color(0, 0, 1, 0.5f), mats[2].color);
		AssertPivot(go, ht);
	}

	[Fact]
	public void ObjModelLoadedAgainHandsOutItsOwnPivots() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.obj"), Obj);
		Hashtable ht;
		MyObjLoader.Instance.loadModel(Path.Combine(d, "car.obj"), out ht);
		GameObject go = MyObjLoader.Instance.loadModel(Path.Combine(d, "car.obj"), out ht);
		Assert.Same(go.transform.Find("door_mov/door_rot").gameObject, ht["door_rot"]);
	}

	[Fact]
	public void ObjFacesBeforeTheFirstGroupMakeAMeshOfTheirOwn() {
		string f = Path.Combine(Folder(), "car.obj");
		File.WriteAllText(f, "v 0 0 0\nv 1 0 0\nv 0 1 0\nv 0 0 1\nf 1 2 3\no wing\nf 1 2 4\n");
		GameObject go = MyObjLoader.Instance.LoadObjFile(f);
		Assert.Equal(3, MeshOf(go.transform.Find("default")).GetTriangles(0).Length);
		Assert.Equal(3, MeshOf(go.transform.Find("wing")).GetTriangles(0).Length);
	}

	[Fact]
	public void LoadersReadDecimalPointsUnderACommaCulture() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.ac"), Ac3d.Replace("\n0 0 2\n", "\n0 0 2.5\n"));
		File.WriteAllText(Path.Combine(d, "car.obj"), Obj.Replace("v 0 0 2\n", "v 0 0 2.5\n"));
		Sim.WithDecimalComma(() => {
			Assert.Contains(MeshOf(new AC3DLoader().load(Path.Combine(d, "car.ac")).createGameObject().transform.Find("body")).vertices, v => v == new Vector3(0, 0, -2.5f));
			Assert.Contains(MeshOf(MyObjLoader.Instance.LoadObjFile(Path.Combine(d, "car.obj")).transform.Find("body")).vertices, v => v == new Vector3(0, 0, -2.5f));
		});
	}

	[Fact]
	public void LoadersBuildAMeshOfMoreThan65535Vertices() {
		int n = 21846; // triangles with corners of their own: 65538 vertices
		System.Text.StringBuilder obj = new System.Text.StringBuilder(), ac = new System.Text.StringBuilder("AC3Db\nOBJECT world\nkids 1\nOBJECT poly\nname \"big\"\nnumvert " + 3 * n + "\n");
		for (int i = 0; i < 3 * n; i++) {
			string v = i / 3 + " " + i % 3 + " " + i % 3 / 2 + "\n";
			obj.Append("v " + v);
			ac.Append(v);
		}
		ac.Append("numsurf " + n + "\n");
		for (int i = 0; i < n; i++) {
			obj.Append("f " + (3 * i + 1) + " " + (3 * i + 2) + " " + (3 * i + 3) + "\n");
			ac.Append("SURF 0x20\nrefs 3\n" + 3 * i + " 0 0\n" + (3 * i + 1) + " 0 0\n" + (3 * i + 2) + " 0 0\n");
		}
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "big.obj"), obj.ToString());
		File.WriteAllText(Path.Combine(d, "big.ac"), ac + "kids 0\n");
		Assert.Equal(3 * n, MeshOf(MyObjLoader.Instance.LoadObjFile(Path.Combine(d, "big.obj")).transform.Find("default")).vertexCount);
		Assert.Equal(3 * n, MeshOf(new AC3DLoader().load(Path.Combine(d, "big.ac")).createGameObject().transform.Find("big")).vertexCount);
	}

	[Fact]
	public void ModelLoaderPrefersTheAc3dFile() {
		string d = Folder() + "/";
		File.WriteAllText(d + "car.obj", Obj);
		File.WriteAllText(d + "car.mtl", Mtl);
		ModelLoader ml = new ModelLoader();
		Assert.Equal(3, MeshOf(ml.loadModelFile(d, "car").transform.Find("body")).subMeshCount);
		File.WriteAllText(d + "car.ac", Ac3d);
		Assert.Equal(2, MeshOf(ml.loadModelFile(d, "car").transform.Find("body")).subMeshCount);
		Assert.Null(ml.loadModelFile(d, "boat"));
	}

	[Fact]
	public void CollidersAreAddedToEveryMeshOnStart() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.ac"), Ac3d);
		GameObject go = new AC3DLoader().load(Path.Combine(d, "car.ac")).createGameObject();
		Transform wheel = go.transform.Find("body/wheel");
		Vector3 tip = wheel.TransformPoint(MeshOf(wheel).vertices[1]);
		go.AddComponent<CreateCollider1>();
		PlayerLoop.Frame();
		// The body's mesh is refitted to its box's frame, and the wheel's mesh under it stays in place.
		Assert.Contains(MeshOf(wheel).vertices, v => (wheel.TransformPoint(v) - tip).magnitude < 1e-4f);
		BoxCollider box = go.transform.Find("body").GetComponent<BoxCollider>();
		Assert.NotNull(box);
		// The box is fitted to the body's mesh, rewritten in the box's own frame.
		foreach (Vector3 v in MeshOf(box.transform).vertices) {
			Vector3 off = v - box.center;
			Assert.True(Mathf.Abs(off.x) <= box.size.x / 2 + 1e-4f && Mathf.Abs(off.y) <= box.size.y / 2 + 1e-4f && Mathf.Abs(off.z) <= box.size.z / 2 + 1e-4f);
		}
		Assert.NotNull(go.transform.Find("door_mov/door_rot/panel").GetComponent<Collider>());
	}

	[Fact]
	public void ColliderFittingKeepsTurnedAndSetOffMeshesInPlace() {
		// A nearly cubic mesh (it gets a sphere) and the same stretched (a box), each set off and turned.
		Vector3[] cube = { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
			new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.2f, 0.5f, 0.7f) };
		GameObject root = new GameObject("objects");
		Transform[] parts = new Transform[2];
		Vector3[][] before = new Vector3[2][];
		for (int i = 0; i < 2; i++) {
			parts[i] = new GameObject("part" + i).transform;
			parts[i].parent = root.transform;
			parts[i].localPosition = new Vector3(i, 1, 0);
			parts[i].localRotation = Quaternion.Euler(0, 30, 0);
			parts[i].gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = System.Array.ConvertAll(cube, v => Vector3.Scale(v, new Vector3(1 + 2 * i, 1, 1))) };
			before[i] = System.Array.ConvertAll(MeshOf(parts[i]).vertices, parts[i].TransformPoint);
		}
		root.AddComponent<CreateCollider1>();
		PlayerLoop.Frame();
		Assert.NotNull(parts[0].GetComponent<SphereCollider>());
		Assert.NotNull(parts[1].GetComponent<BoxCollider>());
		for (int i = 0; i < 2; i++)
			foreach (Vector3 p in before[i])
				Assert.Contains(MeshOf(parts[i]).vertices, v => (parts[i].TransformPoint(v) - p).magnitude < 1e-4f);
	}

	[Fact]
	public void LeftHandedConversionMirrorsZAndKeepsTheFrontFace() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.ac"), Ac3d);
		try {
			foreach (bool leftHanded in new[] { true, false }) {
				AC3DModel.convertLeftHanded = leftHanded;
				Mesh m = MeshOf(new AC3DLoader().load(Path.Combine(d, "car.ac")).createGameObject().transform.Find("body"));
				float sign = leftHanded ? -1 : 1;
				Assert.Contains(m.vertices, v => v == new Vector3(0, 0, 2 * sign));
				// The quad lies in z = 0: its face normal is mirrored with the model.
				int corner = System.Array.IndexOf(m.vertices, new Vector3(1, 1, 0));
				Assert.Equal(sign, m.normals[corner].z, 3);
			}
		} finally {
			AC3DModel.convertLeftHanded = true;
		}
	}

	[Fact]
	public void FileWithoutAc3dHeaderIsRefused() {
		string d = Folder();
		File.WriteAllText(Path.Combine(d, "car.ac"), "AC4Db\n" + Ac3d.Substring(6));
		Assert.Null(new AC3DLoader().load(Path.Combine(d, "car.ac")));
	}
}

/*
 * Turns a parsed AC3D object tree into a Unity GameObject hierarchy with meshes, submeshes and
 * materials, then can regroup it around four-point marker objects. createGameObject runs the steps
 * in a fixed order: index materials, build one GameObject per AC3D object, group siblings under
 * their '.XYZObject' marker tagged '_mov', move each '_mov' pivot to its marker's frame, add
 * '_rot' nodes, and strip marker geometry. The later steps find nodes only by the '_mov' suffix.
 * Textures and built materials are cached per instance, while shader mode and coordinate flags are
 * static and shared by every instance.
 */
namespace com.evnero.loaders.ac3d
{

	using UnityEngine;
	using System.Collections;
	using Debug = UnityEngine.Debug;
	using System.IO;
	using com.evnero.util;

	/// <summary>
	/// Holds the header, root object and material list set through its properties and addMaterial,
	/// and builds Unity objects from them; one instance can build repeatedly and reuses its texture
	/// and material caches.
	/// </summary>
	public class AC3DModel
	{
		public AC3DHeader _header;
		public AC3DObject _worldObject;
		private bool noUV_ = false;
		private string _texturePath = "";
		/// <summary>
		/// Materials in the order added; the materials property copies them into a typed array on
		/// each read.
		/// </summary>
		public System.Collections.ArrayList _materials = new System.Collections.ArrayList();


		/// <summary>
		/// Maps each '_rot' node name made by insertRotNodes to its GameObject; replaced with a
		/// fresh table at the start of each build.
		/// </summary>
		public Hashtable ht = new Hashtable(); //2017-06-29

		internal int scaleXYZ = 1;

		private Hashtable texHT = new Hashtable();

		/// <summary>
		/// AC3D material index to the first AC3DMaterial with that index; filled by
		/// organizeMaterials and read when picking a submesh's material.
		/// </summary>
		private Hashtable matHT = new Hashtable(); //2017-07-10
		/// <summary>
		/// Unity materials already built, keyed by the texture key with the material index appended
		/// for textured ones, or by object name and slot for untextured ones.
		/// </summary>
		private Hashtable matHT1 = new Hashtable(); //2017-07-10
		public string modelName = "model";
		/// <summary>
		/// Counts meshes built in one createFlatGameObject call; used only in log output.
		/// </summary>
		private int mk = 0;
		/// <summary>
		/// Shader modes for shaderType: 1 and 2 use fixed colors with Custom/Standard2Sided and
		/// Custom/Standard2SidedSpec, 3 uses Standard2SidedSpec with the AC3D material's colors, 4
		/// uses Custom/ReflectiveSpecular with the material's ambient, specular and emissive
		/// colors.
		/// </summary>
		public static int SHAD_STD_MET = 1;
		public static int SHAD_STD_SPEC = 2;
		public static int SHAD_STD_SPEC_ACMAT = 3;
		public static int SHAD_VERTLIT = 4;
		/// <summary>
		/// Static, so one setting applies to every model built afterwards.
		/// </summary>
		public static int shaderType = SHAD_STD_SPEC;
		/// <summary>
		/// When true, createGameObject ends by removing the marker renderers and meshes from '_mov'
		/// nodes.
		/// </summary>
		public static bool clearXYZ = true; //2017-06-29
		/// <summary>
		/// When true, getRotMatrix2 negates the z column of the marker frame.
		/// </summary>
		public static bool convertLeftHanded = true; //2017-06-29
		private int mi = 0;

		/// <summary>
		/// The path is only stored here; createFlatGameObject reads each object's own texturePath
		/// when loading files.
		/// </summary>
		public AC3DModel(string texturePath)
		{
			this._texturePath = texturePath;
		}

		public virtual AC3DObject worldObject
		{
			get
			{
				return _worldObject;
			}
			set
			{
				this._worldObject = value;
			}
		}


		public virtual void addMaterial(AC3DMaterial newMaterial)
		{
			_materials.Add(newMaterial);
		}

		public virtual AC3DHeader header
		{
			get
			{
				return _header;
			}
			set
			{
				this._header = value;
			}
		}

		public virtual AC3DMaterial[] materials
		{
			get
			{
				// Builds a new array on every read; throws if an element is not an AC3DMaterial.
				return (AC3DMaterial[])_materials.ToArray(typeof(AC3DMaterial));
			}
		}

		public virtual string texturePath
		{
			get
			{
				return _texturePath;
			}
		}



		/// <summary>
		/// When set, organizeUV merges corners by vertex index alone, so UV seams are not split and
		/// each vertex keeps one of its UVs.
		/// </summary>
		public void noUV(bool b){
			noUV_ = b;
		}

		/// <summary>
		/// Builds only the flat hierarchy, with no nesting, pivot moves or marker cleanup.
		/// </summary>
		public GameObject createFlatGameObject1()
		{
			ht = new Hashtable();
			organizeMaterials();
			return createFlatGameObject();
		}

		public GameObject createGameObject()
		{
			ht = new Hashtable();

			organizeMaterials();

			// Create a new game object
			GameObject go = this.createFlatGameObject();

			// Must run before the following steps, because it appends the '_mov' suffix they look
			// for.
			nestObjects(go);

			transformObjects(go);

			// Runs after transformObjects so the '_rot' nodes copy the already-moved pivots.
			insertRotNodes(go);
			if (clearXYZ == true) {
				clearXYZObject(go); // 2017-07-26
			}
			return go;
		}

		/// <summary>
		/// Walks the whole subtree: recalculates bounds of every mesh and, on '_mov' nodes, removes
		/// the renderer and the marker mesh so only the pivot remains.
		/// </summary>
		public void clearXYZObject(GameObject go)
		{
			Transform goTransform = go.transform;
			go.name = go.name;

			// The name test matches '_mov' anywhere in the name, including at the start.
			if (go.name.IndexOf("_mov") >= 0) {
				if (go.GetComponent<Renderer> () != null) {
					go.GetComponent<Renderer> ().enabled = false;
					GameObject.DestroyImmediate (go.GetComponent<Renderer> ());
				}
			}

			MeshFilter mf = ((MeshFilter) go.GetComponent(typeof(MeshFilter)));
			if (mf != null && mf.sharedMesh != null) 
				mf.sharedMesh.RecalculateBounds ();

			if (go.name.IndexOf("_mov") >= 0) {
				// The marker mesh is detached and its filter destroyed, leaving the node with its
				// Transform and any other components.
				if (mf != null && mf.sharedMesh != null) 
					mf.sharedMesh = null;

				if (mf != null)
					GameObject.DestroyImmediate (mf);
			}

			int lenGO = goTransform.childCount;
			for(int i = 0; i < lenGO; i++){			
				clearXYZObject (goTransform.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// For each '_mov' child of go, inserts a '&lt;name&gt;_rot' node between it and its
		/// children, at the same pose as the '_mov' node, and registers it in ht.
		/// </summary>
		public void insertRotNodes(GameObject go)
		{
			Transform goTransform = go.transform;

			int lenGO = goTransform.childCount;
			for(int i = 0; i < lenGO; i++)
			{		
				Transform childT1 = goTransform.GetChild(i);
				int pos = childT1.gameObject.name.IndexOf("_mov");
				// Only names with '_mov' after the first character qualify; pos also marks where
				// the base name ends.
				if(pos > 0){//not empty empty transform
					ArrayList arL = new ArrayList();
					int childCount = childT1.childCount;
					GameObject goRotEmpty = null;
					Vector3 pos1;
					Quaternion rot1;
					Vector3 sc1 = new Vector3(1,1,1);

					// World pose of the '_mov' node: translation from the matrix's last column,
					// rotation from its 3x3 part.
					pos1 = childT1.localToWorldMatrix.GetColumn(3);
					rot1 = QuaternionFromMatrix(childT1.localToWorldMatrix);

					//add empty subnode de-mo and re-parent
					if(childCount == 0){
						// A leaf '_mov' node gets an '-empty' child, so the '_rot' node made below
						// always has at least one child.
						goRotEmpty = new GameObject();
						goRotEmpty.name = childT1.name.Substring(0,pos) + "-empty";
						goRotEmpty.transform.localPosition = pos1;
						goRotEmpty.transform.localRotation = rot1;
						goRotEmpty.transform.localScale = sc1;
						// Assigning parent keeps the world pose, and that pose equals the node's
						// own, so the new child sits at identity relative to it.
						goRotEmpty.transform.parent = childT1;
					}

					childCount = childT1.childCount;
					for(int j = 0; j < childCount; j++){
						// Children are listed before the '_rot' node is added, so it is not moved
						// under itself.
						arL.Add(childT1.GetChild(j));
					}

					string goName = childT1.gameObject.name.Substring(0,pos);

					goRotEmpty = new GameObject ();
					goRotEmpty.name = goName + "_rot";
					goRotEmpty.transform.localPosition = pos1;
					goRotEmpty.transform.localRotation = rot1;
					goRotEmpty.transform.localScale = sc1;
					goRotEmpty.transform.parent = childT1;
					//2017-07-17 ==================
					try{
					// Hashtable.Add throws on a duplicate name; the catch keeps the first node
					// registered under that name.
					ht.Add(goRotEmpty.name, goRotEmpty);
					}catch(System.Exception){
					}

					//=============================
					//reparent all kids to rot empty
					for(int j = 0; j < arL.Count; j++){
						(arL [j] as Transform).parent = goRotEmpty.transform;
					}
					// Recursing into the '_rot' node reaches nested '_mov' nodes, which now sit
					// under it.
					insertRotNodes(goRotEmpty); //2017-07-24
				}
			}
		}

	
		/// <summary>
		/// For each '_mov' child, reads the frame encoded by its marker mesh, makes that frame the
		/// child's local transform, and re-expresses all meshes below it in that frame.
		/// </summary>
		public void transformObjects(GameObject go)
		{
			Transform goTransform = go.transform;

			int lenGO = goTransform.childCount; //2017-07-22
			for(int i = 0; i < lenGO; i++)
			{			
				Transform child1 = goTransform.GetChild(i);
				if(child1.gameObject.name.IndexOf("_mov") > 0)
				{

				// The '_mov' node's own mesh is the marker; a MeshFilter with a mesh is required
				// here.
				Vector3[] verts = child1.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
				Matrix4x4 m4x4;

					m4x4 = getRotMatrix2(verts); //2017-06-28

				Vector3 pos = m4x4.GetColumn(3);
				Quaternion rot = QuaternionFromMatrix(m4x4);
				Vector3 scl = new Vector3(1,1,1);

				// Pivot moves to the marker's corner and axes; scale is set to 1 because the
				// matrix columns are unit vectors.
				child1.localPosition = pos;
				child1.localRotation = rot;
				child1.localScale = scl;
				Matrix4x4 m4x4i = m4x4.inverse;

				// Applying the inverse to every mesh in the subtree means the new local frame
				// times the new vertices gives back the old positions.
				transformGO(m4x4i,child1.gameObject);

				// Recursion happens after the inverse is applied, so nested markers are read in
				// this node's new local coordinates.
				transformObjects(child1.gameObject);
				}
			}
		}

		/// <summary>
		/// Reads only the upper-left 3x3 of m as a rotation. Each component's size comes from the
		/// diagonal, clamped at zero against rounding, and x, y, z take their signs from
		/// off-diagonal differences; w is never negative. Example: identity gives w=1, x=y=z=0; a
		/// 90 degree turn about z (m00=m11=0, m10=1, m01=-1) gives w=z=0.707.
		/// </summary>
		public static Quaternion QuaternionFromMatrix(Matrix4x4 m) {
			// Adapted from: http://www.euclideanspace.com/maths/geometry/rotations/conversions/matrixToQuaternion/index.htm

				Quaternion q = new Quaternion();
				q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
				q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
				q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
				q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
				q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
				q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
				q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
	
				return q;
		}

		/// <summary>
		/// Logs m row by row, four values per line.
		/// </summary>
		public static void printMat(Matrix4x4 m)
		{
			CVLog.log( m.m00 + " " + m.m01 + " " + m.m02 + " " + m.m03); 
			CVLog.log( m.m10+ " " + m.m11 + " " + m.m12 + " " + m.m13); 
			CVLog.log( m.m20 + " " + m.m21 + " " + m.m22 + " " + m.m23); 
			CVLog.log( m.m30 + " " + m.m31 + " " + m.m32 + " " + m.m33); 
		}
			

		/// <summary>
		/// Applies m to vertex positions, with translation, and to normals, without it, in every
		/// mesh of go's subtree.
		/// </summary>
		public void transformGO(Matrix4x4 m, GameObject go){

			Transform goTransform = go.transform;
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf != null) 
				{
					Vector3[] verts = mf.sharedMesh.vertices;
					if(verts == null) return;

					for(int i = 0; i < verts.Length; i++){
						verts[i] =  m.MultiplyPoint (verts[i]);
					}
					// Mesh.vertices returns a copy, so the array must be written back for the
					// change to take effect.
					mf.sharedMesh.vertices = verts;

					verts = mf.sharedMesh.normals;  //2017-07-22
					if(verts == null) return;

					for(int i = 0; i < verts.Length; i++){
						verts[i] =  m.MultiplyVector (verts[i]);
					}
					mf.sharedMesh.normals = verts;
			}

			int lenGO = goTransform.childCount;
			for(int i = 0; i < lenGO; i++)
			{	
				Transform childTransform =  goTransform.GetChild(i);		
				transformGO(m, childTransform.gameObject);
				
			}
		}

		/// <summary>
		/// Like transformGO but leaves normals unchanged and returns at a node without a
		/// MeshFilter, before visiting its children.
		/// </summary>
		public void transformGOOld(Matrix4x4 m, GameObject go){

			Transform goTransform = go.transform;
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf == null) {
				return;
			}

			Vector3[] verts = mf.sharedMesh.vertices;
			if(verts == null) return;

			for(int i = 0; i < verts.Length; i++){
					verts[i] =  m.MultiplyPoint (verts[i]);
			}
			mf.sharedMesh.vertices = verts;

			int lenGO = goTransform.childCount;
			for(int i = 0; i < lenGO; i++)
			{	
				Transform childTransform =  goTransform.GetChild(i);		
				transformGO(m, childTransform.gameObject);

			}
		}
		//========================2017-06-04
			public void nestObjects(GameObject go)
			{
			
					// Groups go's children around marker children: each child named 'X.XYZObject'
					// is renamed 'X', each sibling named 'X.rest' is renamed 'rest' and moved
					// under it, then the marker becomes 'X_mov' and the method recurses into it.
					// Example: 'arm.XYZObject' and 'arm.hand' become 'arm_mov' with child 'hand'.
					int childCount = go.transform.childCount;
					Transform[] childTransforms = new Transform[childCount];
					string[] childNames = new string[childCount];
					string baseNodeName = null;
					Transform baseNodeTransf = null;
					ArrayList baseNodeArL = new ArrayList(); //2017-07-21
					System.Collections.ArrayList[] kidsArL;

					//construct baseNodeArL with names of all baseNodes
					for(int i = 0;i < childCount; i++){
						childTransforms[i] = go.transform.GetChild(i);
						childNames[i] = childTransforms [i].gameObject.name;
						// pos > 0 requires a non-empty base name before '.XYZObject'.
						int pos = childNames[i].IndexOf(".XYZObject"); 
						if(pos > 0){  
							baseNodeName = childNames[i].Substring(0,pos);
							baseNodeTransf = childTransforms[i];
							baseNodeTransf.name = baseNodeName;
							baseNodeArL.Add (baseNodeTransf);
						}
					}

					if(baseNodeArL.Count == 0)
						return;
					 
					kidsArL = new ArrayList[baseNodeArL.Count];

					for(int i = 0; i < baseNodeArL.Count; i++ ){
						kidsArL[i] = new ArrayList ();
						baseNodeTransf = (Transform) baseNodeArL[i];						
						baseNodeName = baseNodeTransf.gameObject.name;
						string goName = "";

						// Names are read fresh for each marker, so a sibling renamed while
						// matching an earlier marker is matched by its new name.
						childCount = go.transform.childCount;
						childTransforms = new Transform [childCount];
						for (int j = 0; j < childCount; j++) {
								childTransforms [j] = go.transform.GetChild (j);
							if (childTransforms [j] == null || childTransforms [j] == baseNodeTransf)
								continue;
							childNames[j] = childTransforms [j].gameObject.name; 
							// The length test needs at least one character after 'X.', so a
							// sibling named exactly 'X.' is not taken.
							if (childNames[j].Length > baseNodeName.Length + 1 
								&& childNames[j].Substring(0, baseNodeName.Length+1).CompareTo (baseNodeName + ".") == 0){

										goName = childNames[j].Substring(baseNodeName.Length+1);
										childTransforms [j].gameObject.name = goName;
										kidsArL [i].Add (childTransforms [j]);
								}
						}
					}

					//re-parent kids
					for(int i = 0; i < baseNodeArL.Count; i++ ){
						baseNodeTransf = (Transform) baseNodeArL [i];
						for (int j = 0; j < kidsArL[i].Count; j++) {
							((Transform)kidsArL[i][j]).parent = baseNodeTransf;
						}
						// The '_mov' suffix is added only after reparenting; later steps find
						// marker nodes by it.
						baseNodeTransf.gameObject.name = baseNodeTransf.gameObject.name + "_mov";

					
						nestObjects (baseNodeTransf.gameObject); //2017-07-21 recursive nest obj
				}



				
			}
			//======================================
			
	
			
		//================================2017-07-11
		//sort triangles and create uv[] according to UnityEngil.Mesh requirements
		public void organizeUV(AC3DObject pObj)
			{

			// Rebuilds pObj's vertices, uv and triangles so each distinct pair of vertex index and
			// UV becomes one Unity vertex, since a Unity vertex carries one UV. Only the first
			// three corners of each surface are read. surfVerts is rewritten in place to the new
			// indices, so this must run once per object: a second run would treat new indices as
			// adjustedVertices indices.
			bool ignoreUV = false;
			if(pObj.adjustedVertices == null)
				return;
			if(pObj.surfaces == null)
				return;
			
			if(noUV_){
				ignoreUV = true;

			}
				
		
			// Marker objects are keyed by vertex index only, so each marker point stays a single
			// vertex whatever its UVs.
			if(pObj.name.IndexOf("XYZObject") >= 0){
				ignoreUV = true;
			}

			int surfLen = pObj.surfaces.Count;
			AC3DSurface surf;
			UVCorner corner;

			pObj.triangles = new int[surfLen * 3];
			int svInd, vertInd;

			// Key is the vertex index followed by the UV as text; corners sharing all three
			// collapse to one entry. Example: vertex 5 with UV (0,0) in two triangles gives one
			// entry; with UVs (0,0) and (1,0) it gives two, and vertex 5's position is copied into
			// both.
			Hashtable ht = new Hashtable();
			for (int i = 0; i < surfLen; i++){
				surf = (AC3DSurface)pObj.surfaces[i];

				//first vertex
				svInd = 0;
				vertInd = surf.surfVerts[svInd];
				corner = new UVCorner();
				corner.surfInd = i;
				corner.vertInd = vertInd;
				corner.svInd = svInd;
				corner.tX = surf.textCoords[svInd][0];
				corner.tY = surf.textCoords[svInd][1];
				string key = vertInd + " " + corner.tX + " " + corner.tY;
				if(ignoreUV)key = vertInd + " ";
				ht[key] = corner;

				//second vertex
				svInd = 1;
				vertInd = surf.surfVerts[svInd];
				corner = new UVCorner();
				corner.surfInd = i;
				corner.vertInd = vertInd;
				corner.svInd = svInd;
				corner.tX = surf.textCoords[svInd][0];
				corner.tY = surf.textCoords[svInd][1];
				key = vertInd + " " + corner.tX + " " + corner.tY;
				if(ignoreUV)key = vertInd + " ";
				ht[key] = corner;

				//third vertex
				svInd = 2;
				vertInd = surf.surfVerts[svInd];
				corner = new UVCorner();
				corner.surfInd = i;
				corner.vertInd = vertInd;
				corner.svInd = svInd;
				corner.tX = surf.textCoords[svInd][0];
				corner.tY = surf.textCoords[svInd][1];
				key = vertInd + " " + corner.tX + " " + corner.tY;
				if(ignoreUV)key = vertInd + " ";
				ht[key] = corner;

			}

			int uvLen = ht.Count;

			//=============================

			pObj.vertices = new Vector3[uvLen];
			pObj.uv = new Vector2[uvLen];

			int j = 0;
			// Hashtable order is unspecified, so new indices follow no set order; each corner
			// records its new index, which the second pass reads back through the same key.
			foreach(DictionaryEntry di in ht)
			{
				corner = (UVCorner) di.Value;

				pObj.vertices[j] = pObj.adjustedVertices[corner.vertInd];
				corner.vertInd = j;
				pObj.uv[j] = new Vector2(corner.tX, corner.tY);

				j++;
			}


			//================================
			surfLen = pObj.surfaces.Count;
			for (int i = 0; i < surfLen; i++){
				surf = (AC3DSurface)pObj.surfaces[i];

				//first vertex from hashtable bag
				svInd = 0;
				// The key is rebuilt from the still-original index before that index is
				// overwritten, so it finds the corner stored in the first pass.
				string key = surf.surfVerts[svInd] + " " + surf.textCoords[svInd][0] + " " + surf.textCoords[svInd][1];
				if(ignoreUV) key = surf.surfVerts[svInd] + " ";
				corner = (UVCorner) ht[key];

				//re-pair surfer vertex index to new value stored in ht
				surf.surfVerts[svInd] = corner.vertInd;

				//second vertex
				svInd = 1;
				key = surf.surfVerts[svInd] + " " + surf.textCoords[svInd][0] + " " + surf.textCoords[svInd][1];
				if(ignoreUV) key = surf.surfVerts[svInd] + " ";
				corner = (UVCorner) ht[key];
				surf.surfVerts[svInd] = corner.vertInd;

				//third
				svInd = 2;
				key = surf.surfVerts[svInd] + " " + surf.textCoords[svInd][0] + " " + surf.textCoords[svInd][1];
				if(ignoreUV) key = surf.surfVerts[svInd] + " ";
				corner = (UVCorner) ht[key];
				surf.surfVerts[svInd] = corner.vertInd;

				//re-pair new values to surface vertices
				int v0, v1, v2;
				v0 = surf.surfVerts[0];
				v1 = surf.surfVerts[1];
				v2 = surf.surfVerts[2];

					pObj.triangles [3 * i] = v0;
					pObj.triangles [3 * i + 1] = v1;
					pObj.triangles [3 * i + 2] = v2;
			}

			}

	
		//========================================= CREATE RENDERER =============================
		public GameObject createFlatGameObject()
		{
			// Builds a root GameObject named modelName and one subtree per top-level AC3D object
			// through the private overload.
			GameObject go = new GameObject();
			go.name = modelName;

			// Returns null when there is no world object or it has no kids list.
			if(worldObject == null || worldObject.kids == null) return null;

			mk = 1;
			string name = go.name;
			// path and name are passed down only for log messages.
			string path = AC3DLoader.startPath + "/" + name;


			foreach(AC3DObject childPObj in worldObject.kids){
				GameObject gChild = createFlatGameObject(path, name, childPObj);
				gChild.transform.parent = go.transform;
			}

			return go;
		}

		//========================================= CREATE RENDERER =============================
		private GameObject createFlatGameObject(string path, string name, AC3DObject pObj)
		{
			// Builds one GameObject with a mesh for pObj: loads or reuses its texture, lays out
			// vertices and UVs through organizeUV, turns each shape node into a submesh with its
			// own material, then recurses into pObj.kids, parenting each subtree to this one.
			GameObject childGO = new GameObject();
			childGO.name = pObj.name;

			
			CVLog.log("1 createFlatGameObject " + childGO.name + " path=" + path + " name=" + name);

			MeshFilter childMeshFilter = (MeshFilter)childGO.AddComponent(typeof(MeshFilter));
			MeshRenderer childMeshRenderer =  (MeshRenderer)childGO.AddComponent(typeof(MeshRenderer));


				 string tName = "notexture";

				Texture2D te = null;
		
				if(pObj.textureName != null){
					tName = "file://" + pObj.texturePath + "/" + pObj.textureName;
					CVLog.log("Requires texture from " + tName);
					te = (Texture2D) texHT[tName]; //2017-07-19	
					if(te == null) {
						// LoadImage replaces the 1024x1024 size with the image's own.
						te = new Texture2D (1024, 1024, TextureFormat.RGBA32, false);
						// A missing or unreadable file throws here, and the exception leaves the
						// whole build.
						byte[] bb = File.ReadAllBytes(pObj.texturePath + "/" + pObj.textureName);
						te.LoadImage(bb);
						te.Apply ();
						texHT[tName] = te;
						CVLog.log("Added textureto textHT from " + tName);
					}
					else{
						CVLog.log("ALoading cashed texture from  textHT for " + tName);
					}

				}
				if(te == null)
					CVLog.log("Error: texture is null");
				else
					CVLog.log("Now we have texture not null");

			Mesh m = new Mesh();
			childMeshFilter.mesh = m;
			int surfLen = 0; //2017-07-16

			surfLen = pObj.surfaces.Count;

			// Must come before the mesh is filled, since it produces the vertices, uv and
			// triangles read below.
			organizeUV(pObj);

			// 16-bit indices reach only 65535, so larger meshes switch to 32-bit indices before
			// vertices are assigned.
			if (pObj.vertices.Length > 65535)
				m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			m.vertices = pObj.vertices;
			m.triangles = pObj.triangles;
			m.uv = pObj.uv;
			// An object without shape nodes still gets one submesh and one material, and keeps the
			// whole-object triangle list set above.
			int subMeshLen = pObj.shapeNodes.Count;
			if (subMeshLen == 0)
				subMeshLen = 1;


			Material[] mtArry = new Material[subMeshLen];
			Material mt1 = null;

			// Default material for slot 0, also kept by a submesh whose material index is missing
			// from matHT while mt1 still holds it.
			if (shaderType == SHAD_STD_MET) {
				mt1 = new Material (Shader.Find ("Custom/Standard2Sided"));
			}
			if (shaderType == SHAD_STD_SPEC) {
				mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
			}
			if (shaderType == SHAD_STD_SPEC_ACMAT) {
				mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
			}
		if (shaderType == SHAD_VERTLIT) {
				mt1 = new Material (Shader.Find ("Custom/ReflectiveSpecular"));
		}

			mtArry[0] = mt1;
			int stri = 0;
			m.subMeshCount = pObj.shapeNodes.Count;// 

			//2017-08-16
			m.subMeshCount = subMeshLen;


			int subMeshIndex = 0;
			foreach(DictionaryEntry di in pObj.shapeNodes)
			{

				CVLog.log("submesh " + subMeshIndex);
				AC3DShapeNodeKey ki = (AC3DShapeNodeKey) di.Key;
				AC3DShapeNode sNode = (AC3DShapeNode) di.Value;

				CVLog.log("looking for material" + ((AC3DSurface)sNode.surfaces[0]).material);
				// A shape node's material comes from its first surface only.
				int hashKey =  ((AC3DSurface)sNode.surfaces[0]).material;
					AC3DMaterial amat = (AC3DMaterial) matHT [hashKey];

					// Without a matching AC3DMaterial, mt1 keeps what it last held: the default or
					// the previous submesh's material.
					if(amat == null){
						CVLog.log("material not found for ind=" + hashKey);
					}
					else{
					CVLog.log("material was found for ind=" + ((AC3DSurface)sNode.surfaces[0]).material);
						// Textured materials are cached under this key; untextured ones are stored
						// below under a per-object key.
						mt1 = (Material)matHT1 [tName + hashKey];
						if(mt1 == null){
							
							//transparent if translucency > 0
							if (amat.translucency == 0) {
							
								if (shaderType == SHAD_STD_MET) 
									mt1 = new Material (Shader.Find ("Custom/Standard2Sided"));
								if (shaderType == SHAD_STD_SPEC) 
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
								if (shaderType == SHAD_STD_SPEC_ACMAT) 
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
								if (shaderType == SHAD_VERTLIT) 
									mt1 = new Material (Shader.Find ("Custom/ReflectiveSpecular"));
									
								// Opaque path: modes 1 and 2 set fixed white and grey colors, mode
								// 3 copies the AC3D colors, mode 4 sets ambient, specular and
								// emission.
								if (shaderType == SHAD_STD_MET)
								{
									mt1 = new Material (Shader.Find ("Custom/Standard2Sided"));
									mt1.SetColor("_Color",new Color(1,1,1,1)); 
									mt1.SetColor("_EmissionColor",new Color(0,0,0,1));
									mt1.SetFloat("_Metallic",0.4f);
									mt1.SetFloat("_Glossiness",0.5f);	
								}
								if (shaderType == SHAD_STD_SPEC)
								{
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
									mt1.SetColor("_Color",new Color(1,1,1,1)); 
									mt1.SetColor("_SpecColor",new Color(0.2f,0.2f,0.2f,1)); 
									mt1.SetColor("_EmissionColor",new Color(0,0,0,1));
									mt1.SetFloat("_Glossiness",0.5f);
								
								}
								if (shaderType == SHAD_STD_SPEC_ACMAT)
								{
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
									mt1.SetColor("_Color",amat.colour); 
									mt1.SetColor("_SpecColor",amat.specular);
									mt1.SetColor("_EmissionColor",amat.emissive);
									// Shininess divided by 128 gives glossiness, e.g. 64 gives
									// 0.5.
									mt1.SetFloat("_Glossiness",amat.shininess/128);
								}
								if (shaderType == SHAD_VERTLIT)
								{
									mt1 = new Material (Shader.Find ("Custom/ReflectiveSpecular"));
									// Sets alpha to 1 on the AC3DMaterial object held in matHT, so
									// the change persists for later lookups.
									amat.colour = new Color(amat.colour.r, amat.colour.g, amat.colour.b, 1);

									mt1.SetColor("_Color",new Color(1,1,1,1)); 
									mt1.SetColor("_Ambient",amat.ambience); 
									mt1.SetColor("_SpecColor",amat.specular);
									mt1.SetColor("_Emission",amat.emissive);
									mt1.SetFloat("_Shininess",amat.shininess/128);
									mt1.SetColor("_ReflectColor",new Color(0, 0, 0));
								}
							}

		else {
								// Translucent path: premultiplied-alpha blending, depth writes off
								// and render queue 3000, the Transparent queue; alpha is 1 minus
								// translucency, e.g. 0.25 gives 0.75.
								if (shaderType == SHAD_STD_MET) {
							mt1 = new Material (Shader.Find ("Custom/Standard2Sided"));
							mt1.SetFloat("_Mode",3);
							mt1.SetOverrideTag("RenderType", "Transparent");
							mt1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);

							mt1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
							mt1.SetInt("_ZWrite", 0);
							mt1.DisableKeyword("_ALPHATEST_ON");
							mt1.DisableKeyword("_ALPHABLEND_ON");
							mt1.EnableKeyword("_ALPHAPREMULTIPLY_ON");
							mt1.renderQueue = 3000;
							mt1.SetColor ("_Color", new Color (1, 1, 1, 1 - amat.translucency));

							mt1.SetColor("_EmissionColor",new Color(0,0,0,1));
							mt1.SetFloat("_Metallic",0.1f);
							mt1.SetFloat("_Glossiness",0.5f);

						} //STANDARD2SIDED
								if (shaderType == SHAD_STD_SPEC) {
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));
									mt1.SetFloat("_Mode",3);
									mt1.SetOverrideTag("RenderType", "Transparent");
									mt1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
									mt1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
									mt1.SetInt("_ZWrite", 0);
									mt1.DisableKeyword("_ALPHATEST_ON");
									mt1.DisableKeyword("_ALPHABLEND_ON");
									mt1.EnableKeyword("_ALPHAPREMULTIPLY_ON");
									mt1.renderQueue = 3000;
									mt1.SetColor ("_Color", new Color (1, 1, 1, 1 - amat.translucency));
									mt1.SetColor("_SpecColor",new Color(0.1f,0.1f,0.1f,1)); 
									mt1.SetColor("_EmissionColor",new Color(0,0,0,1));
									mt1.SetFloat("_Glossiness",0.5f);

								}//STANDARD2SIDEDSPEC
								if (shaderType == SHAD_STD_SPEC_ACMAT) {
									mt1 = new Material (Shader.Find ("Custom/Standard2SidedSpec"));  
									mt1.SetFloat("_Mode",3);
									mt1.SetOverrideTag("RenderType", "Transparent");
									mt1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
									mt1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
									mt1.SetInt("_ZWrite", 0);
									mt1.DisableKeyword("_ALPHATEST_ON");
									mt1.DisableKeyword("_ALPHABLEND_ON");
									mt1.EnableKeyword("_ALPHAPREMULTIPLY_ON");
									mt1.renderQueue = 3000;
									// Writes the alpha into the AC3DMaterial shared through matHT.
									amat.colour = new Color (amat.colour.r, amat.colour.g, amat.colour.b, 1 - amat.translucency);
									mt1.SetColor ("_Color", amat.colour);
									mt1.SetColor("_SpecColor",amat.specular); 
									mt1.SetColor("_EmissionColor",amat.emissive);
									mt1.SetFloat("_Glossiness",amat.shininess/128);
								}//STANDARD2SIDEDSPEC
				if (shaderType == SHAD_VERTLIT) {
									// Mode 4 switches to a separate transparent vertex-lit shader
									// instead of setting blend state.
									mt1 = new Material (Shader.Find ("Custom/TransparentVertexLit"));

									amat.colour = new Color (amat.colour.r, amat.colour.g, amat.colour.b, 1 - amat.translucency);
									mt1.SetColor ("_Color", amat.colour);
									mt1.SetColor("_Ambient",amat.ambience); 

									mt1.SetColor ("_SpecColor", amat.specular);
									mt1.SetColor ("_Emission", amat.emissive);

									mt1.SetFloat("_Shininess",amat.shininess/128);
							mt1.SetColor("_ReflectColor", new Color(0, 0, 0)); 
						}

						
						}
						}
							if (te != null) {
								mt1.mainTexture = te;
								matHT1 [tName + hashKey] = mt1;
							CVLog.log(childGO.name + " *** add material (with texture) " + tName);
							}
								else
							{
							// Untextured materials are stored under the object name and slot
							// number.
							matHT1 [childGO.name + "-MatNoTexture-" + stri] = mt1;
							CVLog.log("### add material MatNoTexture-" + stri);
							}
					}
					// stri advances together with subMeshIndex, so slot n of mtArry pairs with
					// submesh n.
					mtArry[stri] = mt1;
					stri++;

				//shapeNode surface indexes ( 3 surfVert per each surface )
				surfLen = sNode.surfaces.Count;
				int[] triangles;
				triangles = new int[surfLen*3];
				for (int u = 0; u < surfLen; u++) {
					triangles [3 * u] = ((AC3DSurface)sNode.surfaces [u]).surfVerts[0]; 
					triangles [3 * u + 1] = ((AC3DSurface)sNode.surfaces [u]).surfVerts[1]; 
					triangles [3 * u + 2] = ((AC3DSurface)sNode.surfaces [u]).surfVerts[2]; 
					}
				//=======
				m.SetTriangles(triangles, subMeshIndex);// 3 vertices per surface (one triangle)
				subMeshIndex++;
				// Shape nodes after the eleventh get no triangles and no material.
				if (subMeshIndex > 10)
					break;

			}

			childGO.GetComponent<Renderer>().material = mtArry[0];
			childGO.GetComponent<Renderer>().materials = mtArry;

			// Normals and bounds are recomputed once all submeshes are set, since none were
			// assigned.
			m.RecalculateNormals ();
			m.RecalculateBounds();

			CVLog.log("*********************************** mesh created " + path + "/" + name + "-" + childGO.name + "-mesh" + (mk)+".asset");

			CVLog.log("******** mesh created submeshes=" + m.subMeshCount + " materials=" + mtArry.Length + " pObj.shapeNodes.Count=" + pObj.shapeNodes.Count);
			mk++;

		//================2017-07-11 CREATE KIDS ==============================
			foreach(AC3DObject kidObj in pObj.kids){
			
				// Kids are built depth-first; the name argument grows by '-' plus each ancestor's
				// name and is used only in logs.
				createFlatGameObject(path, name + "-" + childGO.name, kidObj).transform.parent = childGO.transform;				
			}


			return childGO;
		}

		/// <summary>
		/// The first material with a given index wins; matHT is never cleared, so entries from an
		/// earlier build on this instance stay.
		/// </summary>
		public void organizeMaterials(){

			foreach (AC3DMaterial mat in this.materials){
				AC3DMaterial hashMat = (AC3DMaterial) matHT[mat.index];
				if(hashMat == null){
					hashMat = mat;
					matHT[mat.index] = hashMat;
					CVLog.log("Add Material " + mat.index +" amat.translucency=" + mat.translucency);
				}

			}
			CVLog.log("Materials count: " + matHT.Count);

		}

		/// <summary>
		/// Reads a marker of four points, one corner and three at distances 1:2:3 from it, and
		/// returns a matrix whose columns are the unit directions to the middle, nearest and
		/// farthest points, with the corner as translation. Example: corner (0,0,0) with (0,1,0),
		/// (2,0,0), (0,0,3) gives x=(1,0,0), y=(0,1,0), z=(0,0,1), or (0,0,-1) when
		/// convertLeftHanded is set. Returns identity if no point qualifies as the corner.
		/// Directions are normalized, not made perpendicular.
		/// </summary>
		internal virtual Matrix4x4 getRotMatrix2(Vector3[] adjVert1){

			Vector3[] adjVert = new Vector3[4];
			Vector3 v1, v2, v0, vc;
			Matrix4x4 ret;

			if(adjVert1.Length != 4)
			{
				// Other vertex counts are reduced to the first four distinct positions in
				// hashtable order; unfilled slots stay at the zero vector.
				Hashtable ht = new Hashtable();
				for(int i = 0; i < adjVert1.Length; i++){		
						if(ht[adjVert1[i]] == null){
							ht.Add(adjVert1[i], adjVert1[i] );
						}
				}

				int q = 0;
				foreach(DictionaryEntry di in ht )
				{
						adjVert [q] = (Vector3)di.Value;
						q++;
						if(q >= 4)break;
				}
			}
			else{
				for(int i = 0; i < 4; i++){		
					adjVert[i] = adjVert1[i];
				}
			}

			v1 = new Vector3(0,0,0);
			v2 = new Vector3(0,0,0);
			v0 = new Vector3(0,0,0);
			vc = new Vector3(0,0,0);

			ret = new Matrix4x4();
			ret.m00 = 1;
			ret.m01 = 0;
			ret.m02 = 0;
			ret.m03 = 0;
			ret.m10 = 0; 
			ret.m11 = 1;
			ret.m12 = 0;
			ret.m03 = 0;
			ret.m20 = 0;
			ret.m21 = 0;
			ret.m22 = 1;
			ret.m23 = 0;
			ret.m30 = 0;
			ret.m31 = 0;
			ret.m32 = 0;
			ret.m33 = 1;


			if(adjVert.Length != 4)
			{
				CVLog.log("AC3DModel:getRotMatrix: wrong vertexx number in XYZObject ");
				return ret;
			}

			float[] dists = new float[3];

				// Finds the corner and swaps it into slot 0.
				int ci = getCoordIndex(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);
				if(ci < 0){
					CVLog.log("AC3DModel:getRotMatrix: wrong proportions in XYZObject ");
					return ret;
				}
				
				//swap 
				Vector3 tv;
				tv = adjVert[0];
				adjVert[0] = adjVert[ci];
				adjVert[ci] = tv;

				//==
				dists =  getDist(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);

				//zero is p0 = 0
				float f = 0;
				// Sorting the three distances, swapping the matching points along, leaves slot 1
				// nearest, slot 2 middle and slot 3 farthest from the corner.
				if(dists[0] > dists[1]){
					f = dists[1]; dists[1] = dists[0]; dists[0] = f;
					tv = adjVert[2]; adjVert[2] = adjVert[1]; adjVert[1] = tv;
				}
				if(dists[0] > dists[2]){
					f = dists[2]; dists[2] = dists[0]; dists[0] = f;
					tv = adjVert[3]; adjVert[3] = adjVert[1]; adjVert[1] = tv;
				}

				if(dists[1] > dists[2]){
					f = dists[2]; dists[2] = dists[1]; dists[1] = f;
					tv = adjVert[3]; adjVert[3] = adjVert[2]; adjVert[2] = tv;
				}


				dists[1] = dists[1]/dists[0];
				dists[2] = dists[2]/dists[0];
				dists[0] = 1;


				if (dists[1] > 1.9f && dists[1] < 2.1f) {
					dists[1] = 2;
				}

				if (dists[2] > 1.9f && dists[2] < 2.1f) {
					dists[2] = 3;
				}

				//
			vc = adjVert[0];
			
			// Middle point gives the x axis, nearest the y axis, farthest the z axis.
			v1 = adjVert[2];
			v2 = adjVert[1];
			v0 = adjVert[3];

			//convert everything to local coords
			v1.x = v1.x - vc.x;
			v1.y = v1.y - vc.y;
			v1.z = v1.z - vc.z;

			v2.x = v2.x - vc.x;
			v2.y = v2.y - vc.y;
			v2.z = v2.z - vc.z;

			v0.x = v0.x - vc.x;
			v0.y = v0.y - vc.y;
			v0.z = v0.z - vc.z;

			v1.Normalize();
			v2.Normalize();
			v0.Normalize();
			float zDirNormal = 1;
			if (convertLeftHanded == true) { //2017-06-29
				zDirNormal = -1;
			}

			ret.m00 = v1.x; ret.m01 = v2.x; ret.m02 = v0.x * zDirNormal; ret.m03 = vc.x;
			ret.m10 = v1.y; ret.m11 = v2.y; ret.m12 = v0.y * zDirNormal; ret.m13 = vc.y;
			ret.m20 = v1.z; ret.m21 = v2.z; ret.m22 = v0.z * zDirNormal; ret.m23 = vc.z;
			ret.m30 = 0;     ret.m31 = 0;    ret.m32 = 0;     ret.m33 = 1;

			return ret;
		}


			/// <summary>
			/// Distances from p0 to p1, p2 and p3, in that order.
			/// </summary>
			internal virtual float[] getDist(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
			{

				float[] dists = new float[3];
				Vector3 v0to1 = new Vector3();

				v0to1 = p0 - p1;
				dists[0] = v0to1.magnitude;
				v0to1 = p0 - p2;
				dists[1] = v0to1.magnitude;
				v0to1 = p0 - p3;
				dists[2] = v0to1.magnitude;

				return dists;
			}

			/// <summary>
			/// Tries each point in turn as the corner and returns the first index that passes, or
			/// -1.
			/// </summary>
			internal virtual int getCoordIndex(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
			{
				if(checkCoordCenter(p0,p1,p2,p3) == true){
					return 0;
				}
				if(checkCoordCenter(p1,p0,p2,p3) == true){
					return 1;
				}

				if(checkCoordCenter(p2,p1,p0,p3) == true){
					return 2;
				}

				if(checkCoordCenter(p3,p1,p2,p0) == true){
					return 3;
				}

				return -1;
			}

			/// <summary>
			/// Sorts the three distances from p0, scales them so the smallest is 1, and accepts p0
			/// when the others fall within 0.1 of 2 and 3. Example: distances 3, 1.5 and 4.6 sort
			/// to 1.5, 3, 4.6 and scale to 1, 2, 3.07, which passes. A zero smallest distance
			/// divides to infinity or NaN, so the test fails.
			/// </summary>
			internal virtual bool checkCoordCenter(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
			{
				float[] dists = new float[3];
				Vector3 v0to1 = new Vector3();

				v0to1 = p0 - p1;
				dists[0] = v0to1.magnitude;
				v0to1 = p0 - p2;
				dists[1] = v0to1.magnitude;
				v0to1 = p0 - p3;
				dists[2] = v0to1.magnitude;

				//zero is p0 = 0
				float f = 0;
				if(dists[0] > dists[1]){
					f = dists[1]; dists[1] = dists[0]; dists[0] = f;
				}
				if(dists[0] > dists[2]){
					f = dists[2]; dists[2] = dists[0]; dists[0] = f;
				}

				if(dists[1] > dists[2]){
					f = dists[2]; dists[2] = dists[1]; dists[1] = f;
				}


				dists[1] = dists[1]/dists[0];
				dists[2] = dists[2]/dists[0];
				dists[0] = 1;

				if (dists[1] > 1.9f && dists[1] < 2.1f
					&& dists[2] > 2.9f && dists[2] < 3.1f) {
					return true;
				}
				//
				return false;
			}
	}

}

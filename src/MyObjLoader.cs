/*
 * Loads a Wavefront OBJ file, with its MTL materials and textures, into a Unity GameObject tree,
 * then rebuilds that tree into a pivot hierarchy driven by marker objects. LoadObjFile1 parses the
 * text into one child GameObject per group, or per material when splitByMaterial is set, each with
 * a Mesh that has one submesh per material. organizeModel then runs five passes over that tree in
 * a fixed order. They trim names, nest objects under their '.XYZObject' markers (renamed with a
 * '_mov' suffix), move each marker's transform to the frame encoded by its marker vertices while
 * baking the inverse into the meshes, insert a '_rot' node under each marker and record it in ht,
 * and finally strip the marker geometry. The static flags convertLeftHanded and splitByMaterial,
 * the shared Instance and its ht table are the state these steps read and write.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using UnityEngine;

public class MyObjLoader
{
    /// <summary>
    /// When true, parsed vectors get their z negated, triangle corners are emitted in reversed
    /// order, and getRotMatrix2 negates the third column of a marker frame; all three uses hang on
    /// this one flag.
    /// </summary>
    public static bool convertLeftHanded = true;
    public static bool clearXYZ = true;
    private static MyObjLoader _instance = null;
    /// <summary>
    /// Filled by insertRotNodes with "&lt;name&gt;_rot" nodes; organizeModel starts a new table for
    /// each model, which loadModel hands out.
    /// </summary>
    public Hashtable ht = new Hashtable();
    private Hashtable htNames;

    /// <summary>
    /// Created on first read and then reused; loadModel goes through this instance, so its ht is
    /// the table handed back.
    /// </summary>
    public static MyObjLoader Instance
    {
        get
        {
            return _instance == null ? _instance = new MyObjLoader() : _instance;
        }
    }

    /// <summary>
    /// When true, g and o lines are ignored and each usemtl name becomes a mesh of its own, so
    /// faces are grouped by material rather than by object.
    /// </summary>
    public static bool splitByMaterial = false;

    /// <summary>
    /// Subfolders tried in order below the referencing file's directory by OBJGetFilePath;
    /// %FileName% is replaced with that file's name without extension, so for car.obj the second
    /// entry is car_Textures followed by the platform separator.
    /// </summary>
    public static string[] searchPaths = new string[]
    {
        "",
        "%FileName%_Textures" + Path.DirectorySeparatorChar
    };

    public GameObject LoadObjFile(string fn)
    {
        return LoadObjFile1(fn);
    }

    /// <summary>
    /// Each pass needs the one before it. cleanupNames runs first because it cuts names at the
    /// first underscore, which would remove the '_mov' suffix that nestObjects adds.
    /// transformObjects reads the marker meshes and sets the marker transforms that insertRotNodes
    /// copies, and clearXYZObject removes those meshes, so it comes last. Returns the same
    /// GameObject, changed in place.
    /// </summary>
    public GameObject organizeModel(GameObject go)
    {
        ht = new Hashtable();
        cleanupNames(go);
        nestObjects(go);
        transformObjects(go);
        insertRotNodes(go);
        clearXYZObject(go);
        return go;

    }
    /// <summary>
    /// Works on the shared Instance whichever object it is called on, so the out table is
    /// Instance.ht as refilled by organizeModel for this model; a later call gives Instance a new
    /// table and leaves the one returned here as it was.
    /// </summary>
    public GameObject loadModel(string fn, out Hashtable ht)
    {
        GameObject model = Instance.LoadObjFile(fn);
        model = Instance.organizeModel(model);
        ht = Instance.ht;
        return model;
    }

    /// <summary>
    /// Bakes the inverse of the object's local-to-world matrix into its own mesh, leaving children
    /// untouched, and resets its local transform to identity. For an object at world position
    /// (0,5,0) with no rotation or scale, a vertex at (0,0,0) becomes (0,-5,0).
    /// </summary>
    public void setTransformDefaults(GameObject go)
    {
        Matrix4x4 m1 = go.transform.localToWorldMatrix;
        Matrix4x4 m1Inv = m1.inverse;
        transformObjMesh(m1Inv, go);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.transform.localScale = new Vector3(1, 1, 1);
    }
    public void savePrefab(GameObject go, string toFolder)
    {
    }

    /// <summary>
    /// Recursively cuts each object's name at its first underscore unless the underscore is the
    /// first character: 'Arm_01' becomes 'Arm', '_x' stays as it is. Mesh names are not changed.
    /// </summary>
    private void cleanupNames(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        if (go.name.IndexOf("_") > 0)
        {
            go.name = go.name.Substring(0, go.name.IndexOf("_"));

        }

        int count = go.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            cleanupNames(go.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Turns flat sibling names into a hierarchy. A child named 'Arm.XYZObject' becomes a pivot
    /// named 'Arm', and every sibling whose name starts with 'Arm.' loses that prefix and is
    /// reparented under it. The pivot is then renamed 'Arm_mov' and the same is done inside it, so
    /// 'Arm.Hand' ends up as 'Hand' under 'Arm_mov'.
    /// </summary>
    private void nestObjects(GameObject go)
    {
        int count = go.transform.childCount;
        Transform[] ch = new Transform[count];
        string[] nameCh = new string[count];
        string fatherName = null;
        Transform father = null;
        ArrayList arrFather = new ArrayList();

        // First pass: collect the marker children in child order and rename each to the text
        // before '.XYZObject'; a name that begins with '.XYZObject' is not a marker.
        for (int i = 0; i < count; i++)
        {
            ch[i] = go.transform.GetChild(i);
            nameCh[i] = ch[i].gameObject.name;
            int fatherIndex = nameCh[i].IndexOf(".XYZObject");
            int fatherIndex1 = nameCh[i].IndexOf(".");
            if (fatherIndex > 0)
            {
                fatherName = nameCh[i].Substring(0, fatherIndex);
                father = ch[i];
                father.name = fatherName;
                arrFather.Add(father);
            }
        }

        if (arrFather.Count == 0)
        {
            return;
        }

        ArrayList[] overLaps = new ArrayList[arrFather.Count];

        // Second pass: renaming happens here, but reparenting waits for the third pass, so the
        // child list being walked stays the same. fatherName is read from the pivot's current
        // name, so a pivot renamed by an earlier pivot's pass ('Arm.Hand' stripped to 'Hand')
        // gathers children by its new name.
        for (int j = 0; j < arrFather.Count; j++)
        {
            overLaps[j] = new ArrayList();
            father = (Transform)arrFather[j];
            fatherName = father.gameObject.name;

            string nameDChild = "";
            count = go.transform.childCount;
            ch = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                ch[i] = go.transform.GetChild(i);
                if (ch[i] == null || ch[i] == father)
                {
                    continue;
                }

                nameCh[i] = ch[i].gameObject.name;
                // The prefix must be followed by at least one more character, so a sibling named
                // exactly 'Arm.' is left alone.
                if (nameCh[i].Length > fatherName.Length + 1 && nameCh[i].Substring(0, fatherName.Length + 1).CompareTo(fatherName + ".") == 0)
                {
                    nameDChild = nameCh[i].Substring(fatherName.Length + 1);
                    ch[i].gameObject.name = nameDChild;
                    overLaps[j].Add(ch[i]);
                }
            }
        }

        // Third pass: setting Transform.parent keeps world poses, so moved children do not shift
        // in the scene. Recursing after the rename scans the pivot's new children for deeper
        // markers.
        for (int j = 0; j < arrFather.Count; j++)
        {
            father = (Transform)arrFather[j];
            for (int i = 0; i < overLaps[j].Count; i++)
	        {
                ((Transform)overLaps[j][i]).parent = father;
            }
            father.gameObject.name = father.gameObject.name + "_mov";
            nestObjects(father.gameObject);
        }

    }

    /// <summary>
    /// For each '_mov' child, puts a new '&lt;name&gt;_rot' node between it and all its children,
    /// at the '_mov' object's world pose, and records the node in ht by name. It then recurses into
    /// that node, so nested '_mov' objects get their own. Runs after transformObjects, because the
    /// pose it copies is the one that pass set.
    /// </summary>
    public void insertRotNodes(GameObject go)
    {
        int count = go.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform t = go.transform.GetChild(i);

            int indexChash = t.gameObject.name.IndexOf("_mov");

            if (indexChash > 0)
            {
                ArrayList chash = new ArrayList();
                int ChashCh = t.childCount;
                GameObject goChash = null;
                Vector3 pos;
                Quaternion rot;
                Vector3 scale = new Vector3(1, 1, 1);
                // A new GameObject has no parent, so setting its local values places it at this
                // world pose, and parenting it afterwards keeps that pose.
                pos = t.localToWorldMatrix.GetColumn(3);
                rot = QuaternionFromMatrix(t.localToWorldMatrix);

                // A '_mov' object with no children gets a '<name>-empty' placeholder, so its
                // '_rot' node always has a child.
                if (ChashCh == 0)
                {
                    goChash = new GameObject();
                    goChash.name = t.name.Substring(0,indexChash) + "-empty";
                    goChash.transform.localPosition = pos;
                    goChash.transform.localRotation = rot;
                    goChash.transform.localScale = scale;
                    goChash.transform.parent = t;
                }

                ChashCh = t.childCount;

                // Children are listed before the '_rot' node is added, so the node is not moved
                // under itself.
                for (int j = 0; j < ChashCh; j++)
                {
                    chash.Add(t.GetChild(j));
                }

                string fatherName = t.gameObject.name.Substring(0, indexChash);
                        
                goChash = new GameObject();
                goChash.name = fatherName + "_rot";
                goChash.transform.localPosition = pos;
                goChash.transform.localRotation = rot;
                goChash.transform.localScale = scale;
                goChash.transform.parent = t;

                // Add throws on a name already present, and the exception is ignored, so the first
                // node of the model with that name stays registered.
                try
                {
                    ht.Add(goChash.name, goChash);
                }
                catch (Exception e)
                {
                }

                // Reparenting keeps each child's world pose, so the scene looks the same; only the
                // pivot chain changes.
                for (int j = 0; j < chash.Count; j++)
                {
                    ((Transform)chash[j]).parent = goChash.transform;
                }
                insertRotNodes(goChash);
            }
        }
    }

    /// <summary>
    /// For each '_mov' child, builds a frame from the marker vertices of its own mesh with
    /// getRotMatrix2 and moves the transform to that frame. It then multiplies its mesh and every
    /// descendant mesh by the inverse frame, so geometry stays where it was in the parent's space,
    /// since the transform was at identity before. The recursion measures nested markers in their
    /// parent's new local space. Each '_mov' object must still carry a MeshFilter with a mesh here.
    /// </summary>
    private void transformObjects(GameObject go)
    {
        int count = go.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform t = go.transform.GetChild(i);

            if (t.gameObject.name.IndexOf("_mov") <= 0)
            {
                continue;
            }

            Vector3[] vert = t.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;

            Matrix4x4 matrix1 = getRotMatrix2(vert);

            Vector3 pos = (Vector3)matrix1.GetColumn(3);
            Quaternion rot = QuaternionFromMatrix(matrix1);
            // Scale is set to 1; the matrix columns are normalized, so the frame carries no scale.
            Vector3 scale = new Vector3(1, 1, 1);

            t.localPosition = pos;
            t.localRotation = rot;
            t.localScale = scale;

            Matrix4x4 matrix2Inv = matrix1.inverse;

            transformGO(matrix2Inv, t.gameObject);

            transformObjects(t.gameObject);
        }
    }

    /// <summary>
    /// Edits sharedMesh in place, so every object using the same Mesh sees the change. Vertices go
    /// through MultiplyPoint, which applies translation, and normals through MultiplyVector, which
    /// does not.
    /// </summary>
    private void transformObjMesh(Matrix4x4 m, GameObject go)
    {
        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            Vector3[] verticies = mf.sharedMesh.vertices;
            if (verticies == null)
            {
                return;
            }

            for (int i = 0; i < verticies.Length; i++)
            {
                verticies[i] = m.MultiplyPoint(verticies[i]);
            }
            mf.sharedMesh.vertices = verticies;

            verticies = mf.sharedMesh.normals;
            if (verticies == null)
            {
                return;
            }

            for (int i = 0; i < verticies.Length; i++)
            {
                verticies[i] = m.MultiplyVector(verticies[i]);
            }
            mf.sharedMesh.normals = verticies;


        }
    }

    /// <summary>
    /// Same per-mesh step as transformObjMesh, then applied to every descendant with the same
    /// matrix. An object without a MeshFilter is skipped, but its children are still visited. A
    /// null vertex or normal array returns before the children are reached.
    /// </summary>
    private void transformGO(Matrix4x4 m, GameObject go)
    {
        Transform parent = go.transform;

        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            Vector3[] verticies = mf.sharedMesh.vertices;
            if (verticies == null)
            {
                return;
            }

            for (int i = 0; i < verticies.Length; i++)
            {
                verticies[i] = m.MultiplyPoint(verticies[i]);
            }
            mf.sharedMesh.vertices = verticies;


            verticies = mf.sharedMesh.normals;
            if (verticies == null)
            {
                return;
            }

            for (int i = 0; i < verticies.Length; i++)
            {
                verticies[i] = m.MultiplyVector(verticies[i]);
            }
            mf.sharedMesh.normals = verticies;


        }

        int count = parent.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform t = parent.GetChild(i);
            transformGO(m, t.gameObject);
        }
    }

    /// <summary>
    /// Last pass of organizeModel: any object whose name contains '_mov' loses its Renderer and
    /// MeshFilter, leaving only its transform as a pivot, and each mesh still present gets fresh
    /// bounds. Recurses over the whole tree.
    /// </summary>
    private void clearXYZObject(GameObject go)
    {
        Transform t = go.transform;
        
        go.name = go.name;

        if (go.name.IndexOf("_mov") >= 0 && go.GetComponent<Renderer>() != null)
        {
            go.GetComponent<Renderer>().enabled = false;
            UnityEngine.Object.DestroyImmediate(go.GetComponent<Renderer>());
        }


        MeshFilter meshNow = (MeshFilter)go.GetComponent(typeof(MeshFilter));

        if (meshNow != null && meshNow.sharedMesh != null)
        {
            meshNow.sharedMesh.RecalculateBounds();
        }

        if (go.name.IndexOf("_mov") >= 0)
        {
            if (meshNow != null && meshNow.sharedMesh != null)
            {
                meshNow.sharedMesh = null;
            }

            if (meshNow != null)
            {
                UnityEngine.Object.DestroyImmediate(meshNow);
            }
        }

        int count = t.childCount;
        for (int i = 0; i < count; i++)
        {
            clearXYZObject(t.GetChild(i).gameObject);
        }

    }

    /// <summary>
    /// Builds a rotation from the upper-left 3×3 of m, taken to be a pure rotation. Each
    /// component's size comes from the diagonal, the signs of x, y and z come from off-diagonal
    /// differences, and w stays non-negative. For the identity matrix, w = sqrt(4)/2 = 1 and x = y
    /// = z = sqrt(0)/2 = 0.
    /// </summary>
    private Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {

        Quaternion q = new Quaternion();
        q.w = Mathf.Sqrt(Mathf.Max(0f, 1f + m[0, 0] + m[1, 1] + m[2, 2])) / 2f;
        q.x = Mathf.Sqrt(Mathf.Max(0f, 1f + m[0, 0] - m[1, 1] - m[2, 2])) / 2f;
        q.y = Mathf.Sqrt(Mathf.Max(0f, 1f - m[0, 0] + m[1, 1] - m[2, 2])) / 2f;
        q.z = Mathf.Sqrt(Mathf.Max(0f, 1f - m[0, 0] - m[1, 1] + m[2, 2])) / 2f;

        // Mathf.Sign returns 1 for 0, so a zero component stays zero and a nonzero one takes the
        // sign of the matching off-diagonal difference.
        q.x *= Mathf.Sign(q.x * (m[2, 1] - m[1, 2]));
        q.y *= Mathf.Sign(q.y * (m[0, 2] - m[2, 0]));
        q.z *= Mathf.Sign(q.z * (m[1, 0] - m[0, 1]));
        return q;
    }

    /// <summary>
    /// Recovers a coordinate frame from a four-point marker: one origin and three points at
    /// distances in ratio 1:2:3 from it. The nearest point gives the y axis, the middle one the x
    /// axis, the farthest the z axis, and the origin gives the translation. Example: origin (0,0,0)
    /// with (0,1,0), (2,0,0) and (0,0,3) gives x=(1,0,0), y=(0,1,0), z=(0,0,1) and translation 0,
    /// with z negated when convertLeftHanded is set.
    /// </summary>
    private Matrix4x4 getRotMatrix2(Vector3[] adjVert1)
    {
        Vector3[] adjVert = new Vector3[4];
        // For any count other than four, exact duplicate positions are dropped and up to four
        // distinct ones kept. Hashtable order is not insertion order, so with more than four
        // distinct points the chosen four are not fixed; with fewer, the empty slots stay at
        // (0,0,0).
        if (adjVert1.Length != 4)
        {
            Hashtable htVert = new Hashtable();
            for (int i = 0; i < adjVert1.Length; i++)
            {
                if (htVert[adjVert1[i]] == null)
                {
                    htVert.Add(adjVert1[i], adjVert1[i]);
                }
            }
            int countNow = 0;
            foreach (DictionaryEntry de in htVert)
            {
                adjVert[countNow] = (Vector3)de.Value;
                countNow++;
                if (countNow >= 4)
                {
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                adjVert[i] = adjVert1[i];
            }
        }
        Vector3 rx, ry, rz, pos;
        rx = new Vector3();
        ry = new Vector3();
        rz = new Vector3();
        pos = new Vector3();
        // Identity; returned on failure, and transformObjects then leaves the object at its
        // parent's origin with its mesh unchanged.
        Matrix4x4 matrix = new Matrix4x4();
        matrix.m00 = 1;
        matrix.m01 = 0;
        matrix.m02 = 0;
        matrix.m03 = 0;
        matrix.m10 = 0;
        matrix.m11 = 1;
        matrix.m12 = 0;
        matrix.m03 = 0;
        matrix.m20 = 0;
        matrix.m21 = 0;
        matrix.m22 = 1;
        matrix.m23 = 0;
        matrix.m30 = 0;
        matrix.m31 = 0;
        matrix.m32 = 0;
        matrix.m33 = 1;

        if (adjVert.Length != 4)
        {
            Debug.Log("AC3DModel:getRotMatrix: wrong vertexx number in XYZObject ");
            return matrix;
        }
        //trying to find proportions
        float[] distNow = new float[3];

        // Index of the vertex whose distances to the others fit 1:2:3 within 0.1, or -1 when none
        // does.
        int coordCenterIndex = getCoordIndex(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);
        if (coordCenterIndex < 0)
        {
            Debug.Log("AC3DModel:getRotMatrix: wrong proportions in XYZObject ");
            return matrix;
        }
        // Swap the origin into slot 0 so that slots 1 to 3 are the axis ends.
        Vector3 vectnow = adjVert[0];
        adjVert[0] = adjVert[coordCenterIndex];
        adjVert[coordCenterIndex] = vectnow;


        // Sort the three distances in ascending order, swapping the matching vertices along with
        // them, since distance i belongs to vertex i+1. Afterwards slot 1 is nearest, slot 2
        // middle and slot 3 farthest.
        distNow = getDist(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);
        float zam = 0;
        if (distNow[0] > distNow[1])
        {
            zam = distNow[1];
            distNow[1] = distNow[0];
            distNow[0] = zam;

            vectnow = adjVert[2];
            adjVert[2] = adjVert[1];
            adjVert[1] = vectnow;
        }

        if (distNow[0] > distNow[2])
        {
            zam = distNow[2];
            distNow[2] = distNow[0];
            distNow[0] = zam;

            vectnow = adjVert[3];
            adjVert[3] = adjVert[1];
            adjVert[1] = vectnow;
        }

        if (distNow[1] > distNow[2])
        {
            zam = distNow[2];
            distNow[2] = distNow[1];
            distNow[1] = zam;

            vectnow = adjVert[3];
            adjVert[3] = adjVert[2];
            adjVert[2] = vectnow;
        }

		distNow[1] = distNow[1] / distNow[0];
		distNow[2] = distNow[2] / distNow[0];
		distNow[0] = 1;

		if (distNow[1] > 1.9 && distNow[1] < 2.1) {
			distNow[1] = 2;
		}

		if (distNow[2] > 1.9 && distNow[2] < 2.1) {
			distNow[2] = 3;
		}

        //getting axis
        pos = adjVert[0];
        // The middle arm is x and the nearest is y, not the other way round; changing this swaps
        // the axes of every pivot.
        rx = adjVert[2];
        ry = adjVert[1];
        rz = adjVert[3];

        rx.x = rx.x - pos.x;
        rx.y = rx.y - pos.y;
        rx.z = rx.z - pos.z;

        ry.x = ry.x - pos.x;
        ry.y = ry.y - pos.y;
        ry.z = ry.z - pos.z;

        rz.x = rz.x - pos.x;
        rz.y = rz.y - pos.y;
        rz.z = rz.z - pos.z;

        // Normalizing drops the 1:2:3 lengths, so the frame holds rotation and translation only.
        rx.Normalize();
        ry.Normalize();
        rz.Normalize();

        // With convertLeftHanded set, the z axis column is negated.
        float LeftHandedMult = 1;
        
        if (convertLeftHanded)
        {
            LeftHandedMult = -1;
        }
        // Axes are stored as columns and the origin as the fourth column, which is the layout that
        // QuaternionFromMatrix and GetColumn(3) read back in transformObjects.
        matrix.m00 = rx.x;
        matrix.m01 = ry.x;
        matrix.m02 = rz.x * LeftHandedMult;
        matrix.m03 = pos.x;
        matrix.m10 = rx.y;
        matrix.m11 = ry.y;
        matrix.m12 = rz.y * LeftHandedMult;
        matrix.m13 = pos.y;
        matrix.m20 = rx.z;
        matrix.m21 = ry.z;
        matrix.m22 = rz.z * LeftHandedMult;
        matrix.m23 = pos.z;
        matrix.m30 = 0f;
        matrix.m31 = 0f;
        matrix.m32 = 0f;
        matrix.m33 = 1f;

        return matrix;
    }

    /// <summary>
    /// Performs the same steps as getRotMatrix2, with only the log text differing; a change to one
    /// does not carry over to the other.
    /// </summary>
    private Matrix4x4 getRotMatrix2Old(Vector3[] adjVert1)
    {
        Vector3[] adjVert = new Vector3[4];
        if (adjVert1.Length != 4)
        {
            Hashtable htVert = new Hashtable();
            for (int i = 0; i < adjVert1.Length; i++)
            {
                if (htVert[adjVert1[i]] == null)
                {
                    htVert.Add(adjVert1[i], adjVert1[i]);
                }
            }
            int countNow = 0;
            foreach (DictionaryEntry de in htVert)
            {
                adjVert[countNow] = (Vector3)de.Value;
                countNow++;
                if (countNow >= 4)
                {
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                adjVert[i] = adjVert1[i];
            }
        }
        Vector3 rx, ry, rz, pos;
        rx = new Vector3();
        ry = new Vector3();
        rz = new Vector3();
        pos = new Vector3();
        Matrix4x4 matrix = new Matrix4x4();
        matrix.m00 = 1;
        matrix.m01 = 0;
        matrix.m02 = 0;
        matrix.m03 = 0;
        matrix.m10 = 0;
        matrix.m11 = 1;
        matrix.m12 = 0;
        matrix.m03 = 0;
        matrix.m20 = 0;
        matrix.m21 = 0;
        matrix.m22 = 1;
        matrix.m23 = 0;
        matrix.m30 = 0;
        matrix.m31 = 0;
        matrix.m32 = 0;
        matrix.m33 = 1;

        if (adjVert.Length != 4)
        {
            Debug.Log("MyOBJLoader:getRotMatrix: wrong vertexx number in XYZObject ");
            return matrix;
        }
        //trying to find proportions
        float[] distNow = new float[3];

        int coordCenterIndex = getCoordIndex(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);
        if (coordCenterIndex < 0)
        {
            Debug.Log("MyOBJLoader:getRotMatrix: wrong proportions in XYZObject ");
            return matrix;
        }
        Vector3 vectnow = adjVert[0];
        adjVert[0] = adjVert[coordCenterIndex];
        adjVert[coordCenterIndex] = vectnow;


        distNow = getDist(adjVert[0], adjVert[1], adjVert[2], adjVert[3]);
        float zam = 0;
        if (distNow[0] > distNow[1])
        {
            zam = distNow[1];
            distNow[1] = distNow[0];
            distNow[0] = zam;

            vectnow = adjVert[2];
            adjVert[2] = adjVert[1];
            adjVert[1] = vectnow;
        }

        if (distNow[0] > distNow[2])
        {
            zam = distNow[2];
            distNow[2] = distNow[0];
            distNow[0] = zam;

            vectnow = adjVert[3];
            adjVert[3] = adjVert[1];
            adjVert[1] = vectnow;
        }

        if (distNow[1] > distNow[2])
        {
            zam = distNow[2];
            distNow[2] = distNow[1];
            distNow[1] = zam;

            vectnow = adjVert[3];
            adjVert[3] = adjVert[2];
            adjVert[2] = vectnow;
        }

		distNow[1] = distNow[1] / distNow[0];
		distNow[2] = distNow[2] / distNow[0];
		distNow[0] = 1;

		if (distNow[1] > 1.9 && distNow[1] < 2.1) {
			distNow[1] = 2;
		}

		if (distNow[2] > 1.9 && distNow[2] < 2.1) {
			distNow[2] = 3;
		}

        //getting axis
        pos = adjVert[0];
        rx = adjVert[2];
        ry = adjVert[1];
        rz = adjVert[3];

        rx.x = rx.x - pos.x;
        rx.y = rx.y - pos.y;
        rx.z = rx.z - pos.z;

        ry.x = ry.x - pos.x;
        ry.y = ry.y - pos.y;
        ry.z = ry.z - pos.z;

        rz.x = rz.x - pos.x;
        rz.y = rz.y - pos.y;
        rz.z = rz.z - pos.z;

        rx.Normalize();
        ry.Normalize();
        rz.Normalize();

        float LeftHandedMult = 1;
        
        if (convertLeftHanded)
        {
            LeftHandedMult = -1;
        }
        matrix.m00 = rx.x;
        matrix.m01 = ry.x;
        matrix.m02 = rz.x * LeftHandedMult;
        matrix.m03 = pos.x;
        matrix.m10 = rx.y;
        matrix.m11 = ry.y;
        matrix.m12 = rz.y * LeftHandedMult;
        matrix.m13 = pos.y;
        matrix.m20 = rx.z;
        matrix.m21 = ry.z;
        matrix.m22 = rz.z * LeftHandedMult;
        matrix.m23 = pos.z;
        matrix.m30 = 0f;
        matrix.m31 = 0f;
        matrix.m32 = 0f;
        matrix.m33 = 1f;

        return matrix;
    }

    /// <summary>
    /// Distances from p0 to p1, p2 and p3, in that order.
    /// </summary>
    private float[] getDist(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float[] dist = new float[3];
        Vector3 v = new Vector3();

        v = p0 - p1;
        dist[0] = v.magnitude;
        v = p0 - p2;
        dist[1] = v.magnitude;
        v = p0 - p3;
        dist[2] = v.magnitude;
        return dist;
    }

    /// <summary>
    /// True when p0 can be the marker origin: its three distances, sorted and divided by the
    /// smallest, must be near 1, 2 and 3. Distances 3, 1, 2 sort to 1, 2, 3 and pass; 2, 4, 6
    /// reduce to the same ratios, so only proportions matter.
    /// </summary>
    private bool checkCoordCenter(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float[] dist = new float[3];
        Vector3 v = new Vector3();

        v = p0 - p1;
        dist[0] = v.magnitude;
        v = p0 - p2;
        dist[1] = v.magnitude;
        v = p0 - p3;
        dist[2] = v.magnitude;

        float zamka = 0;
        if (dist[0] > dist[1])
        {
            zamka = dist[1];
            dist[1] = dist[0];
            dist[0] = zamka;
        }

        if (dist[0] > dist[2])
        {
            zamka = dist[2];
            dist[2] = dist[0];
            dist[0] = zamka;
        }

        if (dist[1] > dist[2])
        {
            zamka = dist[2];
            dist[2] = dist[1];
            dist[1] = zamka;
        }

        // A shortest distance of 0, from two points at one place, gives infinite or NaN ratios,
        // and the range test then fails.
        dist[1] = dist[1] / dist[0];
        dist[2] = dist[2] / dist[0];
        dist[0] = 1;

        if (dist[1] > 1.9 && dist[1] < 2.1 && dist[2] > 2.9 && dist[2] < 3.1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries each point as origin by swapping it with p0 in the argument list. The other three may
    /// come in any order because checkCoordCenter sorts them. The first match wins.
    /// </summary>
    private int getCoordIndex(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        if (checkCoordCenter(p0, p1, p2, p3) == true)
        {
            return 0;
        }

        if (checkCoordCenter(p1, p0, p2, p3) == true)
        {
            return 1;
        }

        if (checkCoordCenter(p2, p1, p0, p3) == true)
        {
            return 2;
        }

        if (checkCoordCenter(p3, p1, p2, p0) == true)
        {
            return 3;
        }

        return -1;
    }

    /// <summary>
    /// One triangle: three indexes into LoadObjFile1's file-wide vertices, normals and uvs lists,
    /// plus its material and mesh group.
    /// </summary>
    private struct OBJFace
    {
        public string materialName;
        public string meshName;
        public int[] indexes;
    }

    /// <summary>
    /// Only a line of exactly four tokens (keyword plus x, y, z) yields a z, which is negated when
    /// convertLeftHanded is set. Any other count returns x and y with z 0 through the implicit
    /// Vector2 to Vector3 conversion. Numbers use the invariant culture, so '.' is the decimal
    /// point.
    /// </summary>
    private Vector3 ParseVectorFromCMPS(string[] cmps)
    {
        float x = float.Parse(cmps[1], CultureInfo.InvariantCulture);
        float y = float.Parse(cmps[2], CultureInfo.InvariantCulture);
        if (cmps.Length == 4)
        {
            float z = float.Parse(cmps[3], CultureInfo.InvariantCulture);

            Vector3 vec = new Vector3(x, y, z);
            if (convertLeftHanded)
            {
                vec.z = -vec.z;
            }
            return vec;
        }
        return new Vector2(x, y);
    }

    /// <summary>
    /// Reads tokens 1 to 3 as red, green and blue, each multiplied by scalar; alpha is 1, which
    /// overwrites any alpha an earlier 'd' line set.
    /// </summary>
    private Color ParseColorFromCMPS(string[] cmps, float scalar = 1.0f)
    {
        float r = float.Parse(cmps[1], CultureInfo.InvariantCulture) * scalar;
        float g = float.Parse(cmps[2], CultureInfo.InvariantCulture) * scalar;
        float b = float.Parse(cmps[3], CultureInfo.InvariantCulture) * scalar;

        return new Color(r, g, b);
    }

    /// <summary>
    /// For each searchPaths entry, tries basePath + entry + path, then path as given (absolute or
    /// relative to the working directory); the first existing file wins, and null is returned if
    /// none exists. With basePath '/m/', fileName 'car' and path 'a.png', the order is '/m/a.png',
    /// 'a.png', '/m/car_Textures/a.png'.
    /// </summary>
    private string OBJGetFilePath(string path, string basePath, string fileName)
    {
        foreach (string sp in searchPaths)
        {
            string subPath = sp.Replace("%FileName%", fileName);

            if (File.Exists(basePath + subPath + path))
            {
                return basePath + subPath + path;

            }
            if (File.Exists(path))
            {
                return path;
            }
        }
        return null;
    }

    /// <summary>
    /// Parses an MTL file into Standard (Specular setup) materials, one per newmtl, returned in
    /// file order. Each property line applies to the material opened by the latest newmtl, so a
    /// file must open one before its first property. Unknown keywords and '#' lines match no branch
    /// and are ignored.
    /// </summary>
    public Material[] LoadMTLFile(string fn)
    {
        Material curMaterial = null;
        List<Material> ret = new List<Material>();
        FileInfo fi = new FileInfo(fn);
        string baseName = Path.GetFileNameWithoutExtension(fn);
        string basePath = fi.Directory.FullName + Path.DirectorySeparatorChar;

        string[] linez = File.ReadAllLines(fn);
        string line;
        string[] items;
        string blob;
        foreach (string ln in linez)
        {
            line = ln.Trim().Replace("  ", " ");
            items = line.Split(' ');
            // blob is everything after the first space, so names and paths keep their inner
            // spaces; a line with no space yields the whole line.
            blob = line.Remove(0, line.IndexOf(' ') + 1);
            if (items[0] == "newmtl")
            {
                if (curMaterial != null)
                {
                    ret.Add(curMaterial);
                }
                curMaterial = new Material(Shader.Find("Standard (Specular setup)"));
                curMaterial.name = blob;
            }
            else if (items[0] == "Kd")
            {
                curMaterial.SetColor("_Color", ParseColorFromCMPS(items));
            }
            else if (items[0] == "map_Kd")
            {
                string filepath = OBJGetFilePath(blob, basePath, baseName);
                if (filepath != null)
                {
                    curMaterial.SetTexture("_MainTex", MyTextureLoader.LoadTexture(filepath, false));
                }
            }
            else if (items[0] == "map_Bump")
            {
                string filepath = OBJGetFilePath(blob, basePath, baseName);
                if (filepath != null)
                {
                    curMaterial.SetTexture("_BumpMap", MyTextureLoader.LoadTexture(filepath, true));
                    curMaterial.EnableKeyword("_NORMALMAP");
                }
            }
            else if (items[0] == "Ks")
            {
                curMaterial.SetColor("_SpecColor", ParseColorFromCMPS(items));
            }
            else if (items[0] == "Ka")
            {
                // Ambient colour is used as emission scaled by 0.05: Ka 1 1 1 gives (0.05, 0.05,
                // 0.05).
                curMaterial.SetColor("_EmissionColor", ParseColorFromCMPS(items, 0.05f));
                curMaterial.EnableKeyword("_EMISSION");
            }
            else if (items[0] == "d")
            {
                float d = float.Parse(items[1], CultureInfo.InvariantCulture);
                // Dissolve below 1 switches the Standard shader to its transparent mode: alpha
                // blending, no depth writes and render queue 3000. Alpha is written onto the
                // current _Color, so 'd' must come after 'Kd', which would otherwise reset alpha
                // to 1.
                if (d < 1)
                {
                    Color c = curMaterial.color;
                    c.a = d; ;
                    curMaterial.SetColor("_Color", c);
                    curMaterial.SetFloat("_Mode", 3);
                    curMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    curMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    curMaterial.SetInt("_ZWrite", 0);
                    curMaterial.DisableKeyword("_ALPHATEST_ON");
                    curMaterial.EnableKeyword("_ALPHABLEND_ON");
                    curMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    curMaterial.renderQueue = 3000;
                }
            }
            else if (items[0] == "Ns")
            {
                // Shininess is divided by 1000 for _Glossiness: Ns 500 gives 0.5.
                float n = float.Parse(items[1], CultureInfo.InvariantCulture);
                n = n / 1000;
                curMaterial.SetFloat("_Glossiness", n);
            }
        }
        if (curMaterial != null)
        {
            ret.Add(curMaterial);
        }
        return ret.ToArray();
    }

    /// <summary>
    /// Reads an OBJ file in one pass, caching v, vn and vt lines and turning each f line into
    /// triangles. It then builds a root named after the file with one child per mesh group. Each
    /// child's Mesh holds only the vertices its faces use, with one submesh per material in
    /// first-use order. Each submesh gets the same-named material from the mtllib file, or a new
    /// Standard (Specular setup) material when none matches.
    /// </summary>
    private GameObject LoadObjFile1(string fn)
    {
        string fileName = Path.GetFileNameWithoutExtension(fn);
        bool hasNormals = false;
        List<Vector3> cachedVerticies = new List<Vector3>();
        List<Vector3> cachedNormals = new List<Vector3>();
        List<Vector2> cachedUV = new List<Vector2>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        // "" is the material of the faces that come before any usemtl line.
        List<string> allMaterials = new List<string> { "" };
        List<string> allMeshes = new List<string>();
        // Maps a 'vertex|normal|uv' index triple to one combined vertex; the table spans all
        // groups, so identical corners anywhere in the file share one entry in vertices, normals
        // and uvs.
        Dictionary<string, int> faceIndexLookup = new Dictionary<string, int>();
        List<OBJFace> allTriangleFaces = new List<OBJFace>();

        //load file and split by lines
        string tmpString = "";
        Material[] materials = null;
        FileInfo fi = new FileInfo(fn);
        string[] lines = File.ReadAllLines(fn);
        string currentObjName = "default";
        foreach (String lineText in lines)
        {
            // Only a '#' in the first column is skipped here; an indented comment goes on to the
            // keyword checks and matches none of them.
            if (String.IsNullOrEmpty(lineText))
            {
                continue;
            }
            if (lineText[0] == '#')
            {
                continue;
            }

            string line = lineText.Trim().Replace("  ", " ");
            string[] items = line.Split(' ');
            string blob = line.Remove(0, line.IndexOf(' ') + 1);
            // The MTL path is searched like a texture path; a later mtllib line replaces the
            // materials of an earlier one.
            if (items[0] == "mtllib")
            {
                string mtlFN = OBJGetFilePath(blob,
                    fi.Directory.FullName + Path.DirectorySeparatorChar,
                    fileName);
                if (mtlFN != null)
                {
                    materials = LoadMTLFile(mtlFN);
                }
            }
            else if (items[0] == "g" || items[0] == "o")
            {
                // Faces take the latest group name; a repeated name keeps its first place in
                // allMeshes, so faces from both places land in one mesh.
                if (!splitByMaterial)
                {
                    currentObjName = blob;
                    if (allMeshes.Contains(currentObjName))
                    {
                        continue;
                    }
                    allMeshes.Add(currentObjName);
                }
            }
            else if (items[0] == "usemtl")
            {
                // tmpString is the material of every following face until the next usemtl.
                tmpString = blob;
                if (allMaterials.Contains(tmpString) == false)
                {
                    allMaterials.Add(tmpString);
                }

                if (splitByMaterial && !allMeshes.Contains(tmpString))
                {
                    allMeshes.Add(tmpString);
                }

            }
            else if (items[0] == "v")
            {
                cachedVerticies.Add(ParseVectorFromCMPS(items));
            }
            else if (items[0] == "vn")
            {
                cachedNormals.Add(ParseVectorFromCMPS(items));
            }
            else if (items[0] == "vt")
            {
                cachedUV.Add(ParseVectorFromCMPS(items));
            }
            else if (items[0] == "f")
            {
                // Each corner token is v, v/vt, v//vn or v/vt/vn with 1-based indexes, turned
                // 0-based here; a part that is absent stays -1.
                int[] facesFounded = new int[items.Length - 1];
                for (int i = 1; i < items.Length; i++)
                {
                    string curCoord = items[i];
                    int vertexIndex = -1;
                    int normalIndex = -1;
                    int uvIndex = -1;
                    if (curCoord.Contains("//"))
                    {
                        string[] subItems = curCoord.Split('/');
                        vertexIndex = int.Parse(subItems[0]) - 1;
                        normalIndex = int.Parse(subItems[2]) - 1;
                    }
                    else
                    {
                        if (curCoord.Count(x => x == '/') == 2)
                        {
                            string[] subItems = curCoord.Split('/');
                            vertexIndex = int.Parse(subItems[0]) - 1;
                            uvIndex = int.Parse(subItems[1]) - 1;
                            normalIndex = int.Parse(subItems[2]) - 1;
                        }
                        else if (!curCoord.Contains("/"))
                        {
                            vertexIndex = int.Parse(curCoord) - 1;
                        }
                        else
                        {
                            string[] subItems = curCoord.Split('/');
                            vertexIndex = int.Parse(subItems[0]) - 1;
                            uvIndex = int.Parse(subItems[1]) - 1;
                        }
                    }
                    // Example: '5/3/2' gives vertexIndex 4, uvIndex 2, normalIndex 1 and key
                    // '4|1|2'.
                    string lookupKey = vertexIndex + "|" + normalIndex + "|" + uvIndex;
                    if (faceIndexLookup.ContainsKey(lookupKey))
                    {
                        facesFounded[i - 1] = faceIndexLookup[lookupKey];
                        continue;
                    }
                    // A new combined vertex gets the lookup's count before insertion, so indexes
                    // run 0, 1, 2 in first-seen order and match positions in vertices, normals and
                    // uvs, which grow in step.
                    facesFounded[i - 1] = faceIndexLookup.Count;
                    faceIndexLookup[lookupKey] = faceIndexLookup.Count;

                    vertices.Add(cachedVerticies[vertexIndex]);

                    // A missing or out-of-range normal or uv becomes zero. One valid normal
                    // anywhere sets hasNormals, which turns off RecalculateNormals for every mesh
                    // in the file.
                    if (normalIndex < 0 || normalIndex > cachedNormals.Count - 1)
                    {
                        normals.Add(Vector3.zero);
                    }
                    else
                    {
                        hasNormals = true;
                        normals.Add(cachedNormals[normalIndex]);
                    }

                    if (uvIndex < 0 || uvIndex > cachedUV.Count - 1)
                    {
                        uvs.Add(Vector2.zero);
                    }
                    else
                    {
                        uvs.Add(cachedUV[uvIndex]);
                    }
                }

                // Only triangles and quads are kept. A face with five or more corners, or fewer
                // than three, adds no triangle, though its corners were already added to the
                // combined lists above.
                if (facesFounded.Length < 5 && facesFounded.Length >= 3)
                {
                    //face definition like 0 1 2 3
                    OBJFace newFace = new OBJFace();
                    newFace.materialName = tmpString;
                    // Corners 1 and 2 swap places when convertLeftHanded mirrors z, which reverses
                    // the triangle's winding.
                    if (convertLeftHanded == true)
                    {
                        newFace.indexes = new int[] { facesFounded[0], facesFounded[2], facesFounded[1] };
                    }
                    else
                    {
                        newFace.indexes = new int[] { facesFounded[0], facesFounded[1], facesFounded[2] };
                    }
                    newFace.meshName = splitByMaterial ? tmpString : currentObjName;
                    // Faces before the first "g"/"o" line (or usemtl line) build a mesh of their own.
                    if (!allMeshes.Contains(newFace.meshName))
                    {
                        allMeshes.Add(newFace.meshName);
                    }
                    allTriangleFaces.Add(newFace);

                    // A quad is split along its 0–2 diagonal into (0,1,2) and (2,3,0), or into
                    // (0,2,1) and (2,0,3) when flipped.
                    if (facesFounded.Length > 3)
                    {
                        OBJFace newFace1 = new OBJFace();
                        newFace1.materialName = tmpString;
                        newFace1.meshName = splitByMaterial ? tmpString : currentObjName;
                        if (convertLeftHanded == true)
                        {
                            newFace1.indexes = new int[] { facesFounded[2], facesFounded[0], facesFounded[3] };
                        }
                        else
                        {
                            newFace1.indexes = new int[] { facesFounded[2], facesFounded[3], facesFounded[0] };

                        }
                        allTriangleFaces.Add(newFace1);
                    }
                }
            }
        }

        // Reached only when no line added a mesh name, which needs a file without faces; the root
        // then gets one empty child named 'default'.
        if (allMeshes.Count == 0)
        {
            allMeshes.Add("default");
        }

        GameObject root = new GameObject(fileName);

        //for every meshgroup
        foreach (string obj in allMeshes)
        {
            //create gameobject
            GameObject gobj = new GameObject(obj);
            gobj.transform.parent = root.transform;
            gobj.transform.localScale = new Vector3(1, 1, 1);
            Mesh theMesh = new Mesh();
            theMesh.name = obj;

            List<Vector3> vList = new List<Vector3>(); //vertices for current Unity Mesh
            List<Vector3> nList = new List<Vector3>(); //normals for current Unity Mesh
            List<Vector2> uvList = new List<Vector2>(); //uvs for current Unity Mesh
            List<int[]> fList = new List<int[]>(); //faces (triangles) for current Unity Mesh
            Dictionary<int, int> vLookup = new Dictionary<int, int>();
            List<string> meshMaterialNames = new List<string>();
            // Faces of this group, then split by material in allMaterials order, which is
            // first-use order with '' first.
            OBJFace[] meshFaces = allTriangleFaces.Where(x => x.meshName == obj).ToArray();
            foreach (string mn in allMaterials)
            {
                OBJFace[] materialFaces = meshFaces.Where(x => x.materialName == mn).ToArray();
                if (materialFaces.Length == 0)
                {
                    continue;
                }


                int[] subFaceIndex = new int[0];
                foreach (OBJFace of in materialFaces)
                {
                    // Concatenates the triangles' index triples into one submesh index array.
                    int curOld = subFaceIndex.Length;
                    Array.Resize(ref subFaceIndex, curOld + of.indexes.Length);
                    Array.Copy(of.indexes, 0, subFaceIndex, curOld, of.indexes.Length);
                }
                //create new submesh
                meshMaterialNames.Add(mn);
                // Submesh j, fList[j] and tmpMat[j] all stand for meshMaterialNames[j]; a material
                // with no faces in this group is skipped and gets no submesh.
                if (theMesh.subMeshCount != meshMaterialNames.Count)
                {
                    theMesh.subMeshCount = meshMaterialNames.Count;
                }

                // Remaps file-wide indexes to this mesh's own vertex list, which all its submeshes
                // share: global [7, 9, 7] becomes [0, 1, 0] for a fresh mesh.
                for (int j = 0; j < subFaceIndex.Length; j++)
                {
                    int it = subFaceIndex[j];
                    if (vLookup.ContainsKey(it))
                    {
                        subFaceIndex[j] = vLookup[it];
                    }
                    else
                    {
                        vList.Add(vertices[it]);
                        nList.Add(normals[it]);
                        uvList.Add(uvs[it]);
                        vLookup[it] = vList.Count - 1;
                        subFaceIndex[j] = vLookup[it];
                    }
                }

                fList.Add(subFaceIndex);
            }
            // 16-bit indexes address at most 65536 vertices, so larger meshes switch to 32-bit
            // indexes before the vertices are set.
            if (vList.Count > 65535)
            {
                theMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            // Vertices are assigned before SetTriangles, which checks indexes against the vertex
            // count.
            theMesh.vertices = vList.ToArray();
            theMesh.normals = nList.ToArray();
            theMesh.uv = uvList.ToArray();

            //if mesh has submeshes we set their indexes too
            for (int j = 0; j < fList.Count; ++j)
            {
                theMesh.SetTriangles(fList[j], j);
            }

            if (!hasNormals)
            {
                theMesh.RecalculateNormals();
            }
            theMesh.RecalculateBounds();

            //now create components
            MeshFilter filter = gobj.AddComponent<MeshFilter>();
            MeshRenderer meshRender = gobj.AddComponent<MeshRenderer>();

            Material[] tmpMat = new Material[meshMaterialNames.Count];
            for (int i = 0; i < meshMaterialNames.Count; i++)
            {
                if (materials == null)
                {
                    tmpMat[i] = new Material(Shader.Find("Standard (Specular setup)"));
                }
                else
                {
                    // Matched by exact text between the usemtl and newmtl names; a found material
                    // is the same object for every mesh that names it.
                    Material rmtl = Array.Find(materials, x => x.name == meshMaterialNames[i]);
                    if (rmtl == null)
                    {
                        tmpMat[i] = new Material(Shader.Find("Standard (Specular setup)"));
                    }
                    else
                    {
                        tmpMat[i] = rmtl;
                    }
                }
                // A material made here for an unmatched name takes that name, including '' for
                // faces before any usemtl.
                tmpMat[i].name = meshMaterialNames[i];

            }
            meshRender.materials = tmpMat;
            filter.mesh = theMesh;
        }
        return root;
    }
}

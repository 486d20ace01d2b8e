/*
 * Fits a primitive collider to each mesh in a transform hierarchy. addColliders walks the tree
 * depth-first, detaches the children, welds vertices that share a position and calls
 * createColFromBlob. That method estimates a frame from the vertices, re-expresses the mesh in
 * that frame, moves and turns the transform by the same frame, then adds a sphere or box collider.
 * The axes X, Y, Z and origin O are shared fields written step by step within one create call, and
 * X1..Z2 keep the last frame's axes as line segments for drawing.
 */
using UnityEngine;
using System.Collections;

public class CreateCollider {

    /// <summary>
    /// Endpoints of unit-length axis segments from the last frame's origin, in mesh coordinates.
    /// </summary>
    public Vector3 X1;
    public Vector3 X2;
    public Vector3 Y1;
    public Vector3 Y2;
    public Vector3 Z1;
    public Vector3 Z2;

    private Vector3 X;
    private Vector3 Y;
    private Vector3 Z;
     
    private Vector3 O;
    /// <summary>
    /// Number of vertices averaged by the most recent findCG call.
    /// </summary>
    private int cgPointCount;

        void Update()
        {
            Debug.DrawLine(Z1, Z2, Color.blue);
            Debug.DrawLine(Y1, Y2, Color.yellow);
            Debug.DrawLine(X1, X2, Color.red);
        }
        public void addColliders(Transform t) {

        // Traverse children recursively; they are set apart while t's frame is fitted, so they keep their place
        Transform[] kids = new Transform[t.childCount];
        for(int i=0; i<kids.Length; i++)
            addColliders(kids[i] = t.GetChild(i));
        foreach (Transform k in kids) k.SetParent(null, true);

        // Perform slighthly cleaner mesh
        cleanMesh(t);

        // Get vertex count
        getVertCount(t);

        // Create collider
        createColFromBlob(t);	
        // Reattaching with the world pose kept gives the children new local poses under t's moved
        // frame.
        foreach (Transform k in kids) k.SetParent(t, true);


        }
        public void cleanMesh(Transform t) {
        MeshFilter meshFilter = t.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) return;
        Mesh ms = meshFilter.mesh;
        if (ms == null) return;
        // Keys are "x y z" strings, so only exact float matches are welded; vertMap keeps each
        // original vertex under its index.
        Hashtable uniqueMap = new Hashtable();
        Hashtable vertMap = new Hashtable();
        
        Vector3[] vert = ms.vertices;
        for (int i = 0; i< vert.Length; i++) {
            uniqueMap[ vert[i].x + " " + vert[i].y + " " + vert[i].z ] = vert[i];
            vertMap["" + i] = vert[i];
        }

        // Without duplicates the mesh is left untouched. Otherwise a mesh with, say, 24 vertices
        // at 8 distinct corners is cut to 8, and each triangle index is remapped from the old
        // vertex to the new index of the same position.
        if (uniqueMap.Count==vert.Length) return;

        // The new vertex order is whatever order the Hashtable yields.
        ArrayList arrVert = new ArrayList(uniqueMap.Values);
        Vector3[] goodVert = new Vector3[arrVert.Count];
        for (int i=0; i < goodVert.Length; i++) { 
            goodVert[i] = (Vector3) arrVert[i];
        }

        // Taking care of triangles
        uniqueMap.Clear();

        for (int i=0;i<goodVert.Length;i++) { 		
            uniqueMap[ goodVert[i].x + " " + goodVert[i].y + " " + goodVert[i].z ] = i;
        }
        int[] triangles = ms.triangles;
        for (int i=0;i< triangles.Length;i++) {
            Vector3 v = (Vector3) vertMap["" + triangles[i]];
            triangles[i] = (int) uniqueMap[ v.x + " " + v.y + " " + v.z];
        }

        // The new triangles index only into goodVert, so every index is below the new vertex
        // count.
        ms.triangles = triangles;

        ms.vertices = goodVert;
        ms.RecalculateBounds();
        
        }
        /// <summary>
        /// Returns 0 when there is no mesh filter or mesh.
        /// </summary>
        public int getVertCount(Transform t) { 
        MeshFilter meshFilter = t.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) return 0;
        Mesh ms = meshFilter.mesh;
        if (ms == null) return 0;

        return ms.vertexCount;

        }
        public void createBoxCollider(Transform t) {
        MeshFilter meshFilter = t.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) return;
        Mesh ms = meshFilter.mesh;
        if (ms == null) return;
        
        ms.RecalculateBounds();
        // Zero or negative sizes are raised to 0.001, so a flat mesh still gets a thin box.
        BoxCollider bc = t.gameObject.AddComponent<BoxCollider>();
        
        Vector3 s = bc.size;
        s*=1.0f;
        if(s.x<=0)s.x=0.001f;
        if(s.y<=0)s.y=0.001f;
        if(s.z<=0)s.z=0.001f;
        bc.size = s;
        }	
        /// <summary>
        /// Builds a frame at vertex 0 from its two nearest vertices, maps the mesh into it and adds
        /// a box collider. Returns -1 for no mesh, fewer than 3 vertices or a frame whose inverse
        /// gives an infinite or NaN vertex, and 0 otherwise.
        /// </summary>
        public int createColFromBox(Transform t) {
        MeshFilter meshFilter = t.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) return -1;
        Mesh ms = meshFilter.mesh;
        if (ms == null) return -1;
        
        // To avoid using unstable Unity colliders, we find rectangular
        // blob, transform it so that it is aligned to plane and then
        // get appropriate colliders for it
        Vector3 cor = new Vector3();
        if (ms.vertexCount<3) return -1;
        int vc = ms.vertices.Length;
        float[] dists = new float[vc];
        int[] idx = new int[vc];

        int i;
        for(i=0; i<vc; i++) {
            cor+= ms.vertices[i];
            dists[i] = (ms.vertices[i] - ms.vertices[0]).magnitude;
            idx[i]=i;
        }

        // Center
        cor*=(1.0f / vc);
        float tfloat;
        int tint;
        tfloat =0;
        tint =0;
        // Sorts distances from vertex 0 in ascending order, swapping idx alongside. idx[0] is then
        // a vertex at vertex 0's position, and idx[1] and idx[2] are the two nearest.
        for(int j=0; j<vc; j++)
            for(int k=j; k<vc; k++)
                if (dists[j]>dists[k]) {
                    tfloat = dists[j];
                    dists[j] = dists[k];
                    dists[k] = tfloat;
                    tint = idx[j];
                    idx[j] = idx[k];
                    idx[k] = tint;
                }

        Matrix4x4 m = new Matrix4x4();

        Y = ms.vertices[idx[1]]- ms.vertices[idx[0]];
        Z = ms.vertices[idx[2]]- ms.vertices[idx[0]];
        Y.Normalize();
        Z.Normalize();
        // Z is rebuilt as Y cross X, so the three axes are perpendicular even when the two nearest
        // edges are not.
        X = Vector3.Cross(Y, Z);
        X.Normalize();
        Z = Vector3.Cross(Y, X);
        Z.Normalize();

        O = ms.vertices[idx[0]];

        X.Normalize();
        Y.Normalize();
        Z.Normalize();

        // Negating all three axes flips the frame's handedness, which leaves X equal to Y cross Z:
        // the proper rotation that QuaternionFromMatrix requires.
        X=-X;
        Y=-Y;
        Z=-Z;

        X1 = O;
        X2 = O+X ;
        Y1 = O;
        Y2 = O+Y;
        Z1 = O;
        Z2 = O+Z;
        
        m.m00 = X.x;m.m01 = Y.x;m.m02 = Z.x;m.m03 = O.x;
        m.m10 = X.y;m.m11 = Y.y;m.m12 = Z.y;m.m13 = O.y;
        m.m20 = X.z;m.m21 = Y.z;m.m22 = Z.z;m.m23 = O.z;
        m.m30 = 0;m.m31 = 0;m.m32 = 0;m.m33 = 1;
        
        // Original position translation
        cor = m.GetColumn(3);
        
        Quaternion q;
        q = QuaternionFromMatrix( m );

        // Unrotate box
        Matrix4x4 inv = m.inverse;
        // ms.vertices returns a copy, so if the first mapped vertex is infinite or NaN, the method
        // returns -1 with the mesh and transform unchanged.
        Vector3 []v = ms.vertices;
        for(int ii=0; ii<v.Length; ii++) { 
            v[ii] = inv.MultiplyPoint(v[ii]);
            if (ii==0 && checkInf(v[ii])) {
                Debug.Log("Bad Inverted matrix: " + t.name + " " + v[ii] );
                return -1;
            }
        }
        ms.vertices = v;
        ms.RecalculateBounds();
        
        BoxCollider bc = t.gameObject.AddComponent<BoxCollider>();
        
        
        Vector3 s = bc.size;
        s*=1f;
        if(s.x<=0)s.x=0.001f;
        if(s.y<=0)s.y=0.001f;
        if(s.z<=0)s.z=0.001f;
        bc.size = s;
        
        // m.MultiplyPoint of the zero vector is O. It is scaled and rotated into parent space and
        // added to the position, and q turns the transform to match the frame.
        t.localPosition += t.localRotation * Vector3.Scale(t.localScale, m.MultiplyPoint(new Vector3()));
        t.localRotation *= q;
        
        return 0;
        }
        /// <summary>
        /// Returns -1 for no mesh, fewer than 3 vertices or a bad inverse, and 0 once a collider is
        /// added.
        /// </summary>
        public int createColFromBlob(Transform t) {
        MeshFilter meshFilter = t.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) return -1;
        Mesh ms = meshFilter.mesh;
        if (ms == null) return -1;
	Debug.Log( t.gameObject.name+"----ms.vertexCount "+ms.vertexCount);
        // To avoid using unstable Unity colliders, we find rectangular
        // blob, transform it so that it is aligned to plane and then
        // get appropriate colliders for it
        Vector3 cor = new Vector3();
        if (ms.vertexCount<3) return -1;
        ms.RecalculateBounds();
        Vector3 ms_size=ms.bounds.size;
        // boxAccuracy is about a tenth of the mean bounds size. For size (1, 1.05, 0.98) it is
        // 0.1, all pairwise gaps are below it, and a mesh of more than 50 vertices gets a
        // SphereCollider with the mesh unaltered.
        float boxAccuracy=0.33f*(ms_size.x+ms_size.y+ms_size.z)*0.1f;
        if (Mathf.Abs (ms_size.x-ms_size.y) < boxAccuracy &&
            Mathf.Abs (ms_size.x-ms_size.z) < boxAccuracy &&
            Mathf.Abs (ms_size.y-ms_size.z) < boxAccuracy && ms.vertexCount>50  ) {
            t.gameObject.AddComponent<SphereCollider>();
            return 0;
        }

        // Longest point
        int vc = ms.vertices.Length;
        float longD = 0f;
        float pairDist;
        int endA = 0;
        int endB = 0;
        int countA = 0;
        int countB = 0;
        // Checks every ordered pair, which is quadratic in the vertex count, for the two vertices
        // farthest apart while summing the centroid.
        for(int j=0;j<vc;j++) { 
            cor+=ms.vertices[j];
            for(int k=0;k<vc;k++) { 
                pairDist = (ms.vertices[j] - ms.vertices[k]).magnitude;
                if (pairDist > longD) {
                    endA = j;
                    endB = k;
                    longD = pairDist;
                }
            }
        }
        cor*=1f/vc;
        Vector3 O1,O2,O3;
        // O1 and O2 average the vertices near each end, and their counts show whether the two ends
        // are alike.
        O1 = findCG(ms.vertices, ms.vertices[endA], cor);
        countA = cgPointCount;
        O2 = findCG(ms.vertices, ms.vertices[endB], cor);            
        countB = cgPointCount;
            X1 = O1; X2 = O2;

        Y1 = ms.vertices[endA];Y2 = ms.vertices[endB];
        Vector3 p=ms.vertices[endA];
        // The Y axis runs through O1 along the direction from O2 to O1.
        Y = O1-O2;
        p = O1;
        Y.Normalize();
        
        float maxDist2=0;
        int idx=0;
        // O4 becomes the vertex farthest from that line.
        for(int jj=0;jj<vc;jj++) {
            Vector3 pr=ProjectPointOnLine(p,Y,ms.vertices[jj]);
            if(maxDist2<(pr-ms.vertices[jj]).magnitude){
                idx=jj;
                maxDist2 = (pr-ms.vertices[jj]).magnitude;
            }
        }
        Vector3 O4=ms.vertices[idx];

        Y1 = Vector3.zero;
        Y1 = O4;
        
        // When the ends hold different numbers of vertices, O4 is swapped for the average near it,
        // unless that average lands on O1 or O2.
        if (countA!=countB) {
            O3=findCG(ms.vertices, O4, cor);
            if(O3==O1)O3=O4;
            if(O3==O2)O3=O4;
            O4=O3;
            Z1 = Vector3.zero;
            Z1 = O4;
        }
        
        Z1 = O4;

        Z2 = ProjectPointOnLine(p,Y,O4);
        
        // Z is O4's offset perpendicular to the Y line, so Y and Z are at right angles and X = Y
        // cross Z completes a proper rotation. The frame's origin is the centroid, not O1.
        Z = O4-ProjectPointOnLine(p,Y,O4);
        Z.Normalize();

        X = Vector3.Cross(Y, Z);
        X.Normalize();
        O = cor;
        
        X1 = O;
        X2 = O+X ;
        Y1 = O;
        Y2 = O+Y;
        Z1 = O;
        Z2 = O+Z;

        Matrix4x4 m;
        m.m00 = X.x;m.m01 = Y.x;m.m02 = Z.x;m.m03 = O.x;
        m.m10 = X.y;m.m11 = Y.y;m.m12 = Z.y;m.m13 = O.y;
        m.m20 = X.z;m.m21 = Y.z;m.m22 = Z.z;m.m23 = O.z;
        m.m30 = 0;m.m31 = 0;m.m32 = 0;m.m33 = 1;
        
        // Original position translation
        cor = m.GetColumn(3);
        
        Quaternion q;
        q = QuaternionFromMatrix( m );

        // Unrotate box
        Matrix4x4 inv = m.inverse;
        // The vertices are remapped in a copy, so a bad first vertex returns -1 before the mesh or
        // transform changes.
        Vector3 []v = ms.vertices;
        for(int ii=0; ii<v.Length; ii++) { 
            v[ii] = inv.MultiplyPoint(v[ii]);
            if (ii==0 && checkInf(v[ii])) {
                Debug.Log("Bad Inverted matrix: " + t.name + " " + v[ii] );
                return -1;
            }
        }
        ms.vertices = v;
        // The frame is joined to t's own, so the mesh stays in place whichever collider it gets.
        t.localPosition += t.localRotation * Vector3.Scale(t.localScale, m.MultiplyPoint(new Vector3()));
        t.localRotation *= q;
        
        ms.RecalculateBounds();
        ms_size=ms.bounds.size;
        
        // The aligned bounds get the same near-cubic test, this time for any vertex count, and the
        // sphere radius is then cut to 80%.
        boxAccuracy=0.33f*(ms_size.x+ms_size.y+ms_size.z)*0.1f;
        if (Mathf.Abs (ms_size.x-ms_size.y) < boxAccuracy &&
            Mathf.Abs (ms_size.x-ms_size.z) < boxAccuracy &&
            Mathf.Abs (ms_size.y-ms_size.z) < boxAccuracy  ) {
            SphereCollider sp = t.gameObject.AddComponent<SphereCollider>();
            sp.radius*=0.8f;
            return 0;
        }
        
        
        BoxCollider bc = t.gameObject.AddComponent<BoxCollider>();
        
        Vector3 s = bc.size;
        s*=1f;
        if(s.x<=0)s.x=0.001f;
        if(s.y<=0)s.y=0.001f;
        if(s.z<=0)s.z=0.001f;
        bc.size = s;
        
        return 0;
        }	

        /// <summary>
        /// True when any component is infinite or NaN.
        /// </summary>
        private bool checkInf(Quaternion pos) {
            bool err=false;
            if (double.IsInfinity(pos.x)) err=true;
            if (double.IsInfinity(pos.y)) err=true;
            if (double.IsInfinity(pos.z)) err=true;
            if (double.IsInfinity(pos.w)) err=true;
            if (double.IsNaN(pos.x)) err=true;
            if (double.IsNaN(pos.y)) err=true;
            if (double.IsNaN(pos.z)) err=true;
            if (double.IsNaN(pos.w)) err=true;
	return err;
        }

        private bool checkInf(Vector3 pos) {
        if (double.IsInfinity(pos.x)) return true;
        if (double.IsInfinity(pos.y)) return true;
        if (double.IsInfinity(pos.z)) return true;
        if (double.IsNaN(pos.x)) return true;
        if (double.IsNaN(pos.y)) return true;
        if (double.IsNaN(pos.z)) return true;
        return false;
        }
        /// <summary>
        /// Averages the vertices strictly closer to fv than tv is, that is, a ball around fv that
        /// reaches tv, and returns fv when none qualify. Offsets are summed relative to tv and tv
        /// is added back, which gives the same mean. The count is stored in cgPointCount.
        /// </summary>
        private Vector3 findCG(Vector3[] v,Vector3 fv,Vector3 tv) {
                
                int vl=v.Length;
                float minDist=(fv-tv).magnitude;
                
                int resultPointCount=0;
                cgPointCount=0;
                Vector3 cg=new Vector3();
                int i;
                
                        for(i=0;i<vl;i++){
                            if((v[i]-fv).magnitude<minDist){
                                cg+=v[i]-tv;
                                resultPointCount++;
                            }
                        }
                    
                    cgPointCount=resultPointCount;
                    if(resultPointCount==0)
                        return fv;
                    
                    cg*=1f/resultPointCount;

                return cg+tv;
        }
        /// <summary>
        /// lineVec must be unit length. From linePoint (0,0,0) along (1,0,0), the point (3,4,0)
        /// projects to (3,0,0).
        /// </summary>
        public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point){
        float dot=Vector3.Dot(point-linePoint,lineVec);
        return linePoint+lineVec*dot;
        }

        /// <summary>
        /// Assumes the upper 3x3 is an orthonormal rotation.
        /// </summary>
        public static Quaternion QuaternionFromMatrix(Matrix4x4 m) {
        // The frame's z and y columns give it whole; signs taken from the off-diagonal differences
        // are lost at a half turn, where those are all zero, and the mesh would move.
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
        }   
}

/*
 * Builds one piece of a tile-based track from a name such as "LR-Hor1 0.5". The constructor
 * decodes the two-letter direction code, an optional vertical step and a camera flag. load then
 * either instantiates a prefab from Resources or, for a file whose name contains "Custom", reads a
 * text list of further tile names and loads each one as a child. Children form a chain in which
 * each child's entry edge is placed on the previous child's exit, and most placement and query
 * methods forward to the first or last child when composite is set. organize flattens the tree
 * into tileObjects for name lookup and material repair, so it must run after load.
 */
using System;
using UnityEngine;

public class TileObject
{
    /// <summary>
    /// Parses the tile name. A null name, or one shorter than four characters after trimming,
    /// becomes "BD_none", which yields type BAD. Example: "LR-Hor1 0.5" gives stepY 0.5, dir "LR",
    /// filename "Hor1", type LR, direction 1, nextType {LR, RU, RD} and type1 HOR.
    /// </summary>
    public TileObject(string name)
    {
        lGateName = "LR-CustomGateL";
        rGateName = "LR-CustomGateR";

        if (name == null)
        {
            name = "BD_none";
        }
        name = name.Trim();
        if (name.Length < 4)
        {
            name = "BD_none";
        }

        char[] delimiterChars = { ' ' };

        string[] w = name.Split(delimiterChars);
        // Anything after the first space is read as the vertical step using the invariant culture,
        // so "0.5" parses the same in every locale. An unparsable value gives 0, and so do two
        // spaces in a row, because they leave an empty second token. Tokens after the second are
        // ignored.
        if (w.Length > 1)
        {
            try
            {
                this.stepY = float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                this.stepY = 0f;
            }
        }

        name = w[0];

        // The length is checked again after the step token is cut off. For example "123 4" passes
        // the first check but leaves "123", which becomes "BD_none".
        if (name.Length < 4)
        {
            name = "BD_none";
        }

        // The camera flag is matched case-insensitively anywhere in the name, so "LR-Hor1&c1" also
        // gives camMode 1. The flag text stays part of name and filename.
        if (name.ToUpper().Contains("&C1") == true)
        {
            this.camMode = 1f;
        }
        else
        {
            this.camMode = 0f;
        }

        if (Context.debugFlag) Debug.Log("name=" + name + " camMode=" + this.camMode);

        this.name = name;

        // The first two characters select the direction code and everything from the fourth
        // character on is the resource file name, so the third character is a skipped separator.
        // For example "RU-SECorner1" gives dir "RU" and filename "SECorner1".
        string dir = name.Substring(0, 2);
        filename = name.Substring(3);

        // nextType lists the three tile types that may follow this one. Types whose exits match
        // share a list, so DR, UR and LR all offer LR, RU and RD.
        nextType = new int[3];
        // type1 stays BAD1 unless a branch below overrides it, and the UR and UL branches do not
        // assign it.
        type1 = (int)TileType1.BAD1;

        if (dir.CompareTo("DU") == 0)
        {
            type = (int)TileType.DU;
            direction = 1.0f;
            nextType[0] = (int)TileType.DU;
            nextType[1] = (int)TileType.UR;
            nextType[2] = (int)TileType.UL;
            type1 = (int)TileType1.VER;
        }
        else if (dir.CompareTo("UD") == 0)
        {
            type = (int)TileType.UD;
            direction = -1.0f;
            nextType[0] = (int)TileType.UD;
            nextType[1] = (int)TileType.DR;
            nextType[2] = (int)TileType.DL;
            type1 = (int)TileType1.VER;

        }
        else if (dir.CompareTo("LR") == 0)
        {
            type = (int)TileType.LR;
            direction = 1.0f;
            nextType[0] = (int)TileType.LR;
            nextType[1] = (int)TileType.RU;
            nextType[2] = (int)TileType.RD;
            type1 = (int)TileType1.HOR;
        }
        else if (dir.CompareTo("RL") == 0)
        {
            type = (int)TileType.RL;
            direction = -1.0f;
            nextType[0] = (int)TileType.RL;
            nextType[1] = (int)TileType.LU;
            nextType[2] = (int)TileType.LD;
            type1 = (int)TileType1.HOR;
        }
        else if (dir.CompareTo("UR") == 0)
        {
            type = (int)TileType.UR;
            direction = 1.0f;
            nextType[0] = (int)TileType.LR;
            nextType[1] = (int)TileType.RU;
            nextType[2] = (int)TileType.RD;
        }
        else if (dir.CompareTo("UL") == 0)
        {
            type = (int)TileType.UL;
            direction = 1.0f;
            nextType[0] = (int)TileType.RL;
            nextType[1] = (int)TileType.LU;
            nextType[2] = (int)TileType.LD;
        }
        else if (dir.CompareTo("DR") == 0)
        {
            type = (int)TileType.DR;
            direction = -1.0f;
            nextType[0] = (int)TileType.LR;
            nextType[1] = (int)TileType.RU;
            nextType[2] = (int)TileType.RD;
            type1 = (int)TileType1.COR;
        }
        else if (dir.CompareTo("DL") == 0)
        {
            type = (int)TileType.DL;
            direction = -1.0f;
            nextType[0] = (int)TileType.RL;
            nextType[1] = (int)TileType.LU;
            nextType[2] = (int)TileType.LD;
            type1 = (int)TileType1.COR;
        }
        else if (dir.CompareTo("LD") == 0)
        {
            type = (int)TileType.LD;
            direction = -1.0f;
            nextType[0] = (int)TileType.UD;
            nextType[1] = (int)TileType.DR;
            nextType[2] = (int)TileType.DL;
            type1 = (int)TileType1.COR;
        }
        else if (dir.CompareTo("RD") == 0)
        {
            type = (int)TileType.RD;
            direction = 1.0f;
            nextType[0] = (int)TileType.UD;
            nextType[1] = (int)TileType.DR;
            nextType[2] = (int)TileType.DL;
            type1 = (int)TileType1.COR;
        }
        else if (dir.CompareTo("LU") == 0)
        {
            type = (int)TileType.LU;
            direction = -1.0f;
            nextType[0] = (int)TileType.DU;
            nextType[1] = (int)TileType.UR;
            nextType[2] = (int)TileType.UL;
            type1 = (int)TileType1.COR;
        }
        else if (dir.CompareTo("RU") == 0)
        {
            type = (int)TileType.RU;
            direction = 1.0f;
            nextType[0] = (int)TileType.DU;
            nextType[1] = (int)TileType.UR;
            nextType[2] = (int)TileType.UL;
            type1 = (int)TileType1.COR;
        }
        else
        {
            // Unknown codes, including the "BD_none" fallback, get type BAD. nextType then stays
            // all zeros, and the position tables use a zero edge offset for such a tile.
            type = (int)TileType.BAD;
        }

        if (dir.CompareTo("LR") == 0)
        {
            if (Context.debugFlag) Debug.Log("TileObject construct - it is LR");
        }

        if (Context.debugFlag) Debug.Log("TileObject construct type=" + type + " type1=" + type1);
    }
    /// <summary>
    /// Error codes stored in tileState, which load also returns as floats. tileState starts at -1,
    /// the same value as ERR_INIT.
    /// </summary>
    public enum TileState
    {
        ERR_INIT = -1,
        ERR_LOAD = -2,
        ERR_SIZE = -3,
        ERR_COMP = -4
    }
    /// <summary>
    /// These values are stored in type and nextType as plain ints and compared by cast, so
    /// reordering the members changes the meaning of stored values.
    /// </summary>
    public enum TileType
    {
        DU = 0,
        UD = 1,
        LR = 2,
        RL = 3,
        UR = 4,
        UL = 5,
        DR = 6,
        DL = 7,
        LD = 8,
        RD = 9,
        LU = 10,
        RU = 11,
        BAD = 12
    }
    /// <summary>
    /// Coarse class of a tile: straight along z (VER), straight along x (HOR), corner (COR), or
    /// unset (BAD1).
    /// </summary>
    public enum TileType1
    {
        VER = 0,
        HOR = 1,
        COR = 2,
        BAD1 = 3
    }
    public float getCamMode()
    {
        return camMode;
    }
    /// <summary>
    /// Reparents the GameObject of every leaf under obj, recursing through composites. Setting
    /// transform.parent keeps each leaf's world placement. A null obj is ignored.
    /// </summary>
    public void setParent(GameObject obj)
    {

        if (obj == null) return;

        if (composite)
        {
            for (int i = 0; i < numTiles; i++)
            {
                to[i].setParent(obj);
            }
        }
        else
        {
            tile.transform.parent = obj.transform;
        }
    }
    /// <summary>
    /// Destroys the GameObject of every leaf below this tile and marks each node destroyed. Unity
    /// removes the objects at the end of the frame, not immediately.
    /// </summary>
    public void Destroy()
    {
        if (composite)
        {
            for (int i = 0; i < numTiles; i++)
            {
                to[i].Destroy();
            }
        }
        else
        {
            UnityEngine.Object.Destroy(tile);
            tile = null;
        }
        destroyed = true;
    }
    /// <summary>
    /// Destroys children 0 through k of a composite, clamping k to the last index. The composite is
    /// marked destroyed only when that last child is included. Example: with 5 children, k = 9 is
    /// clamped to 4 and destroys all of them, while k = 2 destroys three and leaves destroyed
    /// false. A leaf ignores k.
    /// </summary>
    public void Destroy(int k)
    {
        if (k > numTiles - 1) k = numTiles - 1;
        if (composite)
        {
            for (int i = 0; i <= k; i++)
            {
                to[i].Destroy();
            }
            if (k == numTiles - 1)
            {
                destroyed = true;
            }
        }
        else
        {
            UnityEngine.Object.Destroy(tile);
            destroyed = true;
            tile = null;
        }
    }
    public bool isDestroyed()
    {
        return destroyed;
    }
    /// <summary>
    /// Looks a tile up in two passes. The first pass compares the name field in the flattened
    /// tileObjects list filled by organize. The second walks the tree and compares the numbered
    /// instance name in objectName at each leaf. On a match in the walk, curInd records which
    /// direct child held it and tile is pointed at that leaf's GameObject. Returns null for a null
    /// name or when nothing matches.
    /// </summary>
    public TileObject getTileByName(string name1)
    {
        if (name1 == null) return null;

        if (tileObjects != null)
        {
            for (int i = 0; i < tileObjects.Length; i++)
            {
                if (tileObjects[i].name.CompareTo(name1) == 0)
                {
                    return tileObjects[i];
                }
            }
        }
        if (composite)
        {
            curTile = null;
            for (int i = 0; i < numTiles; i++)
            {
                curTile = to[i].getTileByName(name1);
                if (curTile != null)
                {
                    curInd = i;
                    tile = curTile.tile;
                    return curTile;
                }
            }
            return null;
        }
        else
        {
            if (objectName.CompareTo(name1) == 0)
            {
                return this;
            }
            return null;
        }
    }
    /// <summary>
    /// Expands a tile name into the flat list of leaf names it stands for. A Custom file is read
    /// and each of its lines is expanded recursively, in order, while any other name is returned as
    /// a one-element array. A missing or empty Custom file yields null. Reading a file also applies
    /// its LGate, RGate and scale lines to this object through readResourceText.
    /// </summary>
    public string[] readTileNames(String path, String tileName)
    {
        string filename = tileName.Substring(3);
        string fullPath = path + "/" + filename;

        if (Context.debugFlag) Debug.Log("TileObject: load: filename=" + filename);
        // Same Custom test as in load: the file part must be longer than six characters and
        // contain "Custom".
        if (filename.Length > 6 && filename.Contains("Custom"))
        {
            string[] nextStringArray = null;
            string[] tileStringArray = readResourceText(fullPath);
            if (tileStringArray != null)
            {
                
                for (int i = 0; i < tileStringArray.Length; i++)
                {
                    string[] tmp1StringArray = null;
                    tmp1StringArray = readTileNames(path, tileStringArray[i]);
                    nextStringArray = addArray(nextStringArray, tmp1StringArray);
                }
            }
            return nextStringArray;
        }
        return new string[] { tileName };

    }

    /// <summary>
    /// Concatenates two arrays, a1 first. A null or empty side returns the other array itself
    /// rather than a copy. Example: a1 of length 2 and a2 of length 3 give a length-5 array with
    /// a2[0] at index 2.
    /// </summary>
    static string[] addArray(string[] a1, string[] a2)
    {
        if (a2 == null) return a1;
        if (a1 == null) return a2;
        if (a2.Length == 0) return a1;
        if (a1.Length == 0) return a2;

        string[] a12 = new String[a1.Length + a2.Length];
        for (int n = 0; n < a12.Length; n++)
        {
            if (n < a1.Length)
            {
                a12[n] = a1[n];
            }
            else
            {
                a12[n] = a2[n - a1.Length];
            }
        }
        return a12;
    }

    /// <summary>
    /// Collects the leaves below this tile depth-first in chain order; a leaf returns an array
    /// holding only itself. A composite with no children returns null.
    /// </summary>
    public TileObject[] getAllTileObjects()
    {
        TileObject[] tileObjs = null;
        TileObject[] tileObjs1 = null;
        if(composite)
        {

            for (int i = 0; i < numTiles; i++)
            {
                tileObjs1 = to[i].getAllTileObjects();
                tileObjs = addArray1(tileObjs, tileObjs1);
            }            
        }
        else
        {
            tileObjs = new TileObject[1];
            tileObjs[0] = this;
        }
        return tileObjs;
    }
    /// <summary>
    /// TileObject counterpart of addArray, with the same null and empty rules.
    /// </summary>
    static TileObject[] addArray1(TileObject[] a1, TileObject[] a2)
    {
        if (a2 == null) return a1;
        if (a1 == null) return a2;
        if (a2.Length == 0) return a1;
        if (a1.Length == 0) return a2;

        TileObject[] a12 = new TileObject[a1.Length + a2.Length];
        for (int n = 0; n < a12.Length; n++)
        {
            if (n < a1.Length)
            {
                a12[n] = a1[n];
            }
            else
            {
                a12[n] = a2[n - a1.Length];
            }

        }
        return a12;
    }

    /// <summary>
    /// Flattens the tree into tileObjects and fixes wall materials of every tile. The first tile
    /// whose name contains "Gate" is the gate object.
    /// </summary>
    public void organize()
    {
        tileObjects = getAllTileObjects();
        if (tileObjects == null) return;

        for (int i = 0; i < tileObjects.Length; i++)
        {
            fixWallMaterial(tileObjects[i].tile);

            // Only the first gate found is kept, and a later organize call does not replace a gate
            // already set.
            if (gateObject == null && tileObjects[i].name.Contains("Gate"))
            {
                gateObject = tileObjects[i].tile;
            }
        }
    }
    /// <summary>
    /// Walks a GameObject hierarchy down to the objects that have no children. On each of those it
    /// refreshes the collider and mesh bounds and swaps any material whose name starts with
    /// "Default" for the shared wall material. Objects that have children are only descended into,
    /// never changed themselves.
    /// </summary>
    void fixWallMaterial(GameObject go)
    {
        if (go == null) return;
        // The wall material is loaded once per TileObject and reused afterwards. If the resource
        // is missing, that is logged and the load is tried again on the next call.
        if (wallMat == null)
        {
            wallMat = Resources.Load("Common/WallMaterials/WallMaterial") as Material;
            if (wallMat == null)
            {
                Debug.Log("wallmat is null");
            }
        }

        if (go.transform.childCount == 0)
        {
            try
            {
                Collider c = go.GetComponent<Collider>();
                if (c != null)
                {
                    MeshFilter mf = go.GetComponent<MeshFilter>();
                    if (mf != null)
                    {
                        mf.mesh.RecalculateBounds();
                        mf.sharedMesh.RecalculateBounds();
                    }
                    // The collider is turned off, cleared of its trigger state and turned back on.
                    // As a result every leaf collider ends up solid, except on objects named
                    // exactly "Water", which become triggers.
                    c.enabled = false;
                    c.isTrigger = false;

                    c.enabled = true;
                    if (go.name == "Water") // set isTrigger to true for Water objects
                    {
                        c.isTrigger = true;

                    }
                }
                // A leaf without a Renderer throws here. The empty catch skips that leaf, so the
                // walk continues with its siblings.
                if (go.GetComponent<Renderer>().material.name.StartsWith("Default"))
                {
                    go.GetComponent<Renderer>().material = wallMat;
                }
            }
            catch (Exception)
            {
            }
        }
        else
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                fixWallMaterial(go.transform.GetChild(i).gameObject);
            }
        }
    }
    public GameObject getGateObject()
    {
        return gateObject;
    }
    /// <summary>
    /// Loads this tile from below the resource folder path and returns 0 on success or a negative
    /// code. The codes are -1 for a missing prefab, -3 when the floor size cannot be measured, -4
    /// when a child of a Custom file fails, and -6 when the Custom file is missing or empty.
    /// tileState is only written on failure. load must run once after the constructor, since it
    /// fills tile, lPos and the child list used by every placement method.
    /// </summary>
    public float load(string path)
    {
        string fullPath = path + "/" + filename;

        if (Context.debugFlag) Debug.Log("TileObject: load: filename=" + filename);
        if (filename.Length > 6 && filename.Contains("Custom"))
        {
            if (Context.debugFlag) Debug.Log("TileObject: custom tile file!");
            tn = readResourceText(fullPath);
            if (tn != null)
            {
                numTiles = tn.Length;
                to = new TileObject[numTiles];
                // The first child starts at the origin, and every later child is placed at the
                // exit of the child before it. Children get this scale before loading, so scale
                // lines from the Custom file apply to them.
                to[0] = new TileObject(tn[0]);
                to[0].scaleVector = scaleVector;
                if (to[0].load(path) < 0)
                {
                    tileState = (int)TileState.ERR_COMP;
                    return (float)TileState.ERR_COMP;
                }
                to[0].setWorldPos(new Vector3(0, 0, 0));
                for (int i = 1; i < numTiles; i++)
                {
                    to[i] = new TileObject(tn[i]);
                    to[i].scaleVector = scaleVector;

                    if (to[i].load(path) < 0)
                    {
                        tileState = (int)TileState.ERR_COMP;
                        if (Context.debugFlag) Debug.Log("Composite: ERROR Load tile name=" + tn[i]);
                        return (float)TileState.ERR_COMP;
                    }
                    to[i].attachAtPos(to[i - 1].getExitPos());
                }
            }
            else
            {
                return -6;
            }
            destroyed = false;
            composite = true;

            return 0;
        }

        // A plain tile: the prefab at path/filename is instantiated at the origin with no
        // rotation, so the floor bounds measured below are relative to the tile's own origin.
        tileObject = Resources.Load(fullPath) as GameObject;
        if (tileObject != null)
        {
            tile = (GameObject)UnityEngine.Object.Instantiate(tileObject, new Vector3(0f, 0f, 0f), Quaternion.identity);

            // Horizontal tile files used for vertical tiles
            // need their Tile and TileObjects children rotated by 90 degrees.
            if (type1 == (int)TileType1.VER && filename.StartsWith("Hor"))
            {
                // Only DU and UD have type1 VER, so one of the two overrides below always applies:
                // -90 degrees about y for DU and +90 for UD.
                float rot = 90f;
                if (type == (int)TileType.DU) rot = -90f;
                if (type == (int)TileType.UD) rot = 90f;
                GameObject newTile = tile.transform.Find("Tile").gameObject;
                if (newTile != null)
                {
                    newTile.transform.Rotate(0f, rot, 0f);
                }
                newTile = tile.transform.Find("TileObjects").gameObject;
                if (newTile != null)
                {
                    newTile.transform.Rotate(0f, rot, 0f);
                }
            }
            // Both children are scaled componentwise by scaleVector, so a local scale of (1, 1, 1)
            // with the default (2, 2, 2) becomes (2, 2, 2). The root itself stays unscaled.
            GameObject newTile1 = tile.transform.Find("Tile").gameObject;
            if (newTile1 != null)
            {
                Vector3 scaleTile = newTile1.transform.localScale;
                scaleTile = Vector3.Scale(scaleTile, scaleVector);
                newTile1.transform.localScale = scaleTile;
            }
            newTile1 = tile.transform.Find("TileObjects").gameObject;
            if (newTile1 != null)
            {
                Vector3 scaleTile = newTile1.transform.localScale;
                scaleTile = Vector3.Scale(scaleTile, scaleVector);
                newTile1.transform.localScale = scaleTile;
            }
            if (Context.getContext().mType == ModelControl.M_CAR)
            {
                Transform water = tile.transform.Find("Tile/Water");
                GameObject waterObj = water == null ? null : water.gameObject;
                if (waterObj != null)
                {
                    BoxCollider bc = waterObj.GetComponent<BoxCollider>();
                    if (bc != null)
                    {
                        bc.isTrigger = false;

                    }
                    FluidVolume fv = waterObj.GetComponent<FluidVolume>();
                    fv.enabled = false;
                }
            }

            // The static counter gives each loaded leaf a three-digit prefix; with count 7 the
            // instance is named "007_LR-Hor1". Past 999 the prefix grows to four digits.
            // getTileByName matches leaves against this objectName.
            String prefix = count.ToString("D3");
            count++;
            this.tile.name = prefix + "_" + this.name;
            this.objectName = this.tile.name;

            // set inner transform points 
            // use the Floor1x1sq child transform 
            // to find the extents of the tile

            Bounds b = new Bounds();
            bool found = false;
            GameObject nextTile = tile.transform.Find("Tile").gameObject;
            if (nextTile == null)
            {
                tileState = (int)TileState.ERR_SIZE;
                return (float)TileState.ERR_SIZE;
            }

            // lPos needs the floor's half size, which comes from the renderer bounds of the child
            // named Floor1x1sq under Tile. If several children match, the last one wins.
            foreach (Transform childT in nextTile.transform)
            {
                if (childT.name.CompareTo("Floor1x1sq") == 0)
                {
                    b = childT.gameObject.GetComponent<Renderer>().bounds;
                    found = true;
                }
            }
            if (found)
            {
                for (int i = 0; i < 4; i++)
                {
                    lPos[i] = new Vector3(0f, 0f, 0f);
                    wPos[i] = new Vector3(0f, 0f, 0f);
                }

                // lPos holds the local midpoints of the four floor edges: 0 at +z, 1 at +x, 2 at
                // -z, 3 at -x. Example: a floor spanning 10 by 6 units has extents (5, y, 3), so
                // lPos[1] is (5, 0, 0) and lPos[2] is (0, 0, -3).
                lPos[0].z = b.extents.z;
                lPos[1].x = b.extents.x;
                lPos[2].z = -b.extents.z;
                lPos[3].x = -b.extents.x;
            }
            else
            {
                tileState = (int)TileState.ERR_SIZE;
                return (float)TileState.ERR_SIZE;
            }
        }
        else
        {
            if (Context.debugFlag) Debug.Log("TileObject: load failed - tile prefab not found: " + fullPath + " *****************");
            tileState = (int)TileState.ERR_LOAD;
            // A missing prefab returns -1 while tileState gets ERR_LOAD, which is -2, so the two
            // codes differ.
            return -1f;
        }
        destroyed = false;
        return 0;
    }
    /// <summary>
    /// Maps a TileType value to a default resource name in the same "XX-file" form the constructor
    /// parses. For example UR gives "UR-NWCorner1", which the constructor splits into dir "UR" and
    /// filename "NWCorner1". Any other value gives "BAD", which is shorter than four characters, so
    /// the constructor turns it into "BD_none".
    /// </summary>
    public static String genNextName(int type)
    {
        String name = "BAD";
        if (type == (int)TileType.DU)
        {
            name = "DU-Ver1";
        }
        if (type == (int)TileType.UD)
        {
            name = "UD-Ver1";
        }
        if (type == (int)TileType.LR)
        {
            name = "LR-Hor1";
        }
        if (type == (int)TileType.RL)
        {
            name = "RL-Hor1";
        }
        if (type == (int)TileType.UR)
        {
            name = "UR-NWCorner1";
        }
        if (type == (int)TileType.UL)
        {
            name = "UL-NECorner1";
        }
        if (type == (int)TileType.DR)
        {
            name = "DR-SWCorner1";
        }
        if (type == (int)TileType.DL)
        {
            name = "DL-SECorner1";
        }
        if (type == (int)TileType.LD)
        {
            name = "LD-NWCorner1";
        }
        if (type == (int)TileType.RD)
        {
            name = "RD-NECorner1";
        }
        if (type == (int)TileType.LU)
        {
            name = "LU-SWCorner1";
        }
        if (type == (int)TileType.RU)
        {
            name = "RU-SECorner1";
        }
        return name;
    }
    /// <summary>
    /// Places the tile with its origin at inPos. A composite puts its first child there and
    /// re-chains every later child onto the previous child's exit, so the chain stays connected. A
    /// leaf moves its GameObject but leaves wPos as the last attachAtPos computed it.
    /// </summary>
    public void setWorldPos(Vector3 inPos)
    {
        worldPos = inPos;
        if (composite)
        {
            to[0].setWorldPos(inPos);
            for (int i = 1; i < numTiles; i++)
            {
                to[i].attachAtPos(to[i - 1].getExitPos());
            }
            return;
        }
        tile.transform.position = worldPos;
    }
    /// <summary>
    /// A composite reports the worldPos field of its first child, which only setWorldPos and
    /// attachAtPos update, while a leaf reads its live transform.
    /// </summary>
    public Vector3 getWorldPos()
    {
        if (composite)
        {
            return to[0].worldPos;
        }
        return tile.transform.position;
    }
    /// <summary>
    /// Moves the tile so that its exit lands on toPos: the new origin is the current origin minus
    /// the current exit plus toPos. Example: origin (0, 0, 0), exit (5, 0, 0) and toPos (20, 1, 0)
    /// give origin (15, 1, 0).
    /// </summary>
    public void attachToPos(Vector3 toPos)
    {
        if (composite)
        {
            worldPos = to[0].worldPos;
        }
        else
        {
            worldPos = tile.transform.position;
        }
        if (Context.debugFlag) Debug.Log("111---------------------------------worldpos=" + worldPos);
        
        setWorldPos(worldPos - getExitPos() + toPos);
        
        if (Context.debugFlag) Debug.Log("222---------------------------------worldpos=" + worldPos);
    }
    /// <summary>
    /// Places the tile so that the midpoint of its entry edge sits on inPos, raised by stepY. The
    /// per-type entry offset is the same lPos entry that getEntryPos uses. Example: an LR tile with
    /// lPos[3] = (-5, 0, 0), inPos (20, 0, 0) and stepY 0.5 gets origin (25, 0.5, 0). A composite
    /// forwards to its first child and re-chains the rest.
    /// </summary>
    public void attachAtPos(Vector3 inPos)
    {
        Vector3 minPos;
        if (composite)
        {
            to[0].attachAtPos(inPos);
            for (int i = 1; i < numTiles; i++)
            {
                to[i].attachAtPos(to[i - 1].getExitPos());
            }
            return;
        }
        minPos = new Vector3(0, 0, 0);
        if (type == (int)TileType.DU)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.UD)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.LR)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.RL)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.UR)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.UL)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.DR)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.DL)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.LD)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.RD)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.LU)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.RU)
        {
            minPos = lPos[3];
        }

        inPos.y = inPos.y + stepY;
        worldPos = inPos - minPos;
        tile.transform.position = worldPos;
        // wPos caches the four edge midpoints in world coordinates by plain addition, without
        // applying the transform's rotation or scale.
        for (int i = 0; i < 4; i++)
        {
            wPos[i] = worldPos + lPos[i];
        }
    }
    /// <summary>
    /// Returns the axis lying along the exit edge: X for exits on a z edge and Z for exits on an x
    /// edge, matching the edge chosen in getExitPos. RU, which exits at +z, and BAD fall through to
    /// X. A composite answers for its last child.
    /// </summary>
    public Vector3 getExitAxis()
    {
        if (composite)
        {
            return to[numTiles - 1].getExitAxis();
        }

        Vector3 axisX = new Vector3(1f, 0f, 0f);
        Vector3 axisZ = new Vector3(0f, 0f, 1f);

        if (type == (int)TileType.DU)
        {
            return axisX;
        }
        if (type == (int)TileType.UD)
        {
            return axisX;
        }
        if (type == (int)TileType.LR)
        {
            return axisZ;
        }
        if (type == (int)TileType.RL)
        {
            return axisZ;
        }
        if (type == (int)TileType.UR)
        {
            return axisZ;
        }
        if (type == (int)TileType.UL)
        {
            return axisZ;
        }
        if (type == (int)TileType.DR)
        {
            return axisZ;
        }
        if (type == (int)TileType.DL)
        {
            return axisZ;
        }
        if (type == (int)TileType.LD)
        {
            return axisX;
        }
        if (type == (int)TileType.RD)
        {
            return axisX;
        }
        if (type == (int)TileType.LU)
        {
            return axisX;
        }

        return axisX;
    }
    /// <summary>
    /// Applies the same rule to the entry edge chosen in getEntryPos. A composite answers for its
    /// first child, and unknown types give X.
    /// </summary>
    public Vector3 getEntryAxis()
    {
        if (composite)
        {
            return to[0].getEntryAxis();
        }

        Vector3 axisX = new Vector3(1f, 0f, 0f);
        Vector3 axisZ = new Vector3(0f, 0f, 1f);

        if (type == (int)TileType.DU)
        {
            return axisX;
        }
        if (type == (int)TileType.UD)
        {
            return axisX;
        }
        if (type == (int)TileType.LR)
        {
            return axisZ;
        }
        if (type == (int)TileType.RL)
        {
            return axisZ;
        }
        if (type == (int)TileType.UR)
        {
            return axisX;
        }
        if (type == (int)TileType.UL)
        {
            return axisX;
        }
        if (type == (int)TileType.DR)
        {
            return axisX;
        }
        if (type == (int)TileType.DL)
        {
            return axisX;
        }
        if (type == (int)TileType.LD)
        {
            return axisZ;
        }
        if (type == (int)TileType.RD)
        {
            return axisZ;
        }
        if (type == (int)TileType.LU)
        {
            return axisZ;
        }
        if (type == (int)TileType.RU)
        {
            return axisZ;
        }

        return axisX;
    }
    /// <summary>
    /// Returns the world position of the exit edge midpoint, using the per-type lPos index
    /// converted through the tile's transform. Example: an unrotated, unscaled LR tile at (25, 0.5,
    /// 0) with lPos[1] = (5, 0, 0) exits at (30, 0.5, 0), which is where the next tile is attached.
    /// A composite returns its last child's exit.
    /// </summary>
    public Vector3 getExitPos()
    {
        if (composite)
        {
            return to[numTiles - 1].getExitPos();
        }

        Vector3 minPos = new Vector3(0f, 0f, 0f);
        if (type == (int)TileType.DU)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.UD)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.LR)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.RL)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.UR)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.UL)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.DR)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.DL)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.LD)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.RD)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.LU)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.RU)
        {
            minPos = lPos[0];
        }

        minPos = tile.transform.TransformPoint(minPos);

        return minPos;
    }
    /// <summary>
    /// Mirror of getExitPos for the entry edge, using the same per-type index as attachAtPos. A
    /// composite returns its first child's entry.
    /// </summary>
    public Vector3 getEntryPos()
    {
        if (composite)
        {
            return to[0].getEntryPos();
        }

        Vector3 minPos = new Vector3(0f, 0f, 0f);
        if (type == (int)TileType.DU)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.UD)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.LR)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.RL)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.UR)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.UL)
        {
            minPos = lPos[2];
        }
        if (type == (int)TileType.DR)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.DL)
        {
            minPos = lPos[0];
        }
        if (type == (int)TileType.LD)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.RD)
        {
            minPos = lPos[3];
        }
        if (type == (int)TileType.LU)
        {
            minPos = lPos[1];
        }
        if (type == (int)TileType.RU)
        {
            minPos = lPos[3];
        }

        minPos = tile.transform.TransformPoint(minPos);

        return minPos;
    }
    /// <summary>
    /// Gate names keep the constructor defaults until a Custom file read by this object supplies an
    /// RGate= or LGate= line.
    /// </summary>
    public string getRGateName()
    {
        return rGateName;
    }
    public string getLGateName()
    {
        return lGateName;
    }
    public String[] readResourceText(String respath)
    {
        System.IO.StringReader sr = null;
        System.Collections.Generic.List<string> tileList = new System.Collections.Generic.List<string>();

        TextAsset asset = (TextAsset)Resources.Load(respath, typeof(TextAsset));
        if (asset == null)
        {
            return null;
        }

        sr = new System.IO.StringReader(asset.text);

        if (sr == null)
        {
            return null;
        }

        String l;
        float lineCommented = 0f;
        while ((l = sr.ReadLine()) != null)
        {
            l = l.Trim();


            if (l.Length == 0)
                continue;

            if (l.StartsWith("//"))
                continue;

            if (l.StartsWith("/*"))
            {
                lineCommented = 1f;
                continue;
            }

            if (l.StartsWith("*/"))
            {
                lineCommented = 0f;
                continue;
            }

            // This check comes before the directive tests, so LGate, RGate and scale lines inside
            // a comment block are ignored.
            if (lineCommented == 1f)
                continue;

            if (l.StartsWith("LGate="))
            {
                l = l.Substring("LGate=".Length);
                l = l.Trim();
                lGateName = l;
                continue;
            }
            if (l.StartsWith("RGate="))
            {
                l = l.Substring("RGate=".Length);
                l = l.Trim();
                rGateName = l;
                continue;
            }
            if (l.StartsWith("scale "))
            {
                l = l.Substring("scale ".Length);
                l = l.Trim();
                char[] delimiterChars = { ' ' };

                string[] sc = l.Split(delimiterChars);
                // A scale line with other than three values leaves scaleVector unchanged. Three
                // values that fail to parse reset it to (2, 2, 2).
                if (sc.Length == 3)
                {
                    float x = 0f;
                    float y = 0f;
                    float z = 0f;
                    try
                    {
                        x = float.Parse(sc[0], System.Globalization.CultureInfo.InvariantCulture);
                        y = float.Parse(sc[1], System.Globalization.CultureInfo.InvariantCulture);
                        z = float.Parse(sc[2], System.Globalization.CultureInfo.InvariantCulture);
                        scaleVector = new Vector3(x, y, z);
                    }
                    catch (Exception)
                    {
                        scaleVector = new Vector3(2f, 2f, 2f);
                    }

                }
                continue;
            }
            tileList.Add(l);
        }
        if (tileList.Count == 0)
            return null;

        return tileList.ToArray();
    }

    public string objectName;
    public string name = "BD_111";
    public string filename = "none";
    public int type;
    public int[] nextType;
    public int type1;
    public int tileState = -1;
    /// <summary>
    /// Filled by load; the entry and exit lookups index into it by tile type, and it stays zero
    /// until then.
    /// </summary>
    public Vector3[] lPos = new Vector3[4];
    /// <summary>
    /// World edge midpoints, refreshed only by attachAtPos.
    /// </summary>
    public Vector3[] wPos = new Vector3[4];
    public bool composite;
    /// <summary>
    /// Shared by all instances, so instance prefixes keep rising with every leaf loaded.
    /// </summary>
    public static int count;
    public float direction = 1f;
    public Vector3 worldPos;
    public UnityEngine.Object tileObject;
    public TileObject[] tileObjects;
    public GameObject tile;
    public GameObject[] tiles;
    /// <summary>
    /// Vertical offset added in attachAtPos, taken from the second token of the constructor name.
    /// </summary>
    public float stepY;
    public int curInd = -1;
    /// <summary>
    /// Children of a composite in chain order; tn holds their names as read from the Custom file.
    /// </summary>
    TileObject[] to;
    string[] tn;
    public int numTiles;
    public TileObject curTile;
    /// <summary>
    /// Applied to the Tile and TileObjects children of each leaf during load. A composite passes
    /// its own value to each child before loading it.
    /// </summary>
    public Vector3 scaleVector = new Vector3(2f, 2f, 2f);
    float camMode;
    bool destroyed;

    string lGateName;
    string rGateName;
    GameObject gateObject;
    Material wallMat;
}

/*
 * Keeps a three-tile window of the world: an entry gate tile in to[0], the level tile in to[1] and
 * an exit gate tile in to[2]. load builds the window either from scratch or by reusing one edge
 * tile of the sector passed as prevLevel, chains the tiles end to end, merges their water surfaces
 * into one mesh and sets the gates. Each update finds the tile holding the water object's
 * grandparent and reads that gate's state into loadNext or loadPrev. A later load that gets this
 * object as prevLevel reads those flags to decide which way to slide, then destroys this sector's
 * tiles.
 */
using UnityEngine;

public class SectorObject
{
    /// <summary>
    /// Sets the length of to; load and update index only slots 0 to 2.
    /// </summary>
    private int numTiles = 3;
    public TileObject[] to = new TileObject[3];

    private string tileDefNameR = "LR-CustomGateR";
    private string tileDefNameL = "LR-CustomGateL";
    private Context ctx;

    private string name;
    private GameObject allTiles;
    private Vector3 worldPos = new Vector3(0, 0, 0);

    /// <summary>
    /// Copied from the first sector through every later prevLevel, so all sectors combine water
    /// against the same reference height.
    /// </summary>
    private Vector3 worldPosStart = new Vector3(0, 0, 0);

    private GameObject waterObject;

    private GameObject waterPrefab;

    public TileObject curentTile;
    private int curInd;
    public bool loadNext;
    public bool loadPrev;
    public bool sectorCompleted;

    private int levelInd;
    public bool last;

    /// <summary>
    /// Shared by all instances and raised once per successful load.
    /// </summary>
    private static int loadCount;
    /// <summary>
    /// 0 means idle, 1 means an opening was requested by openRGate, 2 means update has passed it to
    /// the gate.
    /// </summary>
    public float rGateFlag;
    private float degRGate;

    private GameObject gate0;
    private GameObject gate2;
    private GateControl gc0;
    private GateControl gc2;

    public SectorObject(Vector3 wPos)
    {
        worldPos = wPos;
        to = new TileObject[numTiles];
    }

    public SectorObject()
    {
        to = new TileObject[numTiles];
    }

    /// <summary>
    /// Returns 0 on success and 1 if any tile fails to load or prevLevel has neither loadNext nor
    /// loadPrev set; on failure prevLevel's tiles are left in place and its flags keep their
    /// values.
    /// </summary>
    public float load(string path, string dirCode, string levelBaseName, int levelIndex, SectorObject prevLevel,
        GameObject waterObject)
    {
        levelInd = levelIndex;

        string fileName = dirCode + levelBaseName + levelInd;

        if (Context.debugFlag) Debug.Log("LevelObject: load: " + path + fileName);

        last = false;
        try
        {
            // last is true when no text asset exists for the next index, looked up under path with
            // levelBaseName and no dirCode.
            if (Resources.Load(path + "/" + levelBaseName + (levelInd + 1), typeof(TextAsset)) == null) last = true;
        }
        catch (System.Exception)
        {
        }

        allTiles = new GameObject();
        allTiles.name = "Tiles";
        if (prevLevel == null)
        {
            worldPosStart = worldPos;

            to[1] = loadTile(path, fileName);
            if (to[1] == null)
            {
                if (Context.debugFlag) Debug.Log("LevelObject: load: to[1]: failed to load " + fileName);
                return 1;
            }

            to[0] = loadTile(path, to[1].getLGateName());
            to[2] = loadTile(path, to[1].getRGateName());
            if (to[0] == null)
            {
                if (Context.debugFlag) Debug.Log("LevelObject: load: to[0]: failed to load " + tileDefNameR);
                return 1;
            }

            if (to[2] == null)
            {
                if (Context.debugFlag) Debug.Log("LevelObject: load: to[2]: failed to load " + tileDefNameR);
                return 1;
            }

            // Tiles chain left to right: to[0] sits at worldPos and each next tile attaches at the
            // previous tile's exit.
            to[0].setWorldPos(worldPos);
            to[1].attachAtPos(to[0].getExitPos());
            to[2].attachAtPos(to[1].getExitPos());
        }
        else
        {
            worldPosStart = prevLevel.worldPosStart;
            if (prevLevel.loadNext)
            {
                // Moving forward, the old exit gate is reused unloaded as the new entry gate, so
                // the tile already in the scene stays where it is.
                to[0] = prevLevel.to[2];
                to[1] = loadTile(path, fileName);
                if (to[1] == null)
                {
                    if (Context.debugFlag) Debug.Log("LevelObject: load: to[1]: failed to load " + fileName);
                    return 1;
                }

                to[2] = loadTile(path, to[1].getRGateName());

                if (to[2] == null)
                {
                    if (Context.debugFlag) Debug.Log("LevelObject: load: to[2]: failed to load " + tileDefNameR);
                    return 1;
                }

                to[1].attachAtPos(to[0].getExitPos());
                to[2].attachAtPos(to[1].getExitPos());
            }
            else if (prevLevel.loadPrev)
            {
                to[2] = prevLevel.to[0];
                to[1] = loadTile(path, fileName);
                if (to[1] == null)
                {
                    if (Context.debugFlag) Debug.Log("LevelObject: load: to[1]: failed to load " + fileName);
                    return 1;
                }

                to[0] = loadTile(path, to[1].getLGateName());
                if (to[0] == null)
                {
                    if (Context.debugFlag) Debug.Log("LevelObject: load: to[0]: failed to load " + tileDefNameR);
                    return 1;
                }

                to[1].attachAtPos(to[0].getExitPos());
                // Moving back, to[2] is fixed, so to[0] is shifted by the gap between to[1]'s exit
                // and to[2]'s entry; if the exit is at (10,0,0) and the entry at (4,0,0), to[0]
                // moves by (-6,0,0), and to[1] is attached again to follow it.
                to[0].setWorldPos(to[0].getWorldPos() - to[1].getExitPos() + to[2].getEntryPos());
                to[1].attachAtPos(to[0].getExitPos());
            }
            else
            {
                return 1;
            }
        }

        // Runs again after placement; loadTile already organized each tile once before it was
        // moved.
        to[0].organize();
        to[1].organize();
        to[2].organize();

        to[0].setParent(allTiles);
        to[1].setParent(allTiles);
        to[2].setParent(allTiles);

        // This parameter hides the field of the same name, which only setWaterObject sets.
        if (waterObject != null)
            combineMeshes(worldPosStart, allTiles, waterObject);

        loadCount++;
        loadNext = false;
        loadPrev = false;

        //cleanup
        if (prevLevel != null) UnityEngine.Object.Destroy(prevLevel.allTiles);

        // Each edge gate has one side closed and the other opened; gc0 and gc2 stay null when a
        // tile has no gate object.
        gate0 = to[0].getGateObject();
        gate2 = to[2].getGateObject();
        if (gate0 != null)
        {
            gc0 = gate0.GetComponent<GateControl>();
            gc0.closeLGate();
            gc0.openRGate();
        }

        if (gate2 != null)
        {
            gc2 = gate2.GetComponent<GateControl>();
            gc2.closeRGate();
            gc2.openLGate();
        }


        return 0;
    }

    public void openRGate()
    {
        // Only moves 0 to 1, so further calls have no effect until update handles it, and none
        // once it is 2.
        if (rGateFlag == 0) rGateFlag = 1;
    }

    public void rotateRGate(float r1)
    {
        degRGate = r1;
    }


    public void update()
    {
        // When the water object is in no tile of this window, the gate requests below wait for a
        // later call.
        updateCurrentTile();
        if (curentTile == null)
            return;

        // Gate objects are fetched again here in case none were found at load time.
        if (gate0 == null) gate0 = to[0].getGateObject();
        if (gate2 == null) gate2 = to[2].getGateObject();

        if (rGateFlag == 1 && gate2 != null)
        {
            rGateFlag = 2;
            gc2 = gate2.GetComponent<GateControl>();
            if (gc2 != null) gc2.openRGate();
        }

        // Applied on every call while the angle is positive.
        if (degRGate > 0 && gate2 != null)
        {
            gc2 = gate2.GetComponent<GateControl>();
            if (gc2 != null) gc2.rotRGate(degRGate);
        }

        if (gate0 != null)
        {
            // Reading a state clears it, so one gate event raises a flag once; the entry gate
            // reacts only to state 1 and the exit gate only to state 2, and any other positive
            // state is cleared and dropped.
            if (gate0 == curentTile.tile)
            {
                gc0 = gate0.GetComponent<GateControl>();
                float status = 0;
                if (gc0 != null)
                {
                    status = gc0.getGateState();
                    if (status > 0) gc0.clearGateState();
                }

                if (status == 1) loadPrev = true;
            }
            else if (gate2 != null && gate2 == curentTile.tile)
            {
                GateControl gc = gate2.GetComponent<GateControl>();
                float status = 0;
                if (gc != null)
                {
                    status = gc.getGateState();
                    if (status > 0) gc.clearGateState();
                }

                if (status == 2) loadNext = true;
            }
            else
            {
                // Being in the level tile cancels any pending move.
                loadNext = false;
                loadPrev = false;
            }
        }
    }

    public void setWaterObject(GameObject watObject)
    {
        waterObject = watObject;
    }

    public TileObject getCurentTile()
    {
        return curentTile;
    }

    /// <summary>
    /// Takes the name of the water object's grandparent and asks each tile in order for a match; a
    /// later match replaces an earlier one, and the scan stops at the first empty slot.
    /// </summary>
    public void updateCurrentTile()
    {
        if (waterObject == null) return;

        curentTile = null;

        GameObject watObj = waterObject.transform.parent == null ? null : waterObject.transform.parent.gameObject;
        if (watObj != null)
        {
            if (watObj.transform.parent != null)
                watObj = watObj.transform.parent.gameObject;
            else
                watObj = null;
            if (watObj != null)
            {
                for (int i = 0; i < to.Length; i++)
                {
                    if (to[i] == null) break;
                    TileObject t = to[i].getTileByName(watObj.name);
                    if (t != null)
                    {
                        curInd = i;
                        curentTile = t;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null instead of a half-loaded tile when TileObject.load returns nonzero.
    /// </summary>
    private TileObject loadTile(string path, string name)
    {
        TileObject t = new TileObject(name);
        if (t.load(path) != 0) return null;

        t.organize();
        return t;
    }

    /// <summary>
    /// The parameter to hides the tile array. from is moved for the duration so its y is the
    /// negative of meshPos.y, and its old position is put back at the end.
    /// </summary>
    public void combineMeshes(Vector3 meshPos, GameObject from, GameObject to)
    {
        Vector3 mainObjectPos = from.transform.position;
        Vector3 curPos = mainObjectPos;


        mainObjectPos.y = -meshPos.y;

        from.transform.position = mainObjectPos;

        int idx = 0;
        int len = 0;
        // Two passes: the first counts children named exactly WaterSurface to size the array, the
        // second fills it and hides those renderers so only the merged mesh draws.
        MeshFilter[] childMeshFilter = from.GetComponentsInChildren<MeshFilter>();
        for (idx = 0; idx < childMeshFilter.Length; idx++)
        {
            if (childMeshFilter[idx].name.CompareTo("WaterSurface") == 0)
            {
                len++;
            }
        }

        CombineInstance[] combine = new CombineInstance[len];
        idx = 0;
        int ci = 0;
        for (idx = 0; idx < childMeshFilter.Length; idx++)
        {
            if (childMeshFilter[idx].name.CompareTo("WaterSurface") == 0)
            {
                combine[ci].mesh = childMeshFilter[idx].sharedMesh;
                combine[ci].transform = childMeshFilter[idx].transform.localToWorldMatrix;
                childMeshFilter[idx].gameObject.GetComponent<Renderer>().enabled = false;
                ci++;
            }
        }

        // The previous sector's combined mesh goes with it.
        UnityEngine.Object.Destroy(to.transform.GetComponent<MeshFilter>().mesh);
        // A fresh mesh is made each time.
        to.transform.GetComponent<MeshFilter>().mesh = new Mesh();
        to.transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        to.transform.gameObject.active = true;
        from.transform.position = curPos;
    }
}

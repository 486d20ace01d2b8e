/*
 * Drives a level sector by sector. Start loads the first sector of the current landscape's
 * CustomLevel files and creates the water object that every sector shares. Update advances the
 * active SectorObject each frame, feeds the current tile's height to the context as the water
 * level, and swaps in the next or previous sector when the sector asks for it. The sector index
 * and level completion are written back to the level's GameItem.
 */
using UnityEngine;
using UnityStandardAssets.Water;

public class WorldControl : MonoBehaviour
{

    Context ctx;
    public GameItem curLevel;
    SectorObject curSector;
    SectorObject nextSector;
    GameObject waterObject;
    public TileObject curentTile;
    public TileObject lastTile;
    string path;
    string waterTemplate;
    public int curInd;
    Vector3 startPos;
    AutoPilot ap;
    bool moveBackward;
    public float ctl;

    /// <summary>
    /// Stops early if the context has no item for the current landscape; Update then also returns,
    /// because curLevel stays null. Otherwise the sector index resumes one past the level's saved
    /// curInd.
    /// </summary>
    void Start()
    {
        ctx = Context.getContext();
        curLevel = ctx.getLandGameItem(ctx.curLandscape);
        if (curLevel == null) { return; }

        curLevel.levelCompleted = false;

        ctx.getGX().setGameMode(1f);
        ctx.camMode = 8f;
        ctx.getGX().wc = this;

        this.lakeLevel = ctx.lakeLevel;

        startPos = ctx.sectorStartPos;
        path = ctx.getLandGameItem(ctx.curLandscape).path + "/Tiles";
        waterTemplate = path + "/WaterTemplate";
        // The water template is placed at the sector start height and handed to every sector
        // loaded later.
        waterObject = UnityEngine.Object.Instantiate(Resources.Load(waterTemplate), new Vector3(0f, startPos.y, 0f), Quaternion.identity) as GameObject;
        waterObject.name="WaterTiles";

        curLevel.curSector = new SectorObject(startPos);
        curInd = curLevel.curInd;
        curInd++;
        curLevel.curSector.load(path, "LR-", "CustomLevel", curInd, null, waterObject);

        GameObject gWater = GameObject.Find("ObjectsWater");
        if (gWater != null)
        {
            gWater = gWater.transform.Find("Daylight Water").gameObject;
            if(gWater!=null)
            {
                Water w1 = gWater.GetComponent<Water>();
                if (w1 != null)
                {
                    w1.enabled = false;
                }
            }

        }
    }
    public int getSectorInd()
    {
        return curInd;
    }
    public void setSectorInd(int i)
    {
        curInd = i;
    }
    public int getLevelScore()
    {
        return getLevelScore(curInd);
    }
    /// <summary>
    /// Scores live in one static array of 100 entries that all instances share and that is created
    /// on first use, so ind must be 0 to 99.
    /// </summary>
    public int getLevelScore(int ind)
    {
        if (levelScore == null)
        {
            levelScore = new int[maxLevelNum];
            for (int i = 0; i < maxLevelNum; i++)
            {
                levelScore[i] = 0;
            }
        }
        return levelScore[ind];
    }
    public int getMaxScore()
    {
        return 0;
    }
    public void setAutoPilot(AutoPilot ap)
    {
        this.ap = ap;
    }
    public AutoPilot getAutoPilot()
    {
        return ap;
    }
    static int maxLevelNum = 100;
    static int[] levelScore = null;
    float lakeLevel = -2f;
    float waterControl;
    public void setWaterControl(float f)
    {
        waterControl = f;
    }

    void Update()
    {
        if (ctx == null)
        {
            return ;
        }

        // Work continues only for the boat or car model, or while modelTransState is nonzero.
        if (ctx.mType != ModelControl.M_BOAT && ctx.mType != ModelControl.M_CAR && ctx.modelTransState == 0)
        {
            return;
        }
        if (curLevel == null)
        {
            return;
        }
        curSector = curLevel.curSector;

        curSector.setWaterObject(ctx.getGX().getWatObject());
        curSector.update();
        curentTile = curSector.getCurentTile();
        if (curentTile != null)
        {
            // save current tile for error control
            lastTile = curentTile;
        }
        if (curentTile == null)
        {
            ctx.setWaterLevel(lakeLevel-startPos.y);
            ctx.setWaterLevel(0);
            ctx.setActiveWaterId(0);
        }
        else
        {
            // The water level is the current tile's entry height relative to the sector start; for
            // example, entry y 3.5 with start y 1 gives 2.5.
            ctx.setWaterLevel(curentTile.getEntryPos().y-startPos.y);
            ctx.setActiveWaterId(1);
        }
        // When advancing, the level stores the finished index and curInd moves one on. On the last
        // sector the level is marked complete and curInd is stepped back, so it keeps pointing at
        // that sector.
        if (curSector.loadNext && curSector.sectorCompleted)
        {
            // we are moving to the next sector
            // load the next sector
            nextSector = new SectorObject();
            curLevel.curInd = curInd;
            curInd++;

            if (curSector.last)
            {
                curLevel.levelCompleted = true;
                curInd--;
            }
            else
            {
                // If load reports a positive result, curInd resets to 0 and loadNext stays set. A
                // later frame then retries from index 1 while the sector still reports completion.
                if (nextSector.load(path, "LR-", "CustomLevel", curInd, curSector, waterObject) > 0)
                {
                    curInd = 0; //start again
                }
                else
                {
                    curSector.loadNext = false;
                    curLevel.curSector = nextSector;
                    curLevel.levelCompleted = false;
                    ctx.ctl.SendMessageUpwards("resetBaloons");
                }
            }
        }

        // A backward move loads the previous index, never going below 1. Without moveBackward the
        // request is simply cleared.
        if (curSector.loadPrev)
        {
            // we are moving to the prev sector
            if (moveBackward)
            {
                curLevel.curInd = curInd;
                curInd--;
                if (curInd < 1) curInd = 1;
                nextSector = new SectorObject();
                nextSector.load(path, "LR-", "CustomLevel", curInd, curSector, waterObject);
                curSector.loadPrev = false;
                curSector = nextSector;
                curLevel.curSector = nextSector;
            }
            else
            {
                curSector.loadPrev = false;
            }
        }
        

        // rotateRGate(90f) is called on every frame while a sector that is not the last one is
        // completed.
        if (curSector.sectorCompleted && !(curSector.last))
        {
            curSector.rotateRGate(90f);
        }
    }
    /// <summary>
    /// Returns the game to mode 0 when this component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        ctx.getGX().setGameMode(0f);
    }
}

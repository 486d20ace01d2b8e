/*
 * Drives the game camera every frame from the shared Context. Update re-reads ctx.camMode through
 * resetCamMode, which sets a chase style (chaseMode), an aim style (viewMode) and follow and
 * look-at offsets in model-local space, adjusted per model type. In camera mode 8, Update tries
 * GameModeFollow, which glides along the last tile's entry axis. Otherwise Update places the
 * camera according to chaseMode, then aims it and sets field of view according to viewMode. Along
 * the way it recentres floor objects, the landscape and the directional light on the camera or the
 * model, while OnPreCull keeps the sky dome centred on the camera just inside the far clip plane.
 */
using UnityEngine;
using System;
using UnityStandardAssets.ImageEffects;

/*
 * This class just forces a camera to look at the target object
 * 
 * */

public class LookAtCamera : MonoBehaviour
{
    /// <summary>
    /// Shared context fetched in Start; while it is null, Start, OnPreCull and Update all return
    /// before doing anything.
    /// </summary>
    private Context ctx;
    /// <summary>
    /// Values 0 to 4 select the aim and field-of-view branches at the end of Update; 998 matches
    /// none of them, so the camera keeps the rotation its chase branch gave it.
    /// </summary>
    public float viewMode = 0f;
    private GameObject floor;
    private GameObject floorCube;
    private GameObject floorCube1;

    /// <summary>
    /// 1 is a smoothed chase, 2 and 3 lock the camera to the model's follow point and rotation, and
    /// 0 leaves the position untouched.
    /// </summary>
    public float chaseMode = 1;
    /// <summary>
    /// Base approach speed for chase mode 1; chaseDist is the distance inside which the chase stops
    /// closing horizontally.
    /// </summary>
    private float chaseSpeed = 10;
    private float chaseDist = 10;
    /// <summary>
    /// followPoint and lookAtPoint are offsets in the model's local space, turned into world points
    /// by TransformPoint in Update.
    /// </summary>
    private Vector3 followPoint = new Vector3(0,0,0);
    private Vector3 lookAtPoint = new Vector3(0,0,0);
    private Vector3 relCamPoint = new Vector3(0f, 2f, 0f);
    /// <summary>
    /// Original GrassFloor scale, kept so the altitude scaling in Update multiplies the original
    /// size rather than compounding.
    /// </summary>
    private Vector3 floorScale = new Vector3(1, 1, 1);
    private GameObject closeCam;
    private GameObject light;
    ModelControl mc;
    private TOD_Sky sky;

    /// <summary>
    /// Accumulated screen-space aim offset used by viewMode 1, in fractions of the screen from its
    /// centre; it decays by 0.8 each frame.
    /// </summary>
    private float cx=-1f;
    private float cy=-1f;
    /// <summary>
    /// -1 means no mode has been recorded yet.
    /// </summary>
    private float oldCamMode = -1f;

    private Vector3 pos1, pos2, pos3;
    private Vector3 mpos;
    private Vector3 mposFollow, mposFollow1;
    private Vector3 mposLookAt, mposLookAt1;

    /// <summary>
    /// Index of the 1000-unit distance band the camera is in, measured from the origin; the floor
    /// is moved under the camera only when the band changes.
    /// </summary>
    private int range1;
    private float oldX, oldZ;
    /// <summary>
    /// Last camera height derived from the ground raycast for cars.
    /// </summary>
    private float savedY=0;

    void Start()
    {
        ctx = Context.getContext();
        if (ctx == null)
        {
            return;
        }
        // Registers this object as the game camera before resetCamMode reads ctx.
        ctx.setGameCamera(gameObject);
        resetCamMode();

        closeCam = GameObject.Find("CloseUpCam");
        light = GameObject.Find("DirectionalLight");
        // Enabled here; OnPreCull turns it off once a sky component is found.
        light.active = true;
        if(GetComponent<Camera>() != null)
        {
            // Update overwrites these clip planes every frame with 1 and 1000.
            GetComponent<Camera>().nearClipPlane = 1f;
            GetComponent<Camera>().farClipPlane = 1201;
        }
    }

    /// <summary>
    /// Lets viewMode 1 snap straight onto the model on its first frame only.
    /// </summary>
    private float seeOnce = 0;

    /// <summary>
    /// Unity calls this before the camera culls, so the dome is placed for the frame about to
    /// render.
    /// </summary>
    protected void OnPreCull()
    {
        if (ctx == null)
        {
            return;
        }
        // The sky component is looked up lazily, and the frame that finds it returns without
        // scaling.
        if (sky == null)
        {
            if (ctx.skyDome)
            {
                sky = ctx.skyDome.GetComponent<TOD_Sky>();
            }
            return;
        }

        light.active = false;
        // Scales the dome to 95% of the far clip distance so it stays inside it; with a far plane
        // of 1000 the dome scale is 950.
        float delta = 0.95f * GetComponent<Camera>().farClipPlane;
        sky.transform.localScale = new Vector3(delta, delta, delta);
        sky.transform.position = transform.position;
    }

    /// <summary>
    /// Overwrites the camera fields from ctx.camMode. Modes not listed here, including 8, leave the
    /// previous values in place. Within a mode, later checks win, so a model with modelTransCapab
    /// &gt; 0 overrides the type-specific values; for example, a helicopter in mode 4 with that
    /// capability ends with chaseDist 45 rather than 10.
    /// </summary>
    void resetCamMode()
    {
        if (ctx.model != null)
        {
            mc = ctx.model.gameObject.GetComponent<ModelControl>();
        }
        else
        {
            mc = null;
        }

        if (ctx.camMode == 1)
        {
            // Modes 1 and 2 set no chase distance, speed or offsets, so the values from an earlier
            // mode persist.
            viewMode = 0;
            chaseMode = 0;
        }

        if (ctx.camMode == 2)
        {
            viewMode = 3;
            chaseMode = 0;
        }

        if (ctx.camMode == 3)
        {
            viewMode = 998;
            chaseMode = 3;
            // With viewMode 998 the camera is not re-aimed, and chaseMode 3 takes the model's
            // rotation at this follow point.
            followPoint = new Vector3(0f, 0.5f, 0f);
            lookAtPoint = new Vector3(-1f, 0.5f, 0f);
        }

        if (ctx.camMode == 4)
        {
            viewMode = 0;
            chaseMode = 1;
            chaseDist = 15;
            chaseSpeed = 1;
            followPoint = new Vector3(0f, 2f, 0f);
            lookAtPoint = new Vector3(0f, 0f, 0f);

            if (ctx.mType == ModelControl.M_HELI)
            {
                chaseDist = 10;
                chaseSpeed = 3;
                followPoint = new Vector3(0f, 2f, 0f);
                lookAtPoint = new Vector3(0f, 0f, 0f);
            }
            if (ctx.mType == ModelControl.M_PLANE)
            {
                chaseDist = 20;
                chaseSpeed = 4;
                followPoint = new Vector3(0f, 2f, 0f);
                lookAtPoint = new Vector3(0f, 0f, 0f);
            }
            if (mc != null && mc.modelTransCapab > 0)
            {
                chaseDist = 45;
                chaseSpeed = 4;
                followPoint = new Vector3(0f, 8f, 0f);
                lookAtPoint = new Vector3(0f, 0f, 0f);
            }
        }

        if (ctx.camMode == 5)
        {
            viewMode = 4;
            chaseMode = 1;
            chaseDist = 40;
            chaseSpeed = 6;
            followPoint = new Vector3(0f, 4f, 5f);
            lookAtPoint = new Vector3(-1f, 2f, 0f);
            if (ctx.mType == ModelControl.M_CAR)
            {
                chaseDist = 40;
                chaseSpeed = 5;
                followPoint = new Vector3(0f, 3f, 0f);
                lookAtPoint = new Vector3(0f, 0f, 0f);
            }
            if (mc != null && mc.modelTransCapab > 0)
            {
                chaseDist = 40;
                chaseSpeed = 6;
                followPoint = new Vector3(0f, 6f, 0f);
                lookAtPoint = new Vector3(-1f, 2f, 0f);
            }
        }

        if (ctx.camMode == 6)
        {
            viewMode = 4;
            chaseMode = 1;
            chaseDist = 20;
            chaseSpeed = 6;
            followPoint = new Vector3(0f, 2f, 5f);
            lookAtPoint = new Vector3(-6f, 2f, 0f);

            if (ctx.mType == ModelControl.M_CAR)
            {
                chaseDist = 20;
                chaseSpeed = 6;
                followPoint = new Vector3(0f, 2f, 0f);
                lookAtPoint = new Vector3(0f, 0f, 0f);
            }
            if (mc != null && mc.modelTransCapab > 0)
            {
                chaseDist = 20;
                chaseSpeed = 6;
                followPoint = new Vector3(0f, 4f, 0f);
                lookAtPoint = new Vector3(-6f, 2f, 0f);
            }
        }

        if (ctx.camMode == 7)
        {
            viewMode = 998;
            chaseMode = 2;
            chaseDist = 10;
            chaseSpeed = 10;
            followPoint = new Vector3(0f, 2f, 0f);
            lookAtPoint = new Vector3(-1f, 2f, 0f);
            if (ctx.mType == ModelControl.M_CAR)
            {
                chaseDist = 0;
                chaseSpeed = 10;
                followPoint = new Vector3(0f, 0.9f, 0f);
                lookAtPoint = new Vector3(-1f, 0.9f, 0f);
            }
        }
    }

    /// <summary>
    /// Returns 0 when it has placed the camera, which makes Update stop, and 1 when no world
    /// control or last tile exists, so Update falls through to the normal camera logic. It works in
    /// the last tile's local frame: it puts the camera 20 units behind the model along the tile's
    /// entry axis, scaled by tile.direction, at height 3, and aims at the model raised by 0.7.
    /// </summary>
    float GameModeFollow()
    {
        // resetCamMode leaves mode 8 alone, so these overrides persist between frames.
        chaseDist = 0;
        chaseSpeed = 30;
        float delta1 = 20;
        float heightDelta = 3;
        float heightDelta1 = 0.7f;
        WorldControl wc = ctx.getGX().wc;
        if (wc == null)
        {
            return 1f;
        }
        if (wc.lastTile == null)
        {
            return 1f;
        }
        TileObject tileObject = wc.lastTile;
        Vector3 modelPos = ctx.mobj.transform.position;
        Vector3 modelPos1 = tileObject.tile.transform.worldToLocalMatrix.MultiplyPoint(modelPos);

        Vector3 relPoint = modelPos1;
        if (tileObject.getEntryAxis().x == 1f)
        {
            // When the tile's camera mode is 1, the cross-axis coordinate is zeroed, which keeps
            // the camera on the tile's centre line instead of beside the model.
            if (tileObject.getCamMode() == 1f)
            {
                relPoint.x = 0;
            }
            relPoint.z = relPoint.z - delta1 * tileObject.direction;
        }
        else
        {
            if (tileObject.getCamMode() == 1f)
            {
                relPoint.z = 0;
            }
            relPoint.x = relPoint.x - delta1 * tileObject.direction;
        }
        relPoint.y = heightDelta;
        modelPos1.y = modelPos1.y + heightDelta1;
        Vector3 worldPoint = tileObject.tile.transform.localToWorldMatrix.MultiplyPoint(relPoint);
        Vector3 worldPoint1 = tileObject.tile.transform.localToWorldMatrix.MultiplyPoint(modelPos1);

        pos1 = GetComponent<Camera>().transform.position;
        pos2 = worldPoint;
        pos3 = pos2 - pos1;
        // Moves a fixed step of fixedDeltaTime times 30 toward the target on each call; with a
        // fixedDeltaTime of 0.02 that is 0.6 units. The camera snaps onto the target once it is
        // closer than one step.
        if (pos3.magnitude > Time.fixedDeltaTime * chaseSpeed)
        {
            pos3.Normalize();
            pos1.x = pos1.x + pos3.x * Time.fixedDeltaTime * chaseSpeed;
            pos1.y = pos1.y + pos3.y * Time.fixedDeltaTime * chaseSpeed;
            pos1.z = pos1.z + pos3.z * Time.fixedDeltaTime * chaseSpeed;
        }
        else
        {
            pos1 = worldPoint;
        }
        transform.localPosition = pos1;
        transform.LookAt(worldPoint1);

        if (ctx.landscape != null)
        {
            // The landscape is kept centred on the camera.
            ctx.landscape.transform.localPosition = transform.localPosition;
        }
        // The light follows the camera horizontally but keeps its own height.
        Vector3 lpos = pos1;
        lpos.y = light.transform.localPosition.y;
        if(light)
        {
            light.transform.localPosition = lpos;
        }

        return 0f;
    }

    void Update()
    {
        if (ctx == null)
        {
            return;
        }
        // Every branch below reads the model transform, so nothing runs until a model exists.
        if (ctx.mobj == null)
        {
            return;
        }
        if(GetComponent<Camera>() == null)
        {
            return;
        }

        // On the first frame the current mode is only recorded.
        if (oldCamMode == -1f)
        {
            oldCamMode = ctx.camMode;
        }
        if (ctx.camMode != oldCamMode)
        {
            resetCamMode();
            oldCamMode = ctx.camMode;
        }

        // Runs every frame, so changes to ctx.mType or modelTransCapab take effect even when
        // camMode stays the same.
        resetCamMode();

        if (ctx.camMode == 8f)
        {
            if (GameModeFollow() == 0f)
            {
                // GameModeFollow has placed and aimed the camera, so the rest of Update is
                // skipped.
                return;
            }
        }

        // Floor objects are looked up only for these level and model combinations; once found,
        // they stay cached.
        if ((ctx.lType == Context.L_DEFAULT && ctx.mType != ModelControl.M_BOAT) || 
            (ctx.gType == Context.G_BALPOP2 && ctx.mType != ModelControl.M_BOAT) || 
            (ctx.lType == Context.L_CUSTOM && ctx.mType == ModelControl.M_CAR) ||
            (ctx.lType == Context.L_CUSTOM && ctx.modelTransState > 0f))
        {
            if (floor == null)
            {
                floor = GameObject.Find("GrassFloor");
                if (floor != null)
                {
                    floorScale = floor.transform.localScale;
                }
            }
            if (floorCube == null)
            {
                floorCube = GameObject.Find("FloorCube");
            }
            if (floorCube1 == null)
            {
                floorCube1 = GameObject.Find("FloorCube1");
            }
        }
        if (floor != null)
        {
            MeshRenderer mr = floor.GetComponent<MeshRenderer>();
            // The floor is shown for chase modes 1 and 3 and hidden otherwise, except that cars in
            // custom levels always show it.
            if (chaseMode == 1f || chaseMode ==3f)
            {
                mr.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                mr.enabled = false;
            }
            if(ctx.lType == Context.L_CUSTOM && ctx.mType == ModelControl.M_CAR)
            {
                mr.enabled = true;
            }
        }
   
        // The clip planes are reset each frame; the fixed-camera case below may raise the far
        // plane.
        GetComponent<Camera>().nearClipPlane = 1.0f;
        GetComponent<Camera>().farClipPlane = 1000f;
        if (ctx.landscape != null)
        {
            ctx.landscape.transform.localScale = new Vector3(2f, 2f, 2f);
        }

        Vector3 fc;
        if (ctx.mobj != null && floorCube != null && floorCube1 != null)
        {
            fc = ctx.mobj.transform.position;
            
            fc.y = floorCube.transform.localPosition.y;
            // When the model comes within 25 units of the cube's half-size, the cube moves under
            // the model, and floorCube1 is placed at the origin and enabled; otherwise the cube
            // returns to the origin and floorCube1 is hidden at y -1000. For a cube 500 wide, the
            // threshold is 225.
            if (Math.Abs(fc.x) > floorCube.GetComponent<Collider>().bounds.size.x / 2 - 25 ||
                 Math.Abs(fc.z) > floorCube.GetComponent<Collider>().bounds.size.z / 2 - 25)
            {
                floorCube.transform.localPosition = fc;
                floorCube1.transform.localPosition = new Vector3(0f, fc.y, 0f);
                floorCube1.active = true;
            }
            else
            {
                floorCube.transform.localPosition = new Vector3(0f, fc.y, 0f);
                floorCube1.transform.localPosition = new Vector3(0f, -1000f, 0f);
                floorCube1.active = false;
            }
            // For a fixed camera and a model that is not a car, the far plane is five times the
            // model's distance from the origin, with that distance floored at 40, so the minimum
            // far plane is 200; the landscape is scaled by the same distance.
            if (chaseMode == 0f && ctx.mType != ModelControl.M_CAR)
            {
                fc = ctx.mobj.transform.position;
                float sceneScale = fc.magnitude;

                if (sceneScale < 40f)
                {
                    sceneScale = 40f;
                }

                GetComponent<Camera>().farClipPlane = sceneScale * 5f;
                if (ctx.landscape != null)
                {
                    ctx.landscape.transform.localScale = new Vector3(sceneScale, sceneScale, sceneScale);
                }
            }
        }

        if (ctx.mobj != null)
        {
            mposFollow = ctx.mobj.transform.TransformPoint(followPoint);
            mposLookAt = ctx.mobj.transform.TransformPoint(lookAtPoint);
            mpos = ctx.mobj.transform.position;

            float delta = 0f;
            float dist = 0f;
            float distEff = 0f;
            float minDist = 5f;
            float maxDist1 = 150f;
            // A camera 2500 units from the origin is in band 2.
            int r = (int)(transform.localPosition.magnitude / 1000f);
            if (r != range1)
            {
                range1 = r;
                if (floor != null)
                {
                    floor.transform.localPosition = new Vector3(transform.localPosition.x, floor.transform.localPosition.y, transform.localPosition.z);
                }
            }

            // dist is the world distance from the camera to the follow point.
            pos2 = mposFollow - transform.position;
            dist = pos2.magnitude;
            distEff = dist;
            if (distEff > maxDist1)
            {
                distEff = maxDist1;
            }
            if (distEff < minDist)
            {
                distEff = minDist;
            }
            // Clamps the distance to the range 5 to 150 and maps it to the range 0 to 1; a
            // distance of 77.5 gives 1 - 72.5/145 = 0.5. The viewMode branches use this value to
            // narrow the field of view.
            distEff = (1f - (maxDist1 - distEff) / (maxDist1 - minDist));
            // The floor widens with model altitude above 100: at y = 250 the factor is 2.5, and
            // anything at or below 100 gives 1.
            float sc = mpos.y * 1f;
            if(sc < 100f)
            {
                sc = 100f;
            }
            sc = sc / 100f;
            if (floor != null)
            {
                floor.transform.localScale = new Vector3(sc*floorScale.x, 1f, sc*floorScale.z);
            }

            if (chaseMode == 1f)
            {
                if (closeCam != null)
                {
                    closeCam.GetComponent<Camera>().enabled = false;
                }
                delta = chaseSpeed;
                // Beyond chaseDist, the speed grows with the overshoot, which is capped at
                // chaseDist. For chaseDist 20, speed 6 and dist 30, e becomes (30 - 20) / 2 * 2 =
                // 10, so delta = 6 + 6 * 10 = 66. Inside chaseDist, the speed is scaled down by
                // dist / chaseDist.
                if (dist > chaseDist)
                {
                    float max = 2f;
                    float e = dist;
                    if (e > max * chaseDist)
                    {
                        e = max * chaseDist;
                    }
                    e = (e - chaseDist) / max;
                    e *= 2f;
                    delta = delta + chaseSpeed * e;
                    
                }
                else
                {
                    delta *= (dist / chaseDist);
                }
                pos2.Normalize();
                pos2.x = pos2.x * delta * Time.deltaTime;
                pos2.y = pos2.y * delta * Time.deltaTime;
                pos2.z = pos2.z * delta * Time.deltaTime;
                // Inside chaseDist only the vertical part of the step remains, so the camera stops
                // closing in and can still change height.
                if (dist < chaseDist)
                {
                    pos2.x = 0;
                    pos2.z = 0f;
                }
                pos1 = transform.localPosition;
                pos1 += pos2;

                if(ctx.mType == ModelControl.M_BOAT)
                {
                    // Boats use the follow offset's height as an absolute camera height.
                    pos1.y = followPoint.y;
                }

                if(ctx.mType == ModelControl.M_CAR)
                {
                    RaycastHit hit;
                    // Casts downward from the new position and puts the camera followPoint.y above
                    // the ground it hits; with no hit, the height from the chase step stays.
                    if (Physics.Raycast(pos1, new Vector3(0f, -1f, 0f), out hit))
                    {
                        pos1.y = hit.point.y + followPoint.y;
                        savedY = pos1.y;
                    }
                }

                transform.localPosition = pos1;

                // The light moves over the model while keeping its own height.
                Vector3 wpos = mpos;
                wpos.y = light.transform.localPosition.y;
                if (light)
                {
                    light.transform.localPosition = wpos;
                }
                if (ctx.landscape != null)
                {
                    ctx.landscape.transform.localPosition = transform.localPosition;
                }
            }
            else if (chaseMode == 2f)
            {
                // The camera takes the model's rotation and sits at the follow point, then turns
                // -90 degrees about its own Y axis.
                gameObject.GetComponent<Camera>().transform.rotation = ctx.mobj.transform.rotation;
                transform.localPosition = mposFollow;
                transform.Rotate(new Vector3(0, -90, 0));

                if (ctx.landscape != null)
                {
                    ctx.landscape.transform.localPosition = transform.localPosition;
                }
            }
            else if (chaseMode == 3f)
            {
                gameObject.GetComponent<Camera>().transform.rotation = ctx.mobj.transform.rotation;
                transform.localPosition = mposFollow;
                transform.Rotate(new Vector3(0, -90, 0));

                if (ctx.landscape != null)
                {
                    ctx.landscape.transform.localPosition = transform.localPosition;
                }
            }

            if (viewMode == 1f) // high level
            {
                // Field of view narrows from 30 to 3 as distEff goes from 0 to 1.
                GetComponent<Camera>().fieldOfView = 30 - distEff * 27;
                if (seeOnce == 0)
                {
                    transform.LookAt(mpos);
                    seeOnce = 1;
                }
                // Model position in screen fractions, with 0 at the centre and ±0.5 at the edges.
                Vector3 screenPos = GetComponent<Camera>().WorldToScreenPoint(mpos);
                float x = screenPos.x / GetComponent<Camera>().pixelWidth - 0.5f;
                float y = screenPos.y / GetComponent<Camera>().pixelHeight - 0.5f;
                // Near the edge, the camera snaps onto the model and the accumulated offset
                // resets.
                if (x<-0.49 || x> 0.49 || y< -0.49 || y> 0.49)
                {
                    transform.LookAt(mpos);
                    cx = 0;
                    cy = 0;
                    x = 0;
                    y = 0;
                }
                float yAxisSign = 1f;
                if (x < 0)
                {
                    yAxisSign = -1f;
                }
                if (x == 0)
                {
                    yAxisSign = 0f;
                }
                float xAxisSign = 1f;
                if (y < 0)
                {
                    xAxisSign = -1f;
                }
                if (y == 0)
                {
                    xAxisSign = 0f;
                }
                // The offset grows with the square of the model's screen offset, in its direction,
                // and is then damped. For x = 0.3 and a frame time of 0.02, cx gains 0.09 * 6 *
                // 0.02 = 0.0108 before the 0.8 decay.
                cx = cx + (float)Math.Pow(x, 2) * yAxisSign * 6f * Time.deltaTime;
                cy = cy + (float)Math.Pow(y, 2) * xAxisSign * 6f * Time.deltaTime;
                cx = cx * 0.8f;
                cy = cy * 0.8f;
                screenPos.x = (cx + 0.5f) * GetComponent<Camera>().pixelWidth;
                screenPos.y = (cy + 0.5f) * GetComponent<Camera>().pixelHeight;
                // Aims at the world point under the offset screen position, at the model's depth,
                // so the view drifts toward the model rather than jumping.
                Vector3 from = GetComponent<Camera>().ScreenToWorldPoint(screenPos);
                transform.LookAt(from);
            }

            if (viewMode == 0f)
            {
                if (GetComponent<Camera>() != null)
                {
                    // Field of view goes from 25 to 11 as distEff rises.
                    GetComponent<Camera>().fieldOfView = 25 - distEff * 14;
                }
                transform.LookAt(mposLookAt);


             }
            if (viewMode == 2f) // medium level
            {
                if (GetComponent<Camera>() != null)
                {
                    // Field of view goes from 25 to 5 as distEff rises, aimed at the model's
                    // origin.
                    GetComponent<Camera>().fieldOfView = 25 - distEff * 20;
                }
                transform.LookAt(mpos);
            }

            if (viewMode == 3f) // low level
            {
                if (GetComponent<Camera>() != null)
                {
                    GetComponent<Camera>().fieldOfView = 25;
                }
                transform.LookAt(mpos);
            }

            if (viewMode == 4f) // level
            {
                if (GetComponent<Camera>() != null)
                {
                    // Field of view goes from 25 to 11; cars are aimed at the model's origin
                    // instead of the look-at offset.
                    GetComponent<Camera>().fieldOfView = 25 - distEff * 14;
                }
                if (ctx.mType == ModelControl.M_CAR)
                {
                    mposLookAt = ctx.mobj.transform.position;
                }
                transform.LookAt(mposLookAt);
            }
        }
    }
}

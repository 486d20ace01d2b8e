/*
 * Steers a flying model toward a heading chosen by swipes and plays two timed stick pulses.
 * GameContext holds mode and control-source values, a show-sticks flag, a marker object, a swipe
 * source and a world control. Each physics step, AutoPilot registers itself with the world control
 * and consumes one swipe. It then measures the signed horizontal angle between the model's
 * velocity and the target heading and feeds it to the PID controller. Finally it writes axis
 * values for a forward pulse and a dive pulse.
 */
using UnityEngine;

public class GameContext
{
    private float gameMode;
    private float controlSource;
    public WorldControl wc;
    public float getGameMode(){ return gameMode; }
    public void setGameMode(float f){gameMode = f;}
    public void setControlSource(float f) { controlSource = f; }
    public float getControlSource() { return controlSource; }

    public void setControlShowSticks(float f) { controlShowSticks = f; }
    public float getControlShowStick() { return controlShowSticks; }

    private GameObject watObject;
    public GameObject getWatObject() { return watObject; }
    public void setWatObject(GameObject f) { watObject = f; }

    private SwipeControl swipeControl;
    public SwipeControl getSwipeControl() { return swipeControl; }
    public void setSwipeControl(SwipeControl f) { swipeControl = f; }


    /// <summary>
    /// Returns the public wc field, so code that assigns wc directly changes what this returns.
    /// </summary>
    public WorldControl getWorldControl() { return wc; }
    /// <summary>
    /// Starts at 1 until setControlShowSticks is called.
    /// </summary>
    private float controlShowSticks = 1f;
}
/// <summary>
/// The target heading toDir is rebuilt from dirInd on every turn swipe. The fly and dive timers
/// restart at 1 s when their swipes arrive.
/// </summary>
public class AutoPilot : MonoBehaviour
{
    public float controlOn =0f;
    private Context ctx;
    private Vector3 dir;
    /// <summary>
    /// toDir starts along world +X, which matches dirInd 0.
    /// </summary>
    private Vector3 toDir = new Vector3(1f, 0f, 0f);
    private Vector3 toDir1 = new Vector3(1f, 0f, 0f);
    private Vector3 xDir = new Vector3(1f, 0f, 0f);
    private float dirAngle;
    private float acc1, acc2;
    private float flyTime;
    private float diveTime;
    private float flyTime1= 1f;
    private float diveTime1=1f;
    private int i;
    private Quaternion rot;
    private PIDController pid = new PIDController();
    private float toDirAngle;
	// Use this for initialization
	void Start () {
        ctx = Context.getContext();
        Debug.Log("autoPilot start");
    }

    private int rotStep = 90;
    private float one1;
    private int k1;
    private int k = 0;
    private int dirInd = 0;

    // Update is called once per frame
    void FixedUpdate () {

        // If any piece of the context is missing, the whole step is skipped, including swipe
        // handling.
        if (ctx == null) return;
        if (ctx.ctl == null) return;
        if (ctx.getGX() == null) return;
        if (ctx.getGX().getWorldControl() == null) return;
        if (ctx.getGX().getSwipeControl() == null) return;

        ctx.getGX().getWorldControl().setAutoPilot(this);
        // Swipes are read before the speed check, so turns and pulses are accepted even when the
        // model is nearly still.
        CheckSwipe();
        dir = ctx.model.GetComponent<Rigidbody>().velocity;
        // Below 1 unit/s the step ends here, so the pulse timers below stop counting down and keep
        // their remaining time until the model moves again.
        if ( dir.magnitude < 1f) return;
        dir.y =0;
        dir.Normalize();
        // Vector3.Angle is unsigned (0 to 180). The sign of the cross product's y decides the
        // side, so an offset the other way gives a negative error.
        dirAngle = Vector3.Angle(dir, toDir);
        if (Vector3.Cross(dir,toDir).y < 0) dirAngle = -dirAngle;

        // Scales the error to -1..1, saturating at 30 degrees: 15 degrees gives 0.5, 45 degrees
        // gives 1.
        float df = dirAngle;
        if (df > 30f) df = 30f;
        if (df < -30f) df = -30f;
        df = df / 30f;

        pid.updatePID(df, df);

        Vector3 a = Input.acceleration;
        // Tilt drives axis 1 only when the control source is 2, with a gain of 1.5: a.x of 0.4
        // sets 0.6.
        if(ctx.getGX().getControlSource() == 2f) ctx.ctl.setAxis(1, 1.5f * a.x);

        acc1 =-a.y;
        if (acc1 > 1f) acc1 = 1f;
        if (acc1 < -1f) acc1 = -1f;
        acc2 = acc1 * 100f;

        // Halfway point of the pulse, as for the dive below.
        float flyStart = flyTime1/2;
        // execute FORWARD
        flyTime -= Time.fixedDeltaTime;
        // With flyTime1 = 1, axis 6 holds 0.4 for the first 0.5 s. flyT then ramps from 0 at 0.5 s
        // left, through -0.5 at 0.25 s, to -1. After that it stays at -1, which is also the value
        // before any forward swipe, since flyTime starts at 0.
        if (flyTime > flyStart)
      {
            ctx.ctl.setAxis(6, 0.4f);
        }
        else
        {
            if(flyTime >0)
            {
                float flyT = flyTime/flyStart -1f;
                ctx.ctl.setAxis(6, flyT);
            }
            else
            {
                ctx.ctl.setAxis(6, -1f);
            }
        }

        // execute DOWN
        float diveStart = diveTime1*0.5f;
        diveTime -= Time.fixedDeltaTime;
        // Same shape with a steeper ramp. Axis 7 is 1 and axis 2 is 0.1 for the first half. diveT
        // then falls from 1 at 0.5 s left to 0 at 0.25 s and -1 at the end. On expiry axis 7 is -1
        // and axis 2 returns to 0.
        if(diveTime > diveStart)
        {
            ctx.ctl.setAxis(7,1f);
            ctx.ctl.setAxis(2,0.1f);
        }
        else
        {
            if(diveTime > 0)
            {
                float diveT = diveTime/diveStart*2-1f;
                ctx.ctl.setAxis(7, diveT);
            }
            else
            {
                ctx.ctl.setAxis(7, -1f);
                ctx.ctl.setAxis(2, 0f);
            }
        }
    }

    /// <summary>
    /// Stores the model's horizontal forward direction in toDir1 and its signed angle from world
    /// +X; the steering target toDir is left alone. Normalizing, zeroing y and normalizing again
    /// removes the vertical part. A forward pointing straight up or down leaves a zero vector.
    /// </summary>
    public void setCurrentDir()
    {
        Vector3 toDir2 = ctx.model.transform.TransformDirection(new Vector3(0, 0, 1));
        toDir2.Normalize();
        toDir2.y = 0f;
        toDir2.Normalize();
        toDir1 = toDir2;
        toDirAngle = Vector3.Angle(toDir1, xDir);
        if (Vector3.Cross(toDir1, xDir).y < 0f) toDirAngle = -toDirAngle;

        Debug.Log("to dir angle=" + toDirAngle + " current dir1=" + toDir1 + "        k=" + k);
        k++;


    }
    /// <summary>
    /// Sets the target without normalizing it and without changing dirInd. The next turn swipe
    /// recomputes toDir from dirInd and replaces this value.
    /// </summary>
    public void setToDir(Vector3 tdir)
    {
        toDir = tdir;
    }


    private void CheckSwipe()
    {

        // Swipe codes handled here: 4 and 3 turn, 1 starts the forward pulse, 2 starts the dive. 0
        // means no swipe, and any other value is ignored.
        int ret = ctx.getGX().getSwipeControl().getSwipe();
        if (ret != 0) Debug.Log("get swipe=" + ret);
        if (ret == 0) return;
        if(ret == 4)
        {
            dirInd--;
            // dirInd is not wrapped, and Euler accepts any multiple of 90. dirInd 1 gives 90
            // degrees about Y, and rot * (1,0,0) = (0,0,-1). dirInd -1 gives (0,0,1).
            rot = Quaternion.Euler(0, rotStep * dirInd, 0);
            toDir = rot * xDir;
            toDir.Normalize();
        }
        if(ret == 3)
        {
            dirInd++;
            rot = Quaternion.Euler(0, rotStep * dirInd, 0);
            toDir = rot * xDir;
            toDir.Normalize();
        }

        if (ret == 1)
        {
            // Swiping again while a pulse is running restarts it at full length.
            flyTime = flyTime1;
        }
        if (ret == 2)
        {
            diveTime = diveTime1;
        }
    }
}

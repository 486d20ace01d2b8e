/*
 * Walks the user through assigning four controller channels by watching which of the axes X1 to
 * X20 they hold deflected. Meter1 takes a baseline of every axis and, every 0.1 s, samples which
 * axis has moved furthest from it. It reports an axis once the recent differences stay steady and
 * above 0.2 for a second. ControllerMenu drives Meter1 every frame and steps through its stages: 1
 * intro, 2 throttle, 3 yaw, 4 pitch, 5 roll, 6 done with save, 7 timeout. Each axis found is
 * written to the context's channel arrays and excluded from later searches, and the meter is reset
 * for the next stick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// check() returns checkCode, which is one of three values: NOT_FOUND while searching, TIME_OUT
/// after the time limit, or the index 0 to 19 of the axis found. The public chan fields describe
/// the last axis found.
/// </summary>
internal class Meter1
{
    public static int TIME_OUT = -2;
    public static int NOT_FOUND = -1;
    /// <summary>
    /// Number of axes scanned, X1 to X20. It fixes the size of the position and ignore arrays.
    /// </summary>
    private static int ctrNum=20;

    /// <summary>
    /// Seconds of recent samples that check1 examines.
    /// </summary>
    public float checkMovementInterval =1f;
    /// <summary>
    /// Largest spread allowed between the biggest and smallest difference in that window for the
    /// hold to count as steady.
    /// </summary>
    public float checkMinDifference = 0.1f;

    public float chanDir = 1f;
    public float chanPosCoef = 1f;
    public float chanNegCoef = 1f;
    public string chanName = "X1";

    /// <summary>
    /// dTime and maxTime are the live sample step and countdown. The copies ending in 1 keep init's
    /// values so reset can restore them.
    /// </summary>
    private float dTime =0.1f;
    private float maxTime =5f;
    private float dTime1 =0.1f;
    private float maxTime1 =5f;
    private float elapsTime =0f;
    private int ignoreNum=0;
    /// <summary>
    /// Countdown value at which the next sample is due; it drops by dTime after each sample.
    /// </summary>
    private float nextTime =0f;

    /// <summary>
    /// cpos1 is the baseline taken in init and reused across resets; cpos2 is the latest reading.
    /// </summary>
    private float[] cpos1 = new float[ctrNum];
    private float[] cpos2 = new float[ctrNum];
    /// <summary>
    /// Axes already assigned. addIgnoreInd fills this list and only init empties it, so these axes
    /// stay excluded through every reset.
    /// </summary>
    private int[] ignoreInd = new int[ctrNum];

    private bool ready =false;
    private int[] sampInd;
    private float[] sampDif;
    private  float[] sampValue;
    private int ind=0;
    private int sampSize ;
    private int checkCode=NOT_FOUND;

    public int chanInd;
    public float chanCenter;


    /// <summary>
    /// Must run before update. It takes the baseline, so the sticks must be centred, forgets the
    /// excluded axes and starts a search. mt is the time limit and dt the sample step;
    /// ControllerMenu passes 10 and 0.1.
    /// </summary>
    public void init(float mt, float dt)
    {
        maxTime1 = mt;
        dTime1= dt;
        cpos1 = collectPos();
        ignoreNum = 0;
        reset();
    }

    public void reset()
    {
        ready = false;
        maxTime = maxTime1;
        dTime = dTime1;
        // Room for every sample plus a margin: 10 s / 0.1 s gives 100, so 110 slots.
        sampSize = (int)(maxTime/dTime) + 10;
        sampInd = new int[sampSize];
        sampDif = new float[sampSize];
        sampValue = new float[sampSize];
        for(int i=0;i < sampSize; i++)
        {
            sampDif[i] =0f;
        }
        // The first sample falls due once one dTime has elapsed.
        nextTime = maxTime - dTime;
        elapsTime =0;
        ind=0;
        checkCode = NOT_FOUND;
        ready = true;
    }

    public void stop()
    {
        ready =false;
    }

    /// <summary>
    /// Counts maxTime down. The call that takes it below zero still samples, then check1 sees ready
    /// false and sets TIME_OUT. At most one sample is taken per call, so frames longer than dTime
    /// sample less often than every dTime.
    /// </summary>
    public void update(float dt)
    {
        if(!ready) return;
        maxTime -= dt;
        if(maxTime < 0) ready = false;

        elapsTime += dt;

        if(maxTime < nextTime)
        {
            getSample();
            nextTime -= dTime;
        }
        // Checking runs only while checkCode is negative, so a found axis stays latched. After a
        // timeout, update returns early because ready is false, so TIME_OUT also stays until
        // reset.
        if (checkCode < 0)
        {
            check1();
        }
    }

    /// <summary>
    /// Excludes axis i from later samples; indexes outside 0 to 19 are dropped. Duplicates are not
    /// filtered, and the list holds at most 20 entries until init clears it. Differences of samples
    /// already recorded from this axis (from index 1 on) are zeroed.
    /// </summary>
    public void addIgnoreInd(int i)
    {
        if(i < 0) return;
        if(i > ctrNum -1 ) return;
        ignoreInd[ignoreNum] = i;
        ignoreNum++;
        for(int j=1; j < ind; j++)
        {
            if(sampInd[j] == i)
            {
                sampDif[j]=0f;
            }
        }
    }
    private void getSample()
    {
        // Once every slot is used, further samples are dropped and the window stops advancing.
        if(ind > sampInd.Length - 1) return;
        cpos2 = collectPos();
        // ignore  chennels from ignoreInd
        
        for(int i=0; i < ignoreNum; i++)
        {
            // Copying the baseline into excluded axes makes their difference zero, so they can
            // only come first when no axis has changed.
            cpos2[ignoreInd[i]] = cpos1[ignoreInd[i]];
        }
        // Element 0 of maxDif is the axis that moved most. With no movement at all it is axis 0,
        // with a difference of 0.
        int dmax = maxDif(cpos1, cpos2)[0];
        sampInd[ind] = dmax;
        // Keeps the raw reading, whose sign later sets chanDir.
        sampValue[ind] = cpos2[dmax];
        sampDif[ind] = Math.Abs(cpos1[dmax] - cpos2[dmax]);
        ind++;
    }

    public void print()
    {
        Debug.Log("sample size="+ind);
        for(int i=0; i < ind; i++)
        {
            Debug.Log("i=" + i + " Ind=" + sampInd[i]+ " Dif=" + sampDif[i]);
        }
    }

    /// <summary>
    /// Only reads the latched result; evaluation happens inside update.
    /// </summary>
    public int check()
    {
        return checkCode;
    }
    public void check1()
    {
        if (!ready)
        {
            checkCode = TIME_OUT;
            return;
        }
        // With interval 1 and dTime 0.1 the window is the last 10 samples; windowStart is negative
        // until 10 samples exist.
        int windowStart = ind - (int)(checkMovementInterval/ dTime);
        if (windowStart < 0)
        {
            checkCode = NOT_FOUND;
            return;
        }

        float difMin = 10000f;
        float difMax = -10000f;
        int maxInd = 0;

        for (int i = windowStart; i < ind; i++)
        {
            if(sampDif[i] > difMax)
            {
                difMax = sampDif[i]; maxInd = i;
            }
            if (sampDif[i] < difMin) difMin = sampDif[i];
        }
        // An empty window, when checkMovementInterval / dTime truncates to 0, leaves the max at
        // -10000 and the min at 10000. The negative spread lands here.
        if((difMax - difMin) < 0)
        {
            checkCode = NOT_FOUND; return;
        }
        // A hold is found only when the window's differences vary by less than 0.1 and all exceed
        // 0.2. Differences of 0.85 to 0.9 pass; 0.15 to 0.18 fail on size; 0.3 to 0.9 fail on
        // steadiness.
        if ((difMax-difMin) < checkMinDifference)
        {
            if (difMin > 0.2f)
            {
				// maxInd is the sample with the largest difference in the window; its axis becomes
				// the result.
				chanInd = sampInd[maxInd];
                chanName = "X"+(chanInd+1);
                
                // The sign of the held reading gives the channel direction.
                if (sampValue[maxInd] > 0) chanDir = 1f;
                else chanDir = -1f;

                // Both coefficients are the reciprocal of the held deflection, so the held throw
                // maps to 1: a difference of 0.8 gives 1.25.
                chanPosCoef = 1f/sampDif[maxInd];
                chanNegCoef = 1f/sampDif[maxInd];
                // The centre is that axis's baseline reading from init.
                chanCenter = cpos1[sampInd[maxInd]];

                // Excluded from the following stages, so each stage has to find a different axis.
                addIgnoreInd(chanInd);

                checkCode = chanInd;
            }
            else
            { checkCode = NOT_FOUND; return; }
        }
        else
        { checkCode = NOT_FOUND; return; }

    }
    /// <summary>
    /// Copies the last found axis's name, direction, coefficients and centre into slot i of the
    /// ctx.cd arrays; slots outside 0 to 3 are ignored. Call it after check() returns an index and
    /// before reset.
    /// </summary>
    public void setChan(Context ctx, int i)
    {
        // i -- 0=roll 1=pitch 2=throttle 3=yaw
        if (i < 0) return;
        if (i > 3) return;
        ctx.cd.ctlChanInd[i] = chanInd;
        ctx.cd.ctlChanName[i] = "X" + (chanInd + 1);
        ctx.cd.ctlChanDir[i] = chanDir;
        ctx.cd.ctlChanPosCoef[i] = chanPosCoef;
        ctx.cd.ctlChanNegCoef[i] = chanNegCoef;
        ctx.cd.ctlChanCenter[i] = chanCenter;
    }
    /// <summary>
    /// Every name from X1 to X20 must exist as an axis in Unity's input settings, or Input.GetAxis
    /// throws.
    /// </summary>
    private float[] collectPos()
    {
        float[] cp = new float[ctrNum];
        for (int i = 1; i <= ctrNum; i++)
        {
            cp[i-1]= Input.GetAxis("X" + i);
        }
        return cp;
    }


    /// <summary>
    /// Exchange sort into descending order of absolute change, carrying the axis indexes along.
    /// Among ties for the largest change, the lower-numbered axis ends first. The local ind array
    /// shadows the sample counter field.
    /// </summary>
    private int[] maxDif(float[] cp1, float[] cp2)
    {
        float[] dif = new float[ctrNum];
        int[] ind = new int[ctrNum];
        for (int i = 0; i < ctrNum; i++)
        {
            ind[i] = i;
        }
        for (int i = 0; i < ctrNum; i++)
        {
            dif[i] = Math.Abs(cp1[i] - cp2[i]);
        }
        for (int i = 0; i < ctrNum; i++)
        {
            for (int j = i + 1; j < ctrNum; j++)
            {
                if (dif[i] < dif[j])
                {
                    // swap
                    float dif1 = dif[i];
                    dif[i] = dif[j];
                    dif[j] = dif1;

                    int ind1 = ind[i];
                    ind[i] = ind[j];
                    ind[j] = ind1;
                }
            }
        }

        return ind;
    }
}


/// <summary>
/// stage holds the current step, 1 to 7. Each UIMenu is built with the number of the stage it
/// belongs to, a build callback and, for stages 2 to 5, an update callback that polls the meter.
/// </summary>
public class ControllerMenu : MonoBehaviour
{
    private float flag = 1f;
    private Context ctx;

    /// <summary>
    /// Time limit of each stick search and the sampling step, both handed to Meter1.init.
    /// </summary>
    float stickWaitTime = 10f;
    float stickSampleTime = 0.1f;

    private Quaternion rot;
    private Vector3 pos;

    private bool stickMoved = false;
    private Meter1 met1;

    private UIUtil ui;
    private int menuNum = 8;
    private UIMenu[] mn;

    private  int stage = 1;
    private int cancelMenu;

    void Awake()
    {
        ctx = Context.getContext();
        ctx.initController();
    }

    // Use this for initialization
    void Start()
    {
        if (ctx == null) return;
        ctx.instantiateLandscape();
        RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);
        met1 = new Meter1();
        ctx.controllerType = 0f;
        ui = new UIUtil();
        // A result above 0 means UI creation failed: ui is dropped and mn stays null, so OnGUI
        // returns early.
        if (ui.CreateUI() > 0f)
        {
            Debug.Log("Unable to init UI - state=" + ui.state);
            ui = null;
            return;
        }
        else
        {
            Debug.Log("UI Created");
        }

        // The array has room for 8 menus, but only the seven stages are filled and updated.
        mn = new UIMenu[menuNum];
        mn[0] = new UIMenu(1, this.stage1, null, null);
        mn[1] = new UIMenu(2, this.stage2, this.stage2Update, null);
        mn[2] = new UIMenu(3, this.stage3, this.stage3Update, null);
        mn[3] = new UIMenu(4, this.stage4, this.stage4Update, null);
        mn[4] = new UIMenu(5, this.stage5, this.stage5Update, null);
        mn[5] = new UIMenu(6, this.stage6, null, null);
        mn[6] = new UIMenu(7, this.stage7, null, null);
    }
    float timer1;
    float timer2;
    private  void setTimer1(float f) { timer1 = f; }
    private float getTimer1() { return timer1; }
    private void updateTimer1()
    {
        timer1 -= Time.deltaTime;
    }
    private void setTimer2(float f) { timer2 = f; }
    private float getTimer2() { return timer2; }
    private void updateTimer2()
    {
        timer2 -= Time.deltaTime;
    }

    // Update is called once per frame
    void Update()
    {
        updateTimer1();
        updateTimer2();
        ctx.addMan.Update(Time.deltaTime, Context.LEVEL_PLAY, false);
        // The meter is driven here at frame rate, whatever stage is shown. Until Start is pressed
        // its ready flag is false, so it does nothing.
        if (met1 != null) met1.update(Time.deltaTime);
        ctx = Context.getContext();
        if (ctx == null) return;
        if (ctx.ctl == null) return;

        // Escape leaves without saving and picks controllerType 2 or 0 from winFlag like the
        // Cancel buttons, but leaves ctlConnected unchanged.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            Application.LoadLevel(Context.LEVEL_MENU);
        }
    }

    void OnGUI()
    {

        if (ctx == null || mn == null) return;
        // Scales GUI drawing so coordinates are given in design units whatever the screen size.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity,
       new Vector3(Screen.width / Context.getDesignWidth(),
       Screen.height / Context.getDesignHeight(), 1f));
        ctx.setGUIStyle();
        GUI.skin.GetStyle("Label").normal.textColor = new Color(1f, 1f, 1f, 1f);
        ctx.updateResolution();
        if (stage == 0) cancelMenu = 0;
        else cancelMenu = 7;
        mn[0].update(stage);
        mn[1].update(stage);
        mn[2].update(stage);
        mn[3].update(stage);
        mn[4].update(stage);
        mn[5].update(stage);
        mn[6].update(stage);
    }

    private void stage7(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.1f, null, "No stick movement detected"));
        uim.goList.Add(ui.CreateButton(0.4f, 0.8f, 0.2f, 0.1f, null, "Retry", delegate
        {
            // Retry returns to stage 1 without touching the meter; the next Start takes a new
            // baseline.
            stage = 1;
        }));
        // Cancel marks the controller disconnected and opens the controller-selection submenu.
        // Channels found so far are not written to PlayerPrefs.
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }
    private void stage1(UIMenu uim)
    {
        // The Start handler takes the baseline at the moment of the click, so the sticks must be
        // centred then. It also turns on direct drive and sets the sticks to show.
        ctx.showControlSticks = 0f;
        uim.goList.Add(ui.CreateText(0.1f, 0.5f, 0.8f, 0.2f, null, "We need to examine and assign the controller controls."));
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "Center all sticks, \nthen start the setup:"));
        uim.goList.Add(ui.CreateButton(0.4f, 0.8f, 0.2f, 0.1f, "button2", "Start", delegate
        {
            met1.init(stickWaitTime, stickSampleTime);
            ctx.ctl.directDrive = 1f;
            ctx.showControlSticks = 1f;
            stage = 2;
        }));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected= 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }
    /// <summary>
    /// Polls the meter. TIME_OUT jumps to stage 7. A found axis goes to slot 2 (throttle), and the
    /// meter restarts with a fresh 10 s for the next stick. NOT_FOUND just waits. The chExt1
    /// pattern sets entry 3 here, and entries 4, 2 and 1 in the next three stages.
    /// </summary>
    private void stage2Update(UIMenu uim)
    {
        Controller.chExt1[1] = 0;
        Controller.chExt1[2] = 0;
        Controller.chExt1[3] = 1;
        Controller.chExt1[4] = 0;
       
        int ret = met1.check();
        if (ret == Meter1.TIME_OUT) { stage = 7; return; }
        if (ret >= 0)
        {
            met1.setChan(ctx, 2);
            met1.reset();
            stage = 3;
        }
    }
    private void stage2(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "1. Hold LEFT stick full FORWARD"));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }

    /// <summary>
    /// Left stick sideways goes to slot 3 (yaw).
    /// </summary>
    private void stage3Update(UIMenu uim)
    {
        Controller.chExt1[1] = 0;
        Controller.chExt1[2] = 0;
        Controller.chExt1[3] = 0;
        Controller.chExt1[4] = 1;
        int ret = met1.check();
        if (ret == Meter1.TIME_OUT) { stage = 7; return; }
        if (ret >= 0)
        {
            met1.setChan(ctx, 3);
            met1.reset();
            stage = 4;
        }
    }
    private void stage3(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "2. Hold LEFT stick full RIGHT"));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }

    /// <summary>
    /// Right stick forward goes to slot 1 (pitch).
    /// </summary>
    private void stage4Update(UIMenu uim)
    {
        Controller.chExt1[1] = 0;
        Controller.chExt1[2] = 1;
        Controller.chExt1[3] = 0;
        Controller.chExt1[4] = 0;
        int ret = met1.check();
        if (ret == Meter1.TIME_OUT) { stage = 7; return; }
        if (ret >= 0)
        {
            met1.setChan(ctx, 1);
            met1.reset();
            stage = 5;
        }
    }
    private void stage4(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "3. Hold RIGHT stick full FORWARD"));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }

    /// <summary>
    /// Right stick sideways goes to slot 0 (roll), which ends detection.
    /// </summary>
    private void stage5Update(UIMenu uim)
    {
        Controller.chExt1[1] = 1;
        Controller.chExt1[2] = 0;
        Controller.chExt1[3] = 0;
        Controller.chExt1[4] = 0;
        int ret = met1.check();
        if (ret == Meter1.TIME_OUT) { stage = 7; return; }
        if (ret >= 0)
        {
            met1.setChan(ctx, 0);
            met1.reset();
            stage = 6;
        }
    }

    private void stage5(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "4. Hold RIGHT stick full RIGHT"));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }

    private void stage6(UIMenu uim)
    {
        // The meter is stopped, the controller marked connected and direct drive switched off
        // before saving, so the assignment can be tried first. Save stores ctx.cd under its own
        // key in PlayerPrefs. Start Again goes back to stage 1, where Start re-takes the baseline
        // and clears the excluded axes.
        met1.stop();
        ctx.cd.ctlConnected = 1f;
        ctx.ctl.directDrive = 0f;
        ctx.controllerType = 1f;
        uim.goList.Add(ui.CreateText(0.3f, 0.6f, 0.4f, 0.2f, null, "Control Sticks Assigned\nCheck the movement then Save"));
        uim.goList.Add(ui.CreateButton(0.3f, 0.8f, 0.15f, 0.1f, null, "Start Again", delegate
        {
            stage = 1;
        }));
        uim.goList.Add(ui.CreateButton(0.55f, 0.8f, 0.15f, 0.1f, null, "Save", delegate
        {
            ctx.controllerDataExist = 1f;
            Debug.Log("saved=" + ctx.cd.toString());
            PlayerPrefs.SetString(ctx.cd.getKey(), ctx.cd.toString());
            PlayerPrefs.Save();
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSETUP;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
        uim.goList.Add(ui.CreateButton(0.01f, 0.01f, 0.1f, 0.1f, "cancel", "Cancel", delegate
        {
            if (ctx.winFlag > 0f) ctx.controllerType = 2f;
            else ctx.controllerType = 0f;
            ctx.cd.ctlConnected = 0f;
            ctx.mainMenuSubmenu = Context.LEVEL_CTLSELECT;
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
    }
}

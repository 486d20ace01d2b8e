/*
 * Runs the in-play overlay of a level scene and the level's per-frame bookkeeping. Awake gets the
 * shared Context. Update waits until its controller exists and the ad manager is not in
 * ADD_STATE3, then calls init once to spawn the model and landscape, build the UIMenu panels and
 * choose a mode number. From then on, Update passes each panel an int flag that buttons, timers
 * and crash handling flip. It also times balloon and target runs from counters fed through
 * addBaloon and popBaloon. The autopilot panels freeze time through modelFreese, read their
 * sliders into fields every frame, and on Set On or Set Off push the values to the model's
 * receivers and persist them through setAPValues.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


//control menu
public class LevelMenu : MonoBehaviour 
{
	/// <summary>
	/// Does nothing; the setup happens in Awake, Start and the lazy init that Update calls.
	/// </summary>
	public LevelMenu()
	{
	}


    /// <summary>
    /// Shared game context; Update fetches it again every frame and init fetches it again too, so
    /// neither relies on the value Awake stored.
    /// </summary>
    private Context ctx;
    /// <summary>
    /// Factory for every UI object built here; init sets it back to null when CreateUI reports a
    /// failure and returns before inited is set, so Update calls init again on the next frame.
    /// </summary>
    private UIUtil ui;
    /// <summary>
    /// Length of mn; init fills slots 0 to 3 and 5 to 10, and Update indexes only those.
    /// </summary>
    private int menuNum = 20;
    /// <summary>
    /// Overlay panels in fixed slots; Update pairs each used slot with one flag field every frame,
    /// for example mn[10] with ctrlHelpPanelFlag.
    /// </summary>
    private UIMenu[] mn;
    /// <summary>
    /// Flag for mn[1], the lone Show button; Hide sets it to 1, while Show, showMainMenu and
    /// hideMainMenu set it to 0.
    /// </summary>
    private int showMenuFlag;
    private int recButtonFlag = 1;
    /// <summary>
    /// Flag for mn[8]; only Hide writes it, setting it to 0.
    /// </summary>
    private int boatBallMenuFlag;
    /// <summary>
    /// Flag for mn[9]; only Hide writes it, setting it to 0.
    /// </summary>
    private int boatMazeMenuFlag;
    /// <summary>
    /// Rotation of a crashed stock model, captured just before it is destroyed so that its crashed
    /// replacement spawns with the same orientation.
    /// </summary>
    private Quaternion rot;
    /// <summary>
    /// Position of a crashed stock model, captured with rot so that the replacement appears where
    /// the crash happened.
    /// </summary>
    private Vector3 pos;
    private float flag = 1;
    public static int M_APSETTINGS1 = 1;
    public static int M_APSETTINGS2 = 2;
    private bool stickMoved;
    /// <summary>
    /// Seconds counted by Update since init; modes 7 and 8 reset it to 0 when the countdown begins
    /// and then read it for the "Start: n" text and the 3 second threshold that starts the run.
    /// </summary>
    private float time1;
    /// <summary>
    /// Kept at 0 by Start until init finishes; a float used as a yes/no switch, set to 1 as the
    /// last step of init.
    /// </summary>
    private float inited;
    /// <summary>
    /// Flag for mn[5], the plane autopilot panel; the AP button sets it to 1 and showMainMenu
    /// clears it.
    /// </summary>
    private int apPlaneMenuFlag;
    /// <summary>
    /// Flag for mn[6], the helicopter autopilot panel; the AP button sets it to 1 and showMainMenu
    /// clears it.
    /// </summary>
    private int apHeliMenuFlag;
    /// <summary>
    /// Flag for mn[7], the crash panel; Update sets it to 1 once more than 2 seconds have passed
    /// since a crash.
    /// </summary>
    private int afterCrashMenuFlag;
    private ScreenShot pic = new ScreenShot();
    /// <summary>
    /// ModelControl of ctx.model, fetched once in init; mainMenuUpdate stops before its label pass
    /// while this is null.
    /// </summary>
    private ModelControl mc;
    /// <summary>
    /// Chosen in init from the model's load method, transform state, subtype and game type;
    /// mainMenu and mainMenuUpdate branch on it to decide which buttons exist and which labels they
    /// get.
    /// </summary>
    private int mode;
    /// <summary>
    /// Prefixes for the btr1 to btr5 labels in mode 4; each is followed by the truncated conversion
    /// percentage, so a transHeliConv of 0.756 shows as "He:75".
    /// </summary>
    private string stMode1 = "He:";
    private string stMode2 = "Pl:";
    private string stMode3 = "Bt:";
    private string stMode4 = "Ca:";
    private string stMode5 = "Dr:";
    /// <summary>
    /// World control, fetched lazily because it may not exist on the first frames; G_BALPOP2 timing
    /// and the mode 8 texts wait until it is available.
    /// </summary>
    private WorldControl wc;
    private int i;
    /// <summary>
    /// Stage of a timed run: 0 means not started, 5 is the countdown, 1 is running and 2 is
    /// finished; init resets it, mainMenuUpdate drives 0 to 5 to 1, and Update drives 1 to 2.
    /// </summary>
    private float start;
    /// <summary>
    /// Sector index shown in the mode 8 progress text, read again every frame while a run is going.
    /// </summary>
    private int lev;
    /// <summary>
    /// Flag for mn[2], the main button panel; init, showMainMenu and Show set it to 1, and Hide and
    /// hideMainMenu set it to 0.
    /// </summary>
    private int mainMenuFlag;
    /// <summary>
    /// Flag for mn[3], the speed, height and wind texts; it follows the same show and hide paths as
    /// mainMenuFlag.
    /// </summary>
    private int speedTextFlag;
	private int ctrlHelpFlag;
    /// <summary>
    /// Countdown in seconds before the help panel hides itself; it goes down by Time.deltaTime
    /// every frame and stops moving while timeScale is 0.
    /// </summary>
    private float showHelpTimer;
    /// <summary>
    /// Initial help display time; init loads it into showHelpTimer, whereas the Help button
    /// restarts the countdown at 60.
    /// </summary>
    private float showHelpTime = 10;
    /// <summary>
    /// Flag for mn[10], the controls help panel; it is cleared by the timer, by Hide, by
    /// hideMainMenu and by tapping either touch help area.
    /// </summary>
    private int ctrlHelpPanelFlag;
    /// <summary>
    /// Original colour of the record button image; a default Color() means it has not been captured
    /// yet, and updateRecButton relies on that check.
    /// </summary>
    private Color recColor;
    /// <summary>
    /// Original colour of the record button label, captured in the same frame as recColor and
    /// restored with it.
    /// </summary>
    private Color recTextColor;
    /// <summary>
    /// Copy of ctx.gType taken each Update, compared with G_BALPOP1 and G_BALPOP2 to choose the
    /// timing rules.
    /// </summary>
    private float menuState = Context.G_DEFAULT;
    private float menuState1;
    /// <summary>
    /// Static, so it survives the scene reloads that Reset and the finish buttons trigger; 999
    /// means no time has been recorded yet and hides the "Best time" text.
    /// </summary>
    private static float bestTime = 999;
    private float skill;
    /// <summary>
    /// Count of balloons or targets popped; the remaining count is balTot minus balPop, and a run
    /// finishes when that reaches 0 or less.
    /// </summary>
    private int balPop;
    /// <summary>
    /// Count of balloons or targets registered through addBaloon; resetBaloons zeroes it together
    /// with balPop.
    /// </summary>
    private int balTot;
    private int timeSec;
    /// <summary>
    /// Elapsed run time in seconds; it is reset to 0 when a run starts, and the result texts show
    /// it to two decimals.
    /// </summary>
    private float timeSecF;
    /// <summary>
    /// Value of timeSecF when the run finished; it is compared with bestTime, which it replaces
    /// when lower.
    /// </summary>
    private float lapTime;

    /// <summary>
    /// Working copy of the autopilot switch as 0 or 1; getAPValues loads it from the game item, Set
    /// On and Set Off change it, and setAPValues saves it.
    /// </summary>
    private int autoPilotOn;
    /// <summary>
    /// Gyro coefficient as a percentage from 0 to 100, divided by 100 before being sent to
    /// receivers; both the helicopter and the plane autopilot panels edit it.
    /// </summary>
    private float cyclicGyroCoef;
    /// <summary>
    /// Helicopter auto level percentage; a slider value of 0.4 becomes 40 here and reaches
    /// setHeliAP as 0.4.
    /// </summary>
    private float levelCoef;
    /// <summary>
    /// Helicopter auto stop percentage, handled the same way as levelCoef.
    /// </summary>
    private float stopCoef;
        
    /// <summary>
    /// Helicopter auto height switch as 0 or 1; unlike the coefficients it is passed to setHeliAP
    /// without being divided.
    /// </summary>
    private float autoHeight;
    /// <summary>
    /// Plane aileron assist percentage from slider1 of the plane panel.
    /// </summary>
    private float autoAileronCoef;
    /// <summary>
    /// Plane elevator assist percentage from slider2 of the plane panel.
    /// </summary>
    private float autoElevatorCoef;
    /// <summary>
    /// Plane hover assist percentage from slider3 of the plane panel.
    /// </summary>
    private float planeHoverCoef;
    /// <summary>
    /// Plane propeller damping percentage from slider4; Set On also turns it into a damping factor
    /// of 1 plus 4 times the percentage over 100.
    /// </summary>
    private float propDampingCoef;

    /// <summary>
    /// Last freeze state applied, so modelFreese acts only when the requested state differs from
    /// it.
    /// </summary>
    private bool frState;

    /// <summary>
    /// Boat control toggle: 0 selects control source 0 and 1 selects source 2; it starts at 0
    /// whatever the current source is.
    /// </summary>
    private float ctrlMode;

    private string stat1 = "";
    private string stat2 = "";
    private string stat3 = "";
    private string stat4 = "";
    private string stat5 = "";
    /// <summary>
    /// Autopilot preset: 1 Beginner, 2 Intermediate, 3 Expert; the panels highlight the matching
    /// button, and the plane panel also applies that preset's values when it is built.
    /// </summary>
    private float apLevel = 1;
    /// <summary>
    /// Boat camera choice from 1 to 4; each press of the camera button maps it to camMode 8, 5, 6
    /// or 7 in that order.
    /// </summary>
    private float cam = 1;
    /// <summary>
    /// Seconds since the last crash, or -1 if there has been none; above 2 the crash menu shows,
    /// and above 3 time is frozen.
    /// </summary>
    private float time = -1;
    
    void Awake()
    {
        // Fetched in Awake so that the context exists before any Start or Update of this object
        // runs.
        ctx = Context.getContext();
        // Update returns early until ctx.ctl is set, so this controller setup must happen before
        // the first Update.
        ctx.initController();
    }
    // Use this for initialization
    void Start()
    {
        // Forces the first Update that gets past the context and ad checks to run init.
        inited = 0;
        
        // Incremented once for each load of this scene, which includes every Reset that reloads
        // LEVEL_PLAY.
        ctx.addMan.loadCount++;

        // The camera clears nothing until init switches it to the skybox, at the same moment the
        // model and landscape are spawned.
        GameObject.Find("GameCamera").GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
        Debug.Log("LevelMenu: totalPurch=" + ctx.totalPurchased+ " addFreq="+ctx.addMan.addFreq+" loadCount="+ctx.addMan.loadCount+" TotalUseTime="+ctx.getTotalUseTime());
        
    }
    /// <summary>
    /// Sets the level up once the context, the controller and the ad manager allow it; any early
    /// return leaves inited at 0, so Update tries the whole method again on the next frame.
    /// </summary>
    void init()
    {
        // Resets the run stage so that modes 7 and 8 begin a fresh countdown.
        start = 0;
        GameObject.Find("GameCamera").GetComponent<Camera>().clearFlags = CameraClearFlags.Skybox;
        ctx = Context.getContext();
        // Returning here keeps inited at 0, so init is retried on the next frame.
        if(ctx == null) return;
            
        // Restores the water level to its starting value before the landscape is created.
        ctx.lakeLevel  = ctx.lakeLevelStart;

        // The model must exist before the code below reads ctx.model for its ModelControl and for
        // the receivers in setAPValues.
        ctx.instantiateModel();
        ctx.instantiateLandscape();

        timeSecF = 0;

        time1 = 0;
        // Copies the in-play stick preference; OnDestroy sets the sticks back to 0 when the scene
        // ends.
        ctx.showControlSticks = ctx.showInplaySticks;

        // Loading the values before setAPValues matters, since setAPValues saves whatever the
        // fields hold and would otherwise store their default zeros.
        getAPValues();
        // Saves the loaded values unchanged and pushes them to every receiver of a helicopter or
        // plane model, so the autopilot starts as it was last saved.
        setAPValues();

        RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);

        // Init calls the ad manager with true as the last argument, while Update calls it every
        // frame with false.
        ctx.addMan.Update(Time.deltaTime, Context.LEVEL_PLAY, true);

        ui = new UIUtil();
        if(ui.CreateUI() > 0)
        {
            Debug.Log("Unable to init UI - state="+ui.state);
            ui = null;
            return;
        }
        
        // Reports a LevelStart event with the current model's title.
        Context.CustomEvent("LevelStart", ctx.getModelGameItem(ctx.curModel).title);

        // Each slot gets a create callback that adds its objects to goList; slots 0, 2, 3, 5 and 6
        // also get an update callback that refreshes them every frame.
        mn = new UIMenu[menuNum];       
        mn[0] = new UIMenu(1, new create(this.recButton), this.updateRecButton, null);
        mn[1] = new UIMenu(1, new create(this.showMenu), null, null);
        mn[2] = new UIMenu(1, new create(this.mainMenu), this.mainMenuUpdate, null);
        mn[3] = new UIMenu(1, new create(this.speedTextMenu), this.speedTextMenuUpdate, null);
        mn[5] = new UIMenu(1, new create(this.apPlaneMenu), this.apPlaneMenuUpdate, null);
        mn[6] = new UIMenu(1, new create(this.apHeliMenu), this.apHeliMenuUpdate, null);
        mn[7] = new UIMenu(1, new create(this.afterCrashMenu), null, null);
        mn[8] = new UIMenu(1, new create(this.boatBallMenu), null, null);
        mn[9] = new UIMenu(1, new create(this.boatMazeMenu), null, null);
        mn[10] = new UIMenu(1, new create(this.CtlHelpPanel), null, null);


        // Initial visibility: the main buttons, the speed texts, the record button and the help
        // panel are all on.
        mainMenuFlag = 1;
        speedTextFlag = 1;
        
        recButtonFlag = 1;
        ctrlHelpPanelFlag = 1;

        // The help panel stays up for showHelpTime seconds unless the user closes it sooner.
        showHelpTimer = showHelpTime;
        showCtlHelpCheck();


        mc = ctx.model.GetComponent<ModelControl>();
        // A stock model's sounds start muted (the main menu keeps its turning model so); in play
        // they are heard from the start.
        if(mc != null) mc.muteSound(false);
        // Picks the mode. For example, a loaded model (loadMethod 1) with modelTransState 0 and
        // subtype 2 gives mode 3, while a stock model (loadMethod 0) in G_BALPOP1 gives mode 7.
        if(ctx.getModelGameItem(ctx.curModel).loadMethod > 0)
        {
            // A modelTransState of 0 leads to the subtype choice; any other value leads to mode 4
            // below.
            if(ctx.modelTransState == 0) 
            {
                if(ctx.getModelGameItem(ctx.curModel).modelSubType == 0) 
                {
                    mode = 1;
                } else if(ctx.getModelGameItem(ctx.curModel).modelSubType == 2) {
                    mode = 3;
                } else {
                    mode = 10;
                }
            } else  {
                mode = 4;
                // A transformable model on a boat landscape in G_BALPOP2 uses the mode 8 target
                // course instead of the transform buttons.
                if(ctx.getLandGameItem(ctx.curLandscape).landBoatFlag == 1 && ctx.gType == Context.G_BALPOP2) 
                {
                    mode = 8;
                }
            }
        } else {
            // Stock models default to mode 5; the balloon game types then override it, G_BALPOP2
            // last, so it wins.
            mode = 5;
            if(ctx.gType == Context.G_BALPOP1) {
                mode = 7;
            }
            if(ctx.gType == Context.G_BALPOP2) {
                mode = 8;
            }
        }
        // Set only after every step above has succeeded, which ends the retries from Update.
        inited = 1;
    }
    void Update()
    {
        // Returns every frame until both the context and its controller exist.
        ctx = Context.getContext();
        if(ctx == null) return;
        if(ctx.ctl == null) return;

        ctx.addMan.Update(Time.deltaTime, Context.LEVEL_PLAY, false);
        // While the ad manager is in ADD_STATE3, all level logic pauses, including init, the
        // timers and the crash checks.
        if(ctx.addMan.addState == ctx.addMan.ADD_STATE3) return;
        
        if(inited == 0) 
        {
            // Lazy setup, run here rather than in Start so that it waits for the context and ad
            // checks above.
            init();
        }
        // If init returned early, the menus do not exist yet, so nothing below may run.
        if(inited == 0) return;
        

        recButtonFlag = 0;
        recButtonFlag = 0;
        // Passes each panel its flag every frame; these flag fields are the only way the rest of
        // the class shows or hides a panel.
        mn[0].update(recButtonFlag);
        mn[1].update(showMenuFlag);
        mn[2].update(mainMenuFlag);
        mn[3].update(speedTextFlag);
        mn[5].update(apPlaneMenuFlag);
        mn[6].update(apHeliMenuFlag);
        mn[7].update(afterCrashMenuFlag);
        mn[8].update(boatBallMenuFlag);
        mn[9].update(boatMazeMenuFlag);
        mn[10].update(ctrlHelpPanelFlag);
        
        
        // Once 2 seconds have passed since a crash, this runs every frame, so it overrides the
        // Show button and keeps the crash panel up.
        if(time > 2) 
        {
            hideMainMenu();

            afterCrashMenuFlag = 1;
        }

        // Fetched here as well as in mainMenuUpdate because the G_BALPOP2 timing below depends on
        // it.
        if(wc == null)
        {
            wc = ctx.getGX().getWorldControl();
        }


        time1 += Time.deltaTime;

        // For example, with the 10 second start value the help panel hides about 10 seconds after
        // init, unless time is frozen.
        showHelpTimer -= Time.deltaTime;
        if(showHelpTimer < 0) 
        {
            ctrlHelpPanelFlag = 0;
        }

        // Checked every frame, so a crash is noticed within one frame and the post-crash timer
        // keeps advancing.
        handleModelCrash();

        if (Input.GetKeyDown (KeyCode.Escape)) 
        {
            // Escape leaves the level for the main menu at once, with no LevelLeave event.
            Application.LoadLevel(Context.LEVEL_MENU);
        }

        menuState = ctx.gType;
        // In G_BALPOP1 the clock runs only while start is 1 and balloons remain; the first frame
        // with none left ends the run, so a run with nothing registered ends at once.
        if(menuState == Context.G_BALPOP1)
        {
            if(start == 1 && (balTot-balPop) > 0) 
            {
                timeSecF += Time.deltaTime;
            }

            if(start == 1 && (balTot-balPop) <= 0)   
            {
                start = 2;
                // For example, finishing at 42.37 seconds after a best of 50 sets both lapTime and
                // bestTime to 42.37.
                lapTime = timeSecF;
                if(lapTime < bestTime)
                {
                    bestTime = lapTime;
                }
            }
        }

        // In G_BALPOP2 the clock runs from init whether or not a run has started; the start of a
        // run sets it back to 0.
        if(menuState == Context.G_BALPOP2)
        {
            // Returning here also skips the timeSec update at the end of the method.
            if(wc == null) return;

            timeSecF += Time.deltaTime;

            if(start == 1 && (balTot-balPop) <= 0)   
            {
                // Marks the current sector as done on every frame in which no targets remain; the
                // run counts as finished only once the world control reports the whole level
                // completed.
                wc.curLevel.curSector.sectorCompleted = true;
                if(wc.curLevel.levelCompleted == true)
                {
                    start = 2;
                    lapTime = timeSecF;
                    if(lapTime < bestTime)
                    {
                        bestTime = lapTime;
                    }
                }
            }
        }
        // Whole seconds of the run, truncated: 12.7 becomes 12.
        timeSec = (int)timeSecF;
    }

    /// <summary>
    /// Builds the crash panel: a "Crash!" text and three evenly spaced buttons laid out within the
    /// margins set here, which must be set before the getHorSpaced calls that use them.
    /// </summary>
    private void afterCrashMenu(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(0.4f,0.5f,0.2f,0.1f, "crash", "Crash!"));

        uim.topMargin = 0.7f;
        uim.rMargin = 0.19f;
        uim.lMargin = 0.19f;
        uim.bXSize = 0.2f;
        uim.bYSize = 0.1f;
            
        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(1,3), "b1", "Try Another Model", () => 
        {
			// These static fields hand the current model choice over to the purchase scene; type 0
			// selects the model list.
			PurchaseMenu.gInd = ctx.curModel;
			PurchaseMenu.gItems = ctx.modelItems;
			PurchaseMenu.type = 0;
			PurchaseMenu.modelTypeStart = ctx.getModelGameItem(ctx.curModel).mType;
            
            Application.LoadLevel(Context.LEVEL_PURCHASE);
        }));

        // Reloads the play scene, which runs Start and init again with the same model and
        // landscape.
        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(2,3), "b3", "Reset", () => 
        {
            Application.LoadLevel(Context.LEVEL_PLAY);
        }));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(3,3), "b2", "Try Another Field", () => 
        {
			// Hands the current landscape over to the purchase scene; type 1 selects the landscape
			// list.
			PurchaseMenu.gInd = ctx.curLandscape;
			PurchaseMenu.gItems = ctx.landItems;
			PurchaseMenu.type = 1;

            GameItem gi = ctx.getLandGameItem(ctx.curLandscape);
            // Later checks override earlier ones: a landscape flagged for both boats and cars
            // opens at type 4, a boat-only landscape at 3, a heli-only landscape at 2, and any
            // other landscape without the boat flag at 1.
            if(gi.landBoatFlag == 0) {
                PurchaseMenu.landTypeStart = 1;
            }
            if(gi.landHeliFlag == 1 && gi.landPlaneFlag == 0 && gi.landBoatFlag == 0 && gi.landCarFlag == 0 )
            {
                PurchaseMenu.landTypeStart = 2;
            }
            if(gi.landBoatFlag == 1)
            {
                PurchaseMenu.landTypeStart = 3;
            }
            if(gi.landCarFlag == 1)
            {
                PurchaseMenu.landTypeStart = 4;
            }
            Application.LoadLevel(Context.LEVEL_PURCHASE);
        }));
    }
    private void boatBallMenu(UIMenu uim)
    {
    }
    private void boatMazeMenu(UIMenu uim)
    {
    }

    /// <summary>
    /// Builds the single Show button in header slot 1; it brings back the panels that Hide turned
    /// off, but not the help panel.
    /// </summary>
    private void showMenu(UIMenu uim)
    {
        uim.goList.Add(ui.CreateButton(uim.getHRect(1, 0), null , "Show", () => 
        {
            showMenuFlag = 0; 
            mainMenuFlag = 1;
            speedTextFlag = 1;
            
            recButtonFlag = 1;
            

        }));
    }
    private void showCtlHelpCheck()
    {
    }
    /// <summary>
    /// Called after Set On or Set Off; it brings back the main overlay and closes both autopilot
    /// panels and the crash panel.
    /// </summary>
    private void showMainMenu()
    {
        showMenuFlag = 0; 
        mainMenuFlag = 1;
        speedTextFlag = 1;
        
        recButtonFlag = 1;

        apHeliMenuFlag = 0;
        apPlaneMenuFlag = 0;
        afterCrashMenuFlag = 0;
    }
    /// <summary>
    /// Hides the main overlay, the record button and the help panel; it leaves showMenuFlag at 0,
    /// so no Show button appears either.
    /// </summary>
    private void hideMainMenu()
    {
        showMenuFlag = 0; 
        mainMenuFlag = 0;
        speedTextFlag = 0;
        
        recButtonFlag = 0;

        ctrlHelpPanelFlag = 0;
    }
    private void OnGUI_Balpop1()
    {
    }
    private void OnGUI_Balpop2()
    {
	}
    /// <summary>
    /// Refreshes the main panel every frame in three passes over goList: the toggle labels, then
    /// the mode 7 and mode 8 run stages and banners, then the labels for throttle hold, idle up,
    /// smoke and transform, which depend on the mode.
    /// </summary>
    private void mainMenuUpdate(UIMenu uim)
    {
        // Default labels for planes; the helicopter and transform checks below replace them before
        // the on or off suffix is added.
        string holdLabel = "Gear";
        string idleUpLabel = "Flaps";
        string smokeName = "Smoke";

        string toggleLabel = "";
        string cameraLabel = "123";
        string smokeLabel = "";

        showCtlHelpCheck();


        // First pass: updates the text of the sticks and help toggles from the current state.
        foreach(GameObject g in uim.goList)
        {
            if(g.name == "sticks") 
            {
                if(ctx.showControlSticks == 0) 
                {
                    toggleLabel = "NoStks";
                } else {
                    toggleLabel = "Stks";
                }
            
                uim.setBText("sticks", toggleLabel);
            
            }


            if(g.name == "help") 
            {
                if(ctrlHelpPanelFlag == 1) 
                {
                    toggleLabel = "Help:On";
                } else {
                    toggleLabel = "Help:Off";
                }
            
                uim.setBText("help", toggleLabel);
            
            }

            if(g.name == "camera") 
            {
                uim.setBText("camera", cameraLabel);
            } 
        }
        // Second pass: drives the run stages, each stage setting its banner texts through the
        // boat7x objects.
        foreach(GameObject g in uim.goList)
        {

            // Mode 7 flow: start 0 starts the countdown; while start is 5 the banner and "Start:
            // n" show; once time1 passes 3 the run begins; Update then counts down the balloons
            // and sets start to 2, which shows the result.
            if(mode == 7)
            {
                flag = 0;
                

                if(start == 0) 
                {
                    // Throttle lock while the countdown runs; the run start below replaces it with
                    // LockThrottle(-0.5f, 0).
                    ctx.ctl.LockThrottle(-1,1);
                    time1 = 0;
                    start = 5;
                }

                // Each banner is hidden first and then shown again only if the current stage needs
                // it, so a finished stage's text disappears on the next frame.
                if(g.name == "boat7x1") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x2") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x3") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x4") 
                {
                    g.SetActive(false);
                }


                if(start == 5) 
                {
                    if(g.name == "boat7x1") 
                    {
                        g.SetActive(true);
                        string s = "Pop all balloons for the fastest time";
                        g.GetComponentInChildren<Text>().text = s;
                    }
                    if(g.name == "boat7x2") 
                    {
                        g.SetActive(true);
                        // Counts down from whole seconds of time1: 0.4 shows "Start: 3" and 2.9
                        // shows "Start: 1".
                        string s = "Start: "+(3-((int)time1));
                        g.GetComponentInChildren<Text>().text = s;
                    }
                    if(time1 > 3.0f)
                    {
                        start = 1;
                        timeSecF = 0;
                        ctx.ctl.LockThrottle(-0.5f,0);
                    }
                }

                if(start == 2) 
                {
                    string bestText = "";
                    // Adds the best time only once one exists, since 999 means none has been
                    // recorded.
                    if(bestTime != 999) 
                    {
                        bestText = " Best time="+bestTime.ToString("0.00");
                    }

                    if(g.name == "boat7x3") 
                    {
                        g.SetActive(true);
                        string s = "Your time="+lapTime.ToString("0.00")+bestText;
                        g.GetComponentInChildren<Text>().text = s;
                    }
                }


                if(start == 1)
                {

                    if(g.name == "boat7x4") 
                    {
                        g.SetActive(true);
                        // Shows the remaining balloons, balTot minus balPop, next to the running
                        // clock.
                        string s = " Balloons="+(balTot-balPop) + " Seconds="+timeSecF.ToString("0.00");
                        g.GetComponentInChildren<Text>().text = s;
                    }
                }
                
            }
            // Mode 8 follows the same stages as mode 7, with sector targets and texts for a level.
            if(mode == 8)
            {
                if(wc == null) 
                {
                    wc = ctx.getGX().getWorldControl();
                }
                // Returning here ends the whole method, so the label pass below does not run
                // either until the world control exists.
                if(wc == null) return;

                if(g.name == "boat7x1") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x2") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x3") 
                {
                    g.SetActive(false);
                }
                if(g.name == "boat7x4") 
                {
                    g.SetActive(false);
                }




                flag = 0;
                

                if(start == 0) 
                {
                    ctx.ctl.LockThrottle(-1,1);
                    time1 = 0;
                    start = 5;
                }

                 if(start == 5) 
                {
                    if(g.name == "boat7x1") 
                    {
                        g.SetActive(true);
                        string s = "Hit all targets to finish the sector";
                        g.GetComponentInChildren<Text>().text = s;
                    }
                    if(g.name == "boat7x2") 
                    {
                        g.SetActive(true);
                        string s = "Start: "+(3-((int)time1));
                        g.GetComponentInChildren<Text>().text = s;
                    }
                    if(time1 > 3.0f)
                    {
                        start = 1;
                        timeSecF = 0;
                        ctx.ctl.LockThrottle(-0.5f,0);
                    }
                }

                if(start == 2) 
                {
                    string bestText = "";
                    if(bestTime != 999) 
                    {
                        bestText = " Best time="+bestTime.ToString("0.00");
                    }

                    if(g.name == "boat7x3") 
                    {
                        g.SetActive(true);
                        string s = "Level"+(wc.curLevel.level)+" Completed. Time=" + lapTime.ToString("0.00")+bestText;
                        g.GetComponentInChildren<Text>().text = s;
                    }
                }


                if(start == 1)
                {
                    // Read fresh each frame so that the text follows the sector the world control
                    // reports.
                    lev = ctx.getGX().getWorldControl().getSectorInd();

                    if(g.name == "boat7x4") 
                    {
                        g.SetActive(true);
                        string s = "Sector"+lev+" Targets: " + (balTot-balPop) + " Time="+timeSecF.ToString("0.00");
                        g.GetComponentInChildren<Text>().text = s;
                    }
                }

            }



        }

        // The label pass below needs the model and its ModelControl, so it is skipped until both
        // exist.
        if(ctx.model == null) return;
        if(mc == null)
        {
            return;
        }

		if (mc.modelType == ModelControl.MODELTYPE_HELI) 
        {
            holdLabel = "ThrHld";
            idleUpLabel = "IdlUp";
		}

        // Transforming models get short labels that override the helicopter ones; plane mode is
        // tested first.
        if(mc.transPlaneSwitch == 1)
        {
            holdLabel = "Gr";
            idleUpLabel = "Fl";
            smokeName = "Sm";
        } 
        else if(mc.transHeliSwitch == 1)
        {
            holdLabel = "THld";
            idleUpLabel = "IdUp";
            smokeName = "Sm";
        }

        // Smoke shows Off for a smokeFlag of 0 or below and the flag's number for 1 and 2; for
        // example, a transforming model with smokeFlag 2 shows "Sm:2".
        smokeLabel = smokeName+":Off";
        if(mc.smokeFlag >= 0)
        { 
            if(mc.smokeFlag == 1)
            {
                smokeLabel = smokeName+":1";
            }
            if(mc.smokeFlag == 2)
            {
                smokeLabel = smokeName+":2";
            }
        }

        // For example, a helicopter with throttleHold 1 shows "ThrHld:On".
        if(ctx.throttleHold == 1)
        {
            holdLabel = holdLabel + ":On";
        } else {
            holdLabel = holdLabel + ":Off";
        }

        if(ctx.idleUp == 1)
        {
            idleUpLabel = idleUpLabel + ":On";
        } else {
            idleUpLabel = idleUpLabel + ":Off";
        }
        // Third pass: mode 4 writes the transform percentages to btr1 to btr5 and the toggle
        // labels to bl4 to bl6; every other mode writes the same three labels to br1 to br3.
        foreach(GameObject g in uim.goList)
        {
            if(mode == 4)
            {
                if(g.name == "btr1")
                {
                    // The conversion value is multiplied by 100 and truncated, so 0.999 shows 99.
                    g.GetComponentInChildren<Text>().text = stMode1+(int)(mc.transHeliConv*100);
                }
                if(g.name == "btr2")
                {
                    g.GetComponentInChildren<Text>().text = stMode2+(int)(mc.transPlaneConv*100);
                }
                if(g.name == "btr3")
                {
                    g.GetComponentInChildren<Text>().text = stMode3+(int)(mc.transBoatConv*100);
                }
                if(g.name == "btr4")
                {
                    g.GetComponentInChildren<Text>().text = stMode4+(int)(mc.transCarConv*100);
                }
                if(g.name == "btr5")
                {
                    g.GetComponentInChildren<Text>().text = stMode5+(int)(mc.transDroneConv*100);
                }

                // bl3 to bl6 are visible only while the plane or heli transform switch equals 1;
                // bl3 is the AP button, so it disappears with them.
                if(mc.transPlaneSwitch == 1 || mc.transHeliSwitch == 1)
                {
                    if(g.name == "bl3") 
                    {    
                        g.SetActive(true);
                    }
                    if(g.name == "bl4") 
                    {    
                        g.SetActive(true);
                    }
                    if(g.name == "bl5") 
                    {    
                        g.SetActive(true);
                    }
                    if(g.name == "bl6") 
                    {    
                        g.SetActive(true);
                    }
                } else {
                    if(g.name == "bl3") 
                    {    
                        g.SetActive(false);
                    }
                    if(g.name == "bl4") 
                    {    
                        g.SetActive(false);
                    }
                    if(g.name == "bl5") 
                    {    
                        g.SetActive(false);
                    }
                    if(g.name == "bl6") 
                    {    
                        g.SetActive(false);
                    }
                }
                if(g.name == "bl4") 
                {    
                    g.GetComponentInChildren<Text>().text = holdLabel;
                }
                if(g.name == "bl5") 
                {    
                    g.GetComponentInChildren<Text>().text = idleUpLabel;
                }
                if(g.name == "bl6") 
                {    
                    g.GetComponentInChildren<Text>().text = smokeLabel;
                }   

            } else {
                if(g.name == "br1") 
                {
                    {
                        g.GetComponentInChildren<Text>().text = holdLabel;
                    }
                }
                if(g.name == "br2") 
                {
                    {
                        g.GetComponentInChildren<Text>().text = idleUpLabel;
                    }
                }
                if(g.name == "br3") 
                {
                    {
                        g.GetComponentInChildren<Text>().text = smokeLabel;
                    }
                } 
            }
        }
    }

    /// <summary>
    /// Builds the main panel once. The header row holds Hide, sticks and help; the left column
    /// holds Home, Reset and AP; the right column holds the mode's own buttons. mainMenuUpdate
    /// later finds these buttons by name to set their labels.
    /// </summary>
    private void mainMenu(UIMenu uim)
    {
        // Hide turns off every overlay panel, including the help and boat panels, and shows only
        // the Show button.
        uim.goList.Add(ui.CreateButton(uim.getHRect(1,0), null, "Hide", () => 
        {
            showMenuFlag = 1; 
            mainMenuFlag = 0; 
            speedTextFlag = 0;
            
            recButtonFlag = 0;

            ctrlHelpPanelFlag = 0;

            boatBallMenuFlag = 0;
            boatMazeMenuFlag = 0;

        }));

        // Toggles the on-screen sticks between 0 and 1; the label is left empty here because
        // mainMenuUpdate fills it every frame.
        uim.goList.Add(ui.CreateButton(uim.getHRect(2,0), "sticks", "", () => 
        {
            if(ctx.showControlSticks == 0) 
            {
                ctx.showControlSticks = 1;
            } else  {
                ctx.showControlSticks = 0;
            }
        }));
        // Turning help on restarts its countdown at 60 seconds, longer than the showHelpTime that
        // init uses.
        uim.goList.Add(ui.CreateButton(uim.getHRect(3,0), "help", "Help:On", () => 
        {
            if(ctrlHelpPanelFlag == 1)
            {
                ctrlHelpPanelFlag = 0;
            } else  {
                ctrlHelpPanelFlag = 1;
                showHelpTimer = 60;
            } 
        }));


        // The close-camera toggle exists only in modes 1, 3 and 4 and for stock helicopters in
        // mode 5, and never when camMode is 4.
        if(mode == 1 || mode == 3 || mode == 4 || (mode == 5 && ctx.mType == ModelControl.M_HELI))
        {
            if(ctx.camMode != 4)
            {
                uim.goList.Add(ui.CreateButton(0.43f,0.86f, 0.14f,0.14f, "cam", "", new UIStyle("ButtonTransp0", null, null), () => 
                {
                    if(ctx.showCloseCam == true)
                    {
                        ctx.showCloseCam = false;
                    } else  {
                        ctx.showCloseCam = true;
                    }

                }));
            }
        }

        uim.goList.Add(ui.CreateButton(uim.getVRect(1,0), "bl1", "Home", () => 
        {
            // Reports a LevelLeave event before returning to the main menu scene.
            Context.CustomEvent("LevelLeave", ctx.getModelGameItem(ctx.curModel).title);
            Application.LoadLevel(Context.LEVEL_MENU);
        }));

        uim.goList.Add(ui.CreateButton(uim.getVRect(2,0), "bl2", "Reset", () => 
        {
            // Reports a LevelReset event, then reloads the play scene.
            Context.CustomEvent("LevelReset", ctx.getModelGameItem(ctx.curModel).title);
            Application.LoadLevel(Context.LEVEL_PLAY);
        }));



        // The AP button exists only in modes 1 and 4; in mode 4 it shares the bl3 name that
        // mainMenuUpdate hides when no plane or heli transform is active.
        if(mode == 1 || mode == 4)
        {
            string ap = "";
            if(autoPilotOn == 0) 
            {
                ap = "AP: Off";
            } else {
                ap = "AP: On";
            }

            uim.goList.Add(ui.CreateButton(uim.getVRect(3,0), "bl3", ap, () => 
            {
                // Flips the label at once, but getAPValues below reloads autoPilotOn from the game
                // item, and the real choice is made with Set On or Set Off in the panel.
                if(autoPilotOn == 0) 
                {
                    autoPilotOn = 1;
                } else {
                    autoPilotOn = 0;
                }

                if(autoPilotOn == 0) 
                {
                    ap = "AP: Off";
                } else {
                    ap = "AP: On";
                }
                uim.setBText("bl3", ap);
                
                hideMainMenu();
                // With modelTransState 0 the panel follows the model's type; for example, an
                // M_PLANE model freezes time and opens the plane panel.
                if(ctx.modelTransState == 0) {

                    modelFreese(true);

                    getAPValues();
                    if(ctx.getModelGameItem(ctx.curModel).mType == ModelControl.M_HELI)
                    {
                        apHeliMenuFlag = 1;
                    }
                    if(ctx.getModelGameItem(ctx.curModel).mType == ModelControl.M_PLANE)
                    {
                        apPlaneMenuFlag = 1;
                    }
                }
               
                // Transformed models choose the panel by state instead: 1 opens the helicopter
                // panel and 2 opens the plane panel.
                if(ctx.modelTransState == 1 || ctx.modelTransState == 2) {
                    modelFreese(true);

                    getAPValues();
                    if(ctx.modelTransState == 1)
                    {
                        apHeliMenuFlag = 1;
                    }
                    if(ctx.modelTransState == 2)
                    {
                        apPlaneMenuFlag = 1;
                    }
                }

            }));
        }

        // Mode 1 puts throttle hold, idle up and smoke in the right column; their labels come from
        // mainMenuUpdate.
        if(mode == 1)
        {
            uim.goList.Add(ui.CreateButton(uim.getVRect(1,1), "br1", "", () => 
            {
                if(ctx.throttleHold == 0)
                {
                    ctx.throttleHold = 1;
                } else {
                    ctx.throttleHold = 0;
                }
            }));

            uim.goList.Add(ui.CreateButton(uim.getVRect(2,1), "br2", "", () => 
            {
                if(ctx.idleUp == 0)
                {
                    ctx.idleUp = 1;
                } else {
                    ctx.idleUp = 0;
                }
            }));

            uim.goList.Add(ui.CreateButton(uim.getVRect(3,1), "br3", "", () => 
            {
                // Smoke cycles 0 to 1 to 2 and back to 0: states 1 and 2 both play the particle
                // system and state 0 stops it; pressing at 2 gives 3, which wraps to 0.
                mc.smokeFlag++;
                if(mc.smokeFlag > 2) 
                {
                    mc.smokeFlag =  0;
                }
                if(mc.smokeFlag == 1) 
                {
                    mc.smoke1System.Play();

                }
                if(mc.smokeFlag == 0) 
                {
                    mc.smoke1System.Stop();

                }
                if(mc.smokeFlag == 2) 
                {
                    mc.smoke1System.Play();
                }
            }));
        }

        // Mode 4 transform buttons, each gated by one bit of modelTransCapab: 1 heli, 2 plane, 4
        // boat, 8 car, 16 drone. For example, a capability of 6 lets only the plane and boat
        // buttons act.
        if(mode == 4)
        {
            uim.goList.Add(ui.CreateButton(uim.getVRect(1,1), "btr1", "He:0", () => 
            {
                if((mc.modelTransCapab & 1) > 0) 
                {
                    if(mc.transHeliSwitch == 0)
                    {
                        // Selecting a form sets its switch to 2 and clears every other switch, so
                        // only one form is requested at a time; pressing the active form again
                        // clears its own switch.
                        mc.transHeliSwitch = 2;
                        mc.transPlaneSwitch = 0;
                        mc.transDroneSwitch = 0;
                        mc.transBoatSwitch = 0;
                        mc.transCarSwitch = 0;

        				// Entering helicopter form clears both throttle hold and idle up.
        				ctx.throttleHold = 0;
				        ctx.idleUp = 0;
                    } else {
                        if(mc.transHeliSwitch > 0) 
                        {
                            mc.transHeliSwitch = 0;
                        }
                    }
                }
            }));

            uim.goList.Add(ui.CreateButton(uim.getVRect(2,1), "btr2", "Pl:100", () => 
            {
                if((mc.modelTransCapab & 2) > 0) 
                {
                    if(mc.transPlaneSwitch == 0)
                    {
                        mc.transHeliSwitch = 0;
                        mc.transPlaneSwitch = 2;
                        mc.transDroneSwitch = 0;
                        mc.transBoatSwitch = 0;
                        mc.transCarSwitch = 0;

        				// Entering plane form clears throttle hold but turns idle up on.
        				ctx.throttleHold = 0;
				        ctx.idleUp = 1;
                    } else {
                        if(mc.transPlaneSwitch > 0) 
                        {
                            mc.transPlaneSwitch = 0;
                        }
                    }
                }
            }));
            uim.goList.Add(ui.CreateButton(uim.getVRect(3,1), "btr3", "Bt:0", () => 
            {
                if((mc.modelTransCapab & 4) > 0) 
                {
                    if(mc.transBoatSwitch == 0)
                    {
                        mc.transHeliSwitch = 0;
                        mc.transPlaneSwitch = 0;
                        mc.transDroneSwitch = 0;
                        mc.transBoatSwitch = 2;
                        mc.transCarSwitch = 0;
                    } else {
                        if(mc.transBoatSwitch > 0) 
                        {
                            mc.transBoatSwitch = 0;
                        }
                    }
                }
            }));
            uim.goList.Add(ui.CreateButton(uim.getVRect(4,1), "btr4", "Ca:0", () => 
            {
                if((mc.modelTransCapab & 8) > 0) 
                {
                    if(mc.transCarSwitch == 0)
                    {
                        mc.transHeliSwitch = 0;
                        mc.transPlaneSwitch = 0;
                        mc.transDroneSwitch = 0;
                        mc.transBoatSwitch = 0;
                        mc.transCarSwitch = 2;
                    } else {
                        if(mc.transCarSwitch > 0) 
                        {
                            mc.transCarSwitch = 0;
                        }
                    }
                }
            }));
            uim.goList.Add(ui.CreateButton(uim.getVRect(5,1), "btr5", "Dr:0", () => 
            {
                if((mc.modelTransCapab & 16) > 0) 
                {
                    if(mc.transDroneSwitch == 0)
                    {
                        mc.transHeliSwitch = 0;
                        mc.transPlaneSwitch = 0;
                        mc.transDroneSwitch = 2;
                        mc.transBoatSwitch = 0;
                        mc.transCarSwitch = 0;
                    } else {
                        if(mc.transDroneSwitch > 0) 
                        {
                            mc.transDroneSwitch = 0;
                        }
                    }
                }
            }));

            // Mode 4 copies of the throttle hold, idle up and smoke buttons, placed in the left
            // column because the right column holds the transform buttons.
            uim.goList.Add(ui.CreateButton(uim.getVRect(4,0), "bl4", "", () => 
            {
                if(ctx.throttleHold == 0)
                {
                    ctx.throttleHold = 1;
                } else {
                    ctx.throttleHold = 0;
                }
            }));

            uim.goList.Add(ui.CreateButton(uim.getVRect(5,0), "bl5", "", () => 
            {
                if(ctx.idleUp == 0)
                {
                    ctx.idleUp = 1;
                } else {
                    ctx.idleUp = 0;
                }
            }));

            uim.goList.Add(ui.CreateButton(uim.getVRect(6,0), "bl6", "", () => 
            {
                // Same smoke cycle as the mode 1 button: 0 stops the smoke, and 1 or 2 plays it.
                mc.smokeFlag++;
                if(mc.smokeFlag > 2) 
                {
                    mc.smokeFlag =  0;
                }
                if(mc.smokeFlag == 1) 
                {
                    mc.smoke1System.Play();

                }
                if(mc.smokeFlag == 0) 
                {
                    mc.smoke1System.Stop();

                }
                if(mc.smokeFlag == 2) 
                {
                    mc.smoke1System.Play();
                }
            }));
        }

        if(mode == 7)
        {
            // Mode 7 banners; their text is set by mainMenuUpdate, which also shows and hides
            // them.
            uim.goList.Add(ui.CreateButton(0.20f,0.01f, 0.6f,0.07f, "boat7x1", "Pop all balloons for the fastest time", () => 
            {

            }));

            // Tapping the countdown starts the run at once, skipping whatever is left of the 3
            // second wait.
            uim.goList.Add(ui.CreateButton(0.40f,.94f, 0.2f,0.05f, "boat7x2", "Start", () => 
            {
                start = 1;
                timeSecF = 0;
                ctx.ctl.LockThrottle(-0.5f,0);
            }));

            // Tapping the result text reloads the play scene for another run, while bestTime,
            // being static, is kept.
            uim.goList.Add(ui.CreateButton(0.30f,0.01f, 0.4f, 0.07f, "boat7x3", "Your time", () => 
            {
                Application.LoadLevel(Context.LEVEL_PLAY);
            }));
            uim.goList.Add(ui.CreateButton(0.30f,0.01f, 0.4f,0.07f, "boat7x4", "Baloons=", () => 
            {
            }));
        }

        if(mode == 8)
        {
            string ctlStr = "Ctl";
            // The label shows the current control source: 0 is "Jstk", 2 is "Tilt", and any other
            // value is "Ctl".
            if(ctx.getGX().getControlSource() == 0) 
            {
                ctlStr = "Jstk";
            }
            if(ctx.getGX().getControlSource() == 2) 
            {
                ctlStr = "Tilt";
            }


            uim.goList.Add(ui.CreateButton(uim.getVRect(1,1), "boatctl", ctlStr, () => 
            {
                // Because ctrlMode starts at 0, the first press always selects source 2, even if
                // source 2 is already active.
                if(ctrlMode == 0)
                {
                    ctrlMode = 1;
                } else {
                    ctrlMode = 0;
                }
                if(ctrlMode == 0) 
                {
                    ctx.getGX().setControlSource(0);
                }
                if(ctrlMode == 1) 
                {
                    ctx.getGX().setControlSource(2);
                }
                if(ctx.getGX().getControlSource() == 0) 
                {
                    ctlStr = "Jstk";
                }
                if(ctx.getGX().getControlSource() == 2) 
                {
                    ctlStr = "Tilt";
                }

                uim.setBText("boatctl", ctlStr);
                Debug.Log("ctlMode="+ctrlMode+" str="+ctlStr);
            }));


            string scam = "";
            // The camera label starts from cam, but camMode is not changed until the first press.
            if(cam == 1) scam = "Cam:1";
            if(cam == 2) scam = "Cam:2";
            if(cam == 3) scam = "Cam:3";
            if(cam == 4) scam = "Cam:4";


            uim.goList.Add(ui.CreateButton(uim.getVRect(2,1), "boatcam", scam, () => 
            {
                // For example, pressing at cam 4 wraps it to 1, which selects camMode 8.
                cam++;
                if(cam > 4) cam = 1;

                if(cam == 1) ctx.camMode = 8;
                if(cam == 2) ctx.camMode = 5;
                if(cam == 3) ctx.camMode = 6;
                if(cam == 4) ctx.camMode = 7;
                if(cam == 1) scam = "Cam:1";
                if(cam == 2) scam = "Cam:2";
                if(cam == 3) scam = "Cam:3";
                if(cam == 4) scam = "Cam:4";

                uim.setBText("boatcam", scam);

            }));

            uim.goList.Add(ui.CreateButton(0.30f,0.01f, 0.4f, 0.07f, "boat7x1", "Hit all targets to finish the sector", () => 
            {
                // Tapping the mode 8 banner moves the landscape to its next entry and reloads the
                // play scene.
                ctx.landItems[ctx.curLandscape].curInd++;
                Application.LoadLevel(Context.LEVEL_PLAY);
            }));

            uim.goList.Add(ui.CreateButton(0.40f,.94f, 0.2f,0.05f, "boat7x2", "Start:", () => 
            {
                start = 1;
                timeSecF = 0;
                ctx.ctl.LockThrottle(-0.5f,0);
            }));

            // Tapping the finished-level text opens the purchase scene.
            uim.goList.Add(ui.CreateButton(0.20f,0.3f, 0.6f, 0.07f, "boat7x3", "Level", () => 
            {
                Application.LoadLevel(Context.LEVEL_PURCHASE);
            }));
            uim.goList.Add(ui.CreateButton(0.30f,0.01f, 0.4f,0.07f, "boat7x4", "Sector", () => 
            {
            }));
        }
   }
    /// <summary>
    /// Refreshes the speed, wind and height texts every frame. Speeds are converted from m/s to mph
    /// (times 3600 over 1000 gives km/h, times 0.621371 gives mph), cut to tenths and shown as
    /// whole numbers: 10 m/s gives 22.37, then 22.3, then "22".
    /// </summary>
    private void speedTextMenuUpdate(UIMenu uim)
    {
        Text t;
        float speed;
        int heightFt;

        // Wind speed is shown only when the wind is above 0.1 and the windsock option is on; it is
        // measured at the game camera's position.
        if(ctx.curWind > 0.1f && ctx.showWindsock == true) 
        {
            speed = ctx.wind.getWindVect(ctx.getGameCamera().transform.position).magnitude;
            speed = speed * 3600 * 0.621371f / 1000;
            speed = (int)(speed*10);
            speed /= 10;

            t = uim.getTextObject("WSpeed");
            if(t != null)
            {
                t.text = "WS "+((int)speed)+" mph";
            }
        }


        // Model speed is shown only while the close camera is on and the frame rate is above 23; a
        // model without a Rigidbody shows 0.
        if(ctx.modelObject != null && ctx.fps > 23 && ctx.showCloseCam == true)
        {
            speed = 0;
            if(ctx.model.GetComponent<Rigidbody>() != null) {
                speed = ctx.model.GetComponent<Rigidbody>().velocity.magnitude;
            }
            speed = speed * 3600 * 0.621371f / 1000;
            speed = (int)(speed*10);
            speed /= 10;

            t = uim.getTextObject("Speed");
            if(t != null)
            {
                t.text = "S: "+((int)speed)+" mph";
            }
        }
        
        t = uim.getTextObject("Height");
        // Converts metres to feet and subtracts 1 foot, clamping at 0: a groundDistance of 2 gives
        // 6.56 minus 1, which truncates to 5.
        heightFt = (int)(ctx.groundDistance*3.28f - 1.0f);
        if(heightFt < 0) heightFt = 0;
        if(t != null)
        {
            t.text = "H: "+heightFt+" ft";
        }
    }
    /// <summary>
    /// Creates the three texts in header row slots 2 to 4, named so that speedTextMenuUpdate can
    /// find them with getTextObject.
    /// </summary>
    private void speedTextMenu(UIMenu uim)
    {
        uim.goList.Add(ui.CreateText(uim.getHRect(2,1), "Speed", ""));
        uim.goList.Add(ui.CreateText(uim.getHRect(3,1), "Height", ""));
        uim.goList.Add(ui.CreateText(uim.getHRect(4,1), "WSpeed", ""));

    }

    private void ctrlHelpMenu(UIMenu uim)
    {
    }
    /// <summary>
    /// Builds the controls help panel from the controller type (0 touch, 1 gamepad, 2 keyboard) and
    /// the control mode. Boats and cars use controlModeBoat 5 or 6 to choose which side steers and
    /// return early, while aircraft use controlMode 1 to 4 to place throttle, elevator, rudder and
    /// ailerons on the two sticks.
    /// </summary>
    private void CtlHelpPanel(UIMenu uim)
    {
        string leftText = "";
        string rightText = "";
        string kindText = "";
        string modeText = "";

        string ctlTypeStr = "";
        if(ctx.controllerType == 0)
        {
            ctlTypeStr = "Touch";
        }
        if(ctx.controllerType == 1)
        {
            ctlTypeStr = "GamePad";
        }
        if(ctx.controllerType == 2)
        {
            ctlTypeStr = "Keyboard";
        }


        // Boat and car branch: controlModeBoat 5 puts steering on the left and throttle on the
        // right, and 6 swaps them.
        if(ctx.mType == ModelControl.M_BOAT || ctx.mType == ModelControl.M_CAR)
        {
            if(ctx.controllerType == 0)
            {
                if(ctx.controlModeBoat == 5)
                {
                    leftText = "Rudder Control Area\n\nSlide sideways controls steering";
                    rightText = "Throttle Control Area\n\nSlide Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        leftText = "Steering Control Area\n\nSlide sideways controls steering";
                    }
                }
                if(ctx.controlModeBoat == 6)
                {
                    rightText = "Rudder Control Area\n\nSlide sideways controls steering";
                    leftText = "Throttle Control Area\n\nSlide Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        rightText = "Steering Control Area\n\nSlide sideways controls steering";
                    }
                }

                kindText = "RC Boats use Throttle and Rudder.";
                if(ctx.mType == ModelControl.M_CAR)
                {
                    kindText = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f, 0.1f, 0.6f, 0.2f, null, kindText));
                // On touch screens the help texts sit on large transparent buttons over the stick
                // areas, and tapping either one closes the panel.
                uim.goList.Add(ui.CreateButton( 0.01f,0.37f,0.4f,0.55f, "LeftHelp", leftText, new UIStyle(null, null, "SpriteWBTrans0"), ()=>ctrlHelpPanelFlag = 0));
                uim.goList.Add(ui.CreateButton( 0.59f,0.37f,0.4f,0.55f, "RightHelp", rightText, new UIStyle(null, null, "SpriteWBTrans0"), ()=>ctrlHelpPanelFlag = 0));
            }
            if(ctx.controllerType == 1)
            {
                if(ctx.controlModeBoat == 5)
                {
                    leftText = "Left/Right controls steering";
                    rightText = "Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        leftText = "Left/Right controls steering";
                    }
                }
                if(ctx.controlModeBoat == 6)
                {
                    rightText = "Left/Right controls steering";
                    leftText = "Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        rightText = "Left/Right controls steering";
                    }
                }

                kindText = "RC Boats use Throttle and Rudder.";
                if(ctx.mType == ModelControl.M_CAR)
                {
                    kindText = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f, 0.3f, 0.6f, 0.1f, null, kindText));
                uim.goList.Add(ui.CreateText(0.01f, 0.82f, 0.3f, 0.1f, null, leftText));
                uim.goList.Add(ui.CreateText(0.7f, 0.82f, 0.3f, 0.1f, null, rightText));
            }
            if(ctx.controllerType == 2)
            {
                if(ctx.controlModeBoat == 5)
                {
                    leftText = "Left/Right controls steering";
                    rightText = "Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        leftText = "Left/Right controls steering";
                    }

                    // Keyboard hints for controlModeBoat 5 list the keys for each side.
                    uim.goList.Add(ui.CreateText(0.0f, 0.58f, 0.3f, 0.1f, null, "Keys a,d - Left/Right"));
                    uim.goList.Add(ui.CreateText(0.68f, 0.58f, 0.3f, 0.1f, null, "U/D Arrows - Up/Down"));
                }
                if(ctx.controlModeBoat == 6)
                {
                    rightText = "Left/Right controls steering";
                    leftText = "Up/Down controls Throttle";

                    if(ctx.mType == ModelControl.M_CAR)
                    {
                        rightText = "Left/Right controls steering";
                    }
                    uim.goList.Add(ui.CreateText(0.0f, 0.58f, 0.3f, 0.1f, null, "Keys w,s - Up/Down"));
                    uim.goList.Add(ui.CreateText(0.68f, 0.58f, 0.3f, 0.1f, null, "L/R Arrows - Left/Right"));
                }
                kindText = "RC Boats use Throttle and Rudder.";
                if(ctx.mType == ModelControl.M_CAR)
                {
                    kindText = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f, 0.3f, 0.6f, 0.1f, null, kindText));
                uim.goList.Add(ui.CreateText(0.01f, 0.82f, 0.3f, 0.1f, null, leftText));
                uim.goList.Add(ui.CreateText(0.7f, 0.82f, 0.3f, 0.1f, null, rightText));
            }





            // Boats and cars stop here, so the aircraft text below is never added for them.
            return;
        }


        
        // For example, Mode2 puts throttle and rudder on the left stick and elevator and ailerons
        // on the right.
        if(ctx.controlMode == 1)
        {
            modeText = "Mode1";
            if(ctx.controllerType == 0)
            {
                leftText = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Elevator\nSideways - Rudder";
                rightText = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Throttle\nSideways - Ailerons";
            }
            if(ctx.controllerType > 0)
            {
                leftText = "Up/Down - Elevator\nSideways - Rudder";
                rightText = "Up/Down - Throttle\nSideways - Ailerons";
            }
        }
        if(ctx.controlMode == 2)
        {
            modeText = "Mode2";
            if(ctx.controllerType == 0)
            {
                leftText = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Throttle\nSideways - Rudder";
                rightText = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Elevator\nSideways - Ailerons";
            }
            if(ctx.controllerType > 0)
            {
                leftText = "Up/Down - Throttle\nSideways - Rudder";
                rightText = "Up/Down - Elevator\nSideways - Ailerons";
            }

        }
        if(ctx.controlMode == 3)
        {
            modeText = "Mode3";
            if(ctx.controllerType == 0)
            {
                leftText = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Elevator\nSideways - Ailerons";
                rightText = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Throttle\nSideways - Rudder";
            }

            if(ctx.controllerType > 0)
            {
                leftText = "Up/Down - Elevator\nSideways - Ailerons";
                rightText = "Up/Down - Throttle\nSideways - Rudder";
            }
        }
        if(ctx.controlMode == 4)
        {
            modeText = "Mode4";
            if(ctx.controllerType == 0)
            {
                leftText = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Throttle\nSideways - Ailerons";
                rightText = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Elevator\nSideways - Rudder";
            }

            if(ctx.controllerType > 0)
            {
                leftText = "Up/Down - Throttle\nSideways - Ailerons";
                rightText = "Up/Down - Elevator\nSideways - Rudder";
            }


        }
        if(ctx.controllerType == 0)
        {
            uim.goList.Add(ui.CreateButton( 0.01f,0.37f,0.4f,0.55f, "LeftHelp", leftText, new UIStyle(null, null, "SpriteWBTrans0"), ()=>ctrlHelpPanelFlag = 0));
            uim.goList.Add(ui.CreateButton( 0.59f,0.37f,0.4f,0.55f, "RightHelp", rightText, new UIStyle(null, null, "SpriteWBTrans0"), ()=>ctrlHelpPanelFlag = 0));
        }
        if(ctx.controllerType == 1)
        {
            uim.goList.Add(ui.CreateText(0.0f, 0.82f, 0.3f, 0.1f, null, leftText));
            uim.goList.Add(ui.CreateText(0.68f, 0.82f, 0.3f, 0.1f, null, rightText));
        }
        if(ctx.controllerType == 2)
        {
            // Keyboard users also get the key hints for each side, placed above the axis text.
            uim.goList.Add(ui.CreateText(0.0f, 0.58f, 0.3f, 0.1f, null, "Keys w,s - Up/Down\nKeys a,d - Left/Right"));
            uim.goList.Add(ui.CreateText(0.68f, 0.58f, 0.3f, 0.1f, null, "U/D Arrows - Up/Down\nL/R Arrows - Left/Right"));
            uim.goList.Add(ui.CreateText(0.0f, 0.82f, 0.3f, 0.1f, null, leftText));
            uim.goList.Add(ui.CreateText(0.68f, 0.82f, 0.3f, 0.1f, null, rightText));
        }
        // Touch users get the title near the top of the screen; other controllers get it lower, in
        // the middle.
        if(ctx.controllerType == 0)
        {
            uim.goList.Add(ui.CreateText(0.2f, 0.05f, 0.6f, 0.4f, null, "Controls Help\nController: "+ctlTypeStr+"\nControl mode: "+modeText));
        }
        else
        {
            uim.goList.Add(ui.CreateText(0.4f, 0.7f, 0.2f, 0.2f, null, "Controls Help\nController: "+ctlTypeStr+"\nControl mode: "+modeText));

        }

    }
    /// <summary>
    /// Colours the record button every frame from ctx.isRecording. It reaches the button as the
    /// first child of the first object that recButton added.
    /// </summary>
    private void updateRecButton(UIMenu uim)
    {
        GameObject go;
        Button b;
        Text t;

        go = uim.goList[0].transform.GetChild(0).gameObject;
        b = go.GetComponent<Button>();
        t = b.GetComponentInChildren<Text>();

        if(ctx.isRecording > 0) 
        {

            // The first recording frame only captures the original colours, which stay at Color()
            // until then; painting the button red starts on the next frame.
            if(recColor == new Color()) 
            {
                recColor = b.GetComponent<Image>().color;
                recTextColor = t.color;
            } else {
                // Keeps the original alpha of the image, so a semi-transparent button stays
                // semi-transparent when it turns red.
                b.GetComponent<Image>().color = new Color(1,0,0, recColor.a);
                t.color = Color.red;
            }

        } 
        if(ctx.isRecording == 0) 
        {
            // Nothing is restored if recording never started, because the original colours were
            // never captured.
            if(recColor == new Color()) 
            {
             } else {
                b.GetComponent<Image>().color = recColor;
                t.color = recTextColor;
            }
        }  
    }
    /// <summary>
    /// Builds the record button in header row slot 1; pressing it switches ctx.isRecording from 0
    /// to 1, or from any positive value back to 0.
    /// </summary>
    private void recButton(UIMenu uim)
    {
        string str;
        str = "Rec";
        UIStyle uis = new UIStyle("RecordButton", null, null);

        uim.goList.Add(ui.CreateButton(uim.getHRect(1,1), "Record", str, uis, () => 
        {
			Debug.Log("Record p[ressed -------------------");

            if(ctx.isRecording == 0)
            {
                ctx.isRecording = 1;
            } else if(ctx.isRecording > 0)
            {
                ctx.isRecording = 0;
			    Debug.Log("everyplay show -------------------");
            }
        }));
    }
    private void OnDestroy()
    {
        // Resets the on-screen sticks when the level ends, so that later scenes start without
        // them.
        ctx.showControlSticks = 0;
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// The index is not used; every call adds one, so calling twice for the same balloon counts it
    /// twice.
    /// </summary>
    public void addBaloon(int i)
    {
        balTot++;
    }
    /// <summary>
    /// The index is not used; every call adds one to the popped count, and runs finish when it
    /// reaches the registered total.
    /// </summary>
    public void popBaloon(int i)
    {
        balPop++;
    }
    /// <summary>
    /// Zeroes both counters; if a run is going with start at 1, Update finds 0 remaining on the
    /// next frame and ends it.
    /// </summary>
    public void resetBaloons()
    {
        balPop = 0;
        balTot = 0;
    }

    private GUIStyle getLabelStyle()
    {
        // Copies the skin's Label style, so that setting white text does not change the shared
        // skin.
        GUIStyle gs = new GUIStyle(GUI.skin.GetStyle("Label"));
        gs.normal.textColor = new Color(1,1,1,1f);
        gs.hover.textColor = new Color(1,1,1,1f);
        return gs;
    }
    
    /// <summary>
    /// Sets the same text colour for the normal, hover and active states of the given style.
    /// </summary>
    void setBColor(GUIStyle gs, Color c)
    {
        gs.normal.textColor = c;
        gs.hover.textColor = c;
        gs.active.textColor = c;
    }

    /// <summary>
    /// Loads the autopilot fields from the current model's game item after initAutoPilotValues runs
    /// on it; without a game item the fields keep their current values.
    /// </summary>
    private void getAPValues()
    {
        GameItem gi = ctx.getModelGameItem(ctx.curModel);

        if(gi == null) return;

        gi.initAutoPilotValues();

        apLevel = gi.apLevel;
        autoPilotOn = (int)gi.autoPilotOn;
        cyclicGyroCoef = gi.cyclicGyroCoef;
        levelCoef = gi.levelCoef;
        stopCoef = gi.stopCoef;

        autoHeight = gi.autoHeight;
        autoAileronCoef = gi.autoAileronCoef;
        autoElevatorCoef = gi.autoElevatorCoef;
        planeHoverCoef = gi.planeHoverCoef;
        propDampingCoef = gi.propDampingCoef;
    }
    /// <summary>
    /// Writes the fields back to the game item and saves them, then pushes them to every receiver
    /// of the model, dividing percentages by 100; for example, a levelCoef of 50 reaches setHeliAP
    /// as 0.5.
    /// </summary>
    private void setAPValues()
    {


        GameItem gi = ctx.getModelGameItem(ctx.curModel);

        if(gi == null) return;

        gi.autoPilotOn = autoPilotOn;
        gi.cyclicGyroCoef = cyclicGyroCoef;
        gi.apLevel = apLevel;

        gi.levelCoef = levelCoef;
        gi.stopCoef = stopCoef;

        gi.autoHeight = autoHeight;
        gi.autoAileronCoef = autoAileronCoef;
        gi.autoElevatorCoef = autoElevatorCoef;
        gi.planeHoverCoef = planeHoverCoef;
        gi.propDampingCoef = propDampingCoef;

        gi.saveAutoPilotValues();

        // Only helicopter and plane model types get their receivers updated; for any other type
        // the values are saved but not pushed.
        ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
        if(mc1 !=  null) 
        {
            SimReceiver[] sr = mc1.getReceivers();
            if(sr  != null) 
            {
                for(int j = 0; j < sr.Length; j++)
                {
                    if(mc1.modelType == ModelControl.MODELTYPE_HELI)
                    {
                        sr[j].setHeliAP(gi.autoPilotOn, gi.levelCoef/100, gi.stopCoef/100, gi.cyclicGyroCoef/100, gi.autoHeight);
                    }

                    if(mc1.modelType == ModelControl.MODELTYPE_PLANE)
                    {
                        sr[j].setPlaneAP(gi.autoPilotOn, gi.autoAileronCoef/100, gi.autoElevatorCoef/100, gi.planeHoverCoef/100, gi.propDampingCoef/100, gi.cyclicGyroCoef/100);
                    }
                }
            }

        }
    }
    private void OnGUI_HeliAPSettings()
    {
  }


    /// <summary>
    /// Reads the three helicopter sliders into the coefficients every frame, scaled by 100 (0.37
    /// becomes 37), and updates their labels with the truncated value; each slider is the first
    /// child of its named wrapper object.
    /// </summary>
    private void apHeliMenuUpdate(UIMenu uim)
    {
        foreach(GameObject g in uim.goList)
        {
            Text text;

            if(g.name == "slider1")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
 
                Slider slider = go.GetComponent<Slider>();
                levelCoef = slider.value*100;
            }

            if(g.name == "slider2")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                stopCoef = slider.value*100;
            }
            if(g.name == "slider3")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                cyclicGyroCoef = slider.value*100;
            }

            if(g.name == "level")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Auto Level : "+(int)levelCoef;
            }
            if(g.name == "stop")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Auto Stop : "+(int)stopCoef;
            }
            if(g.name == "gyro")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "3D Gyro : "+(int)cyclicGyroCoef;
            }
        }
    }   
    /// <summary>
    /// Moves the sliders to a preset. The next update frame reads them back into the coefficients.
    /// height is not used, and the auto-height label comes from the field.
    /// </summary>
    private void setHeliSliders(UIMenu uim, float level, float stop, float gyro, float height)
    {
        foreach(GameObject g in uim.goList)
        {

            if(g.name == "slider1")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
 
                Slider slider = go.GetComponent<Slider>();
                slider.value = level/100;
            }

            if(g.name == "slider2")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = stop/100;
            }
            if(g.name == "slider3")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = gyro/100;
            }

            if(g.name == "ah")
            {
                Button button = g.GetComponentInChildren<Button>();
                Text text;
                string heightName = "Auto Height:";
                string heightLabel = "";
                if(autoHeight == 0) 
                {
                    heightLabel = heightName + " Off";
                } else {
                    heightLabel = heightName + " On";
                }
                text = button.GetComponentInChildren<Text>();
                text.text = heightLabel;
            }
        }
    }
    /// <summary>
    /// Builds the helicopter autopilot panel while time is frozen. It has a top row with Set On and
    /// Set Off, a row of presets, three sliders with labels and an auto height toggle; the margins
    /// change between the two button rows, and each group of getHorSpaced calls follows the values
    /// set just before it.
    /// </summary>
    private void apHeliMenu(UIMenu uim)
    {
        float f;
        float th;  
        float d;
        float tw;

        th = 0.01f;
        d = 0.01f;

        tw = 10 * d;

        float y1 = 0.35f;

        uim.topMargin = 0.88f;
        uim.lMargin = 0.05f;
        uim.rMargin = 0.05f;
        uim.bXSize = 0.2f;
        uim.bYSize = 0.1f;

        uim.goList.Add(ui.CreateImage(0.05f, 0.02f, 0.90f, 0.8f, null, new UIStyle(null, null, "SpriteWBTrans30")));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(1,2), null, "Set On", () => 
        {
            // Set On unfreezes time, turns the autopilot on in every receiver with the current
            // slider values, saves them and returns to the main overlay.
            menuState1 = 0;
            modelFreese(false);
            autoPilotOn = 1;
            ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
            SimReceiver[] sr = mc1.getReceivers();
            if(sr  != null) 
            {
                for(int j = 0; j < sr.Length; j++)
                {
                    sr[j].setHeliAP(autoPilotOn, levelCoef/100, stopCoef/100, cyclicGyroCoef/100, autoHeight);
                }
            }
            setAPValues();
            showMainMenu();
        }));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(2,2), null, "Set Off", () => 
        {
            // Set Off unfreezes time and sends the same coefficients with the autopilot off, so
            // the tuned values are kept for the next time it is turned on.
            modelFreese(false);
            autoPilotOn = 0;
            ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
            SimReceiver[] sr = mc1.getReceivers();
                
            if(sr  != null) 
            {
                for(int j = 0; j < sr.Length; j++)
                {
                    sr[j].setHeliAP(autoPilotOn, levelCoef/100, stopCoef/100, cyclicGyroCoef/100, autoHeight);
                }
            }

            setAPValues();
            showMainMenu();
        }));

        uim.goList.Add(ui.CreateText(0.2f, 0.0f, 0.6f, 0.15f, null, "Helicopter Auto Pilot (AP) will help you learn flying. Use preset AP levels or set exact AP values as needed."));

        uim.topMargin = 0.17f;
        uim.lMargin = 0.15f;
        uim.rMargin = 0.15f;
        uim.bXSize = 0.2f;
        uim.bYSize = 0.1f;


        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(1,3), "Beginner", "Beginner", () => 
        {
            // Beginner preset: full level and stop, no gyro, auto height on; the sliders are moved
            // and the next update frame reads them back.
            apLevel = 1;
            levelCoef = 100;
            stopCoef = 100;
            cyclicGyroCoef = 0;
            autoHeight = 1;
            setHeliSliders(uim, levelCoef, stopCoef, cyclicGyroCoef, autoHeight);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.yellow;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.white;
        }));

        f = tw + 27*d;
        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(2,3), "Intermediate", "Intermediate", () => 
        {
            // Intermediate preset: half level and stop, no gyro, auto height off.
            apLevel = 2;
            levelCoef = 50;
            stopCoef = 50;
            cyclicGyroCoef = 0;
            autoHeight = 0;
            setHeliSliders(uim, levelCoef, stopCoef, cyclicGyroCoef, autoHeight);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.yellow;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.white;
        }));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(3,3), "Expert", "Expert", () => 
        {
            // Expert preset: 25 level and stop, full gyro, auto height off.
            apLevel = 3;
            levelCoef = 25;
            stopCoef = 25;
            cyclicGyroCoef = 100;
            autoHeight = 0;
            setHeliSliders(uim, levelCoef, stopCoef, cyclicGyroCoef, autoHeight);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.yellow;
        }));

        // Highlights the saved preset without changing the coefficients, so custom slider values
        // loaded by getAPValues are kept.
        if(apLevel == 1)
        {
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.yellow;
        }
        if(apLevel == 2)
        {
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.yellow;
        }
        if(apLevel == 3)
        {
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.yellow;
        }

        y1 = 0.35f;

        // Rows start at y1 0.35 with each label 0.09 above its slider; the sliders sit at 0.35,
        // 0.47 and 0.59, and the auto height button at 0.67.
        uim.goList.Add(ui.CreateText(0.1f, y1-9*th, 0.3f, 0.1f, "level", "Auto Level : "+(int)levelCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-9*th, 0.7f, 0.1f, null, "Levels the model when sticks are released"));
        // Each slider starts at its coefficient over 100; its change callback is empty because
        // apHeliMenuUpdate reads the value every frame.
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider1", null, levelCoef/100, (a1) => 
        {
        }));
        y1 += 12*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-9*th, 0.3f, 0.1f, "stop", "Auto Stop : "+(int)stopCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-9*th, 0.7f, 0.1f, null, "Stops the model when sticks are released"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider2", null, stopCoef/100, (a1) => 
        {
        }));
        y1 += 12*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-9*th, 0.3f, 0.1f, "gyro", "3D Gyro : "+(int)cyclicGyroCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-9*th, 0.7f, 0.1f, null, "From for flybar to 3D gyro head control (0-100)"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider3", null, cyclicGyroCoef/100, (a1) => 
        {
        }));
        y1 += 8*th;


        string heightLabel;
        string heightName;

        
        heightName = "Auto Height:";
        heightLabel = "";
        if(autoHeight == 0) 
        {
            heightLabel = heightName + " Off";
        } else {
            heightLabel = heightName + " On";
        }
        uim.goList.Add(ui.CreateButton(0.1f, y1, 0.2f, 0.1f, "ah", heightLabel, () => 
        {
            // Flips auto height between 0 and 1 and relabels the button; the new value reaches the
            // receivers only through Set On or Set Off.
            if(autoHeight == 0)
            {
                autoHeight = 1;
            } else {
                autoHeight = 0;
            }

            if(autoHeight == 0) 
            {
                heightLabel = heightName + " Off";
            } else {
                heightLabel = heightName + " On";
            }
            uim.setTText("ah", heightLabel);
        }));
        uim.goList.Add(ui.CreateText(0.3f, y1, 0.6f, 0.1f, null, "Auto Height - Keeps constant height at mid stick"));


     }

    /// <summary>
    /// Reads the five plane sliders into their coefficients every frame, scaled by 100, and updates
    /// the five labels with the truncated values.
    /// </summary>
    private void apPlaneMenuUpdate(UIMenu uim)
    {
        foreach(GameObject g in uim.goList)
        {
            Text text;

            if(g.name == "slider1")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
 
                Slider slider = go.GetComponent<Slider>();
                autoAileronCoef = slider.value*100;
            }

            if(g.name == "slider2")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                autoElevatorCoef = slider.value*100;
            }
            if(g.name == "slider3")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                planeHoverCoef = slider.value*100;
            }
            if(g.name == "slider4")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                propDampingCoef = slider.value*100;
            }
            if(g.name == "slider5")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                cyclicGyroCoef = slider.value*100;
            }

            if(g.name == "text1")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Auto Ailerons: "+(int)autoAileronCoef;
            }
            if(g.name == "text2")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Auto Elevator: "+(int)autoElevatorCoef;
            }
            if(g.name == "text3")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Auto Hover : "+(int)planeHoverCoef;
            }
            if(g.name == "text4")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "Prop Damping: "+(int)propDampingCoef;
            }
            if(g.name == "text5")
            {
                text = g.transform.GetChild(0).gameObject.GetComponent<Text>();
                text.text = "3D Gyro: "+(int)cyclicGyroCoef;
            }
        }
    }   
    
    /// <summary>
    /// Moves the five plane sliders to a preset by dividing each percentage by 100;
    /// apPlaneMenuUpdate then reads them back on the next frame.
    /// </summary>
    private void setPlaneSliders(UIMenu uim, float aileron, float elevator, float hover, float damping, float gyro)
    {
        foreach(GameObject g in uim.goList)
        {

            if(g.name == "slider1")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
 
                Slider slider = go.GetComponent<Slider>();
                slider.value = aileron/100;
            }

            if(g.name == "slider2")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = elevator/100;
            }
            if(g.name == "slider3")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = hover/100;
            }
            if(g.name == "slider4")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = damping/100;
            }
            if(g.name == "slider5")
            {
                GameObject go = g.transform.GetChild(0).gameObject;
                Slider slider = go.GetComponent<Slider>();
                slider.value = gyro/100;
            }
        }
    }
    private void OnGUI_PlaneAPSettings()
    {
    }
    /// <summary>
    /// Builds the plane autopilot panel in the same way as the helicopter one, with five sliders;
    /// unlike the helicopter panel, it first replaces the coefficients with the values of the saved
    /// preset level.
    /// </summary>
    private void apPlaneMenu(UIMenu uim)
    {
        float f;
        float th;  
        float d;
        float tw;

        th = 0.01f;
        d = 0.01f;

        tw = 10 * d;

        float y1 = 0.3f;

        uim.topMargin = 0.88f;
        uim.lMargin = 0.05f;
        uim.rMargin = 0.05f;
        uim.bXSize = 0.2f;
        uim.bYSize = 0.1f;

        uim.goList.Add(ui.CreateImage(0.05f, 0.02f, 0.90f, 0.8f, null, new UIStyle(null, null, "SpriteWBTrans30")));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(1,2), null, "Set On", () => 
        {
            menuState1 = 0;
            modelFreese(false);
            autoPilotOn = 1;
            ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
            SimReceiver[] sr = mc1.getReceivers();
            if(sr  != null) 
            {
                for(int j = 0; j < sr.Length; j++)
                {
                    sr[j].setPlaneAP(autoPilotOn, autoAileronCoef/100, autoElevatorCoef/100, planeHoverCoef/100, propDampingCoef/100, cyclicGyroCoef/100);
                }
            }
            // Sets propeller damping to 1 plus 4 times the percentage: 25 gives 2.0 and 100 gives
            // 5.0.
            PhysicsProp[] props =  mc1.getProps();
            if(props  != null) 
            {
                for(int j = 0; j < props.Length; j++)
                {
                    props[j].setPropDampingAdjustment(1+4*propDampingCoef/100);
                }
            }

            setAPValues();
            showMainMenu();
        }));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(2,2), null, "Set Off", () => 
        {
            menuState1 = 0;
            modelFreese(false);
            autoPilotOn = 0;
            ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
            SimReceiver[] sr = mc1.getReceivers();
            if(sr  != null) 
            {
                for(int j = 0; j < sr.Length; j++)
                {
                    sr[j].setPlaneAP(autoPilotOn, autoAileronCoef/100, autoElevatorCoef/100, planeHoverCoef/100, propDampingCoef/100, cyclicGyroCoef/100);
                }
            }

            PhysicsProp[] props =  mc1.getProps();
            if(props  != null) 
            {
                for(int j = 0; j < props.Length; j++)
                {
                    // With the autopilot off, every propeller goes back to a damping factor of 1.
                    props[j].setPropDampingAdjustment(1);
                }
            }

            setAPValues();
            showMainMenu();
        }));

        uim.goList.Add(ui.CreateText(0.2f, 0.0f, 0.6f, 0.15f, null, "Plane Auto Pilot (AP) will help you learn flying. Use preset AP levels or set exact AP values as needed."));

        uim.topMargin = 0.14f;
        uim.lMargin = 0.15f;
        uim.rMargin = 0.15f;
        uim.bXSize = 0.2f;
        uim.bYSize = 0.1f;

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(1,3), "Beginner", "Beginner", () => 
        {
            apLevel = 1;
            // Beginner preset: aileron 50, elevator 100, no hover, damping or gyro.
            autoAileronCoef = 50;
            autoElevatorCoef = 100;
            planeHoverCoef = 0;
            propDampingCoef = 0;
            cyclicGyroCoef = 0;
            setPlaneSliders(uim, autoAileronCoef, autoElevatorCoef, planeHoverCoef, propDampingCoef, cyclicGyroCoef);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.yellow;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.white;
        }));

        f = tw + 27*d;
        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(2,3), "Intermediate", "Intermediate", () => 
        {
            apLevel = 2;
            // Intermediate preset: aileron 50, elevator 50, no hover, damping or gyro.
            autoAileronCoef = 50;
            autoElevatorCoef = 50;
            planeHoverCoef = 0;
            propDampingCoef = 0;
            cyclicGyroCoef = 0;
            setPlaneSliders(uim, autoAileronCoef, autoElevatorCoef, planeHoverCoef, propDampingCoef, cyclicGyroCoef);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.yellow;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.white;
        }));

        uim.goList.Add(ui.CreateButton(uim.getHorSpaced(3,3), "Expert", "Expert", () => 
        {
            apLevel = 3;
            // Expert preset: no aileron or elevator help, 25 hover and damping, full gyro.
            autoAileronCoef = 0;
            autoElevatorCoef = 0;
            planeHoverCoef = 25;
            propDampingCoef = 25;
            cyclicGyroCoef = 100;
            setPlaneSliders(uim, autoAileronCoef, autoElevatorCoef, planeHoverCoef, propDampingCoef, cyclicGyroCoef);
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.white;
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.yellow;
        }));


        Debug.Log("ap level="+apLevel);
        // Overwrites any custom coefficients from getAPValues with the saved level's preset,
        // before the sliders below are created from them.
        if(apLevel == 1)
        {
            uim.getButtonObject("Beginner").GetComponentInChildren<Text>().color = Color.yellow;
            autoAileronCoef = 50;
            autoElevatorCoef = 100;
            planeHoverCoef = 0;
            propDampingCoef = 0;
            cyclicGyroCoef = 0;
        }
        if(apLevel == 2)
        {
            uim.getButtonObject("Intermediate").GetComponentInChildren<Text>().color = Color.yellow;
            autoAileronCoef = 50;
            autoElevatorCoef = 50;
            planeHoverCoef = 0;
            propDampingCoef = 0;
            cyclicGyroCoef = 0;
        }

        if(apLevel == 3)
        {
            uim.getButtonObject("Expert").GetComponentInChildren<Text>().color = Color.yellow;
            autoAileronCoef = 0;
            autoElevatorCoef = 0;
            planeHoverCoef = 25;
            propDampingCoef = 25;
            cyclicGyroCoef = 100;
        }

        y1 = 0.3f;

        // Rows start at y1 0.3 and step by 0.1, with each label 0.07 above its slider, so the
        // sliders sit at 0.3 to 0.7.
        uim.goList.Add(ui.CreateText(0.1f, y1-7*th, 0.3f, 0.1f, "text1", "Auto Ailerons: "+(int)autoAileronCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-7*th, 0.7f, 0.1f, null, "Levels the wings when sticks are released"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider1", null, autoAileronCoef/100, (a1) => 
        {
        }));
        y1 += 10*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-7*th, 0.3f, 0.1f, "text2", "Auto Elevator: "+(int)autoElevatorCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-7*th, 0.7f, 0.1f, null, "Helps coordinated turns and height control"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider2", null, autoElevatorCoef/100, (a1) => 
        {
        }));
        y1 += 10*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-7*th, 0.3f, 0.1f, "text3", "Auto Hover : "+(int)planeHoverCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-7*th, 0.7f, 0.1f, null, "Helps prop hang 3d planes"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider3", null, planeHoverCoef/100, (a1) => 
        {
        }));
        y1 += 10*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-7*th, 0.3f, 0.1f, "text4", "Prop Damping: "+(int)propDampingCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-7*th, 0.7f, 0.1f, null, "Increase 3d plane hovering stability"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider4", null, propDampingCoef/100, (a1) => 
        {
        }));
        y1 += 10*th;

        uim.goList.Add(ui.CreateText(0.1f, y1-7*th, 0.3f, 0.1f, "text5", "3D Gyro: "+(int)cyclicGyroCoef));
        uim.goList.Add(ui.CreateText(0.3f, y1-7*th, 0.7f, 0.1f, null, "3 axis plane gyro control"));
        uim.goList.Add(ui.CreateSlider(0.1f, y1, 0.8f, 0.04f, "slider5", null, cyclicGyroCoef/100, (a1) => 
        {
        }));
        y1 += 10*th;
    }    
    /// <summary>
    /// Freezes or resumes the level. Setting timeScale to 0 also makes Time.deltaTime 0, so the
    /// help countdown, time1 and the crash timer stop while a panel is open. Sound is muted to
    /// match.
    /// </summary>
    private void modelFreese(bool fr)
    {
        // Repeated calls with the same state do nothing, so freezing twice does not mute twice.
        if(fr != frState)
        {
            frState = fr;

            ModelControl mc1 =  ctx.model.GetComponent<ModelControl>();
            if(frState == true)
            {
                if(mc1 !=  null) 
                {
                    mc1.muteSound(true);
                }
                Time.timeScale = 0.0f;
            } else {
                if(mc1 !=  null) 
                {
                    mc1.muteSound(false);
                }
                Time.timeScale = 1.0f;
            }
        }
    }

    /// <summary>
    /// Detects a crash and starts the post-crash timer. A crash counts when the loaded model's own
    /// flag or the context's crashFlag is 1. The flag is then set to 2, so the same crash is
    /// handled only once.
    /// </summary>
    protected void handleModelCrash()
    {
        if(ctx.modelObject != null)
        {
	        float modelCrashFlag = 0;
            // Only loaded models (loadMethod above 0) have their ModelControl flag read; stock
            // models rely on ctx.crashFlag.
            if(ctx.getModelGameItem(ctx.curModel).loadMethod > 0) 
            {
                modelCrashFlag = ctx.getModelControl().modelCrashFlag;
            }

            if(modelCrashFlag == 1 || ctx.crashFlag == 1)
            {
                Context.CustomEvent("LevelCrash", ctx.getModelGameItem(ctx.curModel).title);

                if(ctx.getModelGameItem(ctx.curModel).loadMethod == 0) 
                {
                    // Stock models are swapped for their crashed variant at the same pose; the
                    // shadow is destroyed first because it is a separate object.
                    rot = ctx.modelObject.transform.rotation;
                    pos = ctx.modelObject.transform.position;



                    Shadow sh = ctx.modelObject.GetComponent<Shadow>();
                    if(sh != null)
                    {
                        if(sh.shadow != null)
                        {
                            Destroy(sh.shadow);
                        }
                    }
                    Destroy(ctx.modelObject);
                    if(ctx.getModelC(ctx.curModel) != null) 
                    {
                        UnityEngine.Object o = Instantiate(ctx.getModelC(ctx.curModel), pos, rot);
                        // Gives the replacement the same object name as the spawned model.
                        o.name = "ModelObject";
                        if(Context.debugFlag)
                        {
                            Debug.Log("Loaded crashed model "+o.name);
                        }
                    }
                    
                    time = 0;
                    // Setting 2 stops the check above from matching this crash again on the next
                    // frame.
                    ctx.crashFlag = 2;

                } else {
                    time = 0;
                    // Loaded models keep their object; only their crash flag moves to 2.
                    ctx.getModelControl().modelCrashFlag = 2;

                }
            }
        }
        // Counts up after a crash: Update shows the crash panel once this passes 2 seconds, and
        // time freezes past 3 seconds, after which deltaTime is 0 and the count stops.
        if(time >= 0)
        {
            time += Time.deltaTime;
            if(time > 3.0f)
            {
                Time.timeScale = 0.0f;
            }
        }
    }

}

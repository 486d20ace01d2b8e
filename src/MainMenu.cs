/*
 * Runs the main menu scene. Awake and Start get the shared Context, build the UI and register
 * fifteen UIMenu entries in mn. Fourteen of them are tied to a Context.LEVEL_* value and one to
 * recButtonFlag. Start also loads the landscape and freezes and mutes any model already present.
 * Each OnGUI call handles resolution changes and the review timer, then passes menuState to every
 * registered entry. The button delegates only change menuState or ctx fields, write PlayerPrefs,
 * or load another scene. Update handles Escape, loads the model a few frames late and turns it in
 * front of this camera, while OnPreCull keeps the sky dome centred on the camera.
 */
using UnityEngine; 
using System.Collections; 
using System.Runtime.InteropServices; 
using System.Text; 
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Meant to sit on the menu camera: Update aims this transform at the model, and OnPreCull reads
/// this object's Camera component.
/// </summary>
public class MainMenu: MonoBehaviour {
    private Context ctx;
    /// <summary>
    /// Size of mn. Start fills indices 0 to 14 and leaves the rest null, which is why
    /// updateResolution null-checks each slot.
    /// </summary>
    private int menuNum = 20;
    private UIUtil ui;
    private UIMenu[] mn;

    /// <summary>
    /// Review mode taken from the first review parameter. 1 arms the timed prompt in reviewTestNew.
    /// 2 or 3 shows a review button in MainPanel, at the top or bottom position. 3 also turns on
    /// the video channel button in the full app.
    /// </summary>
    private int directReview = 0;
    private Vector3 pos;

    /// <summary>
    /// Set by the Exit button; Update calls Application.Quit once it sees it.
    /// </summary>
    private bool exitFlag = false;

    /// <summary>
    /// Passed as the level for the record-button menu. MainPanel sets it to 1; MainPanelClosed and
    /// the start of OnGUI set it back to 0.
    /// </summary>
    private int recButtonFlag = 1;

    /// <summary>
    /// Transparent black marks "not yet captured". updateRecButton copies the real button colours
    /// into these on the first recording frame, so an original colour of exactly (0,0,0,0) cannot
    /// be told apart from the marker.
    /// </summary>
    private Color recColor = new Color(0,0,0,0);
    private Color recTextColor = new Color(0,0,0,0);

    private Texture2D screenShot;
    private RenderTexture renderTexture;

    /// <summary>
    /// Counts Update calls, so the model is only instantiated from the tenth frame on.
    /// </summary>
    private int count = 0;

    private GameObject light;
    private TOD_Sky sky;

    /// <summary>
    /// scrW and scrH hold the last screen size seen. Their 0 start values make the first OnGUI call
    /// count as a resolution change.
    /// </summary>
    private int resChange = 0;
    private int scrW = 0;
    private int scrH = 0;

    string appStore="itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    string reviewOption="?action=write-review";

    private GameObject review1;
    private GameObject review2;
    private GameObject review3;
    private GameObject eventSystem;

    private int rState;
    /// <summary>
    /// Holds a Context.LEVEL_* id. It is stored as a float but cast to int when handed to the
    /// menus.
    /// </summary>
    private float menuState = Context.LEVEL_MENU;

    /// <summary>
    /// Review parameters, parsed from a space-separated string. [0] is the mode or armed flag, [1]
    /// is the use-time threshold, and [2] is the delay added by "Remind me Later". It stays null
    /// until reviewTestNew finds a source.
    /// </summary>
    private float[] revParams = null;
    private string ropt = null;
    /// <summary>
    /// Screen height divided by screen width, recomputed by updateResolution; it is 1 until the
    /// first OnGUI call.
    /// </summary>
    private float sRatio = 1;
    /// <summary>
    /// PlayerPrefs key under which the review parameter string is saved between sessions.
    /// </summary>
    private string reviewKey = "Review1";
    string addName = "addText";
    string addText = "Any purchase stops adds for all stock models!";

    float controlSelectMenu = 0f;
    /// <summary>
    /// dir is the wind direction in degrees from -180 to 180, and strength is a percentage from 0
    /// to 200. Both start at the Weather2Panel slider midpoints.
    /// </summary>
    float dir = 0f;
    float strength = 100f;

    /// <summary>
    /// Awake runs before Start, so the Context's controller is initialised before Start builds
    /// anything that reads it.
    /// </summary>
    void Awake() {
        ctx = Context.getContext();
        ctx.initController();
    }

    void Start () {

        // If no Context is available, nothing is built. OnGUI still runs, though, and it reads ctx
        // and mn.
        if (ctx == null) return;

        // Has to run before any panel reads ctx.curModel or ctx.curLandscape, because it rewrites
        // both indices.
        ReorderLists();

        ui = new UIUtil();

        // A positive return from CreateUI signals failure. In that case ui is dropped and mn is
        // never created.
        if (ui.CreateUI() > 0) {
            Debug.Log("Unable to init UI - state="+ui.state);
            ui = null;
            return;
        }
	// Reports the purchase count as a string to the event logger at every menu start.
	Context.CustomEvent("StartTotalPurchases",""+ctx.totalPurchased);

        Debug.Log("UI Created");
        // Each entry pairs a level value with a builder, plus an optional refresh and close
        // callback from this class. Builders append their objects to uim.goList, and the refresh
        // callbacks find those objects again by GameObject name.
        mn = new UIMenu[menuNum];
        mn[0] = new UIMenu(recButtonFlag,  new create(recButton), new update(updateRecButton), null); 
        mn[1] = new UIMenu(Context.LEVEL_MENU,  new create(MainPanel), null, new destroy(MainPanelClosed)); 
        mn[2] = new UIMenu(Context.LEVEL_CAMERA,  new create(CameraPanel), null, null);
        mn[3] = new UIMenu(Context.LEVEL_WEATHER,  new create(Weather1Panel), new update(Weather1PanelUpdate), new destroy(Weather1PanelClosed));
        mn[4] = new UIMenu(Context.LEVEL_WEATHER1,  new create(Weather2Panel), new update(Weather2PanelUpdate),  null); 
        mn[5] = new UIMenu(Context.LEVEL_CTLSETUP,  new create(CtlSetupPanel),new update(CtlSetupPanelUpdate),  null); 
        mn[6] = new UIMenu(Context.LEVEL_CTLMODE,  new create(CtlModePanel),  null, null); 
        mn[7] = new UIMenu(Context.LEVEL_CTLSELECT,  new create(CtlSelectPanel), null, null);
        mn[8] = new UIMenu(Context.LEVEL_CTLSELECT1,  new create(CtlSelect1Panel), null, null);
        mn[9] = new UIMenu(Context.LEVEL_CTLHELP,  new create(CtlHelpPanel), null, null);
        mn[10] = new UIMenu(Context.LEVEL_SKILL,  new create(CtlSkillPanel),new update(CtlSkillPanelUpdate), null); 
        mn[11] = new UIMenu(Context.LEVEL_EXIT,  new create(ExitPanel),  null, null); 
        mn[12] = new UIMenu(Context.LEVEL_REVIEW1,  new create(Review1Panel),  null, null); 
        mn[13] = new UIMenu(Context.LEVEL_REVIEW2,  new create(Review2Panel),  null, null); 
        mn[14] = new UIMenu(Context.LEVEL_REVIEW3,  new create(Review3Panel),  null, null); 

        // Cleared first, so the check below only finds a model if one of the two landscape calls
        // assigns ctx.model. Otherwise Update loads it later.
        ctx.model = null;
        ctx.getProperLandscape();
        ctx.instantiateLandscape();
        RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);

        if (ctx.model != null) {

            // The display model is made kinematic so physics does not move it, and every sound
            // source it has is muted while the menu is up.
            Rigidbody r = ctx.model.GetComponent<Rigidbody>();
            if (r != null) {
                r.isKinematic = true;
            }

            if (ctx.model.GetComponent<AudioSource>() != null) {
                ctx.model.GetComponent<AudioSource>().mute = true;
            }
            ModelControl mc = ctx.model.GetComponent<ModelControl>();
            if (mc != null) {
                mc.muteSound(true);
            }
        }

        GameItem gi = ctx.getLandGameItem(ctx.curLandscape);
    }

    /// <summary>
    /// Keeps the current model and landscape selected after ctx.reorder changes the order of both
    /// item lists. It does this by matching productIdentifier rather than position.
    /// </summary>
    private void ReorderLists() {
        // Product ids must be read before reordering, because the old indices point at different
        // items afterwards.
        string modelProduct = ctx.getModelGameItem(ctx.curModel).productIdentifier;
        string landProduct =  ctx.getLandGameItem(ctx.curLandscape).productIdentifier;

        ctx.reorder(ctx.modelItems);
        ctx.reorder(ctx.landItems);
        int i=0;

        // If a product id is not found in the reordered list, the selection falls back to index 0.
        ctx.curModel = 0;
        ctx.curLandscape = 0;
        for (i=0;i<ctx.modelItems.Length;i++) {
            if (modelProduct == ctx.modelItems[i].productIdentifier) {
                 ctx.curModel = i;
                 break;
            }
        }
        for (i=0;i<ctx.landItems.Length;i++) {
            if (landProduct == ctx.landItems[i].productIdentifier) {
                 ctx.curLandscape = i;
                 break;
            }
        }
    }

    // change button color if recording
    private void updateRecButton(UIMenu uim) {
        // Expects the record menu's first object to hold the Button as its first child, as
        // recButton creates it.
        Button button=uim.goList[0].transform.GetChild(0).gameObject.GetComponent<Button>();
        Text t = button.GetComponentInChildren<Text>();

        // While recording, the first frame only saves the current colours and the following frames
        // paint the button and its text red, keeping the original alpha. When recording stops, the
        // saved colours are put back. recColor is not reset, so later recordings skip the capture
        // step.
        if (ctx.isRecording> 0f) {
            if (recColor.Equals(new Color(0,0,0,0))) {
                recColor = button.GetComponent<Image>().color;
                recTextColor = t.color;
            }
            else {
                button.GetComponent<Image>().color = new Color(1f,0f,0f,recColor.a);
                t.color = Color.red;
            }
        }
        if (ctx.isRecording == 0f) {
            if (!recColor.Equals(new Color(0,0,0,0))) {
                button.GetComponent<Image>().color = recColor;
                t.color = recTextColor;
            }
        }
    }

    // The record button just flashes at the moment
    private void recButton(UIMenu uim) {
        string xname = "";

        UIStyle us = new UIStyle("RecordButton",null,null);
        
        // Top right corner
        float size = 0.05f;
        // With size 0.05, x is 1 - 0.06 = 0.94 and y is 1 - sqY(0.06). The height passes through
        // sqY so it is measured in screen-width units. Clicking the button does nothing.
        uim.goList.Add(ui.CreateButton(1-size-0.01f,1-sqY(size+0.01f),0.04f,sqY(size),"Record",xname,us,
             delegate() {
                 return;
             }
        ));
        // Reuses the review sprite, tinted red, as the record icon.
        uim.getObject("Record").GetComponentInChildren<Image>().sprite = ctx.reviewSprite;
        uim.getObject("Record").GetComponentInChildren<Image>().color = new Color(1f,0.3f,0.3f,1);
   }

    /// <summary>
    /// Captures the game camera and the UI canvas at half screen resolution into a PNG, then opens
    /// the native share sheet with that image. For example, a 1920x1080 screen gives a 960x540
    /// image.
    /// </summary>
    void MakeScreenshot1() {
        byte[] bytes = null;

        Rect rect = new Rect();
        if (renderTexture == null) {
            int width = Screen.width/2;
            int height = Screen.height/2;

            rect  = new Rect(0, 0, width, height);

            renderTexture = new RenderTexture(width, height, 24);
            screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        }
        Camera camera = ctx.getGameCamera().GetComponent<Camera>();
        // The canvas is switched to ScreenSpaceCamera on the game camera so the UI is drawn into
        // the render texture along with the scene. It is switched back to overlay after the
        // capture.
        ui.canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        ui.canvas.GetComponent<Canvas>().worldCamera = camera;
        camera.targetTexture = renderTexture;
        camera.Render();
 
        RenderTexture.active = renderTexture;
        // ReadPixels copies from the active render texture, so RenderTexture.active has to be set
        // on the line before.
        screenShot.ReadPixels(rect, 0, 0);
 
        bytes = screenShot.EncodeToPNG();
        // Detaching the target texture and the active render texture returns the camera to drawing
        // on screen.
        camera.targetTexture = null;
        RenderTexture.active = null; // added to avoid errors
        // The relative path resolves against the process working directory, and Share is given the
        // same relative name.
        File.WriteAllBytes("shareimage.png", bytes);
        // Dropping the reference makes the next call allocate a fresh render texture and
        // Texture2D, which also assigns the read rectangle again.
        renderTexture = null;
       	ui.canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
       	ui.canvas.GetComponent<Canvas>().worldCamera =null;

        string url = "https://itunes.apple.com/app/idYOUR_APP_ID";
        NativeShare.Share("Axes vs Arrows is cool, try it! " + url,	"shareimage.png", "",  "Axes vs Arrows", "image/png", true, "Select sharing app");
    }

    IEnumerator MakeScreenshot() {
        // Defers the capture until the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        MakeScreenshot1();
    }

    void Update () {
        // ctx is fetched again every frame instead of relying on the copy taken in Awake.
        ctx = Context.getContext();
        if (ctx == null) return;

        // Advances ctx.addMan by the frame time, tagged with the menu level.
        ctx.addMan.Update(Time.deltaTime, Context.LEVEL_MENU, false);

        // Escape on the main panel opens the exit panel, and Escape on the exit panel keeps it
        // open. From any other panel it returns to the main panel. Each case returns, so the rest
        // of Update is skipped that frame.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (menuState == Context.LEVEL_MENU) {
                menuState = Context.LEVEL_EXIT;
                return;
            }
            else if (menuState == Context.LEVEL_EXIT) {
                menuState = Context.LEVEL_EXIT;
                return;
            }
            else {
                menuState = Context.LEVEL_MENU;
                return;
            }
        }

        count++;
        // For the first nine frames, nothing below runs.
        if (count < 10) return;

        // Loads the model lazily when Start did not produce one, then freezes and mutes it the
        // same way Start does.
        if (ctx.model == null) { 
            Debug.Log("load the model");
            ctx.instantiateModel(); 
            if (ctx.model != null) {

                Rigidbody rb = ctx.model.GetComponent<Rigidbody>();
   			    if (rb != null) {
                    rb.isKinematic = true;
                }
    
                if (ctx.model.GetComponent<AudioSource>() != null) {
                    ctx.model.GetComponent<AudioSource>().mute = true;
                }
                ModelControl mc = ctx.model.GetComponent<ModelControl>();
                if (mc != null) {
                    mc.muteSound(true);
                }
            }
        }
        
        if (ctx.modelObject == null) return;
        if (ctx.model != null) {
            // The camera aims at a point 1 unit above the model's local position.
            pos = ctx.modelObject.transform.localPosition;
            pos.y = pos.y + 1f;
            transform.LookAt (pos);
		    // Turns the model about the world up axis at ctx.rotSpeed degrees per second. For
		    // example, with rotSpeed 30 and a 0.02 s frame, it turns 0.6 degrees.
		    ctx.modelObject.transform.Rotate(Vector3.up * Time.deltaTime * ctx.rotSpeed);
        }

        if (exitFlag) {
            Application.Quit();
        }
    }

    /// <summary>
    /// While sky is still null, each call looks up the sky component and the light and then
    /// returns, so the scene is untouched that call. Once the sky is found, every call disables the
    /// light, scales the dome to 95% of this camera's far clip distance and centres it on the
    /// camera, so the dome moves with the view. With a far plane of 1000, the scale is 950 on each
    /// axis.
    /// </summary>
    protected void OnPreCull() {
        if (ctx == null) return;
        if (sky == null) {
            if (ctx.skyDome) {
                sky = ctx.skyDome.GetComponent<TOD_Sky>();
            }
            light = GameObject.Find("DirectionalLight");
            return;
        }
        light.active = false;
        var d = 0.95f * GetComponent<Camera>().farClipPlane;
        sky.transform.localScale = new Vector3(d, d, d);
        sky.transform.position = transform.position;
    } 

    void OnGUI() {
        recButtonFlag = 0;
        recButtonFlag = 0;

        // Runs before the menu updates, so a resize forces a rebuild and sRatio is current before
        // any panel is laid out.
        updateResolution(mn);

        // The review timer is only checked when the Context has review prompts enabled.
        if (ctx.enableReveiwPrompt == 1f) {
            reviewTestNew();
        }

        // The record button menu gets recButtonFlag, and every other entry gets the current
        // menuState.
        mn[0].update(recButtonFlag);
        mn[1].update((int)menuState);
        mn[2].update((int)menuState);
        mn[3].update((int)menuState);
        mn[4].update((int)menuState);
        mn[5].update((int)menuState);
        mn[6].update((int)menuState);
        mn[7].update((int)menuState);
        mn[8].update((int)menuState);
        mn[9].update((int)menuState);
        mn[10].update((int)menuState);
        mn[11].update((int)menuState);
        mn[12].update((int)menuState);
        mn[13].update((int)menuState);
        mn[14].update((int)menuState);

        ctx = Context.getContext();

        // mainMenuSubmenu is a one-shot request from other code or scenes. It is copied into
        // menuState and cleared so it applies once. This check comes after the menu updates, so
        // the new state is handed to the menus on the next call.
        if (ctx.mainMenuSubmenu > 0) {
            menuState = ctx.mainMenuSubmenu;
            ctx.mainMenuSubmenu = 0;
        }
        if (ctx.getExitFlag() == 1f) {
            menuState = Context.LEVEL_EXIT;
        }
        // Control sticks stay visible only in the setup, mode, select, help and rates states. Any
        // other state, CTLSELECT1 included, hides them.
        if (menuState != Context.LEVEL_CTLSETUP && menuState != Context.LEVEL_CTLMODE && menuState != Context.LEVEL_CTLSELECT && 
            menuState != Context.LEVEL_CTLHELP && menuState != Context.LEVEL_SKILL) {
            ctx.showControlSticks = 0f;
        }
    }

    // recompute ui items
    private void updateResolution(UIMenu[] mn) {
        // Runs when the size differs from the last one seen. For example, 1920x1080 gives sRatio =
        // 1080/1920 = 0.5625. Every non-null menu is then updated with level 0.
        if (Screen.width != scrW || Screen.height != scrH) {
            sRatio = (float)Screen.height/(float)Screen.width; 
            resChange = 1;
            scrW = Screen.width;
            scrH = Screen.height;

            if (resChange == 1) {
                resChange = 0;
                for (int i=0;i<mn.Length;i++) {
                    if (mn[i] != null) mn[i].update(0);
                }
            }
        }
    }

    /// <summary>
    /// First review question. "No" leads to the feedback form (REVIEW3), and "Yes" leads to the
    /// rating request (REVIEW2).
    /// </summary>
    void Review1Panel(UIMenu uim) {
        string txt = "Do you love Absolute RC Simulator?"; 
        uim.goList.Add(ui.CreateImage(0.25f,0.35f,0.5f,0.3f,null,null));
        uim.goList.Add(ui.CreateText(0.30f,0.38f,0.4f,0.15f,null,txt));
        uim.goList.Add(ui.CreateButton(0.28f,0.55f,0.2f,0.08f,null,"No",delegate(){
            menuState = Context.LEVEL_REVIEW3;}));
        uim.goList.Add(ui.CreateButton(0.52f,0.55f,0.2f,0.08f,null,"Yes",delegate(){
            menuState = Context.LEVEL_REVIEW2;}));
    }

    void Review2Panel(UIMenu uim) {
        string txt = "We are happy to hear that you like Absolute RC!\n\nWould you take a moment to rate us in the App Store?"; 
        uim.goList.Add(ui.CreateImage(0.25f,0.1f,0.5f,0.8f,null,null));
        uim.goList.Add(ui.CreateText(0.27f,0.20f,0.46f,0.30f,null,txt));
        uim.goList.Add(ui.CreateButton(0.4f,0.5f,0.2f,0.09f,null,"Rate This App",delegate(){
            Debug.Log("app store review ==================");
            menuState = Context.LEVEL_MENU;
        }));
        uim.goList.Add(ui.CreateButton(0.4f,0.62f,0.2f,0.09f,null,"Remind me Later",delegate(){
            Debug.Log("remind me latter ==================");
            // Re-arms the timed prompt. revParams[0] goes back to directReview, and the threshold
            // becomes the current use time plus the delay in revParams[2]. For example, use time
            // 900 and delay 300 give 1200. The result is saved so it survives a restart.
            revParams[0] = directReview; 
            revParams[1] = ctx.getTotalUseTime()+revParams[2];
            ropt = floatsToString(revParams);
            PlayerPrefs.SetString(reviewKey,ropt);
            PlayerPrefs.Save();
            menuState = Context.LEVEL_MENU;
        }));
        uim.goList.Add(ui.CreateButton(0.4f,0.74f,0.2f,0.09f,null,"No Thanks",delegate(){
            menuState = Context.LEVEL_MENU;
        }));
    }

    /// <summary>
    /// Feedback form. Submit posts the typed text and returns to the main panel straight away,
    /// without waiting for the upload.
    /// </summary>
    void Review3Panel(UIMenu uim) {
        
        string txt = "Please give us your feedback and we will make the app better!"; 
        uim.goList.Add(ui.CreateImage(0.2f,0.2f,0.6f,0.6f,null,null));
        GameObject input = ui.CreateInput(0.25f,0.4f,0.5f,0.2f,null,null,null,
            delegate(string text){
                }
        );
        uim.goList.Add(ui.CreateText(0.25f,0.26f,0.5f,0.1f,null,txt));
        uim.goList.Add(input);
        uim.goList.Add(ui.CreateButton(0.25f,0.65f,0.2f,0.08f,null,"Cancel",delegate(){
            menuState = Context.LEVEL_MENU;
        }));

        uim.goList.Add(ui.CreateButton(0.55f,0.65f,0.2f,0.08f,null,"Submit",delegate(){
            WWWForm form = new WWWForm();
            form.AddField("cmd","comment");
            form.AddField("appid","ABC");
            form.AddField("os","iOS");
            form.AddField("apiKey","ABC");
            string commentText = input.GetComponentInChildren<InputField>().text;
            Debug.Log("txt="+commentText);

            // The comment is URL-escaped before it is added to the form.
            form.AddField("data",WWW.EscapeURL(commentText));

            // Two steps: it first fetches a text file under ctx.webAddress whose trimmed content
            // is the endpoint URL, then posts the form there. If the first fetch fails, serverURL
            // stays null and nothing is posted. Neither failure is retried.
            IEnumerator send() {
                WWW www = new WWW(ctx.webAddress+"/absoluteSimServerEndPoint.txt");
                string serverURL = null;
                // The requests are waited for in a coroutine of the Context, so the menu runs on.
                yield return www;

                if (www.error == null) {
                    serverURL = www.text.Trim();
                }
                if (serverURL != null) {
                    Debug.Log("server url="+serverURL);
                    www = new WWW(serverURL,form);
                    yield return www;
                    if (www.error == null) {
                        Debug.Log("comment sent");
                    }
                    else {
                        Debug.Log("failed to send a comment");
                    }
                }
            }
            // The coroutine runs on the Context object rather than on this component.
            ctx.StartCoroutine(send());

            menuState = Context.LEVEL_MENU;
        }));
    }

    /// <summary>
    /// Called every OnGUI while review prompts are enabled. The first part loads revParams once,
    /// either from PlayerPrefs or from the option lines. The second part raises the first review
    /// panel a single time once total use time passes the threshold.
    /// </summary>
    void reviewTestNew() {
        if (revParams == null) {

            ropt = PlayerPrefs.GetString(reviewKey,"");
            if (ropt != null) {
                Debug.Log("pref ropt="+ropt);
            }

            // An empty saved string means there is no saved state, so the parameters come from the
            // Context's option lines instead. If no line matches, revParams stays null and the
            // lookup repeats on the next call.
            if (ropt == "") {
                if (ctx.optionLines != null) {
                    for (int i=0;i<ctx.optionLines.Length;i++) {
                        Debug.Log("ctx.optionLines="+ctx.optionLines[i]);
                        int n=ctx.optionLines[i].IndexOf("reviewParams");
                        if (n >= 0) {
                            // Substring skips the key's length from the start of the line, so the
                            // key must begin the line. For example, "reviewParams 1 600 300"
                            // leaves " 1 600 300".
                            ropt = ctx.optionLines[i].Substring("reviewParams".Length);
                            Debug.Log("set reviewOptions="+ropt);
                            revParams=stringToFloats(ropt);
                            // Only a parse with at least three values is applied. The threshold is
                            // then made relative to the current use time. For example, 600 with a
                            // current use time of 50 becomes 650, which is saved at once so a
                            // restart does not add the offset again.
                            if (revParams != null && revParams.Length > 2) {
                                directReview = (int)revParams[0];
                                revParams[1] = revParams[1]+ctx.getTotalUseTime();
                                ropt = floatsToString(revParams);
     
                                PlayerPrefs.SetString(reviewKey,ropt);
                                PlayerPrefs.Save();
                            }
                        }
                    }
                }
            }
            else {
                // Saved state is parsed as it is, with no offset added.
                revParams=stringToFloats(ropt);
                directReview = (int)revParams[0];
            }
            if (ropt != null) {
                Debug.Log("directReview="+directReview+" revparams="+ropt);
            }
        }

        // Only mode 1 has a timed prompt.
        if (directReview == 1) {
            if (revParams == null) {
                return;
            }

            if (revParams.Length < 3) {
                return;
            }
            Debug.Log("1ctx.getTotalUseTime="+ctx.getTotalUseTime()+" revParams[0]="+revParams[0]);
            // Setting revParams[0] to 0 before saving disarms the prompt, so it fires once unless
            // "Remind me Later" sets it again. For example, with a threshold of 650, the prompt
            // opens on the first check after use time passes 650.
            if (revParams[0] > 0 && ctx.getTotalUseTime() > revParams[1]) {
                Debug.Log("2ctx.getTotalUseTime="+ctx.getTotalUseTime()+" revParams[1]="+revParams[1]);
                revParams[0] = 0;
                ropt = floatsToString(revParams);
                PlayerPrefs.SetString(reviewKey,ropt);
                PlayerPrefs.Save();
                menuState = Context.LEVEL_REVIEW1;
            }
        }
    }
    /// <summary>
    /// Parses space-separated whole numbers into floats. Any word that is not a whole number, empty
    /// words from doubled spaces included, becomes -999. For example, "1 600 300" gives {1, 600,
    /// 300}.
    /// </summary>
    public float[] stringToFloats(string s) {
        if (s == null) return null;
        s=s.Trim();
        string[] words=s.Split(' ');
        if (words == null) return null;
        if (words.Length == 0) return null;
        float[] a= new float[words.Length];
        for (int i=0;i<a.Length;i++) {
            a[i] = -999f;
            try {a[i] = int.Parse(words[i]);} catch (System.Exception) {}
        }
        return a;
    }
    /// <summary>
    /// Inverse of stringToFloats. Each value is prefixed with a space, so {1, 650, 300} gives " 1
    /// 650 300". The leading space is removed by the Trim when the string is read back.
    /// </summary>
    public string floatsToString(float[] f) {
        if (f == null) return null;
        string s="";
        for (int i=0;i<f.Length;i++) {
            s = s + " " + f[i];
        }
        return s;
    }

    /// <summary>
    /// Exit panel. It logs the visit, offers an external link button, and has Back and Exit
    /// buttons.
    /// </summary>
    void ExitPanel(UIMenu uim) {
        string txt = "Get the best sim for Windows PC:";
        string txt1 = "EvneRo RC Flight Simulator";
        string txt2 = "Wind or rain outside, start flying now!";

        Context.ScreenVisit("Exit","");
        uim.goList.Add(ui.CreateText(0.2f,0.25f,0.6f,0.1f,null,txt));
        uim.goList.Add(ui.CreateButton(0.2f,0.40f,0.6f,0.1f,null,txt1,delegate(){
            Context.ScreenVisit("EvneRoURL","");
            Application.OpenURL("http://desktop-simulator.example");
        }));
        uim.goList.Add(ui.CreateText(0.2f,0.55f,0.6f,0.1f,null,txt2));
        uim.goList.Add(ui.CreateButton(0.2f,0.70f,0.2f,0.1f,null,"Back",delegate(){
            menuState = Context.LEVEL_MENU; }));
        // Quitting is left to Update, which checks exitFlag.
        uim.goList.Add(ui.CreateButton(0.6f,0.70f,0.2f,0.1f,null,"Exit",delegate(){
            exitFlag = true; 
        }));
    }

    /// <summary>
    /// Hides the record button again when the main panel closes.
    /// </summary>
    void MainPanelClosed(UIMenu uim) {
        recButtonFlag = 0;
    }

    void MainPanel(UIMenu uim) {
        Context.ScreenVisit("MainPanel","");
        recButtonFlag = 1;

        // A title over 15 characters is shown without the "Model: " prefix.
        string modelType = "Model: " + ctx.modelItems[ctx.curModel].title;
        if (ctx.modelItems[ctx.curModel].title.Length > 15) {
            modelType = ctx.modelItems[ctx.curModel].title;
        }

        // The label is taken from the eight ctx.camMode* names. Any mode outside 1 to 8 leaves it
        // empty.
        string camType = "";
        if (ctx.camMode == 1) camType = ctx.camMode1;
        if (ctx.camMode == 2) camType = ctx.camMode2;
        if (ctx.camMode == 3) camType = ctx.camMode3;
        if (ctx.camMode == 4) camType = ctx.camMode4;
        if (ctx.camMode == 5) camType = ctx.camMode5;
        if (ctx.camMode == 6) camType = ctx.camMode6;
        if (ctx.camMode == 7) camType = ctx.camMode7;
        if (ctx.camMode == 8) camType = ctx.camMode8;

        string landType = "Field: " + ctx.landItems[ctx.curLandscape].title; 
        string windType = "Wind: " + ctx.wName[ctx.curWind];
        string loginName = "Sign In"; 
        if (ctx.membersLogin == 1f) {
            loginName="Sign Out";
        }
        // FPV camera is mode 8 ==========
        if (ctx.getGX().getGameMode() == 0f && ctx.camMode == 8f) {
            ctx.camMode = 1f; 
        }
        // These adjustments keep camMode valid for the game mode and model type. Game mode 0 swaps
        // mode 8 for 1, and game mode 1 swaps 1 for 8. Planes and helis then map 5, 6, 7, 8 to 2,
        // 3, 4, 1, and other models map 2, 3, 4 to 5, 6, 7. For example, a plane in game mode 1
        // with mode 1 goes to 8 and then back to 1.
        if (ctx.getGX().getGameMode() == 1f && ctx.camMode == 1f) {
            ctx.camMode = 8f; 
        }

        // planes and helis
        if (ctx.mType == ModelControl.M_HELI || ctx.mType == ModelControl.M_PLANE) {
            if (ctx.camMode == 5f) {
                ctx.camMode = 2f; 
            }
            if (ctx.camMode == 6f) {
                ctx.camMode = 3f; 
            }
            if (ctx.camMode == 7f) {
                ctx.camMode = 4f; 
            }
            if (ctx.camMode == 8f) {
                ctx.camMode = 1f; 
            }
        }
        else {
            if (ctx.camMode == 2f) {
                ctx.camMode = 5f; 
            }
            if (ctx.camMode == 3f) {
                ctx.camMode = 6f; 
            }
            if (ctx.camMode == 4f) {
                ctx.camMode = 7f; 
            }
        }
        // The sign-in button appears only when membership is enabled. It tells the sign-in scene,
        // through a static field, whether to sign in (0) or sign out (1).
        if (ctx.membersFlag == 1f) {
            uim.goList.Add(ui.CreateButton(0.84f,0.01f,0.15f,0.07f,"button2",loginName,delegate() {
                if (ctx.membersLogin == 0f) {
                        SignInMenu.menuState = 0f;
                        Application.LoadLevel(Context.LEVEL_SIGNIN);
                }
                else {
                        SignInMenu.menuState = 1f;
                        Application.LoadLevel(Context.LEVEL_SIGNIN);
                }
            }));
	    }

		
        // Model
        uim.goList.Add(ui.CreateButton(0.15f,0.25f,0.3f,0.1f,"button1",modelType,delegate()
            {
                // The purchase scene is configured through static fields before loading: the list,
                // the current index, type 0 for models and 1 for landscapes, and the starting
                // category.
                PurchaseMenu.gInd = ctx.curModel;
                PurchaseMenu.gItems = ctx.modelItems;
                PurchaseMenu.type = 0;
                PurchaseMenu.modelTypeStart = ctx.getModelGameItem(ctx.curModel).mType;
                Context.ScreenVisit("ModelSelect", "curModel="+ctx.getModelGameItem(ctx.curModel).title);
                Application.LoadLevel(Context.LEVEL_PURCHASE);
            }));

        // Camear
        uim.goList.Add(ui.CreateButton(0.15f,0.40f,0.3f,0.1f,"button2","Camera: "+camType,delegate() {
            Context.ScreenVisit("Camera","");
            menuState = Context.LEVEL_CAMERA;
        }));

        // Controls
        uim.goList.Add(ui.CreateButton(0.15f,0.55f,0.3f,0.1f,"button2","Controls Setup",delegate() {
            Context.ScreenVisit("Controls","");
            menuState = Context.LEVEL_CTLSETUP;
        }));

        // Field
        uim.goList.Add(ui.CreateButton(0.55f,0.25f,0.3f,0.1f,"button2",landType,delegate() {
            PurchaseMenu.gInd = ctx.curLandscape;
            PurchaseMenu.gItems = ctx.landItems;
            PurchaseMenu.type = 1;
            GameItem gi = ctx.getLandGameItem(ctx.curLandscape);
            // The later checks override the earlier ones. Car (4) beats boat (3), boat beats
            // heli-only (2), and any non-boat field starts at 1. For example, a field with the
            // heli and car flags set ends at 4.
            if (gi.landBoatFlag == 0) {
                 PurchaseMenu.landTypeStart = 1;
            }
            // start in heli
            if (gi.landHeliFlag == 1 && gi.landPlaneFlag == 0 && gi.landBoatFlag == 0 && gi.landCarFlag == 0) {
                 PurchaseMenu.landTypeStart = 2;
            }
            // start in boat
            if (gi.landBoatFlag == 1) {
                 PurchaseMenu.landTypeStart = 3;
            }
            // start in car
            if (gi.landCarFlag == 1) {
                 PurchaseMenu.landTypeStart = 4;
            }
            Context.ScreenVisit("LandSelect", "curLand="+ctx.getLandGameItem(ctx.curLandscape).title);
            Application.LoadLevel(Context.LEVEL_PURCHASE);
        }));

        // Wind
        uim.goList.Add(ui.CreateButton(0.55f,0.40f,0.3f,0.1f,"button2",windType,delegate() {
            Context.ScreenVisit("Weather","");
            menuState = Context.LEVEL_WEATHER;
        }));

        // User Content
        uim.goList.Add(ui.CreateButton(0.55f,0.55f,0.3f,0.1f,"button2","User Content",delegate() {
            Context.ScreenVisit("Import","");
            Application.LoadLevel(Context.LEVEL_IMPORT);
        }));

        // Start 
        uim.goList.Add(ui.CreateButton(0.35f,0.85f,0.3f,0.1f,"button2","Start",delegate() {
            Context.ScreenVisit("Play","Play model="+ctx.getModelGameItem(ctx.curModel).title+" land="+ctx.getLandGameItem(ctx.curLandscape).title);
            Application.LoadLevel(Context.LEVEL_PLAY);
        }));

        // adds appear if you have not purchased anything
        if (ctx.totalPurchased == 0 && ctx.appType == Context.APP_IAP) {
            // The purchase note is shown only in the in-app-purchase build, and only while nothing
            // has been bought.
            uim.goList.Add(ui.CreateText(new Rect(0.1f,0.65f,0.8f,0.05f),addName,addText));
            uim.getTextObject(addName).alignment = TextAnchor.UpperCenter;
        }

        // share and notify friends
        uim.goList.Add(ui.CreateButton(0.35f,0.1f,0.3f,0.1f,"share","Share this app with friends!",delegate() {
                Debug.Log("Share p[ressed -------------------");
                // The store link is built from the application identifier, and no image is
                // attached.
                string url = "http://play.google.com/store/apps/details?id=" + Application.identifier;
                Debug.Log("Share p[ressed, url=" + url);
                NativeShare.Share("Absolute RC simulator is cool, try it! " + url,
                "",
                "",
                "Absolute RC Simulator",
                "image/png", true, "Select sharing app");
        }));
        // ask for a review advert
        if (directReview > 1) {
            // sz is 0.1 × H/W of the width, and sqY(sz) works back to exactly 0.1 of the height,
            // so the button is square in pixels. On 1920x1080, sz is 0.05625 and both sides are
            // 108 px. Mode 2 places it at the top, and mode 3 places it one margin and one button
            // above the bottom.
            float sz = 0.1f*sRatio;
            float y = sqY(0.02f);
            if (directReview == 2) {
                y = sqY(0.02f);
            }
            else if (directReview == 3) {
                y = 1f-sqY(0.02f) - sqY(sz);
            }
            uim.goList.Add(ui.CreateButton(0.02f,y,sz,sqY(sz),"Review","",
                 delegate() {
                        menuState = Context.LEVEL_REVIEW1;
                 }
            ));
            uim.getObject("Review").GetComponentInChildren<Image>().sprite = ctx.reviewSprite;
            uim.getObject("Review").GetComponentInChildren<Image>().color = new Color(1f,0.3f,0.3f,1);
        }
        // In the full app, review mode 3 also turns on the video channel button.
        if (ctx.appType == Context.APP_FULL && directReview == 3) {
            ctx.showVideoChannel = 1;
        }
        Debug.Log("ctx.showVideoChannel="+ctx.showVideoChannel+" directReview="+directReview);
        // show video channel button
        if (ctx.showVideoChannel == 1) {
            float sz = 0.1f*sRatio;
            float y = sqY(0.02f);
            // Placed one margin and one button height above the bottom review spot. On 1920x1080
            // that is y ≈ 1 - 0.071 - 0.2 = 0.729.
            uim.goList.Add(ui.CreateButton(0.02f,1f - 2*sqY(0.02f)-2*sqY(sz),sz,sqY(sz),"youtube","",
                 delegate() {
                        Application.OpenURL("https://www.youtube.com/channel/YOUR_CHANNEL_ID");
                }
            ));
            uim.getObject("youtube").GetComponentInChildren<Image>().sprite = ctx.youTubeSprite;
            uim.getObject("youtube").GetComponentInChildren<Image>().color = new Color(1f,1f,1f,1);
        }
    }


    /// <summary>
    /// Converts a width fraction into the height fraction of equal pixel length. For example, 0.05
    /// on 1920x1080 gives 0.05 × 1920 / 1080 ≈ 0.089.
    /// </summary>
    private float sqY(float x) {
        return x*Screen.width/Screen.height;
    }
    /// <summary>
    /// Converts a height fraction into the width fraction of equal pixel length, the inverse of
    /// sqY.
    /// </summary>
    private float sqX(float x) {
        return x*Screen.height/Screen.width;
    }

    private float getRelSize(float f) {
        return f*sRatio;
    }

    /// <summary>
    /// Returns a yellow-text style only for the active camera mode and null for the others. The
    /// same pattern is used for the control, mode, rates and wind buttons below.
    /// </summary>
    private UIStyle getCameraStyle(int i) {
        UIStyle tbstyle = new UIStyle();
        tbstyle.buttonTextColor = Color.yellow;
        if (ctx.camMode == i)
            return tbstyle;
        return null;
    }

    /// <summary>
    /// The first button is mode 1 in game mode 0 and mode 8 in game mode 1. The other three choose
    /// modes 5 to 7 for boats and cars and modes 2 to 4 otherwise. Choosing a mode returns to the
    /// main panel.
    /// </summary>
    private void CameraPanel(UIMenu uim) {
        string txt = "";
        if (ctx.getGX().getGameMode() == 0f) {
            txt = ctx.camMode1;
        }
        if (ctx.getGX().getGameMode() == 1f) {
            txt = ctx.camMode8;
        }

        uim.goList.Add(ui.CreateButton(0.15f,0.30f,0.3f,0.1f,"b1",txt,getCameraStyle(1), delegate() { 
            if (ctx.getGX().getGameMode() == 0f) {
                ctx.camMode = 1f; 
            }
            if (ctx.getGX().getGameMode() == 1f) {
                ctx.camMode = 8f; 
            }
            menuState = Context.LEVEL_MENU; }));

        // cars and boats
        if (ctx.mType == ModelControl.M_BOAT || ctx.mType == ModelControl.M_CAR) {
            uim.goList.Add(ui.CreateButton(0.55f,0.30f,0.3f,0.1f,"b2",ctx.camMode5, 
                        getCameraStyle(5), delegate() { ctx.camMode = 5f; menuState = Context.LEVEL_MENU; }));
            uim.goList.Add(ui.CreateButton(0.15f,0.50f,0.3f,0.1f,"b2",ctx.camMode6, 
                        getCameraStyle(6),  delegate() { ctx.camMode = 6f; menuState = Context.LEVEL_MENU; }));
            uim.goList.Add(ui.CreateButton(0.55f,0.50f,0.3f,0.1f,"b2",ctx.camMode7, 
                        getCameraStyle(7),  delegate() { ctx.camMode = 7f; menuState = Context.LEVEL_MENU; }));
        }
        else {
            uim.goList.Add(ui.CreateButton(0.55f,0.30f,0.3f,0.1f,"b2",ctx.camMode2, 
                        getCameraStyle(2), delegate() { ctx.camMode = 2f; menuState = Context.LEVEL_MENU; }));

            uim.goList.Add(ui.CreateButton(0.15f,0.50f,0.3f,0.1f,"b2",ctx.camMode3, 
                        getCameraStyle(3),  delegate() { ctx.camMode = 3f; menuState = Context.LEVEL_MENU; }));
            uim.goList.Add(ui.CreateButton(0.55f,0.50f,0.3f,0.1f,"b2",ctx.camMode4, 
                        getCameraStyle(4),  delegate() { ctx.camMode = 4f; menuState = Context.LEVEL_MENU; }));
        }

        // The close-up toggle is offered for planes and helis only.
        if (ctx.mType == ModelControl.M_PLANE || ctx.mType == ModelControl.M_HELI ) { 
            string txt1 = "";
            if (ctx.showCloseCam) {
                txt1 = "Close UP Camera ON";
            }
            else {
                txt1 = "Close Up Camera OFF";
            }
            uim.goList.Add(ui.CreateButton(0.35f,0.89f,0.3f,0.1f,"toggle",txt1, null, delegate() {
                if (ctx.showCloseCam) {
                    ctx.showCloseCam = false;
                }
                else {
                    ctx.showCloseCam = true;
                }
                if (ctx.showCloseCam) {
                    txt1 = "Close UP Camera ON";
                }
                else {
                    txt1 = "Close Up Camera OFF";
                }
                // The panel is not rebuilt when the toggle is clicked, so the button text is
                // updated in place through its first child's Button.
                foreach(GameObject g in uim.goList) {
                    if (g.name == "toggle") {
                        g.transform.GetChild(0).gameObject.GetComponent<Button>().GetComponentInChildren<Text>().text = txt1;
                    }
                }
            }));
        }

    }

    /// <summary>
    /// Immediate-mode GUI style for a controller button: yellow text when it matches
    /// ctx.controllerType, white otherwise.
    /// </summary>
    private GUIStyle getCtrType(int i) {
        GUIStyle tbstyle = getStyle1(1f);
        if (ctx.controllerType == i)
            tbstyle = getStyle1(0f);
        return tbstyle;
    }

    private UIStyle getControlStyle(int i) {
        UIStyle tbstyle = new UIStyle();
        tbstyle.buttonTextColor = Color.yellow;
        if (ctx.controllerType == i)
            return tbstyle;
        return null;
    }

    //  with windows this shows you wich controllers are available and detected
    //  not currently used bc detecting works will so the rull simplyifies to if you have
    //  a controller then we will use the controller as your device
    //  you can select touch here for the windows platform which will hide the bottom screen buttons
    private void CtlSelectPanel(UIMenu uim) {
        // Accept saves the controller type and switches to the main panel. It also posts CTLSETUP
        // to mainMenuSubmenu, which OnGUI applies on a later call, so the user ends up back in
        // controls setup.
        uim.goList.Add(ui.CreateButton(0.40f,0.89f,0.2f,0.1f,null,"Accept",null, delegate() { 
                ctx.mainMenuSubmenu = Context.LEVEL_CTLSETUP;
                controlSelectMenu = 0f;
                menuState = Context.LEVEL_MENU;
                PlayerPrefs.SetFloat("controllerType", ctx.controllerType);
                PlayerPrefs.Save();
                Debug.Log("saved controller type="+ctx.controllerType);
        }));
        // On Windows, touch is not offered, so a touch selection is changed to GamePad when this
        // panel is built.
        if (ctx.winFlag > 0 && ctx.controllerType == 0) {
            ctx.controllerType = 1;
        }
        if (ctx.winFlag > 0) {
            uim.goList.Add(ui.CreateButton(0.29f,0.5f,0.2f,0.1f,null,"GamePad",getControlStyle(1), delegate() { ctx.controllerType = 1f; menuState = Context.LEVEL_CTLSELECT1; }));
            uim.goList.Add(ui.CreateButton(0.51f,0.5f,0.2f,0.1f,null,"Keyboard",getControlStyle(2),  delegate() { 
                ctx.controllerType = 2f; menuState = Context.LEVEL_CTLSETUP; }));
        }
        else {
            uim.goList.Add(ui.CreateButton(0.29f,0.5f,0.2f,0.1f,null,"Touch",getControlStyle(0), delegate() { 
                ctx.controllerType = 0f; 
                menuState = Context.LEVEL_CTLSETUP; }));
            uim.goList.Add(ui.CreateButton(0.51f,0.5f,0.2f,0.1f,null,"GamePad",getControlStyle(1), delegate() { ctx.controllerType = 1f; menuState = Context.LEVEL_CTLSELECT1; }));
        }
    }

    // followup wit a request for the user to select the gamepad controller mapping
    // retrieve the user's preferences if saved from a previous game
    private void CtlSelect1Panel(UIMenu uim) {

        // do the controller setup first
        if (ctx.controllerDataExist == 0f) {
            // Without saved gamepad data, the controller setup scene is loaded immediately instead
            // of building this panel.
            Application.LoadLevel(Context.LEVEL_CONTROLLER_SETUP);
            return;
        }

        // GUI.Label is immediate-mode and is only allowed during OnGUI. It draws just on the call
        // that runs it and is not kept in goList.
        GUI.Label(new Rect( getX(0.2f),getY(0.4f),getX(0.6f),getY(0.10f)),"For new GamePad you need to assign the controls");
        uim.goList.Add(ui.CreateButton(0.19f,0.5f,0.30f,0.1f,null,"Use Saved Controls", null, delegate() {
            ctx.controllerType = 1f; 
            ctx.cd.ctlConnected = 1f;
            menuState = Context.LEVEL_CTLSETUP; }));
        uim.goList.Add(ui.CreateButton(0.51f,0.5f,0.30f,0.1f,null,"Assign Controls", null, delegate() { 
                Application.LoadLevel(Context.LEVEL_CONTROLLER_SETUP); }));

        // Cancel resets the controller to touch, or to keyboard on Windows, and goes back to
        // controls setup through mainMenuSubmenu.
        uim.goList.Add(ui.CreateButton(0.40f,0.89f,0.3f,0.1f,null,"Cancel",null, delegate() {
                ctx.mainMenuSubmenu = Context.LEVEL_CTLSETUP;
                ctx.controllerType = 0;
                if (ctx.winFlag > 0 && ctx.controllerType == 0) {
                    ctx.controllerType = 2;
                }
                menuState = Context.LEVEL_MENU;
            }));
    }

    /// <summary>
    /// Sets the text of the first child Text of every goList object with the given name.
    /// </summary>
    private void setBText(UIMenu uim, string bname, string btext) {
        foreach(GameObject g in uim.goList) {
            if (g.name == bname) {
                g.GetComponentInChildren<Text>().text = btext;
            }
        }
    }
    /// <summary>
    /// Keeps the stick toggle label in step with showInplaySticks, because clicking the toggle does
    /// not rebuild the panel.
    /// </summary>
    private void CtlSetupPanelUpdate(UIMenu uim) {
        string txt = "Show Control Sticks";
        if (ctx.showInplaySticks == 1) {
            txt = "Hide Control Sticks";
        }
        setBText(uim,"Ctlsticks",txt);
    }

    /// <summary>
    /// Summarises the controller, control mode and rates, each as a button that opens its own
    /// panel. Accept writes only controllerType to PlayerPrefs.
    /// </summary>
    private void CtlSetupPanel(UIMenu uim) {

        // These fallback labels stay in place when a ctx value is outside the cases below.
        string mtype1 = "1";
        string mtype = "2";
        string ctype = "3";
        string ct = "Controls: ";

        // Sticks are previewed while the setup panels are open. OnGUI clears showControlSticks
        // again after leaving them.
        ctx.showControlSticks = ctx.showInplaySticks;

        if (ctx.controllerType == 0) ctype="Touch";
        if (ctx.controllerType == 1) ctype="GamePad";
        if (ctx.controllerType == 2) ctype="Keyboard";

        uim.goList.Add(ui.CreateButton(0.025f,0.4f,0.3f,0.1f,null,ct+ctype,null, 
                    delegate() { menuState = Context.LEVEL_CTLSELECT; }));

        if (ctx.controlMode == 1) mtype="Mode1";
        if (ctx.controlMode == 2) mtype="Mode2";
        if (ctx.controlMode == 3) mtype="Mode3";
        if (ctx.controlMode == 4) mtype="Mode4";

        // Boat and Car controls can be set sperately for throttle on left or right
        if (ctx.mType == ModelControl.M_BOAT || ctx.mType == ModelControl.M_CAR) {
            // For boats and cars, the throttle side from controlModeBoat (5 = right, 6 = left)
            // replaces the mode label.
            if (ctx.controlModeBoat == 5) mtype="RThrot";
            if (ctx.controlModeBoat == 6) mtype="LThrot";
        }
        uim.goList.Add(ui.CreateButton(0.35f,0.4f,0.3f,0.1f,null,ct+mtype,null,    

                    delegate() { menuState = Context.LEVEL_CTLMODE; }));

        mtype1 = "Control Rates";
        if (ctx.curSkill == 1) mtype1="Low";
        if (ctx.curSkill == 2) mtype1="Medium";
        if (ctx.curSkill == 3) mtype1="High";
        uim.goList.Add(ui.CreateButton(0.675f,0.4f,0.3f,0.1f,null,"Control rates: "+mtype1,null, 
                    delegate() { menuState = Context.LEVEL_SKILL; }));

        string txt = "Show Control Sticks";
        if (ctx.showInplaySticks == 1) {
            txt = "Hide Control Sticks";
        }
        uim.goList.Add(ui.CreateButton(0.188f,0.55f,0.3f,0.1f,"Ctlsticks",txt,null, 
                    delegate() { 
                    // Flips the in-play sticks flag and copies it into the live preview flag.
                    if (ctx.showInplaySticks == 1) ctx.showInplaySticks = 0;
                    else ctx.showInplaySticks = 1;
                    ctx.showControlSticks = ctx.showInplaySticks;
                    }));

        uim.goList.Add(ui.CreateButton(0.512f,0.55f,0.3f,0.10f,null,"Help: "+ctype+", "+mtype,null, 
                    delegate() { menuState = Context.LEVEL_CTLHELP; }));

        uim.goList.Add(ui.CreateButton(0.40f,0.89f,0.2f,0.1f,null,"Accept",null, 
                    delegate() {
                    menuState = Context.LEVEL_MENU;
                    PlayerPrefs.SetFloat("controllerType", ctx.controllerType);
                    PlayerPrefs.Save();
                    Debug.Log("saved controller type="+ctx.controllerType);
        }));
    }

    /// <summary>
    /// Yellow-text UI style for the active control mode, null for the others.
    /// </summary>
    private UIStyle getCtlModeStyle(int i) {
        UIStyle tbstyle = new UIStyle();
        tbstyle.buttonTextColor = Color.yellow;
        if (ctx.controlMode == i)
            return tbstyle;
        return null;
    }

    /// <summary>
    /// Immediate-mode GUI style for a control-mode button, yellow when it matches ctx.controlMode.
    /// </summary>
    private GUIStyle getCtrlStyle(int i) {
        GUIStyle tbstyle = getStyle1(1f);
        if (ctx.controlMode == i)
            tbstyle = getStyle1(0f);
        return tbstyle;
    }

    private void CtlModePanel(UIMenu uim) {
 
        if (ctx.mType == ModelControl.M_BOAT || ctx.mType == ModelControl.M_CAR) {
            // For boats and cars, choosing a side also sets controlMode: left throttle sets mode
            // 2, right throttle sets mode 1.
            uim.goList.Add(ui.CreateButton(0.1f,0.45f,0.3f,0.1f,null,"Throttle on Left",null, delegate() {
                        ctx.controlModeBoat = 6;
                        ctx.controlMode = 2;
                        menuState = Context.LEVEL_CTLSETUP; })); 
            uim.goList.Add(ui.CreateButton(0.6f,0.45f,0.3f,0.1f,null,"Throttle on Right",null, delegate() { 
                        ctx.controlModeBoat = 5;
                        ctx.controlMode = 1;
                        menuState = Context.LEVEL_CTLSETUP; })); 
        }
        else {
            uim.goList.Add(ui.CreateButton(0.15f,0.2f,0.3f,0.1f,null,"Controls: Mode1",getCtlModeStyle(1), 
                    delegate() { ctx.controlMode = 1; menuState = Context.LEVEL_CTLSETUP; })); 
            uim.goList.Add(ui.CreateButton(0.55f,0.2f,0.3f,0.1f,null,"Controls: Mode2",getCtlModeStyle(2), 
                    delegate() { ctx.controlMode = 2; menuState = Context.LEVEL_CTLSETUP; })); 
            uim.goList.Add(ui.CreateButton(0.15f,0.4f,0.3f,0.1f,null,"Controls: Mode3",getCtlModeStyle(3), 
                    delegate() { ctx.controlMode = 3; menuState = Context.LEVEL_CTLSETUP; })); 
            uim.goList.Add(ui.CreateButton(0.55f,0.4f,0.3f,0.1f,null,"Controls: Mode4",getCtlModeStyle(4), 
                    delegate() { ctx.controlMode = 4; menuState = Context.LEVEL_CTLSETUP; })); 
        }
    }

    /// <summary>
    /// Builds control help for the current model type, controller and mode. Boats and cars get a
    /// throttle and steering layout and return early. Aircraft get a stick layout chosen by mode 1
    /// to 4.
    /// </summary>
    private void CtlHelpPanel(UIMenu uim) {
        string leftTxt = "";
        string rightTxt = "";
        string kindTxt = "";
        string modeTxt = "";
        string controllerTxt = "";
      
        // Uses GUI.skin, which Unity only allows during OnGUI.
        GUIStyle tbstyle = new GUIStyle(GUI.skin.GetStyle("Button"));
        RectOffset ro = new RectOffset();
        int r1 = (int)getY(0.001f);
        r1 = 10;
        ro.top = r1;
        ro.bottom = r1; 
        ro.left = r1; 
        ro.right = r1;
        tbstyle.border = ro;

        if (ctx.controllerType == 0) controllerTxt ="Touch";
        if (ctx.controllerType == 1) controllerTxt ="GamePad";
        if (ctx.controllerType == 2) controllerTxt ="Keyboard";

        uim.goList.Add(ui.CreateButton(0.01f,0.01f,0.24f,0.07f,null,"Back To Controls",null, 
                    delegate() { menuState = Context.LEVEL_CTLSETUP; }));
        if (ctx.mType == ModelControl.M_BOAT || ctx.mType == ModelControl.M_CAR) {
            // With touch, the two large text buttons mark the left and right thumb zones. The
            // throttle side follows controlModeBoat.
            if (ctx.controllerType == 0) { 

                if (ctx.controlModeBoat == 5) {
                    leftTxt = "Rudder Control Area\n\nSlide sideways controls steering";
                    rightTxt = "Throttle Control Area\n\nSlide Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        leftTxt = "Steering Control Area\n\nSlide sideways controls steering";
                        rightTxt = "Throttle Control Area\n\nSlide Up/Down controls Throttle";
                    }
                }
                if (ctx.controlModeBoat == 6) {
                    rightTxt = "Rudder Control Area\n\nSlide sideways controls steering";
                    leftTxt = "Throttle Control Area\n\nSlide Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        rightTxt = "Steering Control Area\n\nSlide sideways controls steering";
                        leftTxt = "Throttle Control Area\n\nSlide Up/Down controls Throttle";
                    }
                }
                kindTxt = "RC Boats use Throttle and Rudder.";
                if (ctx.mType == ModelControl.M_CAR) {
                    kindTxt = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f,0.1f,0.6f,0.2f,null,kindTxt));
                uim.goList.Add(ui.CreateButton(0.01f,0.39f,0.4f,0.6f,null,leftTxt,null,null));
                uim.goList.Add(ui.CreateButton(0.59f,0.39f,0.4f,0.6f,null,rightTxt,null,null));
            }
            if (ctx.controllerType == 1) {
  
                if (ctx.controlModeBoat == 5) {
                    leftTxt = "Left/Right controls steering";
                    rightTxt = "Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        leftTxt = "Left/Right controls steering";
                    }
                }
                if (ctx.controlModeBoat == 6) {
                    rightTxt = "Left/Right controls steering";
                    leftTxt = "Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        rightTxt = "Left/Right controls steering";
                    }
                }
                kindTxt = "RC Boats use Throttle and Rudder.";
                if (ctx.mType == ModelControl.M_CAR) {
                    kindTxt = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f,0.1f,0.6f,0.2f,null,kindTxt));
                uim.goList.Add(ui.CreateText(0.01f,0.9f,0.4f,0.1f,null,leftTxt));
                uim.goList.Add(ui.CreateText(0.59f,0.9f,0.4f,0.1f,null,rightTxt));
 

            }
            // The keyboard key hints are added only when controlModeBoat is 5 or 6.
            if (ctx.controllerType == 2) {
                if (ctx.controlModeBoat == 5) {
                    leftTxt = "Left/Right controls steering";
                    rightTxt = "Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        leftTxt = "Left/Right controls steering";
                    }
                    uim.goList.Add(ui.CreateText(0.00f,0.5f,0.3f,0.2f,null,"Keys a,d - Left/Right"));
                    uim.goList.Add(ui.CreateText(0.68f,0.5f,0.3f,0.2f,null,"U/D Arrows -  - Up/Down"));
                }
                if (ctx.controlModeBoat == 6) {
                    rightTxt = "Left/Right controls steering";
                    leftTxt = "Up/Down controls Throttle";
                    if (ctx.mType == ModelControl.M_CAR) {
                        rightTxt = "Left/Right controls steering";
                    }
                    uim.goList.Add(ui.CreateText(0.00f,0.5f,0.3f,0.2f,null,"Keys w,s - Up/Down"));
                    uim.goList.Add(ui.CreateText(0.68f,0.5f,0.3f,0.2f,null,"L/R Arrows - Left/Right"));
                }
                kindTxt = "RC Boats use Throttle and Rudder.";
                if (ctx.mType == ModelControl.M_CAR) {
                    kindTxt = "RC Cars use Throtle and Steering.";
                }
                uim.goList.Add(ui.CreateText(0.2f,0.1f,0.6f,0.2f,null,kindTxt));
                uim.goList.Add(ui.CreateText(0.01f,0.9f,0.4f,0.1f,null,leftTxt));
                uim.goList.Add(ui.CreateText(0.59f,0.9f,0.4f,0.1f,null,rightTxt));
 

            }
            return;
        }

        // Mode 1: left stick is elevator/rudder, right is throttle/ailerons. Mode 2: left is
        // throttle/rudder, right is elevator/ailerons. Mode 3: left is elevator/ailerons, right is
        // throttle/rudder. Mode 4: left is throttle/ailerons, right is elevator/rudder.
        if (ctx.controlMode == 1) { 
            modeTxt="Mode1";
            if (ctx.controllerType == 0) {
                leftTxt = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Elevator\nSideways - Rudder";
                rightTxt = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Throttle\nSideways - Ailerons";
            }
            if (ctx.controllerType > 0) {
                leftTxt = "Up/Down - Elevator\nSideways - Rudder";
                rightTxt = "Up/Down - Throttle\nSideways - Ailerons";
            }
        }
        if (ctx.controlMode == 2) {
            modeTxt="Mode2";
            if (ctx.controllerType == 0) {
                leftTxt = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Throttle\nSideways - Rudder";
                rightTxt = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Elevator\nSideways - Ailerons";
            }
            if (ctx.controllerType > 0) {
                leftTxt = "Up/Down - Throttle\nSideways - Rudder";
                rightTxt = "Up/Down - Elevator\nSideways - Ailerons";
            }
        }
        if (ctx.controlMode == 3) {
            modeTxt="Mode3";
            if (ctx.controllerType == 0) {
                leftTxt = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Elevator\nSideways - Ailerons";
                rightTxt = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Throttle\nSideways - Rudder";
            }
            if (ctx.controllerType > 0) {
                leftTxt = "Up/Down - Elevator\nSideways - Ailerons";
                rightTxt = "Up/Down - Throttle\nSideways - Rudder";
            }
        }
        if (ctx.controlMode == 4) {
            modeTxt="Mode4";
            if (ctx.controllerType == 0) {
                leftTxt = "Left Stick Control Area\n\nThumb slide here to\n move the left stick.\n\nUp/Down - Throttle\nSideways - Ailerons";
                rightTxt = "Right Stick Control Area\n\nThumb slide here to\n move the right stick.\n\nUp/Down - Elevator\nSideways - Rudder";
            }
            if (ctx.controllerType > 0) {
                leftTxt = "Up/Down - Throttle\nSideways - Ailerons";
                rightTxt = "Up/Down - Elevator\nSideways - Rudder";
            }
        }
        // Touch shows the two thumb areas, gamepad shows the stick texts near the bottom, and
        // keyboard adds key hints above those texts.
        if (ctx.controllerType == 0) {
            uim.goList.Add(ui.CreateButton(0.01f,0.39f,0.4f,0.6f,null,leftTxt,null,null));
            uim.goList.Add(ui.CreateButton(0.59f,0.39f,0.4f,0.6f,null,rightTxt,null,null));
        }
        if (ctx.controllerType == 1) {
            uim.goList.Add(ui.CreateText(0.0f,0.8f,0.3f,0.2f,null,leftTxt));
            uim.goList.Add(ui.CreateText(0.68f,0.8f,0.3f,0.2f,null,rightTxt));
        }
        if (ctx.controllerType == 2) {
            uim.goList.Add(ui.CreateText(0.0f,0.5f,0.3f,0.2f,null,"Keys w,s - Up/Down\nKeys a,d - Left/Right"));
            uim.goList.Add(ui.CreateText(0.68f,0.5f,0.3f,0.2f,null,"L/R Arrows - Left/Right\nU/D Arrows - Up/Down"));
            uim.goList.Add(ui.CreateText(0.0f,0.8f,0.3f,0.2f,null,leftTxt));
            uim.goList.Add(ui.CreateText(0.68f,0.8f,0.3f,0.2f,null,rightTxt));
        }
        if (ctx.controllerType == 0) {
            uim.goList.Add(ui.CreateText(0.2f,0.05f,0.6f,0.4f,null,
                        "Controls Help\nController: "+controllerTxt+"\nControl mode: "+modeTxt));
        }
        else {
            uim.goList.Add(ui.CreateText(0.2f,0.3f,0.6f,0.4f,null,
                        "Controls Help\nController: "+controllerTxt+"\nControl mode: "+modeTxt));
        }
    }

    /// <summary>
    /// Immediate-mode GUI style for a rates button, yellow when it matches ctx.curSkill.
    /// </summary>
    private GUIStyle getSkillStyle1(int i) {
        GUIStyle tbstyle = getStyle1(1f);
        if (ctx.curSkill == i)
            tbstyle = getStyle1(0f);
        return tbstyle;
    }
    private UIStyle getSkillStyle(int i) {
        UIStyle tbstyle = new UIStyle();
        tbstyle.buttonTextColor = Color.yellow;
        if (ctx.curSkill == i)
            return tbstyle;
        return null;
    }

    /// <summary>
    /// Refreshes the sensitivity label after a click, since the panel is not rebuilt. A value
    /// outside 1 to 3 gives an empty label.
    /// </summary>
    private void CtlSkillPanelUpdate(UIMenu uim) {

        string txt="" ;

        if (ctx.curTouch == 1) txt="Touch Sensitivity: Low";
        if (ctx.curTouch == 2) txt="Touch Sensitivity: Medium";
        if (ctx.curTouch == 3) txt="Touch Sensitivity: High";
        setBText(uim,"touch",txt);
    }

    /// <summary>
    /// Three rate buttons set curSkill to 1 to 3 and return to controls setup. The bottom button
    /// cycles touch sensitivity.
    /// </summary>
    private void CtlSkillPanel(UIMenu uim) {
       
        uim.goList.Add(ui.CreateButton(0.35f,0.2f,0.3f,0.1f,null,ctx.sName1,getSkillStyle(1), delegate() { 
            ctx.curSkill = 1; menuState = Context.LEVEL_CTLSETUP; })); 
        uim.goList.Add(ui.CreateButton(0.35f,0.35f,0.3f,0.1f,null,ctx.sName2,getSkillStyle(2), delegate() { 
            ctx.curSkill = 2; menuState = Context.LEVEL_CTLSETUP; }));
        uim.goList.Add(ui.CreateButton(0.35f,0.5f,0.3f,0.1f,null,ctx.sName3,getSkillStyle(3), delegate() { 
            ctx.curSkill = 3; menuState = Context.LEVEL_CTLSETUP; }));

        string txt="" ;

        if (ctx.curTouch == 1) txt="Touch Sensitivity: Low";
        if (ctx.curTouch == 2) txt="Touch Sensitivity: Medium";
        if (ctx.curTouch == 3) txt="Touch Sensitivity: High";

        Rect r1 = new Rect(getX(0.3f), getY(0.89f),getX(0.4f),getY(0.1f));
        // The sensitivity cycles 1 → 2 → 3 → 1. For example, 3 becomes 4 and then wraps to 1.
        uim.goList.Add(ui.CreateButton(0.3f,0.89f,0.4f,0.1f,"touch",txt,null, delegate() { 
            ctx.curTouch++;
            if (ctx.curTouch > 3) ctx.curTouch=1; }));
    }

    /// <summary>
    /// Copies the skin's Button style. f = 1 gives white normal and hover text, f = 0 gives yellow
    /// normal, hover and active text, and any other value leaves the copy unchanged. It reads
    /// GUI.skin, so it can only be used during OnGUI.
    /// </summary>
    private GUIStyle getStyle1(float f) {
        GUIStyle myButtonStyle = new GUIStyle(GUI.skin.GetStyle("Button"));
        if (f == 1f) {
          myButtonStyle.normal.textColor = new Color(1f,1f,1f,1f);
          myButtonStyle.hover.textColor = new Color(1f,1f,1f,1f);
        }
        if (f == 0f) {
          myButtonStyle.normal.textColor = new Color(1f,1f,0.0f,1f);
          myButtonStyle.hover.textColor = new Color(1f,1f,0.0f,1f);
          myButtonStyle.active.textColor = new Color(1f,1f,0.0f,1f);
        }
        return myButtonStyle;
    }

    /// <summary>
    /// Immediate-mode GUI style for a wind button, yellow when it matches ctx.curWind.
    /// </summary>
    private GUIStyle getWStyle(int i) {
        GUIStyle tbstyle = getStyle1(1f);
        if (ctx.curWind == i)
            tbstyle = getStyle1(0f);
        return tbstyle;
    }
    private UIStyle getWindStyle(int i) {
        UIStyle tbstyle = new UIStyle();
        tbstyle.buttonTextColor = Color.yellow;
        if (ctx.curWind == i)
            return tbstyle;
        return null;
    }

    /// <summary>
    /// Rewrites the windsock button label on each refresh, because clicking the toggle does not
    /// rebuild the panel.
    /// </summary>
    private void Weather1PanelUpdate(UIMenu uim) {
        foreach (GameObject g in uim.goList) {
            if (g.name == "toggle1") {
                Text t = g.GetComponentInChildren<Text>();
                string txt1="";
                if (ctx.showWindsock)
                { 
                    txt1 = "Show Windsock"; 
                }
                else {
                    txt1 = "Hide Windsock";
                }
                t.text = txt1;
                Debug.Log("text="+txt1);
            }
        }
    }
    /// <summary>
    /// On closing, the previewed wind is replaced by the committed one if they differ.
    /// </summary>
    private void Weather1PanelClosed(UIMenu uim) {
        if (ctx.selWind != ctx.curWind) {
            ctx.loadWind(ctx.selWind);
        }
    }

    /// <summary>
    /// Grid of wind presets read from ctx.wName, which needs at least 15 entries. Choosing one sets
    /// selWind and opens the strength and direction panel. Building this panel reloads curWind if a
    /// preview differs, so leaving the detail panel without Select undoes the preview.
    /// </summary>
    private void Weather1Panel(UIMenu uim) {
        float y1=0f;
        float x1=0.04f; 
        float x2=0.28f; 
        float x3=0.52f; 
        float x4=0.74f; 

        // Rows are placed by index. Presets 9 to 12 are at the top, then 1 to 4, then 5 to 8, then
        // 14 and 13, and 0 next to Back at the bottom.
        y1=0.1f;
        uim.goList.Add(ui.CreateButton(x1,y1,0.2f,0.1f,null,ctx.wName[9],
                    getWindStyle(9), delegate() { ctx.selWind = 9; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x2,y1,0.2f,0.1f,null,ctx.wName[10],
                    getWindStyle(10), delegate() { ctx.selWind = 10; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x3,y1,0.2f,0.1f,null,ctx.wName[11],
                    getWindStyle(11), delegate() { ctx.selWind = 11; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x4,y1,0.2f,0.1f,null,ctx.wName[12],
                    getWindStyle(12), delegate() { ctx.selWind = 12; menuState = Context.LEVEL_WEATHER1; }));

        y1 = 0.28f;
        uim.goList.Add(ui.CreateButton(x1,y1,0.2f,0.1f,"stef",ctx.wName[1],
                    getWindStyle(1), delegate() { ctx.selWind = 1; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x2,y1,0.2f,0.1f,null,ctx.wName[2],
                    getWindStyle(2), delegate() { ctx.selWind = 2; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x3,y1,0.2f,0.1f,null,ctx.wName[3],
                    getWindStyle(3), delegate() { ctx.selWind = 3; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x4,y1,0.2f,0.1f,null,ctx.wName[4],
                    getWindStyle(4), delegate() { ctx.selWind = 4; menuState = Context.LEVEL_WEATHER1; }));

        y1 = 0.46f;
        uim.goList.Add(ui.CreateButton(x1,y1,0.2f,0.1f,null,ctx.wName[5],
                    getWindStyle(5), delegate() { ctx.selWind = 5; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x2,y1,0.2f,0.1f,null,ctx.wName[6],
                    getWindStyle(6), delegate() { ctx.selWind = 6; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x3,y1,0.2f,0.1f,null,ctx.wName[7],
                    getWindStyle(7), delegate() { ctx.selWind = 7; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x4,y1,0.2f,0.1f,null,ctx.wName[8],
                    getWindStyle(8), delegate() { ctx.selWind = 8; menuState = Context.LEVEL_WEATHER1; }));

        y1 = 0.64f;
        uim.goList.Add(ui.CreateButton(x1,y1,0.2f,0.1f,null,ctx.wName[14],
                    getWindStyle(14), delegate() { ctx.selWind = 14; menuState = Context.LEVEL_WEATHER1; }));
        uim.goList.Add(ui.CreateButton(x4,y1,0.2f,0.1f,null,ctx.wName[13],
                    getWindStyle(13), delegate() { ctx.selWind = 13; menuState = Context.LEVEL_WEATHER1; }));

        string txt1 = "";
        if (ctx.showWindsock) { txt1 = "Show Windsock ON"; }
        else {
            txt1 = "Show Windsock Off";
        }
        // Uses GUI.skin, which Unity only allows during OnGUI.
        GUIStyle tsty = new GUIStyle(GUI.skin.toggle);
        tsty.fixedHeight = getY(0.06f);
        tsty.fixedWidth = getY(0.06f);
        tsty.border = new RectOffset();
        tsty.overflow = new RectOffset();
        tsty.imagePosition = ImagePosition.ImageOnly;
        tsty.padding.right = 0;
        tsty.padding.left = 0;

        uim.goList.Add(ui.CreateButton(0.4f,0.88f,0.2f,0.1f,"toggle1",txt1, delegate() {
            if (ctx.showWindsock) {
                ctx.showWindsock = false;
            }
            else {
                ctx.showWindsock = true;
            }
        }));

        y1 = 0.8f;
        uim.goList.Add(ui.CreateButton(x1,y1,0.2f,0.1f,null,ctx.wName[0],
                    getWindStyle(0), delegate() { ctx.selWind = 0; menuState = Context.LEVEL_WEATHER1; }));
        // Back drops the selection and returns to the main panel.
        uim.goList.Add(ui.CreateButton(x4,y1,0.2f,0.1f,null,"Back",
                    null, delegate() { ctx.selWind = ctx.curWind; 
                    menuState = Context.LEVEL_MENU; }));

        if (ctx.selWind != ctx.curWind) {
            ctx.loadWind(ctx.selWind);
        }
    }

    /// <summary>
    /// Refreshes the strength and direction labels from the slider-driven fields.
    /// </summary>
    private void Weather2PanelUpdate(UIMenu uim) {
        foreach(GameObject g in uim.goList) {
            if (g.name == "Strength") {
                g.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Strenght: "+(int)strength+"%";
            }
            if (g.name == "Direction") {
                g.transform.GetChild(0).gameObject.GetComponent<Text>().text = "Direction: "+(int)dir+" degree";
            }
        }
    }
    /// <summary>
    /// Shows the selected wind's name and description. When the wind has a definition, it adds
    /// strength and direction sliders. Select commits selWind, the direction and the strength to
    /// ctx; Cancel reloads the committed wind.
    /// </summary>
    private void Weather2Panel(UIMenu uim) {
    
        // Without a wind, or while wind.loadFlag is 1, nothing is added, not even Cancel or
        // Select.
        if (ctx.wind == null) return;

        if (ctx.wind.loadFlag == 1) return;

        getLabelStyle().alignment = TextAnchor.UpperCenter;

        if (ctx.wind.ws != null) {   
            Debug.Log("111");
            string desc = "";
            // The description lines are joined, each ending in a newline.
            for (int i=0;i<ctx.wind.ws.description.Length;i++) {
                desc = desc + ctx.wind.ws.description[i] + "\n";
            }

            // creating wind
            if (ctx.wind.ws.winDef == null) {
                Debug.Log("222 "+ctx.wind.ws.name+desc);
                uim.goList.Add(ui.CreateText(0.1f,0.4f,0.8f,0.4f,null,ctx.wind.ws.name+desc));
            }
            else {
                uim.goList.Add(ui.CreateText(0.1f,0.05f,0.8f,0.4f,null,ctx.wind.ws.name+desc));
                float y = 0.4f;
                float dety = 0.01f;
                uim.goList.Add(ui.CreateText(0.35f,y-6*dety,0.3f,0.1f,"Strength","Strenght: "+(int)strength+"%" ));

                // GetStyle returns the skin's own style objects, so these assignments change every
                // immediate-mode slider drawn with this skin.
                GUIStyle svstyle = GUI.skin.GetStyle("horizontalSlider");

                GUIStyle svthstyle = GUI.skin.GetStyle("horizontalSliderThumb");
                svthstyle.fixedHeight = 0.03f;
                svthstyle.fixedWidth = 0.03f;
                svstyle.fixedHeight = 0.03f;

                // The slider runs from 0 to 1 and maps to 0 to 200 percent. The start value is
                // strength/200, so 100% is 0.5, and a value of 0.75 gives 150%.
                uim.goList.Add(ui.CreateSlider(0.1f,0.42f,0.8f,0.035f,"slider1",
                            null, strength/200f, delegate(float f) { 
                        foreach(GameObject g in uim.goList) {
                            if (g.name == "slider1") {
                                Slider s = g.transform.GetChild(0).gameObject.GetComponent<Slider>();
                                Debug.Log(" slider value="+s.value);
                                strength = s.value*200;
                                Debug.Log(" slider2 strength="+strength);
                            }
                        }
                    }));
                uim.goList.Add(ui.CreateText(0.06f,y+4*dety,0.1f,0.1f,null,"0%" ));
                uim.goList.Add(ui.CreateText(0.45f,y+4*dety,0.1f,0.1f,null,"100%" ));
                uim.goList.Add(ui.CreateText(0.85f,y+4*dety,0.1f,0.1f,null,"200%" ));
                //  now the direction
                uim.goList.Add(ui.CreateText(0.35f,y+(4+10)*dety,0.3f,0.1f,"Direction","Direction: "+(int)dir+" degree" ));
                uim.goList.Add(ui.CreateText(0f,y+(4+10)*dety,0.2f,0.1f,null,"-180 deg" ));
                uim.goList.Add(ui.CreateText(0.8f,y+(4+10)*dety,0.2f,0.1f,null,"180 deg" ));

                // Maps 0 to 1 onto -180 to 180 degrees with dir = (value - 0.5) × 360. For
                // example, 0.25 gives -90, under the "West" label, and the start value is (dir +
                // 180) / 360.
                uim.goList.Add(ui.CreateSlider(0.1f,y+(4+18)*dety,0.8f,0.035f,"slider2",
                            null, (dir+180)/360f, delegate(float f) { 
                        foreach(GameObject g in uim.goList) {
                            if (g.name == "slider2") {
                                Slider s = g.transform.GetChild(0).gameObject.GetComponent<Slider>();
                                dir = (s.value-0.5f)*180*2;
                                Debug.Log(" slider2 dir="+dir);
                            }
                        }
                    }));
                uim.goList.Add(ui.CreateText(0.06f,y+24*dety,0.1f,0.1f,null,"South" ));
                uim.goList.Add(ui.CreateText(0.25f,y+24*dety,0.1f,0.1f,null,"West" ));
                uim.goList.Add(ui.CreateText(0.45f,y+24*dety, 0.1f,0.1f,null,"North" ));
                uim.goList.Add(ui.CreateText(0.65f,y+24*dety,0.1f,0.1f,null,"East" ));
                uim.goList.Add(ui.CreateText(0.85f,y+24*dety,0.1f,0.1f,null,"South" ));
            }

        }
        uim.goList.Add(ui.CreateButton(0.14f,0.8f,0.2f,0.1f,null,"Cancel",
                    delegate() { 
                    ctx.loadWind(ctx.curWind); 
                    ctx.selWind = ctx.curWind; 
                    menuState = Context.LEVEL_MENU; }));

        // Commits the selection. For example, 150% strength becomes windCoef 1.5. The wind is then
        // reloaded with these values.
        uim.goList.Add(ui.CreateButton(0.64f,0.8f,0.2f,0.1f,null,"Select",
                    delegate() { 
                ctx.curWind = ctx.selWind;
                ctx.windDir = dir;
                ctx.windCoef = strength/100f;

                ctx.loadWind(ctx.curWind);
                menuState = Context.LEVEL_MENU; }));
    }

    /// <summary>
    /// Copy of the skin's Label style with white normal and hover text.
    /// </summary>
    private GUIStyle getLabelStyle() {

        GUIStyle demo = new GUIStyle(GUI.skin.GetStyle("Label"));
        demo.normal.textColor = new Color(1f,1f,1f,1f);
        demo.hover.textColor = new Color(1f,1f,1f,1f);

        return demo;

    }

    /// <summary>
    /// Copy of the skin's Label style with yellow normal and hover text.
    /// </summary>
    private GUIStyle getLabelStyle1() {

        GUIStyle demo = new GUIStyle(GUI.skin.GetStyle("Label"));
        demo.normal.textColor = new Color(1f,1f,0f,1f);
        demo.hover.textColor = new Color(1f,1f,0f,1f);

        return demo;

    }

    /// <summary>
    /// Clamps f to the range 0 to 1 and scales it by the Context design width. For example, 1.3
    /// clamps to 1 and returns the full width.
    /// </summary>
    private float getX(float f) {
        if (f < 0) {
            f=0f;
        }
        if (f > 1f) {
            f=1f;
        }
        return Context.getDesignWidth()*f;
    }

    /// <summary>
    /// Clamps f to the range 0 to 1 and scales it by the Context design height.
    /// </summary>
    private float getY(float f) {
        if (f < 0) {
            f=0f;
        }
        if (f > 1f) {
            f=1f;
        }
        return Context.getDesignHeight()*f;
    }
}

//part of VPro

using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;

using com.evnero.loaders.ac3d;


//!!!!!!!!!!!!!!!
//published version - enables web downloads

public class ImportMenu : MonoBehaviour
{
        /// <summary>
        /// Sizes the mn array; only mn[0] is created in Start, and OnGUI drives only mn[0].
        /// </summary>
        int menuNum = 4;
        /// <summary>
        /// Passed to mn[0].update as an int on every OnGUI call; Start sets it to 1.
        /// </summary>
        float menuState = 1;
    string inText1 = "http://downloads.example/Test1/Lazybee.zip";
        string inText="";
        string url="";
        string zipName="";
        /// <summary>
        /// Set by the Import handler to "Loading: " plus the URL, then shown by menuMainUpdate
        /// together with the tick counter while the job runs.
        /// </summary>
        string loadtext="";


    void Awake()
    { 
    }

    /// <summary>
    /// Re-read from Context.getContext() in Start, Update and OnGUI; Start and Update return early
    /// when it is null.
    /// </summary>
    private Context ctx;
        private Vector3 pos;
        private bool exitFlag = false;
        /// <summary>
        /// Non-null only while an import is running; menuMainUpdate polls it and sets it back to
        /// null when it finishes, which lets a new import start.
        /// </summary>
        private Job myJob;
        /// <summary>
        /// Recomputed each time menuMain builds the menu, from the purchase count, the app type and
        /// the importIsFree flag.
        /// </summary>
        bool importEnabled = true;
        /// <summary>
        /// Stays null when CreateUI reports failure, and in that case the menu array is never
        /// built.
        /// </summary>
        UIUtil ui = null;
        UIMenu[] mn;
        /// <summary>
        /// light and sky are looked up lazily by OnPreCull rather than in Start.
        /// </summary>
        GameObject light;
        TOD_Sky sky;

    void Start()
    {
            ctx = Context.getContext();
            if (ctx == null)
            {
                return ;
            }

            // The model's Rigidbody is made kinematic and its AudioSource muted, so it neither
            // moves under physics nor makes sound while this menu is shown.
            ctx.instantiateLandscape();
            if (ctx.model != null)
            {
                Rigidbody rd = ctx.model.GetComponent<Rigidbody>();
                if (rd != null) rd.isKinematic = true;

                if (ctx.model.GetComponent<AudioSource>() != null)
                    ctx.model.GetComponent<AudioSource>().mute = true;
            }

            Debug.Log("MainMenu PurchaseMenu.modelTypeStart=" + PurchaseMenu.modelTypeStart + " PurchaseMenu.landTypeStart=" + PurchaseMenu.landTypeStart);
            ctx.getLandGameItem(ctx.curLandscape);

            //install UI
            ui = new UIUtil();
            // Any positive return value is treated as failure; zero or a negative value lets the
            // menu be built.
            float r = ui.CreateUI();
            if (r > 0)
            {
                Debug.Log("Unable to init UI - state=" + ui.state);
                ui = null;
                return;
            }
            Debug.Log("UI Created");
            mn = new UIMenu[menuNum];
            // The menu builds its objects through menuMain and is refreshed through
            // menuMainUpdate.
            mn[0] = new UIMenu(1, menuMain, menuMainUpdate, null);

            menuState = 1;
    }

    //===================================================================

    void Update()
    {
            ctx = Context.getContext();
            if (ctx == null)
            {
                return;
            }

            // Keeps addMan ticking with the frame time while the import screen is open.
            ctx.addMan.Update(Time.deltaTime, Context.LEVEL_PLAY, false);

            // Escape returns to the main menu level from any state, including while a job is
            // running.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Debug.Log("esc to main");
                UnityEngine.Application.LoadLevel(Context.LEVEL_MENU);
            }
    }

    /// <summary>
    /// Counts menuMainUpdate calls while a job is unfinished and is shown in angle brackets after
    /// loadtext, e.g. "Loading: &lt;url&gt; &lt;12&gt;"; it is only ever incremented here.
    /// </summary>
    int loadTicks;
    /// <summary>
    /// Polls the import job on each menu update and does nothing when no job is running.
    /// </summary>
    void menuMainUpdate(UIMenu uim)
        {
            if (myJob == null)
            {
                return ;
            }
            // On success (retCode 0) the current model selection is copied into PurchaseMenu's
            // static fields and the purchase level is loaded; any other code shows an error in
            // text3 and makes the Import button clickable again.
            if (myJob.Finish())
            {
                Debug.Log("load retCode=" + myJob.retCode);
                if (myJob.retCode == 0)
                {
                    PurchaseMenu.gInd = ctx.curModel;
                    PurchaseMenu.gItems = ctx.modelItems;
                    PurchaseMenu.type = 0;
                    PurchaseMenu.modelTypeStart = ctx.getModelGameItem(ctx.curModel).mType;
                    UnityEngine.Application.LoadLevel(Context.LEVEL_PURCHASE);
                }
                else
                {
                    uim.setTText("text3","Error loading");
                    uim.getButtonObject("Import").interactable=true;
                }
                // Clearing the job stops further polling, so the result is handled exactly once.
                myJob = null;
            }
            else
            {
                uim.setTText("text3", loadtext +" <"+loadTicks+">");
                loadTicks++;
            }
        }

    /// <summary>
    /// Until sky is found, each call only tries the lookups and returns; after that, each call
    /// hides the directional light and scales and centres the sky dome on this camera.
    /// </summary>
    protected void OnPreCull()
    {
            if (ctx == null)
            {
                return;
            }
            // If ctx.skyDome is null, sky stays null and the lookup repeats on every cull.
            if (sky == null)
            {
                if (ctx.skyDome != null)
                    sky = ctx.skyDome.GetComponent<TOD_Sky>();

                light = GameObject.Find("DirectionalLight");
                return;
            }
            light.active = false;

            // The scale is kept just under the camera's far clip distance, e.g. a farClipPlane of
            // 1000 gives a uniform scale of 950.
            float sf = 0.95f * gameObject.GetComponent<Camera>().farClipPlane;
            sky.transform.localScale = new Vector3(sf, sf, sf);
            sky.transform.position = transform.position;
    }

    /// <summary>
    /// Drives the menu on every GUI event using the current menuState.
    /// </summary>
    void OnGUI()
    {
            ctx = Context.getContext();
            mn[0].update((int)menuState);
    }


    /// <summary>
    /// Builds the import screen; every created object is added to uim.goList, and some get names so
    /// later code can find them.
    /// </summary>
    void menuMain(UIMenu uim)
    {
            importEnabled = true;

            // Import is disabled when nothing has been purchased in an APP_IAP build; an
            // importIsFree value of 1 overrides that.
            if (ctx.totalPurchased == 0 && ctx.appType == Context.APP_IAP)
                importEnabled = false;

            if (ctx.importIsFree == 1) importEnabled = true;


            string s = "You can make new models using EvneRo for Windows:";
            uim.goList.Add(ui.CreateImage(0.05F, 0.05F, 0.9F, 0.25F, null, new UIStyle(null,null,"SpriteWBTrans0")));
            uim.goList.Add(ui.CreateText(0.05F, 0.06F, 0.9F, 0.15F, "toptext", s));
            // Named "topbutton" (and its text "toptext") so that the listver command can hide both
            // later.
            uim.goList.Add(ui.CreateButton(0.3F, 0.2F, 0.4F, 0.08F, "topbutton", "EvneRo RC Flight Simulator", () =>
            {
                Context.ScreenVisit("Import:EvneRoURL", "");
                UnityEngine.Application.OpenURL("http://downloads.example");
            }));

            s = "Importing extra models is easy, just read the instructions:";
            uim.goList.Add(ui.CreateImage(0.05F, 0.35F, 0.9F, 0.25F, null, new UIStyle(null,null,"SpriteWBTrans0")));
            uim.goList.Add(ui.CreateText(0.05F, 0.36F, 0.9F, 0.15F, null, s));
            uim.goList.Add(ui.CreateButton(0.3F, 0.5F, 0.4F, 0.08F, null, "Import Models Instructions", () =>
            {
                Context.ScreenVisit("Import:ModelsURL", "");
                UnityEngine.Application.OpenURL("http://downloads.example/models1.html");
            }));

           
            // s is the status label text and s1 the input placeholder; both switch to the disabled
            // wording when import is off.
            s = "Import Models:";
            string s1 = "Enter Model Import URL:";
            if (!importEnabled)
            {
                s = "Important: Any stock model purchase fully enables Import User Models !!!";
                s1 = "Import User Models Disabled";
            }
            // Named "text3": menuMainUpdate and the Import handler write progress, errors and
            // diagnostics into this label through setTText.
            GameObject go1 = ui.CreateText(0.05F, 0.65F, 0.9F, 0.1F, "text3", s);
            uim.goList.Add(go1);
            if (!importEnabled)
            {
                // Shows the disabled notice in yellow.
                go1.GetComponentInChildren<Text>().color = new Color (1F,1F,0F,1F);
            }

            // The change callback is empty; the field's text is read only when Import is pressed,
            // through inf.
            GameObject inputObject = ui.CreateInput(0.1F, 0.76F, 0.8F, 0.06F, null, null, null, (string ss) =>
            {

            });
            inputObject.GetComponentInChildren<InputField>().lineType = InputField.LineType.SingleLine;

            InputField inf = inputObject.GetComponentInChildren<InputField>();
            // inputTexts[0] is the first Text under the input field; it receives s1 here and is
            // reset after every Import press.
            Text[] inputTexts = inf.gameObject.GetComponentsInChildren<Text>();
            if (inputTexts[0].name == "Placeholder")
            {
                inputTexts[0].text = s1;
            }
            else
            {
                inputTexts[0].text = s1;
            }

            uim.goList.Add(inputObject);
      

            // Returns to the main menu level.
            uim.goList.Add(ui.CreateButton(0.1F, 0.85F, 0.2F, 0.08F, null, "Back", () =>
            {
                UnityEngine.Application.LoadLevel(Context.LEVEL_MENU);
            }));

            // Named "Import" so that menuMainUpdate and this handler can find it and toggle
            // interactable around a running job.
            uim.goList.Add(ui.CreateButton(0.7F, 0.85F, 0.2F, 0.08F, "Import", "Import", () =>
            {
                // The raw field text is reported through ScreenVisit before it is trimmed or
                // checked.
                string intext=inf.text;
                Context.ScreenVisit("Import:ImportField", intext);
                // The checks form one else-if chain: the five-character code and the setpurch,
                // addtest1, addtest2 and listver commands are tested before importEnabled, so they
                // work even when import is disabled, and only the remaining input is treated as a
                // URL.
                if (intext!=null) {
                    intext = intext.Trim();
                    Debug.Log ("intext="+inf.text);
                    
                    // testPurchase is reset to 0 on every press, so it stays 1 only while the last
                    // entry was the matching code.
                    ctx.testPurchase = 0;
                    // Any five-character entry ends here: it clears ctx.test and never reaches the
                    // URL branches; only the exact characters compared below set testPurchase and
                    // purchaseEnabled.
                    if (intext.Length == 5)
                    {                    
                        ctx.test = 0;
                        if (intext[4] == '2' && intext[3] == '7' && intext[2] == '1' && intext[1] == '5' && intext[0]=='t')
                        {
                            ctx.testPurchase = 1;
                            ctx.purchaseEnabled = true;
                        }
                    }
                    else if (intext.IndexOf("setpurch") >= 0)
                    {
                        // Shows the current purchase count, use time and the current model's
                        // importedContent before anything is changed.
                        uim.setTText("text3",  "1 purch=" + ctx.totalPurchased+" tme="+ctx.getTotalUseTime()+" ic="+ctx.getModelGameItem(ctx.curModel).importedContent);

                        ctx.totalPurchasedTest = 1;
                        ctx.totalPurchasedValue = 0;
                        intext = intext.Trim();
                        string[] words = intext.Split(' ');
                        // Parse errors are swallowed, so values keep their defaults or a partial
                        // result: "setpurch 2" sets the test value to 2, then fails on the missing
                        // third word and leaves the value at 0.
                        try
                        {
                            ctx.totalPurchasedTest = int.Parse(words[1]);
                            ctx.totalPurchasedValue = int.Parse(words[2]);
                        }
                        catch (System.Exception ist)
                        {
                            ;
                        }
                        if (ctx.totalPurchasedTest == 2)
                            ctx.purchaseEnabled = true;

                        if (ctx.totalPurchasedTest == 3)
                            ctx.purchaseEnabled = false;

                        Debug.Log("setpurch " + ctx.totalPurchasedTest + " " + ctx.totalPurchasedValue+" ctx.totalPurchased=" + ctx.totalPurchased+" totTime "+ctx.addTestTotalTime+
                            " total purch set to "+ctx.addTestTotalPurch+ " Restart the app to revert to expected runtime add behavior");

                    }
                    else if (intext.IndexOf("addtest1") >= 0)
                    {
                        uim.setTText("text3",  "1 purch=" + ctx.totalPurchased+" tme="+ctx.getTotalUseTime()+" ic="+ctx.getModelGameItem(ctx.curModel).importedContent);
                        ctx.addTest = 1;

                        ctx.addTestTotalTime = ctx.getTotalUseTime();
                        ctx.addTestTotalPurch = ctx.totalPurchased;
                        intext = intext.Trim();
                        string[] words = intext.Split(' ');
                        try
                        {
                            ctx.addTestTotalTime = int.Parse(words[1]);
                            ctx.addTestTotalPurch = int.Parse(words[2]);
                        }
                        catch (System.Exception ist)
                        {
                            ;
                        }

                        Debug.Log("1 testing adds enabled. totTime set to "+ctx.addTestTotalTime+
                            " total purch set to "+ctx.addTestTotalPurch +" Restart the app to revert to expected runtime add behavior");
                    }
                    else if (intext.IndexOf("addtest2") >= 0)
                    {
                        uim.setTText("text3", "2 purch=" + ctx.totalPurchased + " tme=" + ctx.getTotalUseTime() + " ic=" + ctx.getModelGameItem(ctx.curModel).importedContent);
                        ctx.addTest = 2;

                        ctx.addTestTotalTime = ctx.getTotalUseTime();
                        ctx.addTestTotalPurch = ctx.totalPurchased;
                        intext = intext.Trim();
                        string[] words = intext.Split(' ');
                        try
                        {
                            ctx.addTestTotalTime = int.Parse(words[1]);
                            ctx.addTestTotalPurch = int.Parse(words[2]);
                        }
                        catch (System.Exception ist)
                        {
                            ;
                        }

                        Debug.Log("2 testing adds enabled. totTime set to " + ctx.addTestTotalTime +
                            " total purch set to " + ctx.addTestTotalPurch + " Restart the app to revert to expected runtime add behavior");
                    }
                    else if (intext.IndexOf("listver") >= 0)
                    {
                        intext = intext.Trim();
                        string s2 = "AV=" + Application.version + " UV=" + Application.unityVersion+" "+ctx.modelAndAppType+
                            "\nApp identifier="+ctx.appIdentifier+" name="+Application.productName+ "\n" +
                            ctx.modelList + " " + ctx.landscapeList + "\n" + ctx.webAddress+
                            "\ntotPurch="+ctx.totalPurchased+" totTime="+ctx.getTotalUseTime();
                        uim.goList.Add(ui.CreateText(0.05F, 0.01F, 0.9F, 0.35F, "toptext1", s2));
                        uim.getTextObject("toptext").gameObject.SetActive(false);
                        uim.getButtonObject("topbutton").gameObject.SetActive(false);
                    }
                    else if (!importEnabled)
                    {
                        uim.setTText("text3", "Import Disabled. Any stock model purchase fully enables Import User Models.");
                    }
                    else if (!(intext.StartsWith("http://") || intext.StartsWith("https://")))
                    {
                        uim.setTText("text3", "Malformed URL: " + intext);
                        intext = "";
                        Debug.Log ("intext not start with http or https");
                    }
                    else if (intext.Length > 0) {
                        Debug.Log ("load " + intext);
                        loadtext = "Loading: " + intext;
                        uim.getButtonObject("Import").interactable=false;

                        myJob = new Job();
                        myJob.setURL(intext);
                        myJob.Start();
                    }
                    // After every press, whichever branch ran, the field is cleared and the
                    // placeholder text is restored to s1.
                    intext = "";
                    Debug.Log("clear intext");
                    inf.text = "";
                    if (inputTexts[0].name == "Placeholder")
                    {
                        inputTexts[0].text = s1;
                    }
                    else
                    {
                        inputTexts[0].text = intext;
                    }
                }
            }));

            // When import is disabled the Import button is only greyed; it stays clickable, and
            // its handler then shows the disabled message.
            if (!importEnabled)
            {
                UIStyle nu = new UIStyle();

                Color cl = nu.buttonImageColor;
                uim.getButtonObject("Import").image.color = new Color (0.1F,0.1F,0.1F,0.4F);
                cl = nu.buttonTextColor;
                cl.a *= 1F;
                uim.getButtonObject("Import").GetComponentInChildren<Text>().color = new Color (0.1F,0.1F,0.1F,1F);
            }
    }

    //===================================================================
}

/// <summary>
/// Downloads a model zip, or a .lst list of zip URLs, into the user models folder, extracts it,
/// checks that it has a model folder with params.txt, and reports the result in retCode for the
/// menu to read.
/// </summary>
public class Job : ThreadedJob
    {

        AC3DModel model = null;
        /// <summary>
        /// Result read by menuMainUpdate: 0 means success, 1 a failed or badly formatted zip or an
        /// unknown extension, 2 a params.txt with no main folder, 3 an unreadable params.txt, and 4
        /// an unreadable list or an exception.
        /// </summary>
        public float retCode = 0;

        Context ctx;
        string path = "";
        string url = "";
        public string zipFileName = "";
        public string dirFileName = "";

        public string modelFileName = "body.ac";
        public string modelPath = "A10 Warthog/data/";
        public string logData = "";
    /// <summary>
    /// Collects every message passed to Log, in order, as well as sending it to the Unity console.
    /// </summary>
    public List<string> tlist = new List<string>();
    public Job()
    {
        tlist = new List<string>();
    }
        private void Log(String s)
        {
            tlist.Add(s);
            Debug.Log(s);
        }

        /// <summary>
        /// Builds the target folder as persistentDataPath/userModels/ and creates it; later code
        /// relies on the trailing slash when it appends file names directly to path.
        /// </summary>
        protected override void OnStart()
        {
            Log("Import Started");
            ctx = Context.getContext();

            path = UnityEngine.Application.persistentDataPath + "/" + ctx.userModels + "/";
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void setURL(String u)
        {
            url = u;
        }

        /// <summary>
        /// retCode starts at 1, so any early return reports failure until a branch sets it
        /// explicitly.
        /// </summary>
        protected override void ThreadFunction()
        {
            try
            {
                retCode = 1;

                // A slash at index 0 returns with code 1; when there is no slash at all, webDir
                // stays empty and zipFileName keeps its previous value.
                int ind = url.LastIndexOf('/');
                if (ind == 0) return;

                string webDir = "";
                string zipName = "";

                if (ind > 0)
                {
                    webDir = url.Substring(0, ind);
                    zipFileName = url.Substring(ind + 1);
                    Debug.Log("url=" + url + " zipName=" + zipFileName);
                }

                // Takes the last four characters, lowercased, e.g. ".../Lazy.ZIP" gives ".zip"; a
                // name shorter than four characters throws, and the handler below turns that into
                // code 4.
                string extent = zipFileName.Substring(zipFileName.Length - 4).ToLower();
                retCode = 0;

                if (extent == ".zip")
                {
                    Log("Model zip file URL=" + url);

                    // The zip must hold a model folder with its params.txt.
                    string[] names = loadZip(webDir, zipFileName);
                    // The zip counts as valid only if some entry ends in "/params.txt", i.e. sits
                    // inside a folder: "Bee/params.txt" passes, while a root-level "params.txt"
                    // gives code 1.
                    if (names == null || Array.FindIndex(names, n => n.EndsWith("/params.txt")) < 0) retCode = 1;
                    return;
                }


                //if doing a list.lst file, then read and process its contents rather than loading a zip
                if (extent == ".lst")
                {
                    string[] words = null;
                    Log("List (.lst) file URL=" + url);


                    // Each line of the list is "zipURL" or "zipURL key value"; the optional pair
                    // is written into the model's params.txt.
                    words = FileUtils.readWebFileLines(url);
                    if (words == null)
                    {
                        Debug.Log("reading web file=" + url + " failed - not found");
                    }
                    if (words == null)
                    {
                        retCode = 4f;
                        return;
                    }
                    for (int j = 0; j < words.Length; j++)
                    {
                        Log("Line #" + j + " line=" + words[j]);
                        words[j] = words[j].Trim();
                        string[] lineWords = words[j].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (lineWords.Length >= 1)
                        {
                            Debug.Log("Processing Line#=" + j + " words[0]=" + lineWords[0]);
                            ind = lineWords[0].LastIndexOf('/');
                            // A URL starting with its only slash stops the whole list, not just
                            // this line; lines with no slash are skipped without a message.
                            if (ind == 0)
                            {
                                Debug.Log("Line#=" + j + " skipped  line=" + words[j]);
                                break;
                            }

                            string[] names = null;
                            if (ind > 0)
                            {
                                webDir = lineWords[0].Substring(0, ind);
                                zipName = lineWords[0].Substring(ind + 1);
                                Log("Loading model zip url=" + webDir + " zip name=" + zipName);
                                names = loadZip(webDir, zipName);
                                // A zip that fails to download, validate or extract aborts the
                                // remaining lines with code 1.
                                if (names == null)
                                {
                                    retCode = 1f;
                                    return;
                                }

                                //newly loaded dirs and last folder
                                int p = -1;
                                string dirName = null;
                                // Finds the first entry containing "params.txt" and takes the
                                // folder before its separator: "Bee/params.txt" gives p=4 and
                                // dirName "Bee"; "Bee/data/params.txt" gives "Bee/data".
                                for (int i = 0; i < names.Length; i++)
                                {
                                    p = names[i].IndexOf("params.txt");
                                    if (p >= 0)
                                    {
                                        // p of 0 means params.txt sits at the zip root, so no
                                        // folder name is taken.
                                        if (p <= 0)
                                            break;

                                        dirName = names[i].Substring(0, p - 1);
                                        break;
                                    }
                                }

                                // p is still negative only when no entry contained params.txt (or
                                // the zip was empty); every extracted entry is then deleted and
                                // the list goes on to the next line.
                                if (p < 0)
                                {
                                    Log("*** Error 1: improper model folder format");
                                    for (int j1 = 0; j1 < names.Length; j1++)
                                    {
                                        FileUtils.DeleteFile(path, "", names[j1]);
                                    }
                                    retCode = 1f;
                                }
                                else if (p == 0)
                                {
                                    Log("*** Error 2: improper model folder format - no main folder");
                                    for (int j1 = 0; j1 < names.Length; j1++)
                                    {
                                        if (names[j1].EndsWith("/") || names[j1].EndsWith("\\"))
                                        {
                                            FileUtils.DeleteDir(path, names[j1]);
                                        }
                                        else
                                        {
                                            FileUtils.DeleteFile(path, "", names[j1]);
                                        }
                                    }
                                    retCode = 2f;
                                }
                                else if (p > 0 && lineWords.Length == 3 && dirName != null)
                                {
                                    //add param info to params.txt file
                                    Log("* Info 1: modifying params for dirName=" + dirName);
                                    string[] lines = FileUtils.ReadAllLines(path, dirName, "params.txt");
                                    if (lines == null)
                                    {
                                        Log("* Info 1:param lines is null for " + path + dirName);
                                        retCode = 3f;
                                    }
                                    else
                                    {
                                        string[] newLines = new string[lines.Length + 1];
                                        for (int pcnt = 0; pcnt < lines.Length; pcnt++)
                                        {
                                            newLines[pcnt + 1] = lines[pcnt];
                                        }
                                        newLines[0] = lineWords[1] + " " + lineWords[2];
                                        FileUtils.WriteAllLines(path, dirName, "params.txt", newLines);
                                    }
                                }
                            }
                        }
                    }
                }
                else retCode = 1;
            }
            catch (System.Exception e)
            {
                // Any exception in the download, parsing or extraction is logged and reported as
                // code 4.
                Log("*** Eror 3: Exception=" + e.Message);
                retCode = 4f;
            }
        }

        /// <summary>
        /// Returns the zip's entry names after download and extraction, or null when the name or an
        /// entry is rejected or extraction fails; names not ending in .zip also return null.
        /// </summary>
        string[] loadZip(string url, string zipFileName)
        {
            string[] dirFileName = null;

            if (zipFileName.Substring(zipFileName.Length - 4).ToLower() == ".zip")
            {
                // Rejects zip names that resolve outside the models folder, e.g. "../x.zip".
                if (!IsInsideFolder(path, zipFileName))
                {
                    Log("*** Error 5: loadZip invalid zip file name " + zipFileName);
                    return null;
                }

                // An existing file of the same name is reused without downloading again.
                if (!File.Exists(path + zipFileName))
                {
                    readWebFile(url + "/" + zipFileName, path + zipFileName);
                }

                dirFileName = Unzip(path, path + zipFileName);
                if (dirFileName != null)
                {
                    Log("*** Error 4: loadZip ret dirFileName=" + dirFileName.Length);

                }
                if (dirFileName == null)
                {
                    Log("*** Error 5: loadZip ret dirFileName is null");
                }

                //delete the zip file
                try
                {
                    FileUtils.DeleteFile(path, "", zipFileName);
                }
                catch (System.Exception e)
                {
                    Debug.Log("*** Error 6: loadZip exception " + e.ToString());
                }
            }
            return dirFileName;

        }



        /// <summary>
        /// After the job ends, the context reloads the downloaded models, and menuMainUpdate then
        /// reads retCode.
        /// </summary>
        protected override void OnFinish()
        {
            Log("Import Ended");
            ctx = Context.getContext();
            ctx.loadDownloadedModels();
        }

        protected override void OnAbort()
        {
            Log("*** Error 7: Job Aborted");
        }

        /// <summary>
        /// Both paths are made absolute and the root gets a trailing separator, so a sibling such
        /// as "models2" does not pass as inside "models"; with base "/d/models/", the name
        /// "../other/x" resolves to "/d/other/x" and returns false.
        /// </summary>
        private bool IsInsideFolder(string baseDir, string name)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// First lists and checks every entry name; a single entry resolving outside path returns
        /// null before anything is extracted, and only then does FastZip extract all entries.
        /// </summary>
        public string[] Unzip(string path, string zipFileName)
        {
            ZipFile zf = new ZipFile(zipFileName);
            List<string> names = new List<string>();
            try
            {
                foreach (ZipEntry entry in zf)
                {
                    names.Add(entry.Name);
                    if (!IsInsideFolder(path, entry.Name))
                    {
                        Log("*** Error 5: Unzip invalid entry name " + entry.Name);
                        return null;
                    }
                }
            }
            finally
            {
                // The first-pass archive is closed even when the check returns early.
                zf.Close();
            }

            FastZip fz = new FastZip();
            // Keeps folder-only entries, so the model folder structure is recreated exactly.
            fz.CreateEmptyDirectories = true;

            // A null filter extracts every entry.
            fz.ExtractZip(zipFileName, path, null);
            return names.ToArray();
        }

        //it will write the downloaded file to destinationFileName
        public void readWebFile(string url, string destinationFileName)
        {
            try
            {
                using (System.IO.Stream input = new System.Net.WebClient().OpenRead(url))
                using (System.IO.Stream output = new System.IO.FileStream(destinationFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                {
                    byte[] buffer = new byte[16384];
                    int bytes;
                    while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, bytes);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log("*** Error 8: readWebFile Exception " + e.Message);
            }


        }

    }

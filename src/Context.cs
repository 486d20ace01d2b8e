using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// The game's state, carried from scene to scene: the settings that the menus change (kept in
/// PlayerPrefs), the catalogue of models and fields, the current model and field in the scene, the
/// wind and the controls. It lives on an object of the loading scene that is kept on every load;
/// getContext() gives it to every script.
/// </summary>
public class Context : MonoBehaviour
{
    // Scenes, by build index; 0 is the loading scene.
    public const int LEVEL_MENU = 1;
    public const int LEVEL_PLAY = 2;
    public const int LEVEL_PURCHASE = 3;
    public const int LEVEL_SIGNIN = 4;
    public const int LEVEL_IMPORT = 5;
    public const int LEVEL_CONTROLLER_SETUP = 6;
    // Panels of the main menu (LEVEL_MENU is its main panel); all above 0.
    public const int LEVEL_CAMERA = 20;
    public const int LEVEL_WEATHER = 21;
    public const int LEVEL_WEATHER1 = 22;
    public const int LEVEL_CTLSETUP = 23;
    public const int LEVEL_CTLMODE = 24;
    public const int LEVEL_CTLSELECT = 25;
    public const int LEVEL_CTLSELECT1 = 26;
    public const int LEVEL_CTLHELP = 27;
    public const int LEVEL_SKILL = 28;
    public const int LEVEL_EXIT = 29;
    public const int LEVEL_REVIEW1 = 30;
    public const int LEVEL_REVIEW2 = 31;
    public const int LEVEL_REVIEW3 = 32;

    // Game kinds of a field (gType).
    public const int G_DEFAULT = 0;
    public const int G_BALPOP1 = 1;
    public const int G_BALPOP2 = 2;

    // Kinds of a field's ground (lType): a plain field, or a course of tiles.
    public const int L_DEFAULT = 0;
    public const int L_CUSTOM = 1;

    // App kinds (appType), the app's content (modelType) and the item kind of a field.
    public const int APP_IAP = 0;
    public const int APP_FULL = 1;
    public const int APP_ALL = 0;
    public const int APP_LANDSCAPE = 1;

    // Item states (GameItem.state): 1 is also "loaded" for GameItem, 4 a failed and 5 a needed
    // download, 7 read from the cache, 8 a downloaded bundle and 10 unzipped and loading.
    public const float ST_IN_STORE = 0;
    public const float ST_READY = 1;
    public const float ST_UPDATE = 2;
    public const float ST_DOWNLOADING = 3;
    public const float ST_DFAILED = 4;
    public const float ST_WAITING_TO_DOWNLOAD = 5;
    public const float ST_DOWNLOAD_CANCELLED = 6;
    public const float ST_DOWNLOADED = 7;
    public const float ST_UNZIPPING = 9;
    public const float ST_COMING_SOON = 11;
    public const float ORDER_PROGRESS = 1;
    // Image states (GameItem.showState): GameItem writes 0 loading, 1 ready and 3 failed.
    public const float IMG_EMPTY = 2;
    public const float IMG_FAILED = 3;

    public static bool debugFlag = false;
    public static bool boolTest1 = false;
    /// Set when the game can't start; the loading scene then quits.
    public static bool noStart = false;

    private static Context context;

    // Loading: 0 not started, 1 preloading, 2 preloaded (set by the loader's thread), 3 done.
    public int initState = 0;
    private ThreadedLoad loader;

    // The catalogue.
    public GameItem[] modelItems = new GameItem[0];
    public GameItem[] landItems = new GameItem[0];
    public Hashtable resourceTable = new Hashtable();
    public int curModel = 0;
    public int curLandscape = 0;
    public float mType = ModelControl.M_HELI;
    public float modelTransState = 0;
    public float gType = G_DEFAULT;
    public string[] optionLines;
    public string appID = "rcsim";
    public string modelList = "modelList.txt";
    public string landscapeList = "landscapeList.txt";
    public string userModels = "UserModels";
    public string platformName = "Android";
    public bool useContentFolders = true;
    public int appType = APP_IAP;
    public int modelType = APP_ALL;
    public int totalPurchased = 0;
    public float importIsFree = 0;
    public string appIdentifier { get { return Application.identifier; } }
    public string modelAndAppType { get { return "modelType=" + modelType + " appType=" + appType; } }
    // The import field's test commands set these; nothing reads them here.
    public int test = 0;
    public int totalPurchasedTest = 0;
    public int totalPurchasedValue = 0;
    public int addTest = 0;
    public float addTestTotalTime = 0;
    public float addTestTotalPurch = 0;
    public bool purchaseEnabled = true;
    public bool internetConnect = false;
    public bool internetConnectOld = false;
    public int dStarted = 0;
    public ArrayList bundleList = new ArrayList();
    public string bundleName = "model.unity3d";     // the file of a bundle model on the server
    /// The content and members server; the setting SIM_WEB_ADDRESS, else the stand-in on this machine.
    public string webAddress = "http://127.0.0.1:8765";

    // Members and test switches.
    public LicenseManager lm;
    public float membersFlag = 0;
    public float membersLogin = 0;
    public float signInMode = 0;
    public int testPurchase = 0;
    public int erasePurchases = 0;
    public int demoMode = 0;
    public bool deleteCache = false;
    // A bundle model reads its parameters again when it starts (from Resources or its params.txt).
    public bool forceLoadParams = false;
    // With crashTest any touch of the main rotor crashes the arcade helicopter, not just the floor.
    public bool crashTest = false;
    public bool standAloneRun = false;

    // The scene.
    public GameObject model;
    public GameObject modelObject;
    public GameObject landObject;
    public GameObject landscape;    // far scenery that the game camera carries along (none here)
    public GameObject skyDome;
    public GameObject mobj;
    private GameObject gameCamera;
    public float rotSpeed = 20;
    public float lakeLevel = 0;
    public float groundLevel = 0;
    public float groundDistance = 0;
    public float crashFlag = 0;
    public GameItem curItem;
    public bool fire = false;       // the arcade helicopter fires once when this is set
    public float modelUseTime = 0;  // seconds that the current model has moved
    public float throttleHold = 0;
    public float idleUp = 0;
    public float fps = 50;
    public float timeleft = 0;      // what is left of the frame-rate interval
    private float fpsAccum = 0;
    private int fpsFrames = 0;
    public float lType = L_DEFAULT;
    public float lakeLevelStart = 0;
    public Vector3 sectorStartPos = Vector3.zero;
    private int activeWaterId = 0;
    private GameContext gx = new GameContext();
    public Sprite reviewSprite;
    public Sprite youTubeSprite;
    public Font font1;

    // Menu settings, kept in PlayerPrefs.
    public float camMode = 1;
    public string camMode1 = "Pilot View";
    public string camMode2 = "Low View";
    public string camMode3 = "Cockpit";
    public string camMode4 = "Chase";
    public string camMode5 = "Ground View";
    public string camMode6 = "Low Ground View";
    public string camMode7 = "On Board";
    public string camMode8 = "Follow";
    public bool showCloseCam = false;
    public bool showWindsock = true;
    public float showControlSticks = 0;
    public float showInplaySticks = 1;
    public float isRecording = 0;
    public float showVideoChannel = 0;
    public float mainMenuSubmenu = 0;
    public float enableReveiwPrompt = 1;
    private float exitFlag = 0;

    // Wind.
    public Wind wind = new Wind();
    public int curWind = 0;
    public int selWind = 0;
    public float windDir = 0;
    public float windCoef = 1;
    public string[] wName = { "Calm", "Light Breeze", "Gentle Breeze", "Moderate Breeze", "Fresh Breeze", "Gusty",
        "Strong Gusts", "Turbulent", "Thermals", "Summer Day", "Autumn Day", "Winter Day", "Spring Day", "Storm", "Evening" };
    public string[] wScript = { "Calm", "LightBreeze", "GentleBreeze", "ModerateBreeze", "FreshBreeze", "Gusty",
        "StrongGusts", "Turbulent", "Thermals", "SummerDay3", "AutumnDay", "WinterDay", "SpringDay", "Storm", "Evening" };

    // Controls.
    public Controller ctl;
    public ControlerData cd = new ControlerData();
    public float controllerType = 0;
    public float controllerDataExist = 0;
    public int controlMode = 2;
    public int controlModeBoat = 6;
    public int curSkill = 1;
    public float curTouch = 2;
    public string sName1 = "Beginner";
    public string sName2 = "Intermediate";
    public string sName3 = "Expert";
    public float winFlag = 0;
    public float expo = -0.25f;
    public float deadBand = 0;

    private float useTime = 0;
    public AddManager addMan = new AddManager();

    public static Context getContext() { return context; }

    public static float getDesignWidth() { return 800; }
    public static float getDesignHeight() { return 600; }

    // Analytics: logged.
    public static void CustomEvent(string name, string value) { Debug.Log("Analytics event " + name + ": " + value); }
    public static void ScreenVisit(string screen, string detail) { Debug.Log("Analytics screen " + screen + ": " + detail); }
    public static void StoreOpened() { Debug.Log("Analytics store opened"); }

    void Awake()
    {
        context = this;
        DontDestroyOnLoad(gameObject);
        // The sky dome goes with the Context from scene to scene; the cameras carry it along.
        Transform sky = transform.Find("Sky Dome");
        if (sky != null) skyDome = sky.gameObject;
        string wa = Environment.GetEnvironmentVariable("SIM_WEB_ADDRESS");
        if (!string.IsNullOrEmpty(wa)) webAddress = wa;
        lm = new LicenseManager(this);
        loadSettings();
    }

    /// Preloads the stock content on a thread; the main menu loads when it is done.
    void Start()
    {
        initState = 1;
        loader = new ThreadedLoad();
        loader.setContext(this, getAPath());
        loader.Start();
    }

    void Update()
    {
        useTime += Time.unscaledDeltaTime;
        // The frame rate, averaged over half a second.
        timeleft -= Time.unscaledDeltaTime;
        fpsAccum += 1 / Time.unscaledDeltaTime;
        fpsFrames++;
        if (timeleft <= 0) {
            fps = fpsAccum / fpsFrames;
            timeleft = 0.5f;
            fpsAccum = 0;
            fpsFrames = 0;
        }
        handControls();
        lm.licenseTest(modelItems, landItems, Time.unscaledDeltaTime);
        if (initState == 3) followDownloads();
        if (initState == 2 && loader.Finish()) {
            initState = 3;
            if (!noStart) Application.LoadLevel(LEVEL_MENU);
        }
        if (wind != null) {
            wind.windDir = windDir;
            wind.windCoef = windCoef;
            wind.calcWind(Time.deltaTime);
        }
    }

    /// A crash pauses the game; every scene starts running again.
    void OnLevelWasLoaded(int level)
    {
        Time.timeScale = 1;
    }

    void OnApplicationQuit()
    {
        saveSettings();
    }

    //------------------------------------------------------------ settings
    private void loadSettings()
    {
        camMode = PlayerPrefs.GetFloat("camMode", camMode);
        curWind = (int)PlayerPrefs.GetFloat("curWind", curWind);
        selWind = curWind;
        windDir = PlayerPrefs.GetFloat("windDir", windDir);
        windCoef = PlayerPrefs.GetFloat("windCoef", windCoef);
        showWindsock = PlayerPrefs.GetFloat("showWindsock", 1) == 1;
        showCloseCam = PlayerPrefs.GetFloat("showCloseCam", 0) == 1;
        controllerType = PlayerPrefs.GetFloat("controllerType", controllerType);
        controlMode = (int)PlayerPrefs.GetFloat("controlMode", controlMode);
        controlModeBoat = (int)PlayerPrefs.GetFloat("controlModeBoat", controlModeBoat);
        curSkill = (int)PlayerPrefs.GetFloat("curSkill", curSkill);
        totalPurchased = PlayerPrefs.GetString("purchased", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        curTouch = PlayerPrefs.GetFloat("curTouch", curTouch);
        showInplaySticks = PlayerPrefs.GetFloat("showInplaySticks", showInplaySticks);
        cd.initCtlChans();
        string s = PlayerPrefs.GetString(cd.getKey(), "");
        if (s != "") {
            cd.fromString(s);
            controllerDataExist = 1;
            // A saved gamepad is used again when it is the chosen controller.
            if (controllerType == 1) cd.ctlConnected = 1;
        }
        loadWind(curWind);
    }

    /// The menu settings and the current model and field, kept for the next run.
    public void saveSettings()
    {
        PlayerPrefs.SetFloat("camMode", camMode);
        PlayerPrefs.SetFloat("curWind", curWind);
        PlayerPrefs.SetFloat("windDir", windDir);
        PlayerPrefs.SetFloat("windCoef", windCoef);
        PlayerPrefs.SetFloat("showWindsock", showWindsock ? 1 : 0);
        PlayerPrefs.SetFloat("showCloseCam", showCloseCam ? 1 : 0);
        PlayerPrefs.SetFloat("controlMode", controlMode);
        PlayerPrefs.SetFloat("controlModeBoat", controlModeBoat);
        PlayerPrefs.SetFloat("curSkill", curSkill);
        PlayerPrefs.SetFloat("curTouch", curTouch);
        PlayerPrefs.SetFloat("showInplaySticks", showInplaySticks);
        PlayerPrefs.SetFloat("totalUseTime", getTotalUseTime());
        if (modelItems.Length > 0) PlayerPrefs.SetString("curModel", modelItems[curModel].productIdentifier);
        if (landItems.Length > 0) PlayerPrefs.SetString("curLandscape", landItems[curLandscape].productIdentifier);
        PlayerPrefs.Save();
    }

    /// Whole seconds of use over every run.
    public float getTotalUseTime() { return Mathf.Floor(PlayerPrefs.GetFloat("totalUseTime", 0) + useTime); }

    public float getExitFlag() { return exitFlag; }

    //------------------------------------------------------------ the catalogue
    /// The stock content: the item lists of Assets/Resources, each item's folder with its
    /// productId, info (title, then description) and params, copied into the local content folder
    /// (aPath) where the game reads its files. Runs on the loader's thread.
    public void preloadFiles(string aPath)
    {
        try {
            optionLines = readResourceText("options");
            membersFlag = optionValue("membersFlag", membersFlag);
            appType = (int)optionValue("appType", appType);
            importIsFree = optionValue("importIsFree", importIsFree);
            modelItems = loadItems(aPath, "models/list", false);
            landItems = loadItems(aPath, "landscapes/list", true);
            if (modelItems.Length == 0 || landItems.Length == 0) {
                Debug.Log("Context: no stock models or fields");
                noStart = true;
                return;
            }
            loadDownloadedModels();
            curModel = indexOf(modelItems, PlayerPrefs.GetString("curModel", ""));
            curLandscape = indexOf(landItems, PlayerPrefs.GetString("curLandscape", ""));
            getProperLandscape();
        } catch (Exception e) {
            Debug.Log("Context: preload failed " + e);
            noStart = true;
        }
    }

    /// The value of an option line "key value", or the default.
    private float optionValue(string key, float dflt)
    {
        if (optionLines == null) return dflt;
        foreach (string line in optionLines) {
            string[] w = line.Trim().Split(' ');
            float f;
            if (w.Length > 1 && w[0] == key && float.TryParse(w[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) return f;
        }
        return dflt;
    }

    private static int indexOf(GameItem[] items, string id)
    {
        for (int i = 0; i < items.Length; i++) if (items[i].productIdentifier == id) return i;
        return 0;
    }

    private GameItem[] loadItems(string aPath, string listName, bool land)
    {
        List<GameItem> items = new List<GameItem>();
        string[] dirs = readResourceText(listName);
        if (dirs == null) return items.ToArray();
        foreach (string line in dirs) {
            string dir = line.Trim();
            if (dir.Length == 0 || dir.StartsWith("//")) continue;
            string res = listName.Substring(0, listName.LastIndexOf('/') + 1) + dir + "/";
            GameItem gi = new GameItem();
            gi.productIdentifier = readResourceText(res + "productId")[0].Trim();
            string[] info = readResourceText(res + "info");
            gi.title = info[0];
            gi.description = string.Join("\n", info, 1, info.Length - 1);
            gi.productLocation = res.TrimEnd('/');
            gi.path = gi.productLocation;
            gi.type = land ? APP_LANDSCAPE : 2;
            gi.localContent = 1;
            gi.importedContent = 0;
            gi.purchasedState = 1;
            gi.state = ST_READY;
            gi.loadMethod = 1;
            gi.appDataPath = aPath + "/";
            gi.modelDirName = gi.productIdentifier;
            gi.paramLines = readResourceText(res + "params");
            gi.loadParams();
            resourceTable[gi.productIdentifier] = res;
            copyResources(res, aPath + "/" + gi.productIdentifier, readResourceText(res + "files"));
            items.Add(gi);
        }
        return items.ToArray();
    }

    /// Copies the listed resource files of an item (paths under its folder) into its local folder.
    private void copyResources(string res, string folder, string[] files)
    {
        if (files == null) return;
        foreach (string f in files) {
            string name = f.Trim();
            if (name.Length == 0) continue;
            TextAsset ta = Resources.Load<TextAsset>(res + Path.ChangeExtension(name, null));
            if (ta == null) continue;
            string fn = folder + "/" + name;
            Directory.CreateDirectory(Path.GetDirectoryName(fn));
            File.WriteAllBytes(fn, ta.bytes);
        }
    }

    /// The lines of a text resource, or null.
    public string[] readResourceText(string name)
    {
        TextAsset ta = Resources.Load<TextAsset>(name);
        if (ta == null) return null;
        return ta.text.Replace("\r", "").Split('\n');
    }

    /// The local folder of the content.
    public string getAPath() { return persistentDataPath + "/" + appID; }

    public string persistentDataPath { get { return Application.persistentDataPath; } }

    /// A file of an item: from its local folder, else from the server (and then kept locally).
    public string[] getFile(string aPath, string webAddress, string appID, string productIdentifier, string productLocation, string fileName)
    {
        string fn = aPath + "/" + productIdentifier + "/" + fileName;
        if (File.Exists(fn)) return File.ReadAllLines(fn);
        string[] lines = FileUtils.readWebFileLines(webAddress + "/" + productLocation + "/" + fileName);
        if (lines != null) {
            Directory.CreateDirectory(Path.GetDirectoryName(fn));
            File.WriteAllLines(fn, lines);
        }
        return lines;
    }

    /// The second parameter file of an item: 2 is the collider body's ("objCol.txt").
    public string[] getSecondParamLines(int kind, GameItem gi)
    {
        if (kind != 2) return null;
        string fn = getAPath() + "/" + gi.productIdentifier + "/objCol.txt";
        return File.Exists(fn) ? File.ReadAllLines(fn) : null;
    }

    public bool isLowEnd() { return SystemInfo.systemMemorySize < 2048; }

    public GameItem getModelGameItem(int i) { return modelItems[i]; }
    public GameItem getLandGameItem(int i) { return landItems[i]; }

    /// Orders the items in place: those ready to use first, then the others, each in list order.
    public void reorder(GameItem[] items)
    {
        GameItem[] ready = Array.FindAll(items, gi => gi.state != ST_IN_STORE && gi.state != ST_COMING_SOON);
        GameItem[] rest = Array.FindAll(items, gi => gi.state == ST_IN_STORE || gi.state == ST_COMING_SOON);
        ready.CopyTo(items, 0);
        rest.CopyTo(items, ready.Length);
    }

    /// True when the field lets the model's kind use it.
    public static bool landFits(GameItem land, float kind)
    {
        if (kind == ModelControl.M_HELI) return land.landHeliFlag == 1;
        if (kind == ModelControl.M_PLANE) return land.landPlaneFlag == 1;
        if (kind == ModelControl.M_BOAT) return land.landBoatFlag == 1;
        if (kind == ModelControl.M_CAR) return land.landCarFlag == 1;
        return true;
    }

    /// Keeps the current field if the current model may use it, else takes the first that fits.
    public void getProperLandscape()
    {
        mType = modelItems[curModel].mType;
        if (landFits(landItems[curLandscape], mType)) return;
        for (int i = 0; i < landItems.Length; i++)
            if (landFits(landItems[i], mType)) { curLandscape = i; return; }
    }

    /// Keeps the current model if it may use the current field, else takes the first that does.
    public void getProperModel()
    {
        if (!landFits(landItems[curLandscape], modelItems[curModel].mType)) {
            for (int i = 0; i < modelItems.Length; i++)
                if (landFits(landItems[curLandscape], modelItems[i].mType)) { curModel = i; break; }
        }
        mType = modelItems[curModel].mType;
    }

    //------------------------------------------------------------ the store
    private string[] packOfferID = new string[0];
    private string[] packOfferTitle = new string[0];
    private bool[] packOffer = new bool[0];
    private float[] packOfferFlag = new float[0];

    private float internetCheckTime = -10;

    /// Whether the content server answers (asked again at most every 2 s).
    public void checkInternet()
    {
        if (Time.unscaledTime - internetCheckTime < 2 && internetCheckTime >= 0) return;
        internetCheckTime = Time.unscaledTime;
        internetConnect = FileUtils.readWebFileLines(webAddress + "/" + modelList) != null;
    }

    /// Adds the server's models and fields that the catalogue lacks, as items in the store.
    public void loadContent()
    {
        modelItems = addServerItems(modelItems, modelList, false);
        landItems = addServerItems(landItems, landscapeList, true);
    }

    /// Reads the server's lists again; true when that added items.
    public bool reloadContent()
    {
        int n = modelItems.Length + landItems.Length;
        loadContent();
        return modelItems.Length + landItems.Length != n;
    }

    private GameItem[] addServerItems(GameItem[] items, string list, bool land)
    {
        Hashtable ht = new UpdateProducts().parseLines(FileUtils.readWebFileLines(webAddress + "/" + list));
        if (ht == null) return items;
        List<GameItem> all = new List<GameItem>(items);
        List<string> ids = new List<string>();
        foreach (string id in ht.Keys) ids.Add(id);
        ids.Sort(StringComparer.Ordinal);
        foreach (string id in ids) {
            if (GameItem.getItemById(items, id) != null) continue;
            GameItem gi = new GameItem();
            gi.productIdentifier = id;
            gi.productLocation = (string)ht[id];
            string[] info = FileUtils.readWebFileLines(webAddress + "/" + gi.productLocation + "/info.txt");
            gi.title = info != null ? info[0] : id;
            gi.description = info != null ? string.Join("\n", info, 1, info.Length - 1) : "";
            gi.type = land ? APP_LANDSCAPE : 2;
            // Its cache: GameItem saves the download as appID/id/Archive.zip under persistentDataPath,
            // unzips it in appDataPath + modelDirName and deletes appDataPath + that name.
            gi.appDataPath = persistentDataPath + "/";
            gi.modelDirName = appID + "/" + id;
            gi.formattedPrice = AppStore.Price(id);
            // A bought item is downloaded (or read from the cache); the others are in the store.
            gi.purchasedState = isPurchased(id) ? 1 : 0;
            gi.state = gi.purchasedState == 1 ? ST_WAITING_TO_DOWNLOAD : ST_IN_STORE;
            gi.paramLines = FileUtils.readWebFileLines(webAddress + "/" + gi.productLocation + "/params.txt");
            gi.loadParams();
            // A model whose params say "loadMethod 0" comes as an asset bundle; the others as a zip.
            gi.loadMethod = gi.getParamNum("loadMethod", 0) == 0 ? 0 : 1;
            all.Add(gi);
        }
        return all.ToArray();
    }

    /// Starts the download of an item that waits for one (one at a time), unzips a downloaded item
    /// that is selected, and reads the parameters of an item that its download made ready.
    private void followDownloads()
    {
        foreach (GameItem gi in allItems()) {
            if (gi.state == ST_WAITING_TO_DOWNLOAD && dStarted == 0) {
                gi.state = ST_DOWNLOADING;
                gi.productFormat = gi.loadMethod == 0 ? "a" : "z";
                // The item's cache folder, where GameItem keeps what it downloads.
                Directory.CreateDirectory(gi.appDataPath + gi.modelDirName);
                StartCoroutine(gi.webDownloadOrLoadFile(webAddress, appID, gi.loadMethod == 0 ? bundleName : "Archive.zip", 2));
            }
            // A bundle downloaded (8) or read from the cache gives its prefabs and is ready.
            if (gi.loadMethod == 0 && (gi.state == 8 || gi.state == ST_DOWNLOADED)) gi.loadGameObject();
            if (gi.state == ST_UNZIPPING) {
                string folder = gi.appDataPath + gi.modelDirName;
                if (!Directory.Exists(folder + "/data")) new FastZip().ExtractZip(folder + "/Archive.zip", folder, null);
                gi.paramLines = File.ReadAllLines(folder + "/params.txt");
                gi.loadParams();
                gi.state = 10;
            }
            if (gi.state == ST_READY && gi.paramLines == null && File.Exists(gi.appDataPath + gi.modelDirName + "/params.txt")) {
                gi.paramLines = File.ReadAllLines(gi.appDataPath + gi.modelDirName + "/params.txt");
                gi.loadParams();
            }
        }
    }

    private GameItem[] allItems()
    {
        GameItem[] all = new GameItem[modelItems.Length + landItems.Length];
        modelItems.CopyTo(all, 0);
        landItems.CopyTo(all, modelItems.Length);
        return all;
    }

    /// The user's imported models (each a folder of persistentDataPath/userModels with its
    /// params.txt) join the model list, ready; a folder already listed is not added again.
    public void loadDownloadedModels()
    {
        string root = persistentDataPath + "/" + userModels + "/";
        if (!Directory.Exists(root)) return;
        List<GameItem> all = new List<GameItem>(modelItems);
        string[] dirs = Directory.GetDirectories(root);
        Array.Sort(dirs, StringComparer.Ordinal);
        foreach (string dir in dirs) {
            string name = Path.GetFileName(dir);
            if (!File.Exists(dir + "/params.txt") || GameItem.getItemById(modelItems, userModels + "." + name) != null) continue;
            GameItem gi = new GameItem();
            gi.productIdentifier = userModels + "." + name;
            gi.productLocation = dir;
            gi.title = name;
            gi.description = "Imported model";
            gi.type = 3;
            gi.importedContent = 1;
            gi.localContent = 1;
            gi.purchasedState = 1;
            gi.state = ST_READY;
            gi.loadMethod = 1;
            gi.appDataPath = root;
            gi.modelDirName = name;
            gi.paramLines = File.ReadAllLines(dir + "/params.txt");
            gi.loadParams();
            all.Add(gi);
        }
        modelItems = all.ToArray();
    }

    public void resetOrderFlag(GameItem[] items)
    {
        foreach (GameItem gi in items) gi.orderState = 0;
    }

    /// The next item (index) of the kind (0 models, 1 fields) and category, after cur, wrapping round.
    public static int getNext(GameItem[] items, int cur, int type, int category)
    {
        for (int k = 1; k <= items.Length; k++) {
            int i = ((cur + k) % items.Length + items.Length) % items.Length;
            if (inCategory(items[i], type, category)) return i;
        }
        return Math.Max(cur, 0);
    }

    /// The previous item of the kind and category, before cur, wrapping round.
    public static int getPrev(GameItem[] items, int cur, int type, int category)
    {
        for (int k = 1; k <= items.Length; k++) {
            int i = ((cur - k) % items.Length + items.Length) % items.Length;
            if (inCategory(items[i], type, category)) return i;
        }
        return Math.Max(cur, 0);
    }

    /// Models: category is the model kind. Fields: 1 planes and helicopters, 2 helicopters only,
    /// 3 boats, 4 cars.
    private static bool inCategory(GameItem gi, int type, int category)
    {
        if (type == 0) return gi.mType == category;
        if (category == 1) return gi.landPlaneFlag == 1;
        if (category == 2) return gi.landHeliFlag == 1 && gi.landPlaneFlag != 1;
        if (category == 3) return gi.landBoatFlag == 1;
        return gi.landCarFlag == 1;
    }

    /// The pack offers of the server (Packages/offers.txt: "id title" a line).
    public void loadPackOffers()
    {
        string[] lines = internetConnect ? FileUtils.readWebFileLines(webAddress + "/Packages/offers.txt") : null;
        if (lines == null) lines = new string[0];
        packOfferID = new string[lines.Length];
        packOfferTitle = new string[lines.Length];
        packOffer = new bool[lines.Length];
        packOfferFlag = new float[lines.Length];
        for (int i = 0; i < lines.Length; i++) {
            string[] w = lines[i].Trim().Split(new[] { ' ' }, 2);
            packOfferID[i] = w[0];
            packOfferTitle[i] = w.Length > 1 ? w[1] : w[0];
            packOffer[i] = true;
            packOfferFlag[i] = 1;
        }
    }
    public string[] getPackOfferID() { return packOfferID; }
    public string[] getPackOfferTitle() { return packOfferTitle; }
    public bool[] getPackOffer() { return packOffer; }
    public float[] getPackOfferFlag() { return packOfferFlag; }
    public void setPackOffer(int i, bool shown) { packOffer[i] = shown; }

    /// 2 shows the prices, 0 hides them (no store to buy from).
    public float showPrices() { return purchaseEnabled && internetConnect ? 2 : 0; }

    /// Buys an item from the app store; a paid item waits to be downloaded.
    public void purchaseItem(GameItem gi)
    {
        gi.orderState = ORDER_PROGRESS;
        if (AppStore.Purchase(gi.productIdentifier)) bought(gi);
        else Debug.Log("Purchase of " + gi.title + " not paid: it stays in the store");
        gi.orderState = 0;
    }

    /// Buys a pack: every item that it holds waits to be downloaded.
    public void purchaseSpecialItem(string id)
    {
        if (!AppStore.Purchase(id)) return;
        totalPurchased++;
        string[] names = FileUtils.readWebFileLines(webAddress + "/Packages/" + id + ".txt");
        if (names == null) return;
        foreach (string n in names) {
            GameItem gi = GameItem.getItemById(allItems(), n.Trim());
            if (gi != null && gi.state == ST_IN_STORE) bought(gi);
        }
    }

    /// A paid item: kept as bought (PlayerPrefs "purchased") and waiting for its download.
    private void bought(GameItem gi)
    {
        gi.purchasedState = 1;
        gi.state = ST_WAITING_TO_DOWNLOAD;
        totalPurchased++;
        PlayerPrefs.SetString("purchased", PlayerPrefs.GetString("purchased", "") + " " + gi.productIdentifier);
        PlayerPrefs.Save();
    }

    private static bool isPurchased(string id)
    {
        return Array.IndexOf(PlayerPrefs.GetString("purchased", "").Split(' '), id) >= 0;
    }

    /// True once something was bought: there is nothing left to restore.
    public bool getUse() { return totalPurchased > 0; }

    //------------------------------------------------------------ the scene
    public GameObject getGameCamera()
    {
        if (gameCamera == null) gameCamera = GameObject.Find("GameCamera");
        return gameCamera;
    }
    public void setGameCamera(GameObject go) { gameCamera = go; }

    public GameContext getGX() { return gx; }

    /// The current field into the scene, from its model file in the local folder.
    public void instantiateLandscape()
    {
        GameItem gi = landItems[curLandscape];
        landObject = loadItemObject(gi, "Landscape");
        gType = gi.getParamNum("gType", 0) == GameItem.P_ERR ? G_DEFAULT : gi.getParamNum("gType", 0);
        lType = gi.getParamNum("lType", 0) == GameItem.P_ERR ? L_DEFAULT : gi.getParamNum("lType", 0);
        lakeLevelStart = gi.getParamNum("lakeLevel", 0) == GameItem.P_ERR ? 0 : gi.getParamNum("lakeLevel", 0);
        lakeLevel = lakeLevelStart;
        // The field's "Water" object is a water volume (layer 15); its top is the lake level.
        Transform water = landObject == null ? null : landObject.transform.Find("Water");
        if (water != null) {
            water.gameObject.layer = 15;
            water.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            water.gameObject.AddComponent<FluidVolume>();
            lakeLevel = lakeLevelStart = water.GetComponent<BoxCollider>().bounds.max.y;
        }
        // The field's objects for air models (for a boat, its water objects), as the balloons of the
        // balloon game: from its bundle, else from its resource folder.
        bool forBoat = mType == ModelControl.M_BOAT;
        GameObject objects = forBoat ? gi.intObjWater : gi.intObjAir;
        if (objects == null && gi.path != null) objects = Resources.Load<GameObject>(gi.path + (forBoat ? "/ObjectsWater" : "/ObjectsAir"));
        if (objects != null) Instantiate(objects).name = objects.name;
        findGroundLevel();
        // A model already in the scene stands on this field.
        if (modelObject != null) placeModel();
    }

    /// The height of the scene's ground or water at the start, the model left out (0 where there is none).
    private void findGroundLevel()
    {
        RaycastHit hit;
        groundLevel = Physics.Raycast(new Vector3(sectorStartPos.x, 1000, sectorStartPos.z), Vector3.down, out hit, 2000, ~(1 << 12)) ? hit.point.y : 0;
    }

    /// The current model into the scene, on the ground at the start: its body from the model file,
    /// built into a whole by its ModelControl, or a bundle's "Prefab" with its own components.
    public void instantiateModel()
    {
        GameItem gi = modelItems[curModel];
        mType = gi.mType;
        modelUseTime = 0;
        if (gi.loadMethod == 0) {
            if (gi.gobj == null) return;
            modelObject = Instantiate(gi.gobj);
            modelObject.name = "ModelObject";
            ModelContext mcx = modelObject.GetComponent<ModelContext>();
            if (mcx != null) {
                mcx.setMyGameItem(gi);
                mcx.setMType(gi.mType);
            }
        } else {
            GameObject body = loadItemObject(gi, "body");
            if (body == null) return;
            modelObject = new GameObject("ModelObject");
            body.transform.SetParent(modelObject.transform, false);
            ModelControl mc = modelObject.AddComponent<ModelControl>();
            bool stock = resourceTable.ContainsKey(gi.productIdentifier) && gi.importedContent == 0;
            mc.init(gi, gi.appDataPath + gi.modelDirName, stock ? ((string)resourceTable[gi.productIdentifier]).TrimEnd('/') : null);
        }
        modelObject.AddComponent<Shadow>();
        placeModel();
        model = modelObject;
        mobj = modelObject;
        // The close-up camera zooms on this model.
        if (ctl != null && ctl.closeUpCam != null) ctl.closeUpCam.model = modelObject;
    }

    /// The model stands on the ground (or the water) at the start. On a track game's field a model
    /// built from its files (nose -x) is turned to follow the course (+z), as a bundle model faces.
    private void placeModel()
    {
        findGroundLevel();
        if (modelItems[curModel].loadMethod > 0) modelObject.transform.rotation = Quaternion.Euler(0, gType == G_BALPOP2 ? 90 : 0, 0);
        Bounds b = modelObject.GetComponent<BoxCollider>().bounds;
        modelObject.transform.position = new Vector3(sectorStartPos.x, groundLevel + modelObject.transform.position.y - b.min.y, sectorStartPos.z);
    }

    /// A bundle model's step: the time that it moves counts as its use, and its height over what
    /// lies under it (its own layer left out) is kept for the readouts.
    public void updateModelUse(float dt, Rigidbody body)
    {
        if (body == null) return;
        if (body.velocity.magnitude > 0.1f) modelUseTime += dt;
        RaycastHit hit;
        groundDistance = ModelControl.getGroundDistance(body.transform.position, out hit);
    }

    public ModelControl getModelControl() { return modelObject == null ? null : modelObject.GetComponent<ModelControl>(); }

    /// The crashed form of a model that comes as an asset bundle.
    public GameObject getModelC(int i) { return modelItems[i].gobj1; }

    /// Loads the item's model file, data/body (.ac or .obj), from its local folder.
    private GameObject loadItemObject(GameItem gi, string name)
    {
        string file = "data/body";
        string folder = gi.appDataPath + gi.modelDirName + "/";
        ModelLoader ml = new ModelLoader();
        GameObject go = ml.loadModelFile(folder + Path.GetDirectoryName(file) + "/", Path.GetFileName(file));
        if (go == null) {
            Debug.Log("Context: no model file for " + gi.productIdentifier);
            return null;
        }
        go.name = name;
        return go;
    }

    public void setWaterLevel(float level) { lakeLevel = level; }
    public void setActiveWaterId(int id) { activeWaterId = id; }
    public int getActiveWaterId() { return activeWaterId; }

    //------------------------------------------------------------ wind
    /// Loads wind script i, with the strength and direction of the weather panel.
    public void loadWind(int i)
    {
        wind.windScriptName = wScript[i];
        wind.loadFlag = 1;
        wind.loadWind();
    }

    //------------------------------------------------------------ controls
    /// Joins the scene's Controller and hands it the settings that it reads.
    public void initController()
    {
        GameObject go = GameObject.Find("Controller");
        ctl = go == null ? null : go.GetComponent<Controller>();
        handControls();
    }

    /// The Controller and its Joysticks read these settings; they may change at any time.
    private void handControls()
    {
        if (ctl == null) return;
        ctl.cd = cd;
        ctl.controllerType = controllerType;
        ctl.controlMode = controlMode;
        ctl.controlModeBoat = controlModeBoat;
        ctl.mType = (int)mType;
        ctl.demoMode = demoMode;
        ctl.camMode = camMode;
        ctl.showControlSticks = showControlSticks;
        ctl.showCloseCam = showCloseCam;
        ctl.expo = expo;
        ctl.deadBand = deadBand;
        if (ctl.jsL != null) ctl.jsL.curTouch = curTouch;
        if (ctl.jsR != null) ctl.jsR.curTouch = curTouch;
    }

    //------------------------------------------------------------ GUI
    /// The IMGUI skin of the scenes that draw with it.
    public void setGUIStyle()
    {
        GUI.skin.button.fontSize = (int)(Screen.height / 30f);
        GUI.skin.label.fontSize = (int)(Screen.height / 30f);
    }

    public void updateResolution()
    {
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / getDesignWidth(), Screen.height / getDesignHeight(), 1));
    }
}

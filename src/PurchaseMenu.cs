/*
 * Runs the store screen. On it the player browses, buys, downloads, selects and deletes models
 * (type 0) or fields (type 1). Start refreshes content, builds the UI and hands mainMenu and
 * mainMenuUpdate to a UIMenu, which Update ticks every frame with mainMenuFlag. mainMenu creates
 * the widgets under fixed names, and mainMenuUpdate finds them again by those names to refresh
 * texts and visibility. Button delegates mostly just set flags or indices, such as
 * buyButtonPressed or curInd, and mainMenuUpdate acts on them when it next runs. The static fields
 * type, modelType, gInd, curInd and gItems survive scene loads, so whatever is set in them before
 * this level loads or reloads is what Start reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseMenu : MonoBehaviour {
    private UIUtil ui;
    /// <summary>
    /// Has menuNum slots, but Start fills only the first. It stays null if Start returns early,
    /// which Update checks before ticking it.
    /// </summary>
    private UIMenu[] mn;
    private int menuNum = 5;
    private int mainMenuFlag = 1;
    /// <summary>
    /// Spin speed of the preview cube in degrees per second, scaled by Time.deltaTime in Update.
    /// mainMenuUpdate resets it every frame from the shown item's state.
    /// </summary>
    private float rotSpeed = 25;
    
    private string homeBtName = "Home";
    
    private string delBtName = "delete";
    
    private string prevBtName = "prev";
    
    private string nextBtName = "next";
    
    private string packBtName = "Pack";
    private string packName = "PackText";

    private string restoreBtName = "Restore";
    
    private string restoreBtText = "Restore";
    
    private string titleName = "title";

    private string descrName = "descr";

    private string titleText = "title";

    private string descrText = "descr";
    
    private string addName = "addText";
    private string addText = "Any purchase stops adds for all stock models!";
    
    private string statusName = "status";
    
    private string statusText = "status";
    
    private string buyBtName = "buyButton";
    
    private string buyBtText = "";
    
    /// <summary>
    /// 0 browses models and 1 browses fields. It chooses the Context list in reloadContent and the
    /// start category in Start.
    /// </summary>
    public static int type = 0;

    /// <summary>
    /// Category filter passed to Context.getNext and getPrev. Start sets it from modelTypeStart or
    /// landTypeStart, and the category buttons change it.
    /// </summary>
    public static int modelType = 2;

    public static int modelTypeStart = 1;
    public static int landTypeStart = 1;

    /// <summary>
    /// Index the screen opens on; Start copies it into curInd.
    /// </summary>
    public static int gInd = 0;

    /// <summary>
    /// Index of the shown item in gItems. Every per-frame lookup reads it, so it has to stay inside
    /// gItems.
    /// </summary>
    public static int curInd = 0;
    
    public static GameItem[] gItems;


    /// <summary>
    /// Two slots, filled in mainMenu for pack offers 0 and 1 and shown or hidden by mainMenuUpdate.
    /// A slot stays null when its offer was never built.
    /// </summary>
    private GameObject[] pacLabelObject = new GameObject[2];

    private GameObject[] pacBtObject = new GameObject[2];
    
    private string price = "";
    
    /// <summary>
    /// Taken from ctx.showPrices(). A value of 0 blanks the price; 2 adds pack price labels and
    /// moves pack 1 higher.
    /// </summary>
    private float showPrice = 0;

    private Context ctx;

    private GameObject go;
    
    private Quaternion rot;
    
    private Vector3 pos;
    
    private int imgInd;
    
    private int buyActionCode = 0;
    
    /// <summary>
    /// 0 means idle and 1 means the buy button was clicked. mainMenuUpdate sets it to 2 once it has
    /// acted, so one click triggers one action. Previous and Next reset it to 0.
    /// </summary>
    private int buyButtonPressed = 0;


    /// <summary>
    /// Records that the current item was seen in state 10; loadAction1 reads it.
    /// </summary>
    private float oldState = 0;

    private bool loading = false;

    private void Start() {
        ctx = Context.getContext();
        // Without a Context nothing is built and mn stays null, so Update never ticks a menu.
        if (ctx == null) {
            return;
        }
        loading = false;
        if (!ctx.internetConnect) {
            ctx.checkInternet();
        }
        // Content reloads only on a transition from offline at the last check to online now.
        // mainMenuUpdate clears internetConnectOld whenever it finds no connection, which re-arms
        // this check for the next Start.
        if (!ctx.internetConnectOld && ctx.internetConnect) {
            ctx.internetConnectOld = ctx.internetConnect;
            reloadContent();
        }
        // 86400 seconds is 24 hours. The timed reload runs only when a timestamp is already
        // stored. For example, a stamp from 10:00 yesterday read at 10:01 today gives 86460, which
        // is over the limit, so the stamp is rewritten first.
        int RELOAD_CONTENT_SECS = 86400;
        string rc = PlayerPrefs.GetString("loadContent");
        if (rc == null) {
            rc = "";
        }
        if (rc.Length > 0) {
            System.DateTime d1 = System.DateTime.Now;
            System.DateTime d2 = System.DateTime.Parse(rc);
            if (((int)d1.Subtract(d2).TotalSeconds) > RELOAD_CONTENT_SECS) {
                PlayerPrefs.SetString("loadContent",System.DateTime.Now.ToString());
                PlayerPrefs.Save();
                // The local list is rebuilt only when ctx.reloadContent reports true.
                if (ctx.reloadContent()) {
                    reloadContent();
                }
            }
        }

        ctx.resetOrderFlag(gItems);
        
        rot = Quaternion.identity;
        pos = new Vector3(0,0,0);
        go = GameObject.Find("Cube");
        curInd = gInd;
        ctx.lakeLevel = ctx.sectorStartPos.y;
        ctx.instantiateLandscape();

        // Chooses the start category for the list in use; any other type value leaves modelType
        // unchanged.
        if (type == 0) {
            modelType = modelTypeStart;
            Debug.Log("PurchaseMenu **** modelTypeStart="+modelTypeStart);
        } else if (type == 1) {
            modelType = landTypeStart;
            Debug.Log("PurchaseMenu **** landTypeStart=" + landTypeStart);
        }

        ctx.loadPackOffers();
        showPrice = ctx.showPrices();
        ui = new UIUtil();
        // A positive return from CreateUI means failure. ui is dropped and mn is never created.
        if (ui.CreateUI() > 0) {
            Debug.Log("Unable to init UI - state=" + ui.state);
            ui = null;
            return;
        }
        Debug.Log("UI Created");
        mn = new UIMenu[menuNum];
        // Only slot 0 is used, with mainMenu building the widgets and mainMenuUpdate refreshing
        // them.
        mn[0] = new UIMenu(1,mainMenu,mainMenuUpdate,null);
    }

    /// <summary>
    /// Loads all content through Context, then points gInd and gItems at the list that matches
    /// type. Models are assigned first as the default and replaced by fields when type is 1, so any
    /// other type keeps the model list.
    /// </summary>
    private void reloadContent() {
        Debug.Log("******** Reload Content!!! *********");
        if (Context.debugFlag) Debug.Log("******** Internet Access Detected, load all content! ************");
        ctx.loadContent();
        gInd = ctx.curModel;
        gItems = ctx.modelItems;

        if (type == 0) {
            gInd = ctx.curModel;
            gItems = ctx.modelItems;
        }

        if (type == 1) {
            gInd = ctx.curLandscape;
            gItems = ctx.landItems;
        }
        if (Context.debugFlag) Debug.Log("******** End load all content! ************");
    }
    
    private void Update() {
        ctx = Context.getContext();
        if (ctx == null) {
            return;
        }

        // boolTest1 is true only on the field screen while ctx.modelTransState is positive.
        if (type == 1) {
            if (ctx.modelTransState > 0) {
                Context.boolTest1 = true;
            }
            else {
                Context.boolTest1 = false;
            }
        }
        else {
            Context.boolTest1 = false;
        }
        
        // Escape returns to the main menu level.
        if (Input.GetKeyDown (KeyCode.Escape)) {
            Application.LoadLevel(Context.LEVEL_MENU);
        }
        
        // The camera turns to the same fixed point every frame.
        pos = new Vector3(4,0.15f,0);
        transform.LookAt(pos);
        
        if (go != null) {
            // A cached texture is applied and the cube spins. Without one, the item's image is
            // looked for on disk; if found, it becomes the cache and is applied on a later frame.
            if (gItems[curInd].texture != null)
            {
                go.GetComponent<Renderer>().material.mainTexture = gItems[curInd].texture;
                go.transform.Rotate(Vector3.up * Time.deltaTime * rotSpeed);
            }
            else
            {
                string uri = "";
                // With content folders, the image for appID a and product p is a/p/image.jpg;
                // otherwise it is a.p.image.jpg. Both live under persistentDataPath.
                if (ctx.useContentFolders)
                {
                    uri = ctx.appID + "/" + gItems[curInd].productIdentifier + "/image.jpg";
                }
                else
                {
                    uri = ctx.appID + "." + gItems[curInd].productIdentifier + ".image.jpg";
                }
                
                if (FileUtils.FileExists(Application.persistentDataPath, "", uri))
                {
                    // LoadImage replaces the 256x256 size and format with those of the decoded
                    // image.
                    Texture2D texture = new Texture2D(256,256, TextureFormat.RGB24, false);
                    byte[] bytes = FileUtils.ReadAllBytes(FileUtils.cPath1(Application.persistentDataPath) + uri);
                    texture.LoadImage(bytes);
                    bytes = null ;
                    gItems[curInd].texture = texture;
                    // Frees every other item's texture that has loadImageTexture 1, so among those
                    // items only the shown one keeps its texture in memory.
                    for(int i=0; i<gItems.Length; i++) {
                        if (i != curInd && gItems[i].texture != null && gItems[i].loadImageTexture==1)
                        {
                            UnityEngine.Object.Destroy(gItems[i].texture);
                            gItems[i].texture = null;
                        }
                    }
                }
            }
        }

        if (mn != null) mn[0].update(mainMenuFlag);
    }

    /// <summary>
    /// Rebuilds the status line, buy label, button visibility, pack offers and spin speed for
    /// gItems[curInd], and carries out the action a buy click queued. Later checks overwrite
    /// earlier ones, so the order of the blocks decides which message wins. An exception is logged,
    /// and the rest of that frame's refresh is skipped.
    /// </summary>
    private void mainMenuUpdate(UIMenu uim) {
        try {
            if (gItems == null) {
                return;
            }

            // Stops here when loadAction1 has already started a level load.
            if (loadAction1()) {
                return;
            }
            GameObject buyBut = uim.getObject(buyBtName);
            Button buyBut1 = uim.getButtonObject(buyBtName);
            GameObject delBut = uim.getObject(delBtName);
            uim.setTText(titleName, gItems[curInd].title);
            uim.setTText(descrName, gItems[curInd].description);
            price = gItems[curInd].formattedPrice;
            
            // The price is kept only for items still in the store, and is cleared whenever
            // showPrice is 0.
            if (gItems[curInd].state != Context.ST_IN_STORE) {
                price = "";
            }
            
            if (showPrice == 0)
            {
                price = "";
            }
            
            // Maps state to a status line, and an unlisted state keeps Available. ST_DOWNLOADED
            // ends as Status: Ready because its second test runs last.
            string status = "Status: Available";
            if (gItems[curInd].state == Context.ST_READY)
            {
                status = "Status: Ready";
            }
            if (gItems[curInd].state == Context.ST_UPDATE)
            {
                status = "Status: Ready";
            }
            if (gItems[curInd].state == Context.ST_IN_STORE)
            {
                // In members mode a store item reads Available instead of In Store.
                if (ctx.membersFlag == 0)
                {
                    status = "Status: In Store";
                }
                else
                {
                    status = "Status: Available";
                }
            }
            if (gItems[curInd].state == Context.ST_DOWNLOADING)
            {
                status = "Status: Downloading, Please Wait...";
            }
            if (gItems[curInd].state == Context.ST_COMING_SOON)
            {
                status = "Status: Coming Soon";
            }
            if (gItems[curInd].state == Context.ST_DFAILED)
            {
                status = "Status: Download Failed";
            }
            if (gItems[curInd].state == Context.ST_WAITING_TO_DOWNLOAD)
            {
                status = "Status: Waiting to Download";
            }
            if (gItems[curInd].state == Context.ST_DOWNLOAD_CANCELLED)
            {
                status = "Status: Download Cancelled";
            }
            if (gItems[curInd].state == Context.ST_DOWNLOADED)
            {
                status = "Status: Downloaded";
            }
            if (gItems[curInd].state == Context.ST_DOWNLOADED)
            {
                status = "Status: Ready";
            }
            if (gItems[curInd].state == Context.ST_UNZIPPING)
            {
                status = "Status: Ready";
            }
            if (gItems[curInd].state == 10)
            {
                status = "Status: Ready";
            }
            statusText = status;

            // An order in progress replaces the state-based line.
            if (gItems[curInd].orderState == Context.ORDER_PROGRESS)
            {
                statusText = "Purchase in Progress";
                buyBtText = "Ordered";
            }
            
            // The buy button hides while the item downloads or waits to download. The checks below
            // may hide it again or bring it back.
            if (gItems[curInd].state == Context.ST_DOWNLOADING || gItems[curInd].state == Context.ST_WAITING_TO_DOWNLOAD) {
                buyBut.SetActive(false);
            }
            else {
                buyBut.SetActive(true);
            }
            
            // Checked every frame. Offline, a store item cannot be bought unless the app is both
            // APP_ALL and APP_FULL: the button hides and the status says why. Clearing
            // internetConnectOld lets the next Start reload content once the connection returns.
            ctx.checkInternet();
            if (!ctx.internetConnect) {
                ctx.internetConnectOld = false;
                if (ctx.modelType != Context.APP_ALL || ctx.appType != Context.APP_FULL) {
                    if (gItems[curInd].state == Context.ST_IN_STORE) {
                        statusText = "No Internet connection.\nConnect to Internet to buy this content.";
                        buyBut.SetActive(false);
                    }
                }
            }
            
            // Same exemption. It needs purchases disabled, non-member mode and a store item.
            if (ctx.modelType != Context.APP_ALL || ctx.appType != Context.APP_FULL) {
                if (!ctx.purchaseEnabled && ctx.membersFlag == 0 && gItems[curInd].state == Context.ST_IN_STORE) {
                    statusText = "\"In Game Purchases\" are disabled on this device.\nEnable \"In Game Purchases\" in order to buy this content.";
                    buyBut.SetActive(false);
                }
            }


            // Runs after the hiding checks, so a members-only store item shown while not logged in
            // gets its button back, even offline.
            if (ctx.membersFlag == 1 && gItems [curInd].state == Context.ST_IN_STORE && ctx.membersLogin == 0) {
                statusText = "Status: Members Only\nSign In required";
                buyBut.SetActive (true);
            }

            GameObject addObject = uim.getObject(this.addName);
            // The ad notice shows only while nothing has been bought and the item is in the store.
            if (ctx.totalPurchased == 0 && gItems[curInd].state == Context.ST_IN_STORE) {
                uim.setTText(this.addName, this.addText);
                addObject.SetActive(true);
            }
            else {
                uim.setTText(this.addName, "");
                addObject.SetActive(false);
            }
            
            // The label is rebuilt from scratch each frame, and a state not matched below leaves
            // it blank. For a ready item, Loading is set first and then replaced by Select further
            // down.
            buyBtText = "";
            if (gItems[curInd].state == Context.ST_READY || gItems[curInd].state == Context.ST_UNZIPPING || gItems[curInd].state == 10)
            {
                buyBtText = "Loading";
            }
            if (gItems[curInd].state == Context.ST_DFAILED)
            {
                buyBtText = "Retry";
            }

            if (gItems[curInd].state == Context.ST_DOWNLOAD_CANCELLED)
            {
                buyBtText = "Retry";
            }

            if (gItems[curInd].state == Context.ST_DOWNLOADING)
            {
                buyBtText = "Cancel";
            }

            if (gItems[curInd].state == Context.ST_IN_STORE)
            {
                if (ctx.membersFlag == 0)
                {
                    buyBtText = "Purchase";
                }
                else
                {
                    buyBtText = "Order";
                }
            }
            
            GameObject restoreBut=uim.getObject(restoreBtName);
            // Imported content can be deleted. Other items show the restore or sync button
            // instead, which may not exist, hence the null checks.
            if (gItems[curInd].importedContent == 1) {
                delBut.SetActive(true);
                if (restoreBut != null) {
                    restoreBut.SetActive(false);
                }
            } else {
                delBut.SetActive(false);
                if (restoreBut != null) {
                    restoreBut.SetActive(true);
                }
            }


            // Setting 2 first consumes the click, so the later blocks cannot act on it in the same
            // frame. A landscape sets curLandscape and asks Context for a matching model; a model
            // does the reverse. loadAction then moves on.
            if (gItems[curInd].state == Context.ST_DOWNLOADED ||  gItems[curInd].state == Context.ST_UPDATE || gItems[curInd].state == Context.ST_READY)
            {
                buyBtText = "Select";
                if (buyButtonPressed == 1)
                {
                    buyButtonPressed = 2;
                    buyBtText = "Loading...";
                    if (gItems[curInd].type == Context.APP_LANDSCAPE)
                    {
                        ctx.curLandscape = curInd;
                        ctx.getProperModel();
                    }
                    else
                    {
                        ctx.curModel = curInd;
                        ctx.getProperLandscape();
                    }
                    loadAction();
                }
            }

            // Retry only requeues the item as ST_WAITING_TO_DOWNLOAD; no download is started here.
            if (gItems[curInd].state == Context.ST_DFAILED || gItems[curInd].state == Context.ST_DOWNLOAD_CANCELLED)
            {
                if (buyButtonPressed == 1)
                {
                    buyButtonPressed = 2;
                    gItems[curInd].state = Context.ST_WAITING_TO_DOWNLOAD;
                }
            }

            // Cancel disposes the running download, marks it cancelled and lowers ctx.dStarted by
            // one. With no download object, the click is consumed without effect.
            if (gItems[curInd].state == Context.ST_DOWNLOADING)
            {
                if (buyButtonPressed == 1)
                {
                    buyButtonPressed = 2;
                    if (gItems[curInd].download != null)
                    {
                        gItems[curInd].download.Dispose();
                        gItems[curInd].state = Context.ST_DOWNLOAD_CANCELLED;
                        ctx.dStarted = ctx.dStarted - 1;
                    }
                }
            }
            
            // Non-members buy through ctx.purchaseItem unless an order is already open (orderState
            // not 0). Members are sent to a web page with the product identifier instead.
            if (gItems[curInd].state == Context.ST_IN_STORE)
            {
                if (buyButtonPressed == 1)
                {
                    buyButtonPressed = 2;
                    if (ctx.membersFlag == 0)
                    {
                        if (gItems[curInd].orderState == 0)
                        {
                            Debug.Log("requested purchase for " + gItems[curInd].productIdentifier);
                            ctx.purchaseItem(gItems[curInd]);
                        }
                    }
                    else
                    {
                        Application.OpenURL("http://sim-store.example?action1=add&id="+gItems[curInd].productIdentifier);
                    }
                }
            }
            
            
            // An offer is hidden once taken (getPackOffer false with flag 1) and shown with its
            // title while open. Slots that mainMenu never created stay null and are skipped.
            if (ctx.membersFlag == 0 && ctx.internetConnect && ctx.purchaseEnabled) {
                for (int j = 0; j < ctx.getPackOfferID().Length; j++) {
                    if (!ctx.getPackOffer()[j] && ctx.getPackOfferFlag()[j]==1) {
                        if (pacLabelObject[j] != null)
                        {
                            pacLabelObject[j].SetActive(false);
                        }
                        if (pacBtObject[j] != null)
                        {
                            pacBtObject[j].SetActive(false);
                        }
                    }
                    
                    if (ctx.getPackOffer()[j]) {
                        if (pacLabelObject[j] != null)
                        {
                            pacLabelObject[j].SetActive(true);
                            pacLabelObject[j].GetComponentInChildren<Text>().text = "$19.99";
                        }
                        if (pacBtObject[j] != null)
                        {
                            pacBtObject[j].SetActive(true);
                            pacBtObject[j].GetComponentInChildren<Text>().text = ctx.getPackOfferTitle()[j];
                        }
                    }
                }
            }
            
            // The widgets receive the final texts only after every override above has run.
            uim.setTText(statusName, statusText);
            
            uim.setBText(buyBtName, buyBtText);

            // Spin speed signals state: 80 during an order, 180 while downloading, 110 while
            // waiting and 20 otherwise.
            if (gItems[curInd].orderState == Context.ORDER_PROGRESS) {
                rotSpeed = 80;
            }
            else if (gItems[curInd].state == Context.ST_DOWNLOADING) {
                rotSpeed = 180;
            } else if (gItems[curInd].state == Context.ST_WAITING_TO_DOWNLOAD) {
                rotSpeed = 110;
            } else {
                rotSpeed = 20;
            }

        }
        catch (Exception e) {
            Debug.Log("PurchaseMenu: excaption "+e.Message);
            Debug.Log("PurchaseMenu: excaption "+e.StackTrace);
        }
    }
    
    /// <summary>
    /// Whitens mdl1 to mdl4, then paints mdl plus i yellow, so the category button whose name ends
    /// in i is marked.
    /// </summary>
    private void setBColor(UIMenu uim, int i) {
        uim.setBColor("mdl1", Color.white);
        uim.setBColor("mdl2", Color.white);
        uim.setBColor("mdl3", Color.white);
        uim.setBColor("mdl4", Color.white);
        uim.setBColor("mdl"+i,Color.yellow);
    }
    
    /// <summary>
    /// Creates every widget and wires its click delegate. The names used here are the keys that
    /// mainMenuUpdate and the delegates use to find the widgets later. Nothing is built while
    /// gItems is null.
    /// </summary>
    private void mainMenu(UIMenu uim) {
        if (gItems == null) {
            return;
        }
        ctx = Context.getContext();
        
        uim.goList.Add(ui.CreateButton(new Rect(getX(0.01f), getY(0.01f), getX(0.2f), getY(0.08f)), homeBtName, "Home", delegate() {
            Application.LoadLevel(Context.LEVEL_MENU);
        }));
        
        // Restore appears only outside members mode and when ctx.getUse() is false. Sync below
        // reuses the same name under the opposite membersFlag, so at most one of the two exists.
        if (ctx.membersFlag == 0 && !ctx.getUse()) {
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.79f), getY(0.01f), getX(0.2f), getY(0.1f)), restoreBtName, "Restore\nPurchases", delegate() {
                uim.setBText(restoreBtName, "Restoring Purchases");
                (uim.getButtonObject(restoreBtName)).interactable = false;
            }));
        }

        if (ctx.membersFlag == 1 && ctx.membersLogin == 1) {
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.84f), getY(0.01f), getX(0.15f), getY(0.1f)), restoreBtName, "Sync Content", delegate() {
                // menuState is static, so it is still set when the sign-in level starts.
                SignInMenu.menuState = 2;
                Application.LoadLevel(Context.LEVEL_SIGNIN);
            }));
        }
        
        uim.goList.Add(ui.CreateText(new Rect(getX(0.17f), getY(0.06f), getX(0.66f),getY(0.1f)), titleName, ""));
        uim.getTextObject("title").color=Color.yellow;
        uim.getTextObject("title").alignment = TextAnchor.UpperCenter;
        
        uim.goList.Add(ui.CreateText(new Rect(getX(0.17f), getY(0.14f), getX(0.66f),getY(0.3f)), descrName, ""));
        uim.getTextObject("descr").alignment = TextAnchor.UpperCenter;

        // Removes the entry at curInd by shifting later items down. With 5 items and curInd 2,
        // temp gets old 0,1,3,4, of the screen's list (models, or fields for type 1). The selection
        // stays on its item, or, when that was the deleted one, goes to a ready model that fits the
        // field (a field that fits the model); the level is then reloaded on it to rebuild the UI
        // with the shorter list.
        uim.goList.Add(ui.CreateButton(new Rect(getX(0.79f), getY(0.01f), getX(0.2f), getY(0.08f)), delBtName, "Delete", delegate() {
            // items and sel are read before the list changes, so the old selection can be found
            // again by reference in temp.
            GameItem[] items = type == 1 ? ctx.landItems : ctx.modelItems;
            GameItem sel = items[type == 1 ? ctx.curLandscape : ctx.curModel];
            FileUtils.DeleteDir(gItems[curInd].productLocation, "");
            int tempLen = items.Length-1;
            GameItem[] temp = new GameItem[tempLen];
            for(int i=0; i<tempLen; i++) {
                if (i < curInd) {
                    temp[i] = items[i];
                }
                else {
                    temp[i] = items[i+1];
                }
            }
            if (type == 1) {
                ctx.landItems = temp;
                // A selection at old index 4 is found at 3. A deleted selection gives -1, which
                // Max raises to 0 before getProperLandscape adjusts it.
                ctx.curLandscape = Math.Max(Array.IndexOf(temp, sel), 0);
                ctx.getProperLandscape();
                curInd = gInd = ctx.curLandscape;
            } else {
                ctx.modelItems = temp;
                ctx.curModel = Math.Max(Array.IndexOf(temp, sel), 0);
                ctx.getProperModel();
                curInd = gInd = ctx.curModel;
            }
            gItems = temp;
            // Reloading the purchase level rebuilds the widgets, and the static gInd and gItems
            // carry the new list and selection into Start.
            Application.LoadLevel(Context.LEVEL_PURCHASE);
        }));

        uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.45f), getX(0.2f), getY(0.08f)), prevBtName, "Previous", delegate() {
            retryImageDownload();
            // Moves through gItems using the current type and category filter, and clearing
            // buyButtonPressed drops any click not yet handled. StoreOpened runs whenever the
            // newly shown item is in the store.
            curInd = Context.getPrev(gItems,curInd,type,modelType);
            buyButtonPressed = 0;
            if (gItems[curInd].state == Context.ST_IN_STORE) {
                Context.StoreOpened();
            }
        }));
        uim.goList.Add(ui.CreateButton(new Rect(getX(0.75f), getY(0.45f), getX(0.2f), getY(0.08f)), nextBtName, "Next", delegate() {
            retryImageDownload();
            curInd = Context.getNext(gItems,curInd, type, modelType);
            buyButtonPressed = 0;
            if (gItems[curInd].state == Context.ST_IN_STORE)
            {
                Context.StoreOpened();
            }
        }));

        if (type == 0) {
            
            // Leaving boats or cars for planes or helis sets camMode to 1. When curInd is 0,
            // getNext receives -1.
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.59f), getX(0.2f), getY(0.08f)), "mdl2", "Planes", delegate() {
                if (modelType == ModelControl.M_BOAT || modelType == ModelControl.M_CAR)
                {
                    ctx.camMode = 1;
                }
                modelType = ModelControl.M_PLANE;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.68f), getX(0.2f), getY(0.08f)), "mdl1", "Helis/Quads", delegate() {
                if (modelType == ModelControl.M_BOAT || modelType == ModelControl.M_CAR)
                {
                    ctx.camMode = 1;
                }
                modelType = ModelControl.M_HELI;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.77f), getX(0.2f), getY(0.08f)), "mdl3", "Boats", delegate() {
                modelType = ModelControl.M_BOAT;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.86f), getX(0.2f), getY(0.08f)), "mdl4", "Cars", delegate() {
                modelType = ModelControl.M_CAR;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
        
        } else if (type == 1) {
            
            // Field categories are plain 1 to 4, the same numbers as the mdl button names, so
            // setBColor marks the pressed button.
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.59f), getX(0.2f), getY(0.08f)), "mdl1", "Plane/Heli Fields", delegate() {
                modelType = 1;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.68f), getX(0.2f), getY(0.08f)), "mdl2", "Heli/Quad Fields", delegate() {
                modelType = 2;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.77f), getX(0.2f), getY(0.08f)), "mdl3", "Boat Fields", delegate() {
                modelType = 3;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
            uim.goList.Add(ui.CreateButton(new Rect(getX(0.05f), getY(0.86f), getX(0.2f), getY(0.08f)), "mdl4", "Car Fields", delegate() {
                modelType = 4;
                curInd--;
                curInd = Context.getNext(gItems,curInd, type, modelType);
                setBColor(uim, modelType);
            }));
        }

        // Marks the starting category.
        setBColor(uim, modelType);
        
        // Offer 0 sits at 0.86 and offer 1 at 0.77, raised to 0.68 when showPrice is 2. That same
        // setting adds a price label 0.06 above each button.
        float y=0f;
        if (ctx.membersFlag == 0 && ctx.internetConnect && ctx.purchaseEnabled) {
            for(int i=0; i<ctx.getPackOfferID().Length; i++) {
                if (ctx.getPackOffer()[i]) {
                    if (i == 1) {
                        y = getY(0.77f);
                        if (showPrice == 2)
                        {
                            y = getY(0.68f);
                        }
                    }
                    if (i == 0) {
                        y = getY(0.86f);
                    }

                    if (showPrice == 2)
                    {
                        uim.goList.Add(ui.CreateText(new Rect(getX(0.75f), y - 0.06f, getX(0.2f), getY(0.08f)), this.packName + i, "$19.99"));
                        pacLabelObject[i] = uim.getObject(this.packName + i);
                    }

                    if (i == 0) {
                        // Each branch fixes packIndex as a constant, because a delegate capturing
                        // the for variable i would read its value at click time, after the loop
                        // has finished.
                        uim.goList.Add(ui.CreateButton(new Rect(getX(0.75f), y, getX(0.2f), getY(0.08f)), this.packBtName + i, ctx.getPackOfferTitle()[i], delegate()
                        {

                            int packIndex = 0;
                            Debug.Log("ordered special pack " + packIndex);
                            uim.setBText(this.packBtName + packIndex, "Ordering...");
                            // Marking the offer as taken before buying lets mainMenuUpdate hide it
                            // on later frames when its flag is 1.
                            ctx.setPackOffer(packIndex, false);
                            ctx.purchaseSpecialItem(ctx.getPackOfferID()[packIndex]);

                        }));
                        pacBtObject[i] = uim.getObject(this.packBtName + i);
                    }
                    
                    if (i == 1) {
                        uim.goList.Add(ui.CreateButton(new Rect(getX(0.75f), y, getX(0.2f), getY(0.08f)), this.packBtName + i, ctx.getPackOfferTitle()[i], delegate()
                        {

                            int packIndex = 1;
                            Debug.Log("ordered special pack " + packIndex);
                            uim.setBText(this.packBtName + packIndex, "Ordering...");
                            ctx.setPackOffer(packIndex, false);
                            ctx.purchaseSpecialItem(ctx.getPackOfferID()[packIndex]);

                        }));
                        pacBtObject[i] = uim.getObject(this.packBtName + i);
                    }
                }
            }
        }
        
        uim.goList.Add(ui.CreateText(new Rect(getX(0.25f), getY(0.73f), getX(0.5f), getY(0.13f)), statusName, statusText));

        // The click only sets buyButtonPressed; mainMenuUpdate acts on it the next time it runs.
        uim.goList.Add(ui.CreateButton(new Rect(getX(0.4f), getY(0.86f), getX(0.2f), getY(0.08f)), buyBtName, "" + buyBtText, delegate() {
            buyButtonPressed = 1;
        }));

        uim.goList.Add(ui.CreateText(new Rect(getX(0.1f), getY(0.95f), getX(0.8f), getY(0.05f)), addName, addText));
        uim.getTextObject(addName).alignment = TextAnchor.UpperCenter;
    }

    /// <summary>
    /// Records state 10 of the current item in oldState. When that item later reports ST_UPDATE, it
    /// clears oldState, loads the main menu and returns true so mainMenuUpdate stops for that
    /// frame.
    /// </summary>
    private bool loadAction1()
    {
        
        if (gItems[curInd].state == 10) {
            oldState = 10;
            return false;
        }

        if (gItems[curInd].state == Context.ST_UPDATE && oldState == 10)
        {
            oldState = 0;
            Application.LoadLevel(Context.LEVEL_MENU);
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Called from the Select branch. A downloaded item moves to ST_UNZIPPING and stays on screen
    /// showing Loading; update or ready items go straight to the main menu.
    /// </summary>
    private void loadAction() {

        if (gItems[curInd].state == Context.ST_DOWNLOADED)
        {
            gItems[curInd].state = Context.ST_UNZIPPING;
            oldState = 0;
            loading = true;

        }
        if (gItems[curInd].state == Context.ST_UPDATE) {
            Application.LoadLevel(Context.LEVEL_MENU);
        }

        if (gItems[curInd].state == Context.ST_READY)
        {
            
            Application.LoadLevel(Context.LEVEL_MENU);
        }
    }

    /// <summary>
    /// Returns its argument unchanged, so each Rect gets the literal values written in mainMenu.
    /// </summary>
    private float getX(float f) {
        return f;
    }

    private float getY(float f) {
        return f;
    }

    /// <summary>
    /// Resets only the first item found with IMG_FAILED to IMG_EMPTY, so each Previous or Next
    /// click clears at most one.
    /// </summary>
    private void retryImageDownload()
    {
        for (int i = 0; i < gItems.Length; i++)
        {
            if (gItems[i].showState == Context.IMG_FAILED)
            {
                gItems[i].showState = Context.IMG_EMPTY;
                return;
            }
        }
    }
}

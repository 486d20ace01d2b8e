/*
 * Describes one catalog item and handles getting its content onto the device and into the game. A
 * coroutine reads a cached file or downloads from the web, then hands the WWW result to a texture
 * or object handler chosen by the handler argument. The object handler saves, unzips or keeps an
 * asset bundle. loadGameObject, called later, pulls the named assets out of the kept download.
 * Parameter lines are parsed lazily into paramsHT, and the land flags and model type are derived
 * from them; per-product autopilot settings are kept in PlayerPrefs.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using UnityEngine;
using com.evnero.loaders.ac3d;
using ICSharpCode.SharpZipLib.Zip;

//---------------------
//---------------------
public class GameItem
{
    /// <summary>
    /// Sentinel that getParamNum(key) and getParamNum(key, ind) return when a key is missing or its
    /// value does not parse; vErr repeats it in all three components.
    /// </summary>
    public static float P_ERR = -99999;

    public static Vector3 vErr = new Vector3(P_ERR, P_ERR, P_ERR);
    /// <summary>
    /// A value of "z" makes objHandler treat a fresh download as a zip archive to extract; any
    /// other value keeps the download as an asset bundle.
    /// </summary>
    public string productFormat = "a";
    public string productIdentifier;
    public string productLocation;
    public string title;
    public string description;
    public string formattedPrice;
    public float localContent;
    public float importedContent;          // true - has been copied from app resources to local file
    public float purchasedState;		   //0 - trial, 1-paid
    /// <summary>
    /// objHandler and loadGameObject set these states: 1 loaded, 4 download failed, 5 cached file
    /// unreadable, 7 read from local file, 8 bundle downloaded and waiting for loadGameObject.
    /// </summary>
    public float state;					   // 1- loaded ok
    public float loadImageTexture;         //<0 - not loaded;>0 - loaded.
    public float loadMethod = 0;           // 0 - load from asset bundle
    /// <summary>
    /// textureHandler sets 1 once a texture file is done, 0 when the cached file could not be read,
    /// and 3 for a failed download or an unknown flag.
    /// </summary>
    public float showState;                // 0 - do not show any texture svaed to ObjectImageTexture
    public float showStateSave;            // 0 - do not show any texture svaed to ObjectImageTexture
    public float landBoatFlag = 0;         // 0 if object landing is forbidden for boat;1 if allowed
    public float landHeliFlag = 0;         // 0 if object landing is forbidden for heli;1 if allowed
    public float landPlaneFlag = 0;        // 0 if object landing is forbidden for plane;1 if allowed
    public float landCarFlag = 0;          // 0 if object landing is forbidden for car;1 if allowed
    public float orderState = 0;          // order state 0-shown,1-hidden
    public float objState = 0;            // ordered object state 0 - ready,1 - loading, 2- error
    public float obj1State = 0;           // ordered objecet's body state 0 - ready,1 - loading, 2- error
    public int level;
    public bool levelCompleted;
    public SectorObject curSector;
    public int curInd;

    //--------------- no param returns the item with id info
    public static GameItem getItemById(GameItem[] items, string id)
    {
        if (items == null) return null;
        for (int i = 0; i < items.Length; i++)
        {
            // Linear scan in which the first item with an equal identifier wins; a null array, or
            // no match, gives null.
            if (items[i].productIdentifier.Equals(id)) return items[i];
        }
        return null;
    }

    //---------------gets flags 
    public void getLandFlags()
    {
        // Runs once per item; the guard is set before any lookup because getParamNum may call
        // loadParams, which calls back into this method and must return at once.
        if (flagsTaken == 1) return;
        flagsTaken = 1;
        // The one-argument overload falls through to P_ERR for a missing key, not 0, so an absent
        // flag is left at -99999.
        landCarFlag = getParamNum("landCarFlag");
        landBoatFlag = getParamNum("landBoatFlag");
        landPlaneFlag = getParamNum("landPlaneFlag");
        landHeliFlag = getParamNum("landHeliFlag");

        // The allow-everything fallback fires only when all four flags are present and explicitly
        // 0; missing flags are P_ERR and so skip it.
        if (landBoatFlag == 0 && landPlaneFlag == 0 && landHeliFlag == 0 && landCarFlag == 0)
        {
            landBoatFlag = 1;
            landPlaneFlag = 1;
            landHeliFlag = 1;
            landCarFlag = 1;
        }
        // A missing key yields P_ERR, which casts to -99999 here.
        mType = (int)getParamNum("conentType", 0);
        landObjectInd = (int)getParamNum("landObjectInd", 0);
        modelType = (int)getParamNum("modelType", 0);                   // 0 - heli,1 - plane,2 - car
        // A modelType of 0 to 3 overrides the type read from "conentType"; any other value,
        // including a missing key, keeps that earlier value.
        if (modelType == 0) mType = (int)MTypes.Type_Heli;              // 0 - heli,1 - plane,2 - car
        if (modelType == 1) mType = (int)MTypes.Type_Plane;
        if (modelType == 2) mType = (int)MTypes.Type_Car;
        if (modelType == 3) mType = (int)MTypes.Type_Test;
        modelSubType = (int)getParamNum("modelSubType", 0);
    }

    // method loads objectparameters into a HashTable
    public void loadParams()
    {
        // The flag is set first so that getParamNum calls made from getLandFlags at the end do not
        // re-enter this method; each call rebuilds paramsHT from paramLines.
        paramsLoaded = true;
        paramsHT = new Hashtable();
        // Without lines the table stays empty and getLandFlags is not run here.
        if (paramLines == null) return;
        for (int i = 0; i < paramLines.Length; i++)
        {
            if (Context.debugFlag) Debug.Log("line=" + paramLines[i]);
            try
            {
                string s1 = paramLines[i].Trim();              //removes spaces at the beginning and end
                // A blank line ends parsing, so any lines after it are ignored.
                if (s1.Length == 0) break;                     // if first charater==0x09 exit
                int j = s1.IndexOf("//");                   // remove comments 
                if (j == 0) continue;                       // if line is a comment - go to the next line
                // For example, "landCarFlag 1 // cars" becomes "landCarFlag 1 " before splitting.
                if (j > 0) s1 = s1.Substring(0, j);            // remove comment - from this point until the end of the line
                char[] delimiter = { '\u0020' };                // " " space as a delimiter to split values
                // Only spaces separate tokens, so a tab stays inside a token.
                string[] tokens = s1.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                if (tokens == null) continue;
                if (tokens.Length < 2) continue;                // if key without the value throw this line away
                string[] values = new string[tokens.Length - 1];
                for (int q = 0; q < values.Length; q++) values[q] = tokens[q + 1];
                // The first token is the key and the rest become its string[] value, e.g. "pos 1 2
                // 3" maps pos to ["1","2","3"]; a repeated key makes Hashtable.Add throw, the
                // catch drops that line, and the first occurrence stays.
                paramsHT.Add(tokens[0], values);
            }
            catch (Exception e) { }
        }
        // Derives the land flags and model type from the table just built; this does nothing if
        // they were already taken.
        getLandFlags();
    }

    //--------
    public float getParamNum(string key)
    {
        // Reads element 0, and a missing or bad value gives P_ERR.
        return getParamNum(key, 0);
    }
    //------
    public float getParamNum(float dfl, string key, int ind)
    {
        // Lazily parses paramLines on first use.
        if (!paramsLoaded) loadParams();
        if (key == null) return dfl;
        string[] value = ((string[])paramsHT[key]);

        if (value == null) return dfl;
        if (value.Length == 0) return dfl;
        // An index past the end is clamped to the last element; for ["1.5","2"] and ind 5, element
        // 1 gives 2.
        if (ind >= value.Length) ind = value.Length - 1;
        float v = 0;
        try
        {
            // Invariant culture, so "1.5" always parses with a dot whatever the device locale; a
            // parse failure returns dfl.
            v = float.Parse(value[ind], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e) { v = dfl; }
        return v;
    }
    //------
    public float getParamNum(string key, int ind)
    {
        return getParamNum(P_ERR, key, ind);
    }
    //------
    public Vector3 getParamVect(Vector3 noFoundVect, string key, int ind)
    {
        if (!paramsLoaded) loadParams();
        if (key == null) return noFoundVect;
        string[] value = ((string[])paramsHT[key]);

        if (value == null) return noFoundVect;
        if (value.Length == 0) return noFoundVect;
        // Values are read in groups of three, and the index is clamped to the last full triple:
        // with 7 values and ind 4, 7/3 = 2 triples, so ind becomes 1 and values 3 to 5 are used
        // and the seventh is ignored.
        if (ind >= value.Length / 3) ind = value.Length / 3 - 1;
        float vx; float vy; float vz;
        // Fewer than three values make ind -1, the index goes negative and throws, and the catch
        // returns noFoundVect; any unparseable component does the same.
        try
        {
            vx = float.Parse(value[ind * 3 + 0], System.Globalization.CultureInfo.InvariantCulture);
            vy = float.Parse(value[ind * 3 + 1], System.Globalization.CultureInfo.InvariantCulture);
            vz = float.Parse(value[ind * 3 + 2], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e) { return noFoundVect; }
        return new Vector3(vx, vy, vz);
    }

    //------
    public string getParamVal(string key)
    {
        return getParamVal(key, 0);
    }
    //------
    public string getParamVal(String def, string key, int ind)
    {
        // Reads paramsHT directly without calling loadParams, so parameters must already be
        // loaded, or every key returns def.
        if (key == null) return def;
        string[] value = ((string[])paramsHT[key]);
        if (value == null) return def;
        if (value.Length == 0) return def;
        // As in getParamNum, an index past the end returns the last value.
        if (ind >= value.Length) ind = value.Length - 1;
        return value[ind];
    }
    //------
    public string getParamVal(string key, int ind)
    {
        // A missing key returns null.
        return getParamVal(null, key, ind);
    }
    //-------------- loads texture into the byte array
    void textureHandler(WWW download, float dflag, String fileName)
    {
        // Flag 0 means the cached file was read and 3 means a fresh download; for 3 the bytes are
        // saved to the cache first, and both cases mark the texture ready and return here.
        if (dflag == 0 || dflag == 3)
        {
            if (dflag == 3)
            {
                saveToCache(Application.persistentDataPath, "", fileName, download);
                textureFileName = FileUtils.getStoredFileName(Application.persistentDataPath, "", fileName);
            }
            download.Dispose();
            showState = 1;
            loadImageTexture = 1;
            return;
        }
        // Only the other flags go on from here: 1 (cached file unreadable) sets showState 0, and 2
        // (download failed) or an unknown value sets 3.
        if (dflag == 0)
        {
            try
            {
                showState = 3;					// not ready 
                int size = 256;
                TextureFormat tx = TextureFormat.RGB24;
                if (Context.getContext().isLowEnd())
                {
                    tx = TextureFormat.RGB24;
                }
                Texture2D t = new Texture2D(size, size, tx, false);
                download.LoadImageIntoTexture(t);
                texture = t;
                download.Dispose();
                showState = 1;					// ready
                if (texture == null)
                {
                    showState = 3;					// not ready 
                    if (Context.debugFlag) Debug.Log("******* texture not fully downloaded for  " + productIdentifier);
                }
            }
            catch (Exception _e)
            {
            }
        }
        else
            if (dflag == 1)
                showState = 0;							// not ready IN PROGRESS....
            else if (dflag == 2)
                showState = 3;							// not ready
            else if (dflag == 3)
            {
                try
                {
                    showState = 3;					// not ready 
                    int size = 256;
                    TextureFormat tx = TextureFormat.RGB24;
                    if (Context.getContext().isLowEnd())
                    {
                        tx = TextureFormat.RGB24;
                    }
                    Texture2D t = new Texture2D(size, size, tx, false);
                    download.LoadImageIntoTexture(t);
                    texture = t;
                    showState = 1;					// ready
                    if (texture == null)
                    {
                        showState = 3;					// not ready 
                        if (Context.debugFlag) Debug.Log("******* texture not fully downloaded for  " + productIdentifier);
                    }
                    else
                    {
                        saveToCache(Application.persistentDataPath, "", fileName, download);
                        textureFileName = FileUtils.getStoredFileName(Application.persistentDataPath, "", fileName);
                    }
                }
                catch (Exception _e)
                {
                }
            }
            else showState = 3;							// not ready
    }	//textureHandler

    //---------- loads AssetBundle
    private void objHandler(WWW download, float dflag, String fileName)
    {
        if (Context.debugFlag) Debug.Log("objHandler: start: dflag=" + dflag + " state=" + state + " flieName=" + fileName);
        if (dflag == 1)
        {
            // The cached file could not be read; it has already been deleted by the coroutine.
            state = 5;
        }
        else
            if (dflag == 2)
            {
                // Network download failed.
                state = 4;
                if (Context.debugFlag) Debug.Log("objHandler: download is NULL ");
            }
            else
                try
                {
                    if (dflag == 0)
                    {					// object has been read from the local file
                        Context ctx = Context.getContext();
                        // Cached content needs no bundle work here; the parameter text file and
                        // the second parameter set are fetched through the context, and the stored
                        // path is recorded.
                        paramLines = ctx.getFile(ctx.getAPath(), ctx.webAddress, ctx.appID, productIdentifier, productLocation, "params.txt");
                        paramLines1 = ctx.getSecondParamLines(2, this);
                        assetFileName = FileUtils.getStoredFileName(Application.persistentDataPath, "", fileName);
                        state = 7;
                    }


                    if (Context.debugFlag) Debug.Log("objHandler: download read for " + productIdentifier + " state= " + state + " dflag=" + dflag);
                    if (dflag == 3)
                    {					// object from the Internet has been downloaded	
                        Context ctx = Context.getContext();
                        // saveToCache swallows write errors, so assetFileName is set even when the
                        // write failed.
                        saveToCache(Application.persistentDataPath, "", fileName, download);
                        assetFileName = FileUtils.getStoredFileName(ctx.persistentDataPath, "", fileName);
                        // A bundle's download is kept: loadGameObject reads its asset bundle.
                        if (productFormat == "z") download.Dispose();
                        // This clears only the parameter; the download field still holds the WWW,
                        // which loadGameObject later reads.
                        download = null;
                        if (productFormat == "z")
                        {
                            string directoryModelPath = appDataPath + modelDirName;
                            // An existing data folder counts as already extracted, so the archive
                            // is neither unpacked again nor deleted.
                            if (System.IO.Directory.Exists(directoryModelPath + "/data"))
                            {
                                Debug.Log(" file exists " + directoryModelPath + "/data");
                            }
                            else
                            {
                                FastZip fastZip = new FastZip();
                                fastZip.CreateEmptyDirectories = true;
                                string fileFilter = null;
                                // A null filter extracts every entry of Archive.zip into the model
                                // folder, with empty directories included.
                                fastZip.ExtractZip(directoryModelPath + "/Archive.zip", directoryModelPath, fileFilter);
                                if (Context.debugFlag) Debug.Log("Delete path=" + appDataPath + " filename=" + fileName);
                                File.Delete(appDataPath + fileName);
                            }

                            // A zip model is usable as soon as it is extracted, so it skips the
                            // bundle step and goes straight to loaded.
                            state = 1;
                            return;
                        }
                        else
                        {
                            state = 8;				// state = bundle downloaded ->loadGameObject() can be called.		
                        }
                    }
                }
                catch (Exception e)
                {
                    // On any exception the state keeps its earlier value, so callers watching for
                    // 1 or 8 keep waiting.
                    if (Context.debugFlag) Debug.Log("***objHandler: bundle exeption for " + productIdentifier + " " + e.Message);
                }

        if (Context.debugFlag) Debug.Log("objHandler: end: dflag=" + dflag + " state=" + state + " flieName=" + fileName);
    }

    //---------delayed loading the bundle
    public void loadGameObject()
    {
        Context ctx = Context.getContext();
        // Requires the download field left by webDownloadOrLoadFile or webDownload; with none
        // nothing is loaded and the state is not changed.
        if (download == null) return;
        modelBundle = download.assetBundle;

        // The bundle is registered in the context's list, and the item keeps a reference to it in
        // modelBundle.
        ctx.bundleList.Add(modelBundle);
        // Assets are looked up by fixed names; any name the bundle lacks leaves its field null,
        // and the null checks below cover only the two prefabs.
        gobj = (GameObject)modelBundle.LoadAsset("Prefab", typeof(GameObject));
        if (gobj != null) gobj.name = "ModelObject";
        // The normal model's sound is enabled while the crashed version's sound is muted.
        if (gobj != null && gobj.GetComponent<AudioSource>() != null) gobj.GetComponent<AudioSource>().mute = false;

        // Parameters are re-parsed from paramLines as they stand now; getLandFlags will not run
        // again if the flags were already taken.
        loadParams();

        gobj1 = (GameObject)modelBundle.LoadAsset("PrefabCrashed", typeof(GameObject));
        if (gobj1 != null && gobj1.GetComponent<AudioSource>() != null)
            gobj1.GetComponent<AudioSource>().mute = true;
        if (gobj1 != null && Context.debugFlag) Debug.Log("objHandler: crashed Object loaded ");
        if (gobj1 == null && Context.debugFlag) Debug.Log("objHandler: crashed Object NOT loaded - is NULL");

        cubeMap = (Cubemap)modelBundle.LoadAsset("CubeMap", typeof(Cubemap));
        intObjBase = (GameObject)modelBundle.LoadAsset("ObjectsBase", typeof(GameObject));
        intObjAir = (GameObject)modelBundle.LoadAsset("ObjectsAir", typeof(GameObject));
        intObjWater = (GameObject)modelBundle.LoadAsset("ObjectsWater", typeof(GameObject));
        skyMat = (Material)modelBundle.LoadAsset("SkyMat", typeof(Material));
        state = 1;										// loaded
        if (Context.debugFlag) Debug.Log("objHandler: download activated for " + productIdentifier + " state= " + state);
    }	//loadGameObject
    // repeats until site is not completely downloaded	
    public IEnumerator webDownloadOrLoadFile(string url, string appID, string name, float handler)
    {
        Context ctx = Context.getContext();
        download = null;
        float dflag = 0;								// reading from file
        String fileName = "";
        // The cache name takes one of two layouts; for appID "app", product "p1" and name "model"
        // it is "app/p1/model" with content folders or "app.p1.model" without.
        if (ctx.useContentFolders)
        {
            fileName = appID + "/" + productIdentifier + "/" + name;
            // With deleteCache set, the cached copy is removed first, so the file check below
            // fails and a network download follows.
            if (ctx.deleteCache) FileUtils.DeleteFile(Application.persistentDataPath, "", fileName);
        } else
        {
            fileName = (appID + "." + productIdentifier + "." + name);
            if (ctx.deleteCache) FileUtils.DeleteFile(Application.persistentDataPath, "", fileName);
        }
        if (Context.debugFlag) Debug.Log("$$$$$$$$$ webDownloadOrFile Internet read: " + productIdentifier + " URL=" + url + " name=" + name);
        // The remote address is base/productLocation/name, built after the log line above, which
        // still shows the base URL.
        url = url + "/" + productLocation + "/" + name;
        // A cached copy is preferred over the network.
        if (FileUtils.FileExists(Application.persistentDataPath, "", fileName))
        {
            if (Context.debugFlag) Debug.Log("download: ************ File Read: " + productIdentifier + " fname=" + fileName);
            if (Context.debugFlag) Debug.Log("download: ************ File Read: " + Application.persistentDataPath + "/" + fileName);
            download = new WWW("file://" + Application.persistentDataPath + "/" + fileName);            // file:///
            // dStarted counts requests in flight across items; it goes up before the yield and
            // down after, so it returns to its earlier value when the request ends.
            ctx.dStarted++;
            if (Context.debugFlag) Debug.Log("download: read started " + fileName + " dStarted=" + ctx.dStarted);
            yield return download;
            ctx.dStarted--;
            if (Context.debugFlag) Debug.Log("download: read completed " + fileName + " dStarted=" + ctx.dStarted);
            if (download.error != null)
            {
                if (Context.debugFlag) Debug.Log("getWWW: read file error " + download.error);
                // An unreadable cached file is deleted so that the next call downloads it again.
                FileUtils.DeleteFile(Application.persistentDataPath, "", fileName);
                dflag = 1;
            }
            else
            {
                if (Context.debugFlag) Debug.Log("getWWW: file read with no errors ");
                dflag = 0;
            }
        }
        else
        {
            if (Context.debugFlag) Debug.Log("download: ######### Internet read: " + productIdentifier + " URL=" + url);

            download = new WWW(url);
            ctx.dStarted++;
            if (Context.debugFlag) Debug.Log("download: download started " + productIdentifier + " dStarted=" + ctx.dStarted);
            yield return download;
            ctx.dStarted--;
            if (Context.debugFlag) Debug.Log("download: download completed " + productIdentifier + " dStarted=" + ctx.dStarted);
            if (download.error != null)
            {
                if (Context.debugFlag) Debug.Log("download: download error=" + download.error + " id=" + productIdentifier);
                dflag = 2;
            }
            else
            {
                if (Context.debugFlag) Debug.Log("download: COMPLETED OK " + productIdentifier + " download bytes: " + download.bytes.Length);
                dflag = 3;
            }
        }
        if (handler == 1) textureHandler(download, dflag, fileName);
        // Handler 1 routes to textureHandler and 2 to objHandler; any other value only leaves the
        // result in the download field.
        if (handler == 2) objHandler(download, dflag, fileName);
    }	//webDownloadOrLoadFile

    //--------------
    public bool fileExist(string appID, string name)
    {
        Context ctx = Context.getContext();
        // Uses the same two name layouts as the download coroutines.
        String fileName = appID + "." + productIdentifier + "." + name;
        if (ctx.useContentFolders)
        {
            fileName = appID + "/" + productIdentifier + "/" + name;
        }
        bool res = FileUtils.FileExists(Application.persistentDataPath, "", fileName);
        // With deleteCache set, an existing file is removed and reported as absent.
        if (res && Context.getContext().deleteCache)
        {
            FileUtils.DeleteFile(Application.persistentDataPath, "", fileName);
            res = false;
        }
        return res;
    }
    //--------- downloads file from the web
    public IEnumerator webDownload(string url, string appID, string name, float handler)
    {
        // Unlike webDownloadOrLoadFile, this always uses the network and never reads the cache, so
        // flag 0 or 1 never reaches the handler; fileName is only the target for saving.
        download = null;
        float dflag = 0;
        Context ctx = Context.getContext();
        // Unlike webDownloadOrLoadFile, the cache is not cleared here even when deleteCache is
        // set.
        String fileName = (appID + "." + productIdentifier + "." + name);
        if (ctx.useContentFolders)
        {
            fileName = appID + "/" + productIdentifier + "/" + name;
        }
        url = url + "/" + productLocation + "/" + name;
        if (Context.debugFlag) Debug.Log("######### webDownload Internet read: " + productIdentifier + " URL=" + url);

        if (Context.debugFlag) Debug.Log("download: ######### Internet read: " + productIdentifier + " URL=" + url);
        download = new WWW(url);
        ctx.dStarted++;
        if (Context.debugFlag) Debug.Log("download: download started " + productIdentifier + " dStarted=" + ctx.dStarted);
        yield return download;
        ctx.dStarted--;
        if (Context.debugFlag) Debug.Log("download: download completed " + productIdentifier + " dStarted=" + ctx.dStarted);
        if (download.error != null)
        {
            if (Context.debugFlag) Debug.Log("download: download error=" + download.error + " id=" + productIdentifier);
            dflag = 2;
        }
        else
        {
            if (Context.debugFlag) Debug.Log("download: COMPLETED OK " + productIdentifier + " download bytes: " + download.bytes.Length);
            dflag = 3;
        }
        if (handler == 1) textureHandler(download, dflag, fileName);
        if (handler == 2) objHandler(download, dflag, fileName);
    }	//webDownload

    //--------
    void saveToCache(String appDataPath, String path, String fileName, WWW download)
    {
        try
        {
            // Writes the complete response bytes; any failure is swallowed, so callers cannot tell
            // whether the cache file exists.
            FileUtils.WriteAllBytes(appDataPath, path, fileName, download.bytes);
        }
        catch { }
    }
    public string	path = "";
    public int type;						// object type: 0- water; 1- land; 2-air;3-user
    public int mType;						// object type:0- helicopters; 1- planes; 2-cars
    public int lType;						// object type:0-for test only; 1- for all; 2-heliports; 3-airstrips; 4-parking lots;
    /// <summary>
    /// Base folder used by objHandler for zip extraction; it is separate from the
    /// persistentDataPath used for cached files.
    /// </summary>
    public string appDataPath = "";
    public string modelDirName = "";
    /// <summary>
    /// Stays -1 until getLandFlags reads it; initAutoPilotValues picks defaults only for 0 (heli)
    /// and 1 (plane).
    /// </summary>
    public int modelType = -1;
    public int modelSubType;				// model sub type - set in getLandFlags
    public int landObjectInd;
    public AssetBundle  modelBundle;					// loaded main asset bundle			 
    public AC3DModel model;					// loaded model			 
    public AC3DModel fmodel;					// loaded model	flipped around horizontal(X from left to the right)		 
    public AC3DModel colbody;                // condersion model for the gameobject (body for collider)
    /// <summary>
    /// Maps each parameter key to a string[] of its remaining tokens; it starts empty and
    /// loadParams replaces it.
    /// </summary>
    public Hashtable paramsHT = new Hashtable();        // parameters holder
    public string[] paramLines;			// with line format params: first line 			  
    public string[] paramLines1;			// with line format params: second line(objCol - collider object)  	 
    public string secondParamName;         // name of the parameter file in the second line
    public GameObject gobj;				//: prefab of the loaded asset;
    public GameObject gobj1;				//: prefab of the loaded asset (crashed);
    public Material skyMat;				//: prefab of the skybox
    public Cubemap cubeMap;				//:prefab of the cubemap
    public GameObject intObjBase;			//:prefab of the container of interior prefabs
    public GameObject intObjAir;			//:prefab of the container of air prefabs
    public GameObject intObjWater;			//:prefab of the container of water prefabs
    public Texture texture;				// set of the image for the Image View
    public String text;
    public String textureFileName;
    public String assetFileName;
    /// <summary>
    /// Becomes 1 after the first getLandFlags call and is never reset.
    /// </summary>
    private float flagsTaken = 0;

    /// <summary>
    /// Becomes true on the first loadParams call, after which lookups stop triggering a parse.
    /// </summary>
    private bool paramsLoaded = false;

    /// <summary>
    /// Shared by the download coroutines, which overwrite it, and loadGameObject, which reads its
    /// asset bundle; it is not disposed after a bundle download.
    /// </summary>
    public WWW download;
    // AutoPilotParameters
    public float defaultPlaneApLevel = 1;
    public float defaultHeliApLevel = 1;
    public float defaultPlaneAutoPilotOn;
    public float defaultHeliAutoPilotOn;
    public float autoPilotOn;
    public float cyclicGyroCoef = 0;
    public float apLevel;
    public float levelCoef = 0;
    public float stopCoef = 0;
    public float autoHeight = 0;
    public float autoAileronCoef = 0;
    public float autoElevatorCoef;
    public float planeHoverCoef = 0;
    public float propDampingCoef = 0;
    /// <summary>
    /// Keeps initAutoPilotValues to one run per instance.
    /// </summary>
    bool apInitFlag = false;

    public void initAutoPilotValues()
    {
        if (apInitFlag) return;
        apInitFlag = true;
        // Settings are stored per product under "AutoPilot" plus the identifier; an absent key
        // gives an empty string.
        string value = PlayerPrefs.GetString("AutoPilot" + productIdentifier);
        if (value.Length > 0)
        {
            loadAutoPilotValues(value);

        }
        else
        {
            // Defaults depend on modelType; if getLandFlags has not run yet it is -1, no branch
            // applies, and the current field values are saved unchanged.
            if (this.modelType == 0)          // heli
            {
                Debug.Log("load heli default ap values as in the prog file");
                apLevel = this.defaultHeliApLevel;
                autoPilotOn = this.defaultHeliAutoPilotOn;
                // For example, a heli at level 2 gets level and stop coefficients of 50, no gyro,
                // and autoHeight off.
                if (apLevel == 1)
                {
                    levelCoef = 100;
                    stopCoef = 100;
                    cyclicGyroCoef = 0;
                    autoHeight = 1;
                }
                if (apLevel == 2)
                {
                    levelCoef = 50;
                    stopCoef = 50;
                    cyclicGyroCoef = 0;
                    autoHeight = 0;
                }
                if (apLevel == 3)
                {
                    levelCoef = 25;
                    stopCoef = 25;
                    cyclicGyroCoef = 100;
                    autoHeight = 0;
                }
            }
            if (this.modelType == 1)         // plane
            {
                Debug.Log("load plane default ap values as in the prog file");
                apLevel = this.defaultPlaneApLevel;
                autoPilotOn = this.defaultPlaneAutoPilotOn;
                // An apLevel other than 1 to 3 sets only apLevel and autoPilotOn and leaves the
                // other coefficients as they were.
                if (apLevel == 1)
                {
                    autoAileronCoef = 50;
                    autoElevatorCoef = 100;
                    planeHoverCoef = 0;
                    propDampingCoef = 0;
                    cyclicGyroCoef = 0;
                }
                if (apLevel == 2)
                {
                    autoAileronCoef = 50;
                    autoElevatorCoef = 50;
                    planeHoverCoef = 0;
                    propDampingCoef = 0;
                    cyclicGyroCoef = 0;
                }
                if (apLevel == 3)
                {
                    autoAileronCoef = 0;
                    autoElevatorCoef = 0;
                    planeHoverCoef = 25;
                    propDampingCoef = 25;
                    cyclicGyroCoef = 1;
                }
            }
            // Stores the defaults so that later runs take the saved branch.
            saveAutoPilotValues();
        }
    }
    //-------
    void loadAutoPilotValues(string line)
    {
        char[] delimiter = { '\u0020' };                // " " space as a delimiter to split values
        string[] value = line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
        if (value == null) return;
        // Anything but exactly ten values leaves all fields as they were.
        if (value.Length != 10) return;                // wrong format
        float[] pp = new float[value.Length];
        for (int i = 0; i < pp.Length; i++)
        {
            try
            {
                // Parses with the current culture, the same culture the string concatenation in
                // saveAutoPilotValues uses for formatting; an unparseable entry becomes 0.
                pp[i] = float.Parse(value[i]);
            }
            catch (Exception e) { pp[i] = 0; }
        }
        // The field order must match the order written by saveAutoPilotValues.
        this.autoPilotOn = pp[0];
        this.cyclicGyroCoef = pp[1];
        this.apLevel = pp[2];
        this.levelCoef = pp[3];
        this.stopCoef = pp[4];
        this.autoHeight = pp[5];
        this.autoAileronCoef = pp[6];
        this.autoElevatorCoef = pp[7];
        this.planeHoverCoef = pp[8];
        this.propDampingCoef = pp[9];
    }
    //----
    public void saveAutoPilotValues()
    {
        string apPref = "";
        // Builds ten space-separated values in the order loadAutoPilotValues reads them back.
        apPref = apPref + this.autoPilotOn;
        apPref = apPref + " " + this.cyclicGyroCoef;
        apPref = apPref + " " + this.apLevel;
        apPref = apPref + " " + this.levelCoef;
        apPref = apPref + " " + this.stopCoef;
        apPref = apPref + " " + this.autoHeight;
        apPref = apPref + " " + this.autoAileronCoef;
        apPref = apPref + " " + this.autoElevatorCoef;
        apPref = apPref + " " + this.planeHoverCoef;
        apPref = apPref + " " + this.propDampingCoef;
        PlayerPrefs.SetString("AutoPilot" + this.productIdentifier, apPref);
        // Writes the preferences to disk at once rather than waiting for the application to quit.
        PlayerPrefs.Save();
    }

}//GameItem.cs

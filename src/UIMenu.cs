/*
 * Runs a menu of dynamically created UI elements through a show, refresh and remove cycle driven
 * by comparing onFlag with the id given to the constructor. Repeated calls to update() run the
 * create callback on the first match, then banner scaling and the update callback on later
 * matches. The first mismatch after that runs the destroy callback, clears ht and destroys every
 * GameObject in goList. Callbacks add their created objects to goList, which the name lookups and
 * scaleUIForBanner then search. The remaining methods return Rects in screen fractions (0..1)
 * built from the margin and size fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

// UIMenu - container for UI dynamically created element

// The callbacks of a menu: build its elements, refresh them, and tear them down.
public delegate void create(UIMenu uim);
public delegate void update(UIMenu uim);
public delegate void destroy(UIMenu uim);

public class UIMenu
{
    /// <summary>
    /// Id this menu answers to: it is shown while onFlag equals this value.
    /// </summary>
    private int myid = -1;
    /// <summary>
    /// Id of the menu that should be active; callers or button handlers set it, and update() acts
    /// on it.
    /// </summary>
    public int onFlag;
    /// <summary>
    /// Per-menu table emptied when the menu is torn down; it is never filled here.
    /// </summary>
    public Hashtable ht;
    /// <summary>
    /// Objects owned by this menu: each one is passed to Object.Destroy when the menu switches off.
    /// </summary>
    public List<GameObject> goList;
    /// <summary>
    /// 0 means not created (or torn down), 1 means the create callback has run.
    /// </summary>
    private int state;
    private create createPtr = null;
    private update updatePtr = null;
    private destroy destroyPtr = null;
    private int curId = -1;
    Vector2 v2;
    float vScale = 1.0f;
    float vScaleR = 1.0f;
    private float addScale = 0.88f;

    public float lMargin = 0.01f;
    public float rMargin = 0.01f;
    public float topMargin = 0.01f;
    public float botMargin = 0.01f;
    public float hbSpace = 0.02f; // Horisontal defualt spacing
    public float vbSpace = 0.005f; // Vertical default spacing
    
    public float vbXSize = 0.14f;
    public float vbYSize = 0.07f;
    public float hbXSize = 0.10f;
    public float hbYSize = 0.05f;
    public float bXSize = 0.2f;
    public float bYSize = 0.1f;
    

    // create dialog
    // c - function return void, one input parameter UIMenu - contructor callback

    public UIMenu(int onValue, create c, update u, destroy d)
    {
        myid = onValue;
        createPtr = c;
        updatePtr = u;
        destroyPtr = d;
        ht = new Hashtable();
        goList = new List<GameObject>();
    }

    public void update(int f)
    {
        onFlag = f;
        update();
    } // update

    /// <summary>
    /// Meant to be called repeatedly. For example, with myid 3 the first call with onFlag 3
    /// creates, later calls update, a call with onFlag 0 destroys, and further calls with 0 return
    /// at once.
    /// </summary>
    public void update()
    {
        try
        {
            curId = onFlag;
            // is this panel supposed to be on?

            if (onFlag == myid)
            {
              // Check if its creation state

              if (state == 0)
              {
                // change state to 1 (created already)

                  state = 1;
                // Call caller's create callback -- createPtr
                  if (createPtr != null)
                      createPtr(this);
              }
              else // update call
              {
                    // Scaling runs on update passes only, not on the create pass, and only when
                    // the context has an addMan.
                    if (Context.getContext().addMan != null)
                          scaleUIForBanner(this, Context.getContext().addMan.bannerShown);
                    // call caller's update callback -- updatePtr
                    if (updatePtr != null)
                        updatePtr(this);
              }
            } // Panel On 
            else
            {
               // Keeps teardown from running twice, or for a menu that was never created.
               if (state == 0)
                  return;

               // was on, now it s hould be off
               state = 0;
                // Call menu destory callback - destroyPtr
                if (destroyPtr != null)
                  destroyPtr(this);

                // clear local elements
                ht.Clear();

                // destroy game objects
                foreach (GameObject go in goList)
                    UnityEngine.Object.Destroy(go);
                // clear small containier
                goList.Clear();

            } // onFlag != myid 
        } //try
        catch (Exception e)
        {
            // state is changed before each callback, so a create callback that throws is logged
            // here and not retried on later calls.
            Debug.Log("UIMenu update Exeption ex=" + e.Message);
        }
    } // update()

    /// <summary>
    /// Returns the Text on the first goList object with this exact name or on its children, or null
    /// when no name matches.
    /// </summary>
    public Text getTextObject(string name)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == name)
            {
                try
                {
                    return go.GetComponentInChildren<Text>();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        } // foreach
        return null;
    } // getTextObject

    /// <summary>
    /// Changes every object with the name, not just the first; a match with no Text in its
    /// hierarchy makes the .text access throw.
    /// </summary>
    public void setTText(string tname, string btext)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == tname)
                go.GetComponentInChildren<Text>().text = btext;
        }
    } // setTText

    public Button getButtonObject(string name)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == name)
            {
                try
                {
                    return go.GetComponentInChildren<Button>();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        return null;
    } // getButtonObject

    /// <summary>
    /// Same search as setTText: the label Text of every object with that name is set.
    /// </summary>
    public void setBText(string bname, string btext)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == bname)
                go.GetComponentInChildren<Text>().text = btext;
        }
    } // setBText

    /// <summary>
    /// Colors the Text found under the named object, not its Image.
    /// </summary>
    public void setBColor(string bname, Color cl)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == bname)
                go.GetComponentInChildren<Text>().color = cl;
        }
    } // setBColor

    public GameObject getObject(string name)
    {
        foreach (GameObject go in goList)
        {
            if (go.name == name)
                return go;
        }
        return null;
    } // getObject


    /// <summary>
    /// Only anchor y values change. A pivot x of 0.5 marks an element as unscaled and 0.51 as
    /// scaled, so repeated calls with the same showAdds do not compound. Example: anchorMin.y 0.5
    /// becomes 0.44 with the banner shown and returns to 0.44 / 0.88 = 0.5 when it is hidden.
    /// </summary>
    public void scaleUIForBanner(UIMenu uim, float showAdds)
    {
        vScale = addScale;// default 0.88f;
        vScaleR = 1.0f / vScale;
        foreach (GameObject go in uim.goList)
        {
            RectTransform rt = go.GetComponentInChildren<RectTransform>();
            if (rt != null)
            {
                // Banner shown: squeeze the anchors toward y 0 and mark the element as scaled.
                if (showAdds == 1 && rt.pivot.x == 0.5f)
                {
                    v2 = rt.anchorMin;
                    v2.y = vScale * v2.y;
                    rt.anchorMin = v2;
                    v2 = rt.anchorMax;
                    v2.y = vScale * v2.y;
                    rt.anchorMax = v2;
                    rt.pivot = new Vector2(0.51f, 0.5f);
                }
                // Banner hidden: undo the squeeze with the reciprocal and clear the mark.
                if (showAdds == 0 && rt.pivot.x == 0.51f)
                {
                    v2 = rt.anchorMin;
                    v2.y = vScaleR * v2.y;
                    rt.anchorMin = v2;
                    v2 = rt.anchorMax;
                    v2.y = vScaleR * v2.y;
                    rt.anchorMax = v2;
                    rt.pivot = new Vector2(0.50f, 0.5f);
                }          
            }
        }
    } // scaleUIForBanner


    /// <summary>
    /// bInd is 1-based and clamped, like totNum. Places totNum buttons of width bXSize with equal
    /// gaps, the first at the left margin and the last ending at the right margin. Example: margins
    /// 0.01, bXSize 0.2, totNum 3 give a gap of (0.98 - 0.6) / 2 = 0.19, so bInd 2 starts at 0.01 +
    /// 0.2 + 0.19 = 0.40.
    /// </summary>
    public Rect getHorSpaced(int bInd, int totNum)
    {
        if (bInd < 1) bInd = 1;
        if (totNum < 1) totNum = 1;
        float x, y;

        if (totNum == 1)
        {
            // A single button is centered: 0.01 + (0.98 - 0.2) / 2 = 0.40.
            x = lMargin + (1.0f - lMargin - rMargin - bXSize) / 2;
            
        } else
        {
            x = lMargin + bXSize * (bInd - 1) +
                (1.0f - lMargin - rMargin - totNum * bXSize) / (totNum - 1) * (bInd - 1);
        }
       
        // Every button in the row shares y = topMargin.
        y = topMargin;
       
        return new Rect( x, y, bXSize, bYSize);
    }


    /// <summary>
    /// The column version of getHorSpaced uses the same gap formula on y. Example: margins 0.01,
    /// bYSize 0.1, totNum 3 give a gap of 0.68 / 2 = 0.34, so bInd 2 sits at y = 0.01 + 0.1 + 0.34
    /// = 0.45.
    /// </summary>
    public Rect getVerSpaced(int bInd, int totNum)
    {
        if (bInd < 1) bInd = 1;
        if (totNum < 1) totNum = 1;
        float x, y;
        // x centers the column and ignores lMargin and rMargin.
        x = (1.0f - bXSize) / 2;
        if(totNum == 1)
            {
                y = topMargin + (1.0f - topMargin - botMargin - bYSize) / 2;
            }
            else
            {
                y = topMargin + bYSize * (bInd - 1) +
                   (1.0f - topMargin - botMargin - totNum * bYSize) / (totNum - 1) * (bInd - 1);
            }
        
        return new Rect(x, y, bXSize, bYSize);
    }

    // Right/Lward positional vertical buttons

    public Rect getVRect(int bInd, int pos)
    {
        // pos 0 hugs the left margin and pos 1 the right; any other pos leaves x at 0. Buttons
        // stack from topMargin with vbSpace between them, so bInd 3 gets y = 0.01 + 2 * 0.075 =
        // 0.16.
        float x = 0, y;
        if (bInd < 1) bInd = 1;
        if (pos == 0) x = lMargin;
        if (pos == 1) x = 1.0f - rMargin - vbXSize;

        y = topMargin + (bInd - 1) * (vbYSize + vbSpace);

        return new Rect(x, y, vbXSize, vbYSize);
    }


    // Top/Bottom positional horisontal buttons

    public Rect getHRect(int bInd, int pos)
    {
        // pos 0 counts from the left, pos 1 from the right with bInd 1 rightmost. With the
        // defaults, bInd 2 at pos 1 gets x = 1 - 0.01 - 0.2 - 0.02 = 0.77, and every button shares
        // y = 1 - 0.01 - 0.05 = 0.94.
        float x = 0, y;
        if (bInd < 1) bInd = 1;
        if (pos == 0) x = lMargin + (bInd - 1) * (hbXSize + hbSpace);
        if (pos == 1) x = 1.0f - rMargin - bInd * hbXSize - (bInd - 1) * hbSpace;
        
        y = 1.0f - botMargin - hbYSize;

        return new Rect(x, y, hbXSize, hbYSize);
    }

} // UIMenu

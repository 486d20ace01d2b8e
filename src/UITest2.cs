/*
 * Test MonoBehaviour that builds a UIUtil and three UIMenu objects with ids 1, 3 and 5, and drives
 * them from OnGUI. Start leaves the id-1 and id-5 menus on and the id-3 menu off. Button delegates
 * change onFlag values, and the next OnGUI pass turns those changes into create or destroy calls.
 * The Menu1 and Menu2 buttons hide their own menu, and Menu3 sets every flag to its menu's id so
 * all three show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITest2 : MonoBehaviour
{
    int menuNum = 3;
    UIUtil ui;
    UIMenu[] mn;

    void Start()
    {
        ui = new UIUtil();

        // On failure ui becomes null; the menus are still built, but OnGUI returns early, so none
        // is ever updated.
        if ((ui.CreateUI()) > 0) // resources not found
        {

            Debug.Log("Unable to init UI - state=" + ui.state);
            ui = null;
            
        }
        mn = new UIMenu[menuNum];
        mn[0] = new UIMenu(1, createMenu1, updateMenu1, destroyMenu1);
        mn[1] = new UIMenu(3, createMenu2, updateMenu, destroyMenu);
        mn[2] = new UIMenu(5, createMenu3, null, null);

        // Flags equal to the ids turn menus on; 0 matches none.
        mn[0].onFlag = 1;
        mn[1].onFlag = 0;
        mn[2].onFlag = 5;
    } // Start

    /// <summary>
    /// OnGUI can run more than once per frame; repeat calls only rerun update callbacks and
    /// scaling.
    /// </summary>
    private void OnGUI()
    {
        if (ui == null) return;

        mn[0].update();
        mn[1].update();
        mn[2].update();
    }  // OnGui

    ////////////////////////////////////
    // Creator, update, and destroy callbacks
    ///

    void createMenu1(UIMenu uim)
    {
       
        // A style with missing assets is logged but still used.
        UIStyle style = new UIStyle();
        if (style.state > 0) Debug.Log("**** ERROR **** UIStyle loading failed, some of prefabs ot found. state=" + style.state);

        style.buttonTextColor = new Color(1, 0, 0); //set red
        style.textColor = Color.yellow; //set yellow
        style.buttonTextColor = new Color(0, 0, 1); //set blue 
        style.buttonImageColor = new Color(1, 0, 0, .5f);
        style.spriteColor = new Color(0, 1, 0, .2f);

        uim.goList.Add(ui.CreatePanel(0.2f, 0.2f, 0.6f, 0.6f, "panel1", "UIPrefabs/ReviewPanel1"));
        uim.goList.Add(ui.CreateText(0.2f,0.0f, 0.6f, 0.4f, "text1", "Testing New UI 1", style));
        // The closure captures uim; setting its flag to 0 makes the next update destroy this menu.
        // name is this component's GameObject name.
        uim.goList.Add(ui.CreateButton(0, 0, 0.20f, 0.1f, null, "Menu1", style, delegate
        {
            Debug.Log(name + "Menu1 button pressed");
            uim.onFlag = 0;
        }));
    } // createMenu1

    void createMenu2(UIMenu uim) 
    {     
        uim.goList.Add(ui.CreateText(0.4f, 0.2f, 0.2f, 0.1f, "text1", "Testing New UI 2"));
        uim.goList.Add(ui.CreateButton(0.4f, 0.45f, 0.2f, 0.1f, null, "Menu2", delegate
        {
            Debug.Log(name + "Menu2 button pressed");
            uim.onFlag = 0;
        }));
    }  // createMenu2

    void createMenu3(UIMenu uim)
    {
    
        // Restores each flag to its menu's id, so closed menus are created again on the next
        // OnGUI. This menu has no update or destroy callback, so only scaling and goList cleanup
        // apply to it.
        uim.goList.Add(ui.CreateButton(0.8f, 0.9f, 0.2f, 0.1f, "ButtonName3", "Menu3", delegate
        {
            Debug.Log(name + "Menu3 button pressed");
            mn[0].onFlag = 1;
            mn[1].onFlag = 3;
            mn[2].onFlag = 5;

        }));
    }  // createMenu3

    void updateMenu1(UIMenu uim)
    {

        foreach (System.Collections.DictionaryEntry de in uim.ht)
        {
        }

    } // updateMenu1

    void destroyMenu1(UIMenu uim)
    {
        Debug.Log("Custom menu1 destroy called");
    } // destroyMenu1

    void updateMenu(UIMenu uim)
    {
      
    } // updateMenu

    void destroyMenu(UIMenu uim)
    {
        Debug.Log("User level destroy menu called");
    } // destroyMenu
   
    // get scaled X dimension in pixels
    float getX(float f)
    {
        // Input is clamped to 0..1 first, so f = 1.5 returns the full design width.
        if (f < 0.0f) f = 0.0f;
        if (f > 1.0f) f = 1.0f;
        return Context.getDesignWidth() * f;
    } // getX

    // get scaled Y dimension in pixels
    float getY(float f)
    {
        // Same clamp as getX, applied to the design height.
        if (f < 0.0f) f = 0.0f;
        if (f > 1.0f) f = 1.0f;
        return Context.getDesignHeight() * f;
    }// getY
} // UITest2

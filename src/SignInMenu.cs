/*
 * Builds the sign-in screen's three menus (sign in, sign out, content sync) and wires their
 * buttons to the shared Context's login manager. Start fetches the Context, builds the landscape
 * and UI, then registers one builder delegate per menu; OnGUI passes the static menuState to each
 * menu's update on every GUI pass. Button handlers call login or logout with ctx.webAddress and
 * load another level on success, or write the login manager's message into a text object on
 * failure. The later GUIStyle helpers and getX/getY colour and scale immediate-mode GUI elements
 * against the Context's design size.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using Random = UnityEngine.Random;
using DG.Tweening;

public class SignInMenu : MonoBehaviour
{
	private Context ctx;
	private UIUtil ui;
	/// <summary>
	/// Size of mn; indices 0, 1 and 2 hold the sign-in, sign-out and sync menus, so it must grow if
	/// a menu is added.
	/// </summary>
	private int menuNum=3;
	private UIMenu[] mn;
	private Vector3 pos;
	private bool exitFlag=false;
    /// <summary>
    /// Static, so a value set before this scene loads carries over; it is cast to int and handed to
    /// every menu in OnGUI, and GUISignOut resets it to 0 before returning to the sign-in level.
    /// </summary>
    public static float menuState;
    /// <summary>
    /// Last result of ctx.lm.login; 0 means success, and GUISyncContent treats a value above 0 as a
    /// failure whose message it shows.
    /// </summary>
    float code = 0;
	string inText="";
	string inPass="";
	string inPass1="";
	string pwd = "";
	string errorMsg = "";

	void Awake(){
		
	}

	// Use this for initialization
	void Start () {
		ctx=Context.getContext();
		// Without a Context, Start returns before ui and mn exist, and OnGUI then does nothing
		// because mn stays null.
		if(ctx == null){
			return;
		}
		ctx.instantiateLandscape();
		ui = new UIUtil();
		// A result above 0 means UI creation failed; ui is cleared and no menus are built.
		if (ui.CreateUI ()>0) {
			Debug.Log("Unable to init UI - state=" + ui.state);
			ui = null;
			return;
		}

		mn = new UIMenu[menuNum];
		// Each UIMenu gets its index and the delegate that fills its goList with UI objects.
		mn [0] = new UIMenu (0, new create (GUISignIn), null, null);
		mn [1] = new UIMenu (1, new create (GUISignOut), null, null);
		mn [2] = new UIMenu (2, new create (GUISyncContent), null, null);
	}
	
	// Update is called once per frame
	void Update () {
		ctx=Context.getContext();
		if(ctx == null){
			return;
		}
		if(Input.GetKeyDown(KeyCode.Escape)){
		}
	}

	void OnGUI(){
		ctx=Context.getContext();
		if(mn == null) return;
		mn[0].update((int)menuState);
		mn[1].update((int)menuState);
		mn[2].update((int)menuState);
	}

	private void GUISignIn(UIMenu uim){
		uim.goList.Add (ui.CreateButton (0.35f, 0.01f, 0.3f, 0.07f, "bt2", "My CalraTix Account", delegate(){
			Application.OpenURL("http://calratix.com/index1.php");
		}));
		uim.goList.Add (ui.CreateText (0.35f, 0.55f, 0.3f, 0.1f, "lab1", "Sign in with your\nAbsolute Sim Account:"));
		uim.goList.Add (ui.CreateInput (0.35f, 0.65f, 0.3f, 0.06f, "user", (UIStyle)null, "User Id", delegate(string arg0){
		}));
		uim.goList.Add (ui.CreateInput (0.35f, 0.71f, 0.3f, 0.06f, "password", (UIStyle)null, "Password", delegate(string arg0){
		}));
		// The guest button appears only when signInMode is below 2; it logs out first, then
		// fetches guest info, then loads the main menu.
		if(ctx.signInMode < 2){
			uim.goList.Add (ui.CreateButton (0.35f, 0.09f, 0.3f, 0.07f, "back", "Sign In as Guest", delegate(){
				ctx.lm.logout(ctx.webAddress);
				ctx.lm.guestInfo(ctx.webAddress);
				Application.LoadLevel (Context.LEVEL_MENU);
			}));
		}
		uim.goList.Add (ui.CreateText (0.1f, 0.85f, 0.81f, 0.1f, "msg", ""));
		uim.goList.Add (ui.CreateButton (0.35f, 0.8f, 0.3f, 0.07f, "b2", "Sign In", (UIStyle)null, delegate(){
			// Reads the typed user id and password from the InputFields under the "user" and
			// "password" objects created above.
			GameObject go = uim.getObject("user");
			GameObject go1 = uim.getObject("password");
			InputField input = go.GetComponentInChildren<InputField>();
			InputField input1 = go1.GetComponentInChildren<InputField>();
			inText=input.text;
			pwd = input1.text;
			Debug.Log("user id=" + inText);
			// A code of 0 opens the main menu; any other code falls through to show the login
			// message.
			code=ctx.lm.login(ctx.webAddress,inText,pwd);
			if(code ==0){
				//	continue to home screen
				Application.LoadLevel (Context.LEVEL_MENU);
				Debug.Log("user id=" + inText);
				return;
			}
			Text text = uim.getTextObject("msg");
			text.text = ctx.lm.getLoginMsg();
			// On failure both fields are emptied and their placeholders reset, so the user retypes
			// both values.
			input.text = "";
			input1.text = "";
			input.placeholder.GetComponent<Text>().text = "User Id";
			input1.placeholder.GetComponent<Text>().text = "Password";
		}));
	}

	private void GUISignOut(UIMenu uim){
		uim.goList.Add (ui.CreateText (0.2f, 0.6f, 0.6f, 0.1f, "lab1", "Do you want to Sign Out?"));
		uim.goList.Add (ui.CreateButton (0.3f, 0.7f, 0.15f, 0.07f, "bt1", "Sign Out", delegate() {
			menuState = 0;
			ctx.lm.logout(ctx.webAddress);
			Application.LoadLevel (Context.LEVEL_SIGNIN);
		}));
		uim.goList.Add (ui.CreateButton (0.55f, 0.7f, 0.15f, 0.07f, "bt2", "Go Back", delegate() {
			Application.LoadLevel (Context.LEVEL_MENU);
		}));
		if(GUI.Button(new Rect(getX(0.55f),getY(0.7f),getX(0.15f),getY(0.07f)), "Go Back")){
			Application.LoadLevel (Context.LEVEL_MENU);
		}
	}

	private void GUISyncContent(UIMenu uim){
		uim.goList.Add (ui.CreateText (0.2f, 0.55f, 0.6f, 0.2f, "lab1", "Please ensure that you have Wi-Fi Internet connection, then proceed."));
		uim.goList.Add (ui.CreateButton (0.2f, 0.7f, 0.25f, 0.07f, "bt1", "Sync My Content", delegate() {
			// Called with only the web address, with no user id or password.
			code=ctx.lm.login(ctx.webAddress);
			if(code == 0){
				Application.LoadLevel (Context.LEVEL_MENU);
			} else {
				uim.getTextObject("lab2").text = ctx.lm.getLoginMsg();
			}
		}));
		uim.goList.Add (ui.CreateButton (0.55f, 0.7f, 0.25f, 0.07f, "bt2", "Go Back", delegate() {
			Application.LoadLevel (Context.LEVEL_MENU);
		}));
		uim.goList.Add (ui.CreateText (0.2f, 0.8f, 0.6f, 0.08f, "lab2", ""));
		// code keeps the last login result across redraws, so a failed sync shows its message in
		// "lab2" again when the menu is built again.
		if (code > 0) {
			Text text = uim.getTextObject("lab2");
			text.text = ctx.lm.getLoginMsg();
		}
	}

	public void setTextStyle(){
		// Changes the skin's shared TextField style in place, so later default-skin TextFields use
		// font1 and top-left alignment.
		GUIStyle gs = GUI.skin.GetStyle("TextField");
		gs.font = ctx.font1;
		gs.alignment = TextAnchor.UpperLeft;
	}

	public void setLabelStyle1(){
		GUIStyle fs = GUI.skin.GetStyle("TextField");
		GUIStyle gs = GUI.skin.GetStyle("Label");
		gs.font = ctx.font1;
		gs.alignment = TextAnchor.MiddleLeft;
		gs.contentOffset = new Vector2(0,0);
	}

	public void setLabelStyle2(){
		GUIStyle fs = GUI.skin.GetStyle("TextField");
		GUIStyle gs = GUI.skin.GetStyle("Label");
		gs.font = ctx.font1;
		gs.alignment = TextAnchor.MiddleCenter;
		gs.contentOffset = new Vector2(0,0);
	}

	/// <summary>
	/// Returns yellow text when i matches ctx.controlMode and white otherwise; getCStyle,
	/// getSkillStyle and getWStyle do the same against camMode, curSkill and curWind.
	/// </summary>
	private GUIStyle getCtrlStyle(int i){
		GUIStyle gs = getStyle1(1);
		if (ctx.controlMode == i) {
			gs = getStyle1(0);
		}
		return gs;
	}

	private GUIStyle getCStyle(int i){
		GUIStyle gs = getStyle1(1);
		if (ctx.camMode == i) {
			gs = getStyle1(0);
		}
		return gs;
	}

	private GUIStyle getSkillStyle(int i){
		GUIStyle gs = getStyle1(1);
		if (ctx.curSkill == i) {
			gs = getStyle1(0);
		}
		return gs;
	}
	/// <summary>
	/// Copies the skin's Button style so edits leave the shared skin alone; f of 1 gives white
	/// text, 0 gives yellow, and any other value returns the unchanged copy.
	/// </summary>
	private GUIStyle getStyle1(float f){
		GUIStyle gs = new GUIStyle(GUI.skin.GetStyle("Button"));
		if(f == 1){
			gs.normal.textColor = new Color(1,1,1,1);
			gs.hover.textColor = new Color(1,1,1,1);
		}
		if(f == 0){
			gs.normal.textColor = new Color(1,1,0,1);
			gs.hover.textColor = new Color(1,1,0,1);
			gs.active.textColor = new Color(1,1,0,1);
		}
		return gs;
	}

	private GUIStyle getWStyle(int i){
		GUIStyle gs = getStyle1(1);
		if (ctx.curWind == i) {
			gs = getStyle1(0);
		}
		return gs;
	}


	private GUIStyle getLabelStyle(){
		GUIStyle gs = new GUIStyle(GUI.skin.GetStyle("Label"));
		gs.normal.textColor = new Color(1, 1, 1, 1);
		gs.hover.textColor = new Color(1, 1, 1, 1);
		return gs;
	}

	private GUIStyle getLabelStyle1(){
		GUIStyle gs = new GUIStyle(GUI.skin.GetStyle("Label"));
		gs.normal.textColor = new Color(1, 1, 0, 1);
		gs.hover.textColor = new Color(1, 1, 0, 1);
		return gs;
	}

	/// <summary>
	/// Clamps f to 0..1 and scales by the design width, so 0.35 gives 35% of it and 1.5 gives the
	/// full width; getY does the same with the design height.
	/// </summary>
	private float getX(float f){
		if (f < 0)
			f = 0;
		if (f > 1)
			f = 1;
		return Context.getDesignWidth() * f;
	}

	private float getY(float f){
		if (f < 0)
			f = 0;
		if (f > 1)
			f = 1;
		return Context.getDesignHeight() * f;
	}
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.Events;

/* UIUtil creates UI procedurally from uGUI objects: a canvas, an event system and a top panel,
 * plus elements such as images, text, buttons, sliders, input fields and prefab panels.
 *
 *	Element position and size are given as fractions of the top panel, with y measured from the top.
 *	Each element sits in a full-size parent container carrying its name, so it can be found by name.
 */

public class UIUtil
{
	/// <summary>
	/// Zero means the base UI was built without failures. Any positive value makes every element
	/// creator return null.
	/// </summary>
	public float state=1;
	private string path="UI/UIElements/";
	private float cwidth=800;		// reference canvas width	
	private float cheight=600;	// reference canvas height

	public GameObject panel;	// top panel
	public GameObject canvas;
	private GameObject esystem; // event sysem
	private EventSystem eclass;
	private Button button_;		// Generic button object
	private Text text_;			// Generic Text object


	private UIStyle defStyle=null;	 // Set by creation to hold default style info
	/// <summary>
	/// Only used for generated names when the caller passes a null name, so each generated name
	/// gets a distinct numeric suffix.
	/// </summary>
	private int k;				// counter for generated element names
	private const int LayerUI = 5;

	// Creates base UI layer
	public float CreateUI()
	{
		Object.DestroyImmediate(panel); Object.DestroyImmediate(canvas); Object.DestroyImmediate(esystem);
		panel=null; canvas=null; esystem=null; eclass=null;

		// Reset before counting: each missing part adds one, and the style's own failure count is
		// added last.
		state=0;

		// Create Canvas
		canvas=CreateCanvas(null);
		if(canvas==null) state++;

		// Create Panel
		panel=CreateTopPanel(canvas.transform);
		if(panel==null) state++;

		// Create EvenSystem
		esystem=CreateEventSystem(canvas.transform);
		if(esystem==null) state++;
		// The caller's elements need both the event system object and its EventSystem component,
		// so each is counted as a separate failure.
		eclass=esystem.GetComponent<EventSystem>();
		if(eclass==null) state++;

		// Create UIStyle root package
		defStyle=new UIStyle();
		if(defStyle.state>0) Debug.Log("**** ERROR **** UIStyle loading failed, some of prefabs ot found. state="+defStyle.state);
		state+=defStyle.state;

		return state;
	}

	// Sets style to use with object creation
	public void setStyle(UIStyle style)
	{
		defStyle=style;
	}

	// Gets used style for bulding UI elements
	public UIStyle getStyle()
	{
		return defStyle;
	}


	// UI Element Primitives
	// ---------------------------------------------------------------------------------------

	// Creates Image

	public GameObject CreateImage(float x, float y, float w, float h,
		string name, UIStyle style)
	{
		if(state>0) return null;

		if(style==null) style=defStyle;
	
		// This outer object fills the whole panel and carries the element's name, so the element
		// can be found by name. The visible image is a child of it.
		GameObject go = new GameObject();
		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="ImageObject"+k;
		}
		go.transform.SetParent(panel.transform);

		RectTransform go_rect =go.AddComponent<RectTransform>();	
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localScale = new Vector3 (1, 1, 1);

		// Image led by sub object to have flexiblity in applying shader/masks
		// This layer is Window coordinates
		GameObject img0 = new GameObject();
		img0.name="Image";
		img0.transform.parent=go.transform;

		Image im0 =img0.AddComponent<Image>(); 
		// The sprite is instantiated rather than shared, so changes to this element's sprite do
		// not touch the style's sprite.
		im0.sprite = Object.Instantiate(style.sprite_);
		im0.type=Image.Type.Sliced;
		RectTransform r0 = img0.GetComponent<RectTransform>();
		// Converts top-based coordinates to Unity's bottom-based anchors. For example, x=0.1,
		// y=0.2, w=0.3 and h=0.1 give anchorMin (0.1, 0.7) and anchorMax (0.4, 0.8).
		r0.anchorMin = new Vector2(x,1-h-y);		// anchoring implies positional % wrt to plane size, 
													// we are getting coordinates in % related to plane size
		r0.anchorMax = new Vector2(x+w,1-y);		// Size can be expressed before or after positioning
		r0.localPosition.Set(0,0,0);				// Position is 0 wrt drawing plane center

		r0.anchoredPosition3D = new Vector3(0,0,0);
		r0.localScale = new Vector3 (1, 1, 1);		// Localscaling sets it at 100% size
		r0.localPosition.Set(0,0,0); 				// More setting to zero
		r0.pivot = new Vector2 (0.5f,0.5f);
		r0.anchoredPosition = new Vector2(0,0);
		// A zero sizeDelta and zero anchored position make the rect span exactly the anchor box,
		// so its size comes only from the fractions.
		r0.sizeDelta = new Vector2(0,0);

		// noColor marks "keep the prefab's own color".
		if(style.spriteColor!=UIStyle.noColor) im0.color=style.spriteColor;

		return go;
	}

	// Creates text field

	public GameObject CreateText(Rect rect, string txt)
	{
		return CreateText(rect,"Text",txt,null);
	}

	public GameObject CreateText(Rect rect, string name, string txt)
	{
		return CreateText(rect,name,txt,null);
	}

	/// <summary>
	/// Rect fields map to x, y, width and height, all as fractions of the panel with y from the
	/// top.
	/// </summary>
	public GameObject CreateText(Rect rect, string name, string txt, UIStyle style)
	{
		return CreateText(rect.x,rect.y,rect.width,rect.height,
			name,txt,style);
	}


	public GameObject CreateText(float x, float y, float w, float h,
		string name, string txt)
	{
		return CreateText(x,y,w,h,name,txt,null);
	}

	public GameObject CreateText(float x, float y, float w, float h,
		string name, string txt, UIStyle style)
	{
		if(state>0) return null;

		if(style==null) style=defStyle;
	
		GameObject go = new GameObject();
		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="TextObject"+k;
		}
		go.transform.SetParent(panel.transform);

		RectTransform go_rect =go.AddComponent<RectTransform>();
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localScale = new Vector3 (1, 1, 1);

		// Prefab
		Text gt = Object.Instantiate(style.text_);
		gt.gameObject.name="Text"; 
		gt.transform.SetParent(go.transform);

		RectTransform t_rect=gt.GetComponent<RectTransform>();
		t_rect.anchorMin = new Vector2(x,1-h-y);
		t_rect.anchorMax = new Vector2(x+w,1-y);
		t_rect.localPosition.Set(0,0,0); 
		t_rect.anchoredPosition3D = new Vector3(0,0,0);
		t_rect.localScale = new Vector3 (1, 1, 1);
		t_rect.localPosition.Set(0,0,0); 
		t_rect.pivot = new Vector2 (0.5f,0.5f);
		t_rect.anchoredPosition = new Vector2(0,0);
		t_rect.sizeDelta = new Vector2(0,0);

		// Text and color are applied after the layout setup, so the prefab's other text settings
		// are kept.
		gt.text=txt;
		if(style.textColor!=UIStyle.noColor) gt.color=style.textColor;
	
		return go;
	}



	// Generic object creation 

	// Creates button 

	public GameObject CreateButton(Rect rect, string txt, UnityAction eventListner)
	{
		return CreateButton(rect,"Button",txt,null,eventListner);
	}

	public GameObject CreateButton(Rect rect, string name, string txt, UnityAction eventListner)
	{
		return CreateButton(rect,name,txt,null,eventListner);
	}

	public GameObject CreateButton(Rect rect, string txt, UIStyle style, UnityAction eventListner)
	{
		return CreateButton(rect,"Button",txt,style,eventListner);
	}

	public GameObject CreateButton(Rect rect, string name, string txt, UIStyle style, UnityAction eventListner)
	{
		return CreateButton(rect.x,rect.y,rect.width,rect.height,
			name,txt,style,eventListner);
	}

	public GameObject CreateButton(float x, float y, float w, float h,
		string name, string txt, UnityAction eventListner)
	{
		return CreateButton(x,y,w,h,name,txt,null,eventListner);
	}

	/// <summary>
	/// Same layout rule as CreateImage. The anchors come from the fractions, and the returned
	/// object is the named full-panel container, not the Button itself.
	/// </summary>
	public GameObject CreateButton(float x, float y, float w, float h,
		string name, string txt, UIStyle style, UnityAction eventListner)
	{
		if(state>0) return null;

		if(style==null) style=defStyle;

		GameObject go = new GameObject();

		// Prefab
		Button gb = Object.Instantiate(style.button_);
		// button position in coordinates is related to the parent container so ...
		gb.transform.SetParent(go.transform);
		// The inner prefab always gets this fixed name, so lookups by name should target the
		// parent container.
		gb.gameObject.name="ButtonObject"; // indirect name
	
		go.transform.parent=panel.transform;

		// We set name to parent container to carry its name also so to make addressable by name for listenning later

		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="ButtonObject"+k;
		}

		// Parent Container

		RectTransform go_rect =go.AddComponent<RectTransform>();
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localPosition.Set(0,0,0); 
		go_rect.localScale = new Vector3 (1, 1, 1);

		RectTransform b_rect=gb.GetComponent<RectTransform>();
		b_rect.anchorMin = new Vector2(x,1-h-y);
		b_rect.anchorMax = new Vector2(x+w,1-y);
		b_rect.localPosition.Set(0,0,0); 
		b_rect.anchoredPosition3D = new Vector3(0,0,0);
		b_rect.localScale = new Vector3 (1, 1, 1);
		b_rect.localPosition.Set(0,0,0); 
		// Listener is added after the prefab has been instantiated
		gb.onClick.AddListener(eventListner); 

		// The button prefab is expected to contain a Text child to hold the caption and its color.
		Text gt=gb.GetComponentInChildren<Text>();
		gt.text=txt; 
		b_rect.pivot = new Vector2 (0.5f,0.5f);
		b_rect.anchoredPosition = new Vector2(0,0);
		b_rect.sizeDelta = new Vector2(0,0);

		if(style.buttonTextColor!=UIStyle.noColor) gt.color=style.buttonTextColor;
		if(style.buttonImageColor!=UIStyle.noColor) gb.image.color=style.buttonImageColor;

		return go;
	}

	// creates slider

	public GameObject CreateSlider(float x, float y, float w, float h,
		string name, UIStyle style, float val, UnityAction<float> eventListner)
	{
		if(state>0) return null;

		if(style==null) style=defStyle;

		GameObject go = new GameObject();

		// Prefab
		Slider gs = Object.Instantiate(style.slider_);
		// slider position in coordinates is related to the parent container so ...
		gs.transform.SetParent(go.transform);
		gs.gameObject.name="SliderObject"; // indirect name
	
		go.transform.parent=panel.transform;

		// We set name to parent container to carry its name also so to make addressable by name for listenning later

		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="SliderObject"+k;
		}

		RectTransform go_rect =go.AddComponent<RectTransform>();
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localPosition.Set(0,0,0); 
		go_rect.localScale = new Vector3 (1, 1, 1);

		RectTransform s_rect=gs.GetComponent<RectTransform>();
		s_rect.anchorMin = new Vector2(x,1-h-y);
		s_rect.anchorMax = new Vector2(x+w,1-y);
		s_rect.localPosition.Set(0,0,0); 
		s_rect.anchoredPosition3D = new Vector3(0,0,0);
		s_rect.localScale = new Vector3 (1, 1, 1);
		s_rect.localPosition.Set(0,0,0); 
		gs.onValueChanged.AddListener(eventListner); 
		s_rect.pivot = new Vector2 (0.5f,0.5f);
		s_rect.anchoredPosition = new Vector2(0,0);
		s_rect.sizeDelta = new Vector2(0,0);

		// The value is assigned last, after the listener, so the initial value goes through
		// onValueChanged.
		gs.value=val;
		if(style.sliderColor!=UIStyle.noColor) gs.image.color=style.sliderColor;

		return go;
	}



	// Creates input field

	public GameObject CreateInput(float x, float y, float w, float h,
		string name, UIStyle style, string val, UnityAction<string> eventListner)
	{
		if(state>0) return null;

		if(style==null) style=defStyle;

		GameObject go = new GameObject();

	
		// Prefab
		InputField i=Object.Instantiate(style.input_);
		// input position in coordinates is related to the parent container so ...
		i.transform.SetParent(go.transform);
		i.gameObject.name="InputFieldObject"; // indirect name
	
		go.transform.parent=panel.transform;

		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="SliderObject"+k;
		}

		// Parent Container

		RectTransform go_rect =go.AddComponent<RectTransform>();
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localPosition.Set(0,0,0); 
		go_rect.localScale = new Vector3 (1, 1, 1);

		RectTransform i_rect=i.GetComponent<RectTransform>();
		i_rect.anchorMin = new Vector2(x,1-h-y);
		i_rect.anchorMax = new Vector2(x+w,1-y);
		i_rect.localPosition.Set(0,0,0); 
		i_rect.anchoredPosition3D = new Vector3(0,0,0);
		i_rect.localScale = new Vector3 (1, 1, 1);
		i_rect.localPosition.Set(0,0,0); 
		i.onValueChanged.AddListener(eventListner); 
		i_rect.pivot = new Vector2 (0.5f,0.5f);
		i_rect.anchoredPosition = new Vector2(0,0);
		i_rect.sizeDelta = new Vector2(0,0);

		// The placeholder must carry a Text component.
		i.placeholder.GetComponent<Text>().text=val;

		return go;
	}


	// Panel creation

	public GameObject CreatePanel(float x, float y, float w, float h,
		string name, string prefabPanelName)
	{
		if(state>0) return null;

		GameObject go = new GameObject();


		// Prefab
		GameObject gp = Object.Instantiate(Resources.Load<GameObject>(prefabPanelName));
		// panel position in coordinates is related to the parent container so ...
		gp.transform.SetParent(go.transform);
		gp.gameObject.name="CustomObject"; // indirect name
	
		go.transform.parent=panel.transform;

		if(name!=null) {
			go.name=name;
		} else {
			k++; go.name="CustomObject"+k;
		}

		RectTransform go_rect =go.AddComponent<RectTransform>();
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localPosition.Set(0,0,0); 
		go_rect.localScale = new Vector3 (1, 1, 1);


		RectTransform p_rect=gp.GetComponent<RectTransform>();
		p_rect.anchorMin = new Vector2(x,1-h-y);
		p_rect.anchorMax = new Vector2(x+w,1-y);
		p_rect.localPosition.Set(0,0,0); 
		p_rect.anchoredPosition3D = new Vector3(0,0,0);
		p_rect.localScale = new Vector3 (1, 1, 1);
		p_rect.localPosition.Set(0,0,0); 
		p_rect.pivot = new Vector2 (0.5f,0.5f);
		p_rect.anchoredPosition = new Vector2(0,0);
		p_rect.sizeDelta = new Vector2(0,0);	


		return go;
	}

	// --------------------------------------------------------------------------------------- 
	// Some internal service functions
	// ---------------------------------------------------------------------------------------

	// Creates overlay canvas scaled against the reference resolution

	GameObject CreateCanvas(Transform parent)
	{
		GameObject goc=new GameObject("Canvas");
		goc.layer = LayerUI;
		goc.AddComponent<RectTransform>();
		Canvas c=goc.AddComponent<Canvas>();
		c.renderMode=RenderMode.ScreenSpaceOverlay;
		// Pixel-perfect snaps UI elements to whole pixels.
		c.pixelPerfect=true;
		CanvasScaler cs=goc.AddComponent<CanvasScaler>();
		cs.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
		cs.referenceResolution=new Vector2(cwidth,cheight);
		cs.screenMatchMode=CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		cs.matchWidthOrHeight=0.5f;
		goc.AddComponent<GraphicRaycaster>();
		goc.transform.SetParent(parent);
		canvas=goc;
		return goc;
	}

	// Creates standard event system
	GameObject CreateEventSystem(Transform parent)
	{
		GameObject goes=new GameObject("EventSystem");
		EventSystem es=goes.AddComponent<EventSystem>();
		es.sendNavigationEvents=true;
		// A pointer must move 5 pixels before a drag starts, which keeps small jitters on clicks
		// from becoming drags.
		es.pixelDragThreshold=5;
		StandaloneInputModule sim=goes.AddComponent<StandaloneInputModule>();
		sim.horizontalAxis="Horizontal";
		sim.verticalAxis="Vertical";
		goes.AddComponent<TouchInputModule>();
		goes.transform.SetParent(parent);
		return goes;
	}

	// Creates top panel
	GameObject CreateTopPanel(Transform parent)
	{
		// Stretches over the whole canvas with zero offsets. Every element's fractions are
		// relative to this rect.
		GameObject gop=new GameObject("Panel");
		gop.transform.SetParent(parent);
		gop.layer= LayerUI;

		RectTransform go_rect =gop.AddComponent<RectTransform>();	
		go_rect.anchorMin = new Vector2(0,0);
		go_rect.anchorMax = new Vector2(1,1);

		go_rect.anchoredPosition3D =new Vector3(0,0,0);
		go_rect.anchoredPosition = new Vector2(0, 0);
		go_rect.offsetMin = new Vector2(0, 0);
		go_rect.offsetMax = new Vector2(0, 0);
		go_rect.localPosition=new Vector3(0,0,0);
		go_rect.sizeDelta = new Vector2 (0,0);
		go_rect.localScale = new Vector3 (1, 1, 1);

		gop.AddComponent<CanvasRenderer>();
		Image im=gop.AddComponent<Image>();
		// Alpha 0 keeps the panel invisible while the Image stays in place.
		im.color=new Color(0.5f,0.5f,0.5f,0);

		return gop;	
	}
}

// Stand-in for the Unity engine: uGUI (UnityEngine.UI, .Events, .EventSystems, .SceneManagement) and the UI types of UnityEngine.
// Nothing is drawn or laid out: elements hold their values, and the host presses, slides and types through HostUI.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	/// The rectangle of a UI element: it only holds its values (there is no layout).
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition = Vector2.zero;
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector3 anchoredPosition3D {
			get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); localPosition.z = value.z; }
		}
		public Vector2 offsetMin {
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set {
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
			}
		}
		public Vector2 offsetMax {
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
			set {
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
			}
		}

		/// Gives the object a RectTransform (in place of its Transform) when it has none, as the
		/// engine does for the components that require one.
		internal static RectTransform Ensure(GameObject g) {
			if (g.transform is RectTransform r) return r;
			return g.AddComponent<RectTransform>();
		}

		/// Gives the copy `to` a RectTransform with the values of `from`, when `from` is one
		/// (for Object.Instantiate, which makes plain Transforms).
		internal static void CopyTo(Transform from, GameObject to) {
			if (!(from is RectTransform f)) return;
			RectTransform r = Ensure(to);
			r.anchorMin = f.anchorMin; r.anchorMax = f.anchorMax; r.anchoredPosition = f.anchoredPosition;
			r.sizeDelta = f.sizeDelta; r.pivot = f.pivot;
		}
	}

	/// The root of a UI: elements under an enabled Canvas are what HostUI describes.
	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public bool pixelPerfect;
		internal override void OnAdded() { RectTransform.Ensure(gameObject); }
	}

	/// Draws an element's graphic: nothing here.
	public class CanvasRenderer : Component { }

	/// A part of a texture shown by an Image.
	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	/// A font: only its name.
	public class Font : Object
	{
		public Font() { name = ""; }
		public Font(string name) { this.name = name; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// What the events share: the component that owns the event (a copied component gets its own,
	/// empty one, as runtime listeners are not copied by Instantiate in the engine).
	public abstract class UnityEventBase
	{
		internal object owner;

		/// The event of `field`, made anew when it is missing or belongs to another object.
		internal static T Own<T>(ref T field, object owner) where T : UnityEventBase, new() {
			if (field == null || !ReferenceEquals(field.owner, owner)) field = new T { owner = owner };
			return field;
		}
	}

	/// An event without arguments: its listeners run in the order they were added.
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	/// An event with one argument.
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { if (call != null) listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	/// The base of the UI components.
	public class UIBehaviour : MonoBehaviour { }

	/// Sends input to the UI: here only its settings.
	public class EventSystem : UIBehaviour
	{
		public bool sendNavigationEvents = true;
		public int pixelDragThreshold = 10;
	}

	public class BaseInputModule : UIBehaviour { }

	/// Keyboard, mouse and gamepad input for the UI: its axis names.
	public class StandaloneInputModule : BaseInputModule
	{
		public string horizontalAxis = "Horizontal";
		public string verticalAxis = "Vertical";
	}

	/// Touch input for the UI (obsolete in the engine): nothing to set.
	public class TouchInputModule : BaseInputModule { }
}

namespace UnityEngine.SceneManagement
{
	/// Only imported by the scripts (they load levels with Application.LoadLevel).
	public static class SceneManager { }
}

namespace UnityEngine.UI
{
	/// Something drawn: it holds its color.
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		internal override void OnAdded() { RectTransform.Ensure(gameObject); }
	}

	public class MaskableGraphic : Graphic { }

	/// A sprite shown in a rectangle.
	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public Sprite sprite;
		public Type type = Type.Simple;
	}

	/// A text label.
	public class Text : MaskableGraphic
	{
		string m_Text = "";
		/// A null text is shown as empty, as in the engine.
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment = TextAnchor.UpperLeft;
	}

	/// The base of the controls: they answer only while interactable.
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		internal override void OnAdded() { RectTransform.Ensure(gameObject); }
	}

	/// A button: a press runs onClick.
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		ButtonClickedEvent m_OnClick;
		public ButtonClickedEvent onClick { get { return UnityEventBase.Own(ref m_OnClick, this); } set { m_OnClick = value; if (value != null) value.owner = this; } }

		/// The caption: the text of its first Text.
		internal string Caption() { Text t = GetComponentInChildren<Text>(); return t != null ? t.text : ""; }
	}

	/// A slider: a new value (kept between minValue and maxValue) runs onValueChanged.
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		SliderEvent m_OnValueChanged;
		public SliderEvent onValueChanged { get { return UnityEventBase.Own(ref m_OnValueChanged, this); } set { m_OnValueChanged = value; if (value != null) value.owner = this; } }

		public float minValue = 0;
		public float maxValue = 1;
		float m_Value;

		/// A new value is kept between minValue and maxValue; when it differs, the listeners run.
		public float value {
			get { return m_Value; }
			set {
				float lo = Math.Min(minValue, maxValue), hi = Math.Max(minValue, maxValue);
				float v = value < lo ? lo : value > hi ? hi : value;
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// A text entry: a new text runs onValueChanged; the end of an edit runs onEndEdit.
	public class InputField : Selectable
	{
		public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }
		OnChangeEvent m_OnValueChanged;
		SubmitEvent m_OnEndEdit;
		public OnChangeEvent onValueChanged { get { return UnityEventBase.Own(ref m_OnValueChanged, this); } set { m_OnValueChanged = value; if (value != null) value.owner = this; } }
		public SubmitEvent onEndEdit { get { return UnityEventBase.Own(ref m_OnEndEdit, this); } set { m_OnEndEdit = value; if (value != null) value.owner = this; } }

		public Graphic placeholder;
		public Text textComponent;
		public LineType lineType = LineType.SingleLine;
		string m_Text = "";

		/// A new text is shown in textComponent and runs onValueChanged.
		public string text {
			get { return m_Text; }
			set {
				string v = value ?? "";
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// Scales the canvas to the screen: only its settings.
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
		public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
		public Vector2 referenceResolution = new Vector2(800, 600);
		public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		public float matchWidthOrHeight;
	}

	/// Finds the elements under a pointer: the host clicks by name instead.
	public class GraphicRaycaster : UIBehaviour { }
}

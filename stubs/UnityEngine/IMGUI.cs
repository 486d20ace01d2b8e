// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUISkin, GUIStyle) and the legacy GUITexture/GUIText.
// Nothing is drawn: each control records (kind, rect, caption) for the frame, and GUI.Button returns
// true once for a caption that the host clicked (HostUI.Click).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

	/// One control drawn in an OnGUI pass.
	internal struct GUIControl
	{
		public string kind;
		public Rect rect;
		public string caption;
		public GUIControl(string kind, Rect rect, string caption) { this.kind = kind; this.rect = rect; this.caption = caption ?? ""; }
	}

	/// The immediate-mode controls: they record what is drawn; buttons answer the host's clicks.
	public static class GUI
	{
		static GUISkin builtinSkin, currentSkin;
		/// The controls of this frame's OnGUI pass (complete once the frame has ended), and of the one before.
		internal static List<GUIControl> frame = new List<GUIControl>(), previous = new List<GUIControl>();
		/// Captions clicked by the host (for the next pass), and those that this pass answers.
		static List<string> armed = new List<string>(), pressing = new List<string>();

		public static GUISkin skin {
			get { return currentSkin ?? (currentSkin = builtinSkin ?? (builtinSkin = GUISkin.Builtin())); }
			set { currentSkin = value; }
		}
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		/// Called by the player loop right before the OnGUI methods of a frame: this frame's list starts
		/// empty, and the host's clicks since the last frame are answered in this pass only.
		internal static void BeginFrame() {
			previous = frame;
			frame = new List<GUIControl>();
			pressing = armed;
			armed = new List<string>();
		}

		/// Makes GUI.Button with this caption answer true once in the next pass.
		internal static void Arm(string caption) { armed.Add(caption); }

		public static void Label(Rect position, string text) { frame.Add(new GUIControl("Label", position, text)); }
		public static bool Button(Rect position, string text) {
			frame.Add(new GUIControl("Button", position, text));
			return text != null && pressing.Remove(text);
		}
	}

	/// Spacing on the four sides of a style's box.
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	/// How a style looks in one state (normal, hover, active).
	public class GUIStyleState
	{
		public Color textColor = new Color(0.9f, 0.9f, 0.9f, 1);
		public Texture2D background;
		internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
	}

	/// The look of an immediate-mode control: values only.
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public RectOffset border = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
		public Font font;
		public int fontSize;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public ImagePosition imagePosition = ImagePosition.ImageLeft;
		public Vector2 contentOffset;
		public float fixedWidth, fixedHeight;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other) {
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
			border = other.border.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
			font = other.font; fontSize = other.fontSize; alignment = other.alignment; imagePosition = other.imagePosition;
			contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}
	}

	/// The styles of the immediate-mode controls, found by name with GetStyle.
	public class GUISkin : Object
	{
		public GUIStyle button, toggle, label, textField, horizontalSlider, horizontalSliderThumb;

		internal static GUISkin Builtin() {
			return new GUISkin {
				name = "GameSkin",
				button = Style("button", TextAnchor.MiddleCenter),
				toggle = Style("toggle", TextAnchor.UpperLeft),
				label = Style("label", TextAnchor.UpperLeft),
				textField = Style("textfield", TextAnchor.UpperLeft),
				horizontalSlider = Style("horizontalslider", TextAnchor.UpperLeft),
				horizontalSliderThumb = Style("horizontalsliderthumb", TextAnchor.UpperLeft),
			};
		}
		static GUIStyle Style(string name, TextAnchor a) { return new GUIStyle { name = name, alignment = a }; }

		/// The style of that name (in any case); a warning and an empty style when there is none.
		public GUIStyle GetStyle(string styleName) {
			GUIStyle s = null;
			switch ((styleName ?? "").ToLowerInvariant()) {
				case "button": s = button; break;
				case "toggle": s = toggle; break;
				case "label": s = label; break;
				case "textfield": s = textField; break;
				case "horizontalslider": s = horizontalSlider; break;
				case "horizontalsliderthumb": s = horizontalSliderThumb; break;
			}
			if (s != null) return s;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}

	/// The base of the legacy screen elements.
	public class GUIElement : Behaviour { }

	/// A legacy screen image placed in pixels by pixelInset (the touch sticks).
	public class GUITexture : GUIElement
	{
		public Rect pixelInset;
	}

	/// A legacy screen text.
	public class GUIText : GUIElement
	{
		public string text = "";
		Material mat;
		public Material material { get { return mat ?? (mat = new Material(Shader.Find("GUI/Text Shader"))); } set { mat = value; } }
	}
}

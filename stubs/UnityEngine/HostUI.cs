// Stand-in for the Unity engine: the host's view of the screen (what a player would see and touch):
// the uGUI elements of the scene and the IMGUI controls of the last OnGUI pass, and clicks, slides and typing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.UI;

namespace UnityEngine
{
	/// What the host reads and does on the UI. Elements are found by their object's name, their parent's
	/// name (UIUtil wraps each element in a container that carries the caller's name) or their caption.
	public static class HostUI
	{
		/// UIUtil's names for the inner element of a container named by the caller.
		static readonly HashSet<string> innerNames = new HashSet<string> { "ButtonObject", "SliderObject", "InputFieldObject", "CustomObject", "Image", "Text" };

		/// One line per visible uGUI element under a Canvas, in hierarchy order ("Button NAME "caption"",
		/// "Text NAME "text"", "Slider NAME value", "InputField NAME "text"", "Image NAME"), then one line per
		/// IMGUI control of the last OnGUI pass ("GUI.Button "caption"", ...).
		public static List<string> Describe() {
			List<string> lines = new List<string>();
			foreach (GameObject g in PlayerLoop.AllObjects()) {
				if (!g.activeInHierarchy || !UnderCanvas(g.transform)) continue;
				foreach (Component c in g.GetComponents<Component>()) {
					if (!(c is Behaviour b) || !b.enabled) continue;
					string name = Name(g);
					if (c is Button bt) lines.Add("Button " + name + " " + Quote(bt.Caption()) + (bt.interactable ? "" : " (disabled)"));
					else if (c is Slider s) lines.Add("Slider " + name + " " + s.value.ToString("0.###", CultureInfo.InvariantCulture) + (s.interactable ? "" : " (disabled)"));
					else if (c is InputField f) {
						string ph = f.placeholder is Text p && f.text.Length == 0 && p.text.Length > 0 ? " (placeholder " + Quote(p.text) + ")" : "";
						lines.Add("InputField " + name + " " + Quote(f.text) + ph + (f.interactable ? "" : " (disabled)"));
					} else if (c is Text t) {
						if (t.text.Length > 0 && t.color.a > 0 && InsideControl(g.transform) == null) lines.Add("Text " + name + " " + Quote(t.text));
					} else if (c is Image im) {
						if (im.color.a > 0 && InsideControl(g.transform) == null && WorthShowing(name)) lines.Add("Image " + name);
					}
				}
			}
			foreach (GUIControl c in GUI.frame) lines.Add("GUI." + c.kind + " " + Quote(c.caption));
			return lines;
		}

		/// Presses a uGUI Button (active and interactable) by name, parent's name or caption: its onClick
		/// runs now. Else arms the IMGUI button of that caption in the last pass, so that it
		/// answers true once in the next pass. False when there is neither.
		public static bool Click(string nameOrCaption) {
			Button b = Find<Button>(nameOrCaption, bt => bt.interactable, bt => bt.Caption());
			if (b != null) {
				Run(() => b.onClick.Invoke());
				return true;
			}
			foreach (GUIControl c in GUI.frame)
				if (c.kind == "Button" && c.caption == nameOrCaption) {
					GUI.Arm(nameOrCaption);
					return true;
				}
			return false;
		}

		/// Sets a Slider's value by name or parent's name (kept in its range; its listeners run).
		public static bool Slide(string name, float value) {
			Slider s = Find<Slider>(name, x => x.interactable, null);
			if (s == null) return false;
			Run(() => s.value = value);
			return true;
		}

		/// Types into an InputField found by name, parent's name or placeholder text: its text is set
		/// (onValueChanged runs), then onEndEdit runs.
		public static bool Type(string name, string text) {
			InputField f = Find<InputField>(name, x => x.interactable, x => x.placeholder is Text p ? p.text : null);
			if (f == null) return false;
			Run(() => {
				f.text = text;
				f.onEndEdit.Invoke(f.text);
			});
			return true;
		}

		/// The first usable element matching by name or parent's name, else by caption.
		static T Find<T>(string key, Func<T, bool> usable, Func<T, string> caption) where T : Selectable {
			List<T> all = new List<T>();
			foreach (GameObject g in PlayerLoop.AllObjects())
				if (g.activeInHierarchy && UnderCanvas(g.transform))
					foreach (T c in g.GetComponents<T>()) if (c.enabled && usable(c)) all.Add(c);
			foreach (T c in all) {
				Transform p = c.transform.parent;
				if (c.gameObject.name == key || (p != null && p.gameObject.name == key)) return c;
			}
			if (caption != null) foreach (T c in all) if (caption(c) == key) return c;
			return null;
		}

		/// An exception in a listener is logged, as the engine's event system does.
		static void Run(Action a) {
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		static bool UnderCanvas(Transform t) {
			for (; t != null; t = t.parent) {
				Canvas c = t.gameObject.GetComponent<Canvas>();
				if (c != null && c.enabled) return true;
			}
			return false;
		}

		/// The Button, Slider or InputField that this object is a part of (its caption, track, ...), if any.
		static Selectable InsideControl(Transform t) {
			for (; t != null; t = t.parent) {
				Selectable s = t.gameObject.GetComponent<Selectable>();
				if (s != null) return s;
			}
			return null;
		}

		/// The object's name, or its container's when it bears UIUtil's inner name.
		static string Name(GameObject g) {
			Transform p = g.transform.parent;
			string n = innerNames.Contains(g.name) && p != null && p.GetComponent<Canvas>() == null && p.name != "Panel" ? p.name : g.name;
			return n.Contains(" ") ? Quote(n) : n;
		}

		static bool WorthShowing(string name) {
			if (name == "Panel" || name == "Image" || name == "Background") return false;
			return !(name.StartsWith("ImageObject") && int.TryParse(name.Substring(11), out int _));
		}

		static string Quote(string s) {
			return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";
		}
	}
}

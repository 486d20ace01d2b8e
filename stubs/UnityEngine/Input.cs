// Stand-in for the Unity engine: input, screen, cameras and lights. The host sets the input.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, L = 108 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly List<Touch> touches = new List<Touch>();

		public static Vector3 acceleration;

		public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		/// A key by its name ("l", "escape").
		public static bool GetKeyDown(string name) { return keysDown.Contains((KeyCode)System.Enum.Parse(typeof(KeyCode), name, true)); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int i) { return touches[i]; }

		// The host's side.
		public static void SetAxis(string name, float value) { axes[name] = value; }
		/// The key is down for the next frame only.
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		/// A touch that begins now, or moves there when that finger already touches.
		public static void SetTouch(int fingerId, Vector2 position) {
			int i = touches.FindIndex(t => t.fingerId == fingerId);
			Touch t = new Touch { fingerId = fingerId, position = position, phase = i < 0 ? TouchPhase.Began : TouchPhase.Moved };
			if (i >= 0) { t.deltaPosition = position - touches[i].position; touches[i] = t; } else touches.Add(t);
		}
		/// The finger lifts: its touch ends in the next frame.
		public static void ReleaseTouch(int fingerId) {
			int i = touches.FindIndex(t => t.fingerId == fingerId);
			if (i >= 0) { Touch t = touches[i]; t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero; touches[i] = t; }
		}
		public static void Reset() { axes.Clear(); keysDown.Clear(); touches.Clear(); }
		/// After a frame: keys come up, ended touches go, the others are stationary.
		public static void EndFrame() {
			keysDown.Clear();
			touches.RemoveAll(t => t.phase == TouchPhase.Ended);
			for (int i = 0; i < touches.Count; i++) {
				Touch t = touches[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				touches[i] = t;
			}
		}
	}

	public static class Screen
	{
		public static int width = 800;
		public static int height = 600;
		public static float dpi = 160;
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public float depth;
		public float aspect = 4f / 3f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;

		public static Camera main {
			get {
				foreach (GameObject g in PlayerLoop.AllObjects())
					if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() != null) return g.GetComponent<Camera>();
				return null;
			}
		}

		/// Draws nothing.
		public void Render() { }

		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

		/// A point of the world on the screen (pixels), its z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 l = transform.InverseTransformPoint(p);
			float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
			return new Vector3((l.x / (h * aspect) + 1) * 0.5f * pixelWidth, (l.y / h + 1) * 0.5f * pixelHeight, l.z);
		}
		/// The point of the world at a screen point (pixels), z in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 s) {
			float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * s.z;
			return transform.TransformPoint(new Vector3((s.x / pixelWidth * 2 - 1) * h * aspect, (s.y / pixelHeight * 2 - 1) * h, s.z));
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Light : Behaviour
	{
		public float intensity = 1;
		public Color color = Color.white;
	}
}

// Stand-in for the Unity engine: log, time, application paths, resources, web requests and audio.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Time
	{
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
		public static float unscaledDeltaTime = 0.02f;
		public static float timeScale = 1;
		public static float time;
		public static float unscaledTime;
		public static int frameCount;
	}

	public static class Application
	{
		public static int loadedLevel;
		/// Set by Quit: the host stops.
		public static bool quitRequested;
		public static string identifier = "com.example.rcsim";
		public static string productName = "RC Simulator";
		public static string version = "1.0";
		public static string unityVersion = "stand-in";
		public static string dataPath { get { return Path.GetDirectoryName(Resources.root); } }

		/// The level is built at the end of the frame, as in the engine.
		public static void LoadLevel(int level) {
			Debug.Log("LoadLevel " + level);
			PlayerLoop.pendingLevel = level;
		}
		public static void Quit() { Debug.Log("Application.Quit"); quitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		/// A setting: the environment variable UNITY_PERSISTENT_DATA_PATH, else "persistent" under the working folder.
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}
	}

	/// Preferences kept in a file, prefs.txt, in the persistent data folder: one "key<TAB>value" a line.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FileName { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

		static Dictionary<string, string> Values() {
			if (values != null) return values;
			values = new Dictionary<string, string>();
			if (File.Exists(FileName))
				foreach (string line in File.ReadAllLines(FileName)) {
					int i = line.IndexOf('\t');
					if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1).Replace("\\n", "\n");
				}
			return values;
		}
		/// Forgets what was read, so that the file is read again (another run, or a test).
		public static void Reload() { values = null; }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string dflt) { return Values().TryGetValue(key, out string v) ? v : dflt; }
		public static float GetFloat(string key) { return GetFloat(key, 0); }
		public static float GetFloat(string key, float dflt) {
			return Values().TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : dflt;
		}
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int dflt) { return Values().TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : dflt; }
		public static void SetString(string key, string value) { Values()[key] = value; }
		public static void SetFloat(string key, float value) { Values()[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetInt(string key, int value) { Values()[key] = value.ToString(); }
		public static bool HasKey(string key) { return Values().ContainsKey(key); }
		public static void DeleteKey(string key) { Values().Remove(key); }
		public static void DeleteAll() { Values().Clear(); }
		public static void Save() {
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values()) lines.Add(kv.Key + "\t" + kv.Value.Replace("\n", "\\n"));
			File.WriteAllLines(FileName, lines);
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier = "stand-in-device";
		public static int systemMemorySize = 4096;
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public byte[] bytes { get; }
		public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { this.bytes = bytes; text = System.Text.Encoding.UTF8.GetString(bytes); }
	}

	public static class Resources
	{
		/// The folder Assets/Resources: a setting (UNITY_RESOURCES), else the first one found above the
		/// working folder or the program's folder.
		public static string root {
			get {
				string r = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
				if (!string.IsNullOrEmpty(r)) return r;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
						string p = Path.Combine(d.FullName, "Assets", "Resources");
						if (Directory.Exists(p)) return p;
					}
				return Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources");
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// A resource by its path under Assets/Resources without extension: text and other data as a
		/// TextAsset, images as a Texture2D (or a Sprite when one is asked for), sounds as an AudioClip, and
		/// prefabs (.prefab: the root GameObject, or its component of the type asked for). Null when there is none.
		public static Object Load(string path, Type type) {
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*")) {
				Object o;
				string ext = Path.GetExtension(f).ToLowerInvariant();
				// Prefabs, sprites and materials in their text forms (Prefab.cs).
				Object asset = Prefab.Asset(f, type);
				if (asset != null) return asset;
				if (ext == ".prefab" || ext == ".sprite" || ext == ".mat") continue;
				if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") {
					Texture2D t = new Texture2D(2, 2);
					t.LoadImage(File.ReadAllBytes(f));
					o = t;
				} else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") o = new AudioClip();
				else o = new TextAsset(File.ReadAllBytes(f));
				o.name = Path.GetFileName(path);
				if (type.IsInstanceOfType(o)) return o;
			}
			return null;
		}
	}

	/// The fields of a form posted by WWW.
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
	}

	/// A web or file request, run as it is made; isDone tells when it has ended.
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
		readonly Task task;
		readonly WWWForm form;
		byte[] data;

		public string url { get; }
		public string error { get; private set; }

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form) {
			this.url = url;
			this.form = form;
			task = Task.Run(() => Fetch());
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

		async Task Fetch() {
			try {
				if (url.StartsWith("file://")) data = File.ReadAllBytes(new Uri(url).LocalPath);
				else {
					HttpResponseMessage r = form == null ? await client.GetAsync(url, cancel.Token)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields), cancel.Token);
					data = await r.Content.ReadAsByteArrayAsync(cancel.Token);
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public byte[] bytes { get { task.Wait(); return error == null ? data : new byte[0]; } }
		public string text { get { task.Wait(); return error == null ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
		public AudioClip GetAudioClip(bool threeD) { task.Wait(); return new AudioClip { name = Path.GetFileName(url) }; }
		/// A request still running is aborted: it ends with an error.
		public void Dispose() { if (!task.IsCompleted) cancel.Cancel(); }
	}

	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	/// A sound: the stand-in plays nothing.
	public class AudioClip : Object
	{
		public bool isReadyToPlay { get { return true; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool mute;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1;
		public float pitch = 1;
		public float spatialBlend;
		public float dopplerLevel = 1;
		public int priority = 128;
		public AudioRolloffMode rolloffMode;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

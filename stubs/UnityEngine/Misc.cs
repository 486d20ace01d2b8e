// Stand-in for the Unity engine: log, time, application paths, resources, web requests and audio.
using System;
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
		public static float time;
		public static int frameCount;
	}

	public static class Application
	{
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
		/// TextAsset, images as a Texture2D and sounds as an AudioClip. Null when there is none.
		public static Object Load(string path, Type type) {
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*")) {
				Object o;
				string ext = Path.GetExtension(f).ToLowerInvariant();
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

	/// A web or file request, run as it is made; isDone tells when it has ended.
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] data;

		public string url { get; }
		public string error { get; private set; }

		public WWW(string url) {
			this.url = url;
			task = Task.Run(() => Fetch());
		}

		async Task Fetch() {
			try {
				if (url.StartsWith("file://")) data = File.ReadAllBytes(new Uri(url).LocalPath);
				else {
					HttpResponseMessage r = await client.GetAsync(url);
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public byte[] bytes { get { task.Wait(); return error == null ? data : new byte[0]; } }
		public string text { get { task.Wait(); return error == null ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		public AudioClip GetAudioClip(bool threeD) { task.Wait(); return new AudioClip { name = Path.GetFileName(url) }; }
		public void Dispose() { }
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

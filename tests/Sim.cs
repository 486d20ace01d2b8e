using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// The program as the host starts it, driven by the host's commands, with its log kept.
static class Sim
{
	public static string dataPath;
	public static StringWriter log;

	/// A first start, with these preferences already saved, up to the main menu.
	public static void Start(params string[] prefs)
	{
		dataPath = Path.Combine(Path.GetTempPath(), "simtest-" + Path.GetRandomFileName());
		Directory.CreateDirectory(dataPath);
		File.WriteAllLines(Path.Combine(dataPath, "prefs.txt"), prefs);
		Restart();
	}

	/// A first start with these preferences, then Start from the main menu into the play scene.
	public static void Play(params string[] prefs)
	{
		Start(prefs);
		Run("click Start", "frames 60");
	}

	/// The program started again, on the data of the last run.
	public static void Restart()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		log = new StringWriter();
		Console.SetOut(log);
		PlayerLoop.Reset();
		PlayerLoop.sceneBuilder = Scenes.Build;
		PlayerLoop.LoadNow(0);
		Run("wait-level 1", "frames 12");
	}

	/// The end of a run: the program quits as the host ends it.
	public static void Quit()
	{
		PlayerLoop.Quit();
	}

	public static void Run(params string[] commands)
	{
		foreach (string c in commands) Program.Run(c);
	}

	public static List<string> Ui() { return HostUI.Describe(); }

	/// True when a line of the screen has this text.
	public static bool Shows(string text) { return Ui().Any(l => l.Contains(text)); }

	public static Context Ctx { get { return Context.getContext(); } }

	/// Runs the action as on a device whose locale writes a decimal comma (de-DE), then restores the culture.
	public static void WithDecimalComma(Action action)
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try { action(); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
	}
}

/// The content and members server stand-in, run on a free port of this machine.
sealed class Server : IDisposable
{
	readonly Process process;
	public readonly string address;
	public readonly StringWriter output = new StringWriter();

	public Server(string root)
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		address = "http://127.0.0.1:" + port;
		ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
		psi.ArgumentList.Add("" + port);
		psi.ArgumentList.Add(root);
		process = Process.Start(psi);
		process.OutputDataReceived += (s, e) => { lock (output) output.WriteLine(e.Data); };
		process.BeginOutputReadLine();
		Stopwatch sw = Stopwatch.StartNew();
		while (!Log().Contains("listening") && sw.ElapsedMilliseconds < 15000) System.Threading.Thread.Sleep(50);
		Environment.SetEnvironmentVariable("SIM_WEB_ADDRESS", address);
	}

	public string Log() { lock (output) return output.ToString(); }

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("SIM_WEB_ADDRESS", null);
		process.Kill();
		process.WaitForExit();
	}
}

// The start of the program: does the engine's part. It builds each scene's objects (what the
// scene's scripts find by name), runs the player loop of the engine stand-in, feeds input from
// commands and prints what the screen shows.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// "--scene NAME" starts one of the test scenes (UITest2, Test1, Test2) instead of the game.
		string scene = args.Length > 1 && args[0] == "--scene" ? args[1] : null;
		if (scene != null) args = args[2..];
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		PlayerLoop.sceneBuilder = scene == null ? Scenes.Build : level => Scenes.Test(scene);
		PlayerLoop.LoadNow(0);
		string line;
		while (!Application.quitRequested && (line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (!Run(line)) break;
		}
		PlayerLoop.Quit();
		return 0;
	}

	/// Runs one command; false to stop.
	public static bool Run(string line)
	{
		string[] w = line.Split(' ', 2);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		switch (w[0]) {
		case "frames":
			int n = arg.Length > 0 ? int.Parse(arg) : 1;
			for (int i = 0; i < n && !Application.quitRequested; i++) Frame();
			break;
		case "wait-level":
			// Frames until the level is loaded (the loading scene preloads on a thread), 10 s at most.
			int level = int.Parse(arg);
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			while (Application.loadedLevel != level && sw.ElapsedMilliseconds < 10000 && !Application.quitRequested) {
				Frame();
				System.Threading.Thread.Sleep(5);
			}
			if (Application.loadedLevel != level) Console.WriteLine("  level " + level + " did not load");
			break;
		case "wait":
			// Frames at the engine's own pace for that many seconds, for what takes real time
			// (downloads, requests).
			System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
			while (timer.Elapsed.TotalSeconds < double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) && !Application.quitRequested) {
				Frame();
				System.Threading.Thread.Sleep((int)(Time.fixedDeltaTime * 1000));
			}
			break;
		case "ui":
			foreach (string s in HostUI.Describe()) Console.WriteLine("  " + s);
			break;
		case "click":
			if (!HostUI.Click(arg)) Console.WriteLine("  no such button: " + arg);
			Frame();
			break;
		case "slide":
			string[] sv = Split2(arg);
			if (!HostUI.Slide(sv[0], Number(sv[1]))) Console.WriteLine("  no such slider: " + sv[0]);
			Frame();
			break;
		case "type":
			string[] tv = arg.Split(' ', 2);
			if (!HostUI.Type(tv[0], tv.Length > 1 ? tv[1] : "")) Console.WriteLine("  no such input: " + tv[0]);
			Frame();
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
			Frame();
			break;
		case "axis":
			string[] av = Split2(arg);
			Input.SetAxis(av[0], Number(av[1]));
			break;
		case "touch":
			string[] xy = arg.Split(' ');
			Input.SetTouch(xy.Length > 2 ? int.Parse(xy[2]) : 0, new Vector2(Number(xy[0]), Number(xy[1])));
			break;
		case "release":
			Input.ReleaseTouch(arg.Length > 0 ? int.Parse(arg) : 0);
			break;
		case "tilt":
			// The device's acceleration (in g) as it is tilted: x y z.
			string[] a = arg.Split(' ');
			Input.acceleration = new Vector3(Number(a[0]), Number(a[1]), Number(a[2]));
			break;
		case "state":
			State();
			break;
		case "update-products":
			// The developer tool: the stock items' productId files (under Assets/Resources of the
			// working folder) take the ids of the server's lists.
			new UpdateProducts().update(Context.getContext());
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("  commands: frames N, wait-level N, wait SECONDS, ui, click NAME, slide NAME V, type NAME TEXT, key KEY, axis NAME V, touch X Y [ID], release [ID], tilt X Y Z, state, update-products, quit");
			break;
		}
		return true;
	}

	static float Number(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	static string[] Split2(string s)
	{
		int i = s.LastIndexOf(' ');
		return i < 0 ? new[] { s, "" } : new[] { s.Substring(0, i), s.Substring(i + 1) };
	}

	static void Frame()
	{
		PlayerLoop.Frame();
		Input.EndFrame();
	}

	/// The Context values and the model's position, velocity and rpm.
	static void State()
	{
		Context ctx = Context.getContext();
		Console.WriteLine("  level=" + Application.loadedLevel + " frame=" + Time.frameCount + " time=" + Time.time.ToString("F2") + " timeScale=" + Time.timeScale);
		if (ctx == null || ctx.modelItems.Length == 0) return;
		Console.WriteLine("  initState=" + ctx.initState + " model=" + ctx.modelItems[ctx.curModel].title + " (" + ctx.modelItems[ctx.curModel].productIdentifier + ", mType=" + ctx.mType + ")"
			+ " field=" + ctx.landItems[ctx.curLandscape].title + " camMode=" + ctx.camMode + " showCloseCam=" + ctx.showCloseCam);
		Console.WriteLine("  wind=" + ctx.wName[ctx.curWind] + " selWind=" + ctx.wName[ctx.selWind] + " windDir=" + ctx.windDir + " windCoef=" + ctx.windCoef + " showWindsock=" + ctx.showWindsock);
		Console.WriteLine("  controllerType=" + ctx.controllerType + " controlMode=" + ctx.controlMode + " controlModeBoat=" + ctx.controlModeBoat
			+ " curSkill=" + ctx.curSkill + " curTouch=" + ctx.curTouch + " showInplaySticks=" + ctx.showInplaySticks + " showControlSticks=" + ctx.showControlSticks);
		if (ctx.ctl != null)
			Console.WriteLine("  sticks aileron=" + ctx.ctl.getAxis(Const.CH_AL).ToString("F2") + " elevator=" + ctx.ctl.getAxis(Const.CH_EL).ToString("F2")
				+ " throttle=" + ctx.ctl.getAxis(Const.CH_THR).ToString("F2") + " rudder=" + ctx.ctl.getAxis(Const.CH_RUD).ToString("F2"));
		GameObject cam = GameObject.Find("GameCamera");
		GameObject close = GameObject.Find("CloseUpCam"), sock = GameObject.Find("SockCam");
		if (cam != null)
			Console.WriteLine("  camera position=" + cam.transform.position + " looking=" + cam.transform.forward + " fov=" + cam.GetComponent<Camera>().fieldOfView.ToString("F1")
				+ " closeUp=" + (close != null && close.GetComponent<Camera>().enabled) + " windsockCam=" + (sock != null && sock.GetComponent<Camera>().enabled) + " fps=" + ctx.fps.ToString("F1"));
		WorldControl wc = ctx.getGX().getWorldControl();
		if (wc != null && wc.curLevel != null && wc.curLevel.curSector != null)
			Console.WriteLine("  track sector=" + wc.getSectorInd() + " tile=" + (wc.curentTile == null ? "none" : wc.curentTile.tile.name) + " waterLevel=" + ctx.lakeLevel.ToString("F2")
				+ " sectorCompleted=" + wc.curLevel.curSector.sectorCompleted + " levelCompleted=" + wc.curLevel.levelCompleted
				+ " fly=" + ctx.ctl.getAxis(6).ToString("F2") + " dive=" + ctx.ctl.getAxis(7).ToString("F2"));
		if (ctx.modelObject != null) {
			Transform t = ctx.modelObject.transform;
			Rigidbody rb = ctx.modelObject.GetComponent<Rigidbody>();
			ModelControl mc = ctx.modelObject.GetComponent<ModelControl>();
			Console.WriteLine("  model position=" + t.position + " rotation=" + t.eulerAngles + (rb != null ? " velocity=" + rb.velocity : "") + " moved=" + ctx.modelUseTime.ToString("F1") + "s"
				+ (mc != null ? " rpm=" + mc.rpm.ToString("F2") + " rpmSec=" + mc.rpmSec.ToString("F0") + " throttle=" + mc.curThrot.ToString("F2") : ""));
		}
	}
}

// The host's part of each scene: the objects that the scene's scripts look up by name, with their
// components, as the engine's scene files would hold them.
using UnityEngine;

public static class Scenes
{
	public static void Build(int level)
	{
		switch (level) {
		case 0: Loading(); break;
		case Context.LEVEL_MENU: Menu(); break;
		case Context.LEVEL_PLAY: Play(); break;
		case Context.LEVEL_PURCHASE: Store(); break;
		case Context.LEVEL_IMPORT: new GameObject("DirectionalLight").AddComponent<Light>(); Camera("GameCamera").AddComponent<ImportMenu>(); break;
		case Context.LEVEL_SIGNIN: Camera("GameCamera").AddComponent<SignInMenu>(); break;
		case Context.LEVEL_CONTROLLER_SETUP: ControllerSetup(); break;
		default: Debug.Log("Scene " + level + " is not built yet"); break;
		}
	}

	/// A test scene: UITest2's menus on a camera, or an object with Test1 or Test2.
	public static void Test(string name)
	{
		if (name == "UITest2") Camera("Main Camera").AddComponent<UITest2>();
		else if (name == "Test1") new GameObject("Test1").AddComponent<Test1>();
		else if (name == "Test2") new GameObject("Test2").AddComponent<Test2>();
		else Debug.Log("No test scene " + name);
	}

	static GameObject Camera(string name)
	{
		GameObject cam = new GameObject(name);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return cam;
	}

	/// The loading scene: a turning cube, and the Context that preloads the content, with the sky dome.
	static void Loading()
	{
		Camera("Main Camera").transform.position = new Vector3(0, 0, -5);
		GameObject cube = new GameObject("Cube");
		cube.AddComponent<MeshFilter>();
		cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		cube.AddComponent<RotCube>();
		GameObject context = new GameObject("Context");
		new GameObject("Sky Dome").AddComponent<TOD_Sky>().transform.SetParent(context.transform, false);
		context.AddComponent<Context>();
	}

	/// The touch sticks (left: rudder and throttle, right: aileron and elevator, in the lower left
	/// and right quarters of the screen), the stick preview cameras, the close-up camera and the
	/// Controller that reads them.
	static void Controls()
	{
		foreach (string side in new[] { "L", "R" }) {
			float x = side == "L" ? 0.25f : 0.75f;
			GameObject stick = new GameObject(side + "Stick");
			stick.transform.position = new Vector3(x, 0.25f, 0);
			stick.AddComponent<GUITexture>();
			Joystick js = stick.AddComponent<Joystick>();
			js.xChannel = side == "L" ? Const.CH_RUD : Const.CH_AL;
			js.yChannel = side == "L" ? Const.CH_THR : Const.CH_EL;
			js.touchzoneRelPos = new Rect(x, 0.25f, 0.5f, 0.5f);
			js.deadZone = new Vector2(0.05f, 0.05f);
			new GameObject(side + "StickBase").AddComponent<GUITexture>();
			// The preview: a stick on a two-axis gimbal, seen by its own camera.
			GameObject cam = new GameObject("Cam" + side + "JS");
			cam.AddComponent<Camera>().enabled = false;
			cam.AddComponent<CamStickControl>();
			Transform t = cam.transform;
			foreach (string part in new[] { "stick8", "YGimbal_mov", "YGimbal_rot", "XGimbal_mov", "XGimbal_rot" }) {
				GameObject g = new GameObject(part);
				g.transform.SetParent(t, false);
				t = g.transform;
			}
		}
		GameObject closeUp = new GameObject("CloseUpCam");
		closeUp.AddComponent<Camera>().enabled = false;
		closeUp.AddComponent<CloseUpCam>();
		new GameObject("Controller").AddComponent<Controller>();
	}

	/// The play scene: the ground under the field, the light, the controls with the in-play menu,
	/// and the game camera.
	static void Play()
	{
		GameObject floor = new GameObject("FloorCube");
		floor.transform.position = new Vector3(0, -0.5f, 0);
		floor.AddComponent<BoxCollider>().size = new Vector3(2000, 1, 2000);
		// The grass that the game camera moves and scales with its range.
		GameObject grass = new GameObject("GrassFloor");
		grass.AddComponent<MeshFilter>();
		grass.AddComponent<MeshRenderer>();
		new GameObject("DirectionalLight").AddComponent<Light>();
		// The windsock, and the inset camera that looks at its arm.
		Transform t = new GameObject("winsock").transform;
		t.position = new Vector3(5, 0, 0);
		foreach (string part in new[] { "ver_mov", "ver_rot", "arm" }) {
			GameObject g = new GameObject(part);
			g.transform.SetParent(t, false);
			t = g.transform;
		}
		t.localPosition = new Vector3(0, 3, 0);
		GameObject sock = new GameObject("SockCam");
		sock.transform.position = new Vector3(0, 1.7f, -10);
		sock.AddComponent<Camera>().enabled = false;
		sock.AddComponent<WinsockCam>();
		// The frame-rate text.
		GameObject fps = new GameObject("FPS");
		fps.AddComponent<GUIText>();
		fps.AddComponent<ShowFPS>();
		Controls();
		GameObject cam = Camera("GameCamera");
		cam.transform.position = new Vector3(0, 1.7f, -10);
		cam.AddComponent<LookAtCamera>();
		cam.AddComponent<ScreenShot>();
		// The in-play menu is on the Controller's object, which the world's messages go up from.
		GameObject.Find("Controller").AddComponent<LevelMenu>();
		// A bundle helicopter (its HeliController) fires a rocket when ctx.fire is set: its button.
		Context ctx = Context.getContext();
		GameItem gi = ctx.getModelGameItem(ctx.curModel);
		if (gi.loadMethod == 0 && gi.mType == ModelControl.M_HELI) {
			UIUtil ui = new UIUtil();
			ui.CreateUI();
			ui.CreateButton(0.85f, 0.45f, 0.12f, 0.1f, "Fire", "Fire", () => ctx.fire = true);
		}
		// A field of the track game builds its course of tiles as the model goes, with the swipe
		// and tilt helper.
		if (ctx.getLandGameItem(ctx.curLandscape).getParamNum("gType", 0) == Context.G_BALPOP2) {
			GameObject world = new GameObject("WorldControl");
			world.AddComponent<WorldControl>();
			world.AddComponent<SwipeControl>();
			world.AddComponent<AutoPilot>();
		}
	}

	/// The store: its menu on the camera, which looks at the turning preview cube.
	static void Store()
	{
		GameObject cube = new GameObject("Cube");
		cube.transform.position = new Vector3(4, 0.15f, 0);
		cube.AddComponent<MeshFilter>();
		cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		new GameObject("DirectionalLight").AddComponent<Light>();
		GameObject cam = Camera("GameCamera");
		cam.AddComponent<PurchaseMenu>();
	}

	/// The gamepad setup: its menu on the camera, with the controls.
	static void ControllerSetup()
	{
		Controls();
		Camera("GameCamera").AddComponent<ControllerMenu>();
	}

	/// The main menu: the camera that shows the turning model carries the menu.
	static void Menu()
	{
		new GameObject("DirectionalLight").AddComponent<Light>();
		Controls();
		GameObject cam = Camera("GameCamera");
		cam.transform.position = new Vector3(0, 1.5f, -6);
		cam.AddComponent<MainMenu>();
	}
}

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
		default: Debug.Log("Scene " + level + " is not built yet"); break;
		}
	}

	static GameObject Camera(string name)
	{
		GameObject cam = new GameObject(name);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return cam;
	}

	/// The loading scene: a turning cube, and the Context that preloads the content.
	static void Loading()
	{
		Camera("Main Camera").transform.position = new Vector3(0, 0, -5);
		GameObject cube = new GameObject("Cube");
		cube.AddComponent<MeshFilter>();
		cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		cube.AddComponent<RotCube>();
		new GameObject("Context").AddComponent<Context>();
	}

	/// The touch sticks and the Controller that reads them.
	static void Controls()
	{
		foreach (string name in new[] { "LStick", "RStick" }) {
			GameObject stick = new GameObject(name);
			stick.transform.position = new Vector3(name == "LStick" ? 0.2f : 0.8f, 0.25f, 0);
			stick.AddComponent<GUITexture>();
			stick.AddComponent<Joystick>();
		}
		new GameObject("Controller").AddComponent<Controller>();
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

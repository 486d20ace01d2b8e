/*
 * Drives the main menu through Sim and reads back what it did. Each test starts the program afresh
 * on a new temporary data folder, optionally with saved preferences. It then sends host commands
 * such as clicks, key presses, slider moves, typing and frame steps. Results are read from the
 * described screen lines and from the Context that Sim.Ctx returns. Sim, PlayerLoop and Context
 * are static, which is why the assembly turns off parallel test runs. The feedback tests also
 * reach a server over the loopback network, either a Server process or a bare TcpListener.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// The main menu scene, from the start of the program.
public class MainMenuTests
{
	[Fact]
	public void StartShowsTheMainPanelWithTheCurrentModelAndField()
	{
		Sim.Start();
		// Each caption is passed as the assertion message, so a failure names the missing line
		// instead of only reporting false.
		foreach (string caption in new[] { "Model: Trainer Heli", "Field: Flying Field", "Camera: Pilot View", "Wind: Calm", "Controls Setup", "User Content", "Start" })
			Assert.True(Sim.Shows(caption), caption);
		// The menu shows the current model turning.
		Assert.Equal("ModelObject", Sim.Ctx.modelObject.name);
		// The yaw is read before and after five frames; any change shows that the menu turns the
		// model each frame.
		float before = Sim.Ctx.modelObject.transform.eulerAngles.y;
		Sim.Run("frames 5");
		Assert.NotEqual(before, Sim.Ctx.modelObject.transform.eulerAngles.y);
	}

	[Fact]
	public void CameraChoiceShowsOnTheMainPanelAndPersists()
	{
		Sim.Start();
		// The close-up toggle starts OFF here, so one click turns it on, which showCloseCam then
		// confirms.
		Sim.Run("click Camera: Pilot View", "click Close Up Camera OFF", "click Chase");
		Assert.True(Sim.Shows("Camera: Chase"));
		Assert.True(Sim.Ctx.showCloseCam);
		Sim.Quit();
		// Restart reuses the dataPath that Start created, so the camera choice must come back from
		// what the first run saved.
		Sim.Restart();
		Assert.True(Sim.Shows("Camera: Chase"));
		Assert.True(Sim.Ctx.showCloseCam);
	}

	[Fact]
	public void WeatherSelectTakesTheWindWithItsStrengthAndDirection()
	{
		Sim.Start();
		Sim.Run("click Wind: Calm", "click Gusty", "slide slider1 0.75", "slide slider2 0.75", "click Select");
		Assert.True(Sim.Shows("Wind: Gusty"));
		// Both sliders at 0.75 read back as a coefficient of 1.5 and a direction of 90 degrees,
		// which pins each slider's mapping at that one point.
		Assert.Equal(1.5f, Sim.Ctx.windCoef, 3);
		Assert.Equal(90f, Sim.Ctx.windDir, 3);
		Assert.Equal("Gusty", Sim.Ctx.wind.ws.name);
		// Cancel keeps the wind that was chosen before; the windsock toggle flips.
		Sim.Run("click Wind: Gusty", "click Storm", "click Cancel");
		Assert.True(Sim.Shows("Wind: Gusty"));
		Assert.Equal("Gusty", Sim.Ctx.wind.ws.name);
		Sim.Run("click Wind: Gusty", "click Show Windsock ON");
		Assert.False(Sim.Ctx.showWindsock);
	}

	[Fact]
	public void ControlsSetupChangesTheControlsAndAcceptSavesTheType()
	{
		Sim.Start();
		Sim.Run("click Controls Setup", "click Controls: Touch", "click GamePad");
		// No gamepad was set up yet: its calibration scene loads.
		Assert.Equal(Context.LEVEL_CONTROLLER_SETUP, Application.loadedLevel);
		Sim.Start();
		Sim.Run("click Controls Setup", "click Controls: Mode2", "click Controls: Mode1");
		Assert.Equal(1, Sim.Ctx.controlMode);
		Sim.Run("click Control rates: Low", "click Touch Sensitivity: Medium", "click Expert");
		Assert.Equal(3f, Sim.Ctx.curSkill);
		Assert.Equal(3f, Sim.Ctx.curTouch);
		Sim.Run("click Hide Control Sticks");
		Assert.Equal(0f, Sim.Ctx.showInplaySticks);
		Sim.Run("click Help: Touch, Mode1");
		// The doubled backslash in the C# string is a literal backslash-n, so it matches the
		// escaped line breaks in the screen description, not real ones.
		Assert.True(Sim.Shows("Controls Help\\nController: Touch\\nControl mode: Mode1"));
		Sim.Run("click Back To Controls", "click Accept");
		// Accept stores the controller type as a string in PlayerPrefs and returns to the main
		// panel.
		Assert.Equal("0", PlayerPrefs.GetString("controllerType"));
		Assert.True(Sim.Shows("Start"));
	}

	[Fact]
	public void ReviewPromptOpensByUseTimeAndFeedbackReachesTheServer()
	{
		// The server root is a new empty temporary folder; the test only needs the server to log
		// the feedback post.
		string root = Path.Combine(Path.GetTempPath(), "simtest-www-" + Path.GetRandomFileName());
		Directory.CreateDirectory(root);
		using (Server server = new Server(root)) {
			// The option line reviewParams asks for the prompt after 1 s of use.
			Sim.Start("Review1\t 1 1 1800");
			Assert.False(Sim.Shows("Do you love"));
			// A hundred frames are enough to pass the one second of use that the option line asks
			// for.
			Sim.Run("frames 100");
			Assert.True(Sim.Shows("Do you love"));
			Sim.Run("click No", "type SliderObject6 More boats, please!", "click Submit");
			Assert.True(Sim.Shows("Start"));
			// The post completes in the background, so the log is polled up to 50 times, with a
			// frame and a 100 ms sleep each, about five seconds in all.
			for (int i = 0; i < 50 && !server.Log().Contains("comment: More boats, please!"); i++) { Sim.Run("frames 1"); Thread.Sleep(100); }
			Assert.Contains("comment: More boats, please!", server.Log());
		}
	}

	[Fact]
	public void FeedbackSubmitLeavesTheMenuRunningWhileTheServerAnswers()
	{
		// A server that holds the request for its endpoint a second and a half, then has none.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		// The listener accepts one connection, holds it for 1500 ms and then sends a 404;
		// exceptions are swallowed because Stop in finally can end AcceptTcpClient before a client
		// arrives.
		Task.Run(() => { try { using (TcpClient c = l.AcceptTcpClient()) { Thread.Sleep(1500); c.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n")); } } catch { } });
		try {
			Sim.Start("Review1\t 1 1 1800");
			// The address is set after Start so the feedback goes to this listener's ephemeral
			// port.
			Sim.Ctx.webAddress = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
			Sim.Run("frames 100", "click No", "type SliderObject6 Faster boats");
			Stopwatch sw = Stopwatch.StartNew();
			Sim.Run("click Submit");
			// The click must return in under a second while the reply takes 1.5 s, so the submit
			// cannot wait for the server inside the frame.
			Assert.True(sw.ElapsedMilliseconds < 1000, "" + sw.ElapsedMilliseconds);
			Assert.True(Sim.Shows("Start"));
		} finally { l.Stop(); }
	}

	[Fact]
	public void ExitQuitsShareHandsItsTextAndTheButtonsLoadTheirScenes()
	{
		Sim.Start();
		Sim.Run("click Share this app with friends!");
		Assert.Contains("NativeShare.Share", Sim.log.ToString());
		Sim.Run("key Escape");
		Assert.True(Sim.Shows("Exit"));
		Sim.Run("click Exit", "frames 1");
		Assert.True(Application.quitRequested);
		// Each pair names a main-panel button and the level it must load, with a fresh Start for
		// each so one load does not affect the next.
		foreach ((string button, int level) in new[] { ("Start", Context.LEVEL_PLAY), ("User Content", Context.LEVEL_IMPORT), ("Model: Trainer Heli", Context.LEVEL_PURCHASE), ("Field: Flying Field", Context.LEVEL_PURCHASE) }) {
			Sim.Start();
			Sim.Run("click " + button);
			Assert.Equal(level, Application.loadedLevel);
		}
		// The loop's last pass clicked the field button, so the store type of 1 is the one set by
		// that click.
		Assert.Equal(1, PurchaseMenu.type);
	}

	[Fact]
	public void MainPanelGivesGroundModelsTheirCameras()
	{
		// A boat with the air models' low view gets the ground models' low view.
		Sim.Start("curModel\tcom.example.rcsim.boat1", "camMode\t2");
		// A saved camMode of 2 with a boat as the current model reads back as 5.
		Assert.Equal(5f, Sim.Ctx.camMode);
		Assert.True(Sim.Shows("Field: Lake"));
		Sim.Run("click Camera: Low View");
		Assert.True(Sim.Shows("On Board"));
		Assert.False(Sim.Shows("Close Up Camera"));
		Sim.Run("click On Board");
		Assert.True(Sim.Shows("Camera: On Board"));
	}

	[Fact]
	public void ReorderKeepsTheCurrentModelAndField()
	{
		Sim.Start("curModel\tcom.example.rcsim.boat1");
		// An item in the store comes first in the list: the reorder puts it after the ready ones,
		// and the menu finds its current model again by its id.
		GameItem inStore = new GameItem { productIdentifier = "store.item", title = "In Store", state = Context.ST_IN_STORE };
		Sim.Ctx.modelItems = new[] { inStore }.Concat(Sim.Ctx.modelItems).ToArray();
		// Setting curModel by index before the reload means the check after the reorder proves the
		// model is found again by its identity, not by its position.
		Sim.Ctx.curModel = 3;
		Context ctx = Sim.Ctx;
		PlayerLoop.LoadNow(Context.LEVEL_MENU);
		Sim.Run("frames 2");
		// The in-store item that was placed first must now sit at index 4.
		Assert.Same(inStore, ctx.modelItems[4]);
		Assert.Equal("Speed Boat", ctx.modelItems[ctx.curModel].title);
		Assert.True(Sim.Shows("Model: Speed Boat"));
	}

	[Fact]
	public void MenuPanelsAreBuiltKeptAndTornDownByTheirId()
	{
		Sim.Start();
		string calls = "";
		UIMenu m = new UIMenu(5, u => calls += "c", u => calls += "u", u => calls += "d");
		m.update(5);
		m.update(5);
		m.update(3);
		m.update(3);
		m.update(5);
		// The menu with id 5 is created on the first update(5), updated on the second, destroyed
		// at the first update(3), left alone at the second update(3), and created again at the
		// final update(5), which gives "cudc".
		Assert.Equal("cudc", calls);
	}

	[Fact]
	public void UITest2SceneShowsItsMenusAndTheirButtonsToggleThem()
	{
		PlayerLoop.Reset();
		// Every level id builds the UITest2 scene, and Reset beforehand clears the state left by
		// an earlier test because this test has no Sim.Start.
		PlayerLoop.sceneBuilder = level => Scenes.Test("UITest2");
		PlayerLoop.LoadNow(0);
		Sim.Run("frames 2");
		Assert.True(Sim.Shows("Testing New UI 1") && Sim.Shows("Menu3"));
		Assert.False(Sim.Shows("Testing New UI 2"));
		// Clicking Menu1 hides its menu; clicking Menu3 then shows both test menus and Menu2.
		Sim.Run("click Menu1", "frames 1");
		Assert.False(Sim.Shows("Testing New UI 1"));
		Sim.Run("click Menu3", "frames 1");
		Assert.True(Sim.Shows("Testing New UI 1") && Sim.Shows("Testing New UI 2") && Sim.Shows("Menu2"));
	}
}

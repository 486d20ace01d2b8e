using System.IO;
using UnityEngine;
using Xunit;

/// The play scene's surroundings: the game camera's modes, the close-up and windsock cameras, the
/// shadow, the frame rate, the screenshot and the water switch.
public class SurroundingsTests
{
	static Transform Model { get { return Sim.Ctx.modelObject.transform; } }
	static Transform Cam { get { return GameObject.Find("GameCamera").transform; } }

	[Fact]
	public void CameraModesPlaceTheCameraAndFollowTheModel()
	{
		Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim.car1");
		Sim.Run("axis Throttle1NG 1", "frames 50");
		// The pilot's view stays where the pilot stands and turns to the model.
		Assert.Equal(new Vector3(0, 1.7f, -10), Cam.position);
		Assert.Equal(1, Vector3.Dot(Cam.forward, (Model.position - Cam.position).normalized), 3);
		// The sky dome stays centred on the camera, just inside its far plane.
		Assert.Equal(Cam.position, Sim.Ctx.skyDome.transform.position);
		Assert.Equal(0.95f * Cam.GetComponent<Camera>().farClipPlane, Sim.Ctx.skyDome.transform.localScale.x, 2);
		// On board: at the car's eye height, going with it and looking ahead (its nose is -x).
		Sim.Ctx.camMode = 7;
		Sim.Run("frames 20");
		Assert.InRange((Model.position + new Vector3(0, 0.9f, 0) - Cam.position).magnitude, 0, 0.3f);
		Assert.InRange(Vector3.Dot(Cam.forward, -Model.right), 0.9f, 1);
		// Chase: it follows behind the moving car, 2 m up.
		Sim.Ctx.camMode = 4;
		Sim.Run("frames 100");
		Assert.InRange(Cam.position.x - Model.position.x, 5, 20);
		Assert.Equal(Model.position.y + 2, Cam.position.y, 1);
		Sim.Quit();
	}

	[Fact]
	public void WindsockCloseUpShadowFrameRateAndScreenshotOfAFlight()
	{
		Sim.Play("controllerType\t2", "showCloseCam\t1", "curWind\t3");
		Sim.Run("axis Throttle1NG 1", "frames 150");
		Assert.True(Model.position.y > 1, "" + Model.position);
		// The close-up camera zooms on the helicopter from the pilot's place.
		Camera close = GameObject.Find("CloseUpCam").GetComponent<Camera>();
		Assert.True(close.enabled);
		Assert.Equal(Mathf.Max(60 / Model.position.magnitude, 0.1f), close.fieldOfView, 2);
		// With wind the windsock's camera shows in its corner; calm hides it.
		Camera sock = GameObject.Find("SockCam").GetComponent<Camera>();
		Assert.True(sock.enabled);
		Assert.Equal(new Rect(0.45f, 0, 0.4f, 0.4f), sock.rect);
		Sim.Ctx.curWind = 0;
		Sim.Run("frames 1");
		Assert.False(sock.enabled);
		// The shadow lies on the ground under the model, which gives the ground's height.
		GameObject shadow = Model.GetComponent<Shadow>().shadow;
		Assert.Equal(new Vector3(Model.position.x, 0.01f, Model.position.z), shadow.transform.position);
		Assert.Equal(0, Sim.Ctx.groundLevel, 3);
		// The frame rate is measured and shown (the stand-in's frames are 20 ms).
		Assert.Equal(50, Sim.Ctx.fps, 0);
		Assert.Equal("50.00 FPS", GameObject.Find("FPS").GetComponent<GUIText>().text);
		// Key "l" writes the camera's picture as a PNG under screenshots/.
		string dir = Path.Combine(Application.dataPath, "..", "screenshots");
		int before = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.png").Length : 0;
		Sim.Run("key l");
		string[] shots = Directory.GetFiles(dir, "*.png");
		Assert.Equal(before + 1, shots.Length);
		foreach (string f in shots) File.Delete(f);
		Sim.Quit();
	}

	[Fact]
	public void WindsockCameraGoesOffForGoodOnceTheFrameRateDrops()
	{
		Sim.Play("curWind\t3");
		Camera sock = GameObject.Find("SockCam").GetComponent<Camera>();
		Assert.True(sock.enabled);
		Sim.Ctx.fps = 20;
		Sim.Run("frames 1");
		Sim.Ctx.fps = 60;
		Sim.Run("frames 1");
		Assert.False(sock.enabled);
		Sim.Quit();
	}

	[Fact]
	public void CourseWaterIsDrawnOnlyWhileTheModelIsOnTheCourse()
	{
		Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim.boat1", "curLandscape\tcom.example.rcsim.track1");
		UnityStandardAssets.Water.Water water = GameObject.Find("WaterTiles").GetComponent<UnityStandardAssets.Water.Water>();
		Assert.True(water.enabled);
		// Off the end of the course the boat is on the ground.
		Sim.Run("axis Throttle1NG 1", "frames 400");
		Assert.Equal(0, Sim.Ctx.getActiveWaterId());
		Assert.False(water.enabled);
		Sim.Quit();
	}

	[Fact]
	public void ChosenWindBlowsAtTheModelAsItsCurvesSayAndCalmGivesNone()
	{
		Sim.Play("curWind\t5", "windDir\t90");
		Vector3 p = Model.position + Vector3.up;
		float min = 100, max = 0;
		for (int i = 0; i < 20; i++) {
			Sim.Run("frames 50");
			Vector3 w = Sim.Ctx.wind.getWindVect(p);
			min = System.Math.Min(min, w.magnitude);
			max = Mathf.Max(max, w.magnitude);
		}
		// Gusty: about 5 m/s with lulls and gusts.
		Assert.InRange(min, 2, 5);
		Assert.InRange(max, 5, 9);
		Sim.Ctx.loadWind(0);
		Sim.Run("frames 50");
		Assert.Equal(Vector3.zero, Sim.Ctx.wind.getWindVect(p));
		Sim.Quit();
	}

	[Fact]
	public void WindCurvesReadTheirDotsUnderAnyCultureAndACompoundRampsOverItsWholePeriod()
	{
		// gust1 is at 0.6 a quarter into its period.
		Sim.WithDecimalComma(() => Assert.Equal(0.6f, WindCurve.load(WindCurve.windPath, "gust1", 0, 1, 1, 0, 0).getValue(0.25f), 3));
		// A flat child of 2 s played over 4 s while the level rises from 0 to 1: halfway it is 0.5.
		WindCurve c = new WindCurve();
		c.baseCurves = new[] { WindCurve.load(WindCurve.windPath, "const", 0, 0, 2, 0, 0) };
		c.setParams(WindCurve.COMPOUND_CURVE, 0, 1, 4, 0, 1);
		Assert.Equal(0.5f, c.getValue(2), 3);
	}
}

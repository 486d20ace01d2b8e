using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// The models that come as asset bundles from the server stand-in, downloaded in the store,
/// selected and flown from the start with the keyboard.
public class BundleTests
{
	static string Www { get { return Path.GetFullPath("../../../../stubs/server/www"); } }

	/// A first start that buys the item (the test pays): the store downloads it, Select and Start fly it.
	static GameItem Play(string id, string category, string title, params string[] prefs)
	{
		return PlayOn(null, id, category, title, prefs);
	}

	/// The same, on the field of that title when one is given.
	static GameItem PlayOn(string field, string id, string category, string title, params string[] prefs)
	{
		Sim.Start(prefs);
		Sim.Run("click Model: Trainer Heli", "frames 2", "click " + category);
		for (int i = 0; i < 10 && !Sim.Shows(title); i++) Sim.Run("click Next");
		AppStore.PayForTest(true);
		try { Sim.Run("click Purchase"); } finally { AppStore.PayForTest(false); }
		GameItem gi = Sim.Ctx.modelItems.First(g => g.productIdentifier == id);
		for (int i = 0; i < 500 && gi.state != Context.ST_READY; i++) { Sim.Run("frames 1"); Thread.Sleep(20); }
		Sim.Run("click Select", "frames 3");
		if (field != null) {
			Sim.Run("click Field: Flying Field", "frames 2");
			for (int i = 0; i < 10 && !Sim.Shows(field); i++) Sim.Run("click Next");
			Sim.Run("click Select", "frames 3");
		}
		Sim.Run("click Start", "frames 30");
		return gi;
	}

	static GameObject Model { get { return Sim.Ctx.modelObject; } }
	static Rigidbody Body { get { return Model.GetComponent<Rigidbody>(); } }
	static float Angle(float a) { return ((a % 360) + 540) % 360 - 180; }

	[Fact]
	public void ArcadeHeliDownloadsAsABundleAndFliesWithTheSticks()
	{
		using (new Server(Www)) {
			GameItem gi = Play("com.example.rcsim.heli3", "Helis/Quads", "Arcade Heli", "controllerType\t2");
			Assert.True(File.Exists(Path.Combine(Sim.dataPath, "rcsim", gi.productIdentifier, "model.unity3d")));
			Assert.NotNull(Model.GetComponent<HeliController>());
			// Collective above half climbs; half holds the height (thrust 0.5 x 2 x g = the weight).
			Sim.Run("axis Throttle1NG 0.6", "frames 100");
			Assert.True(Model.transform.position.y > 1, "" + Model.transform.position);
			Assert.InRange(Sim.Ctx.groundDistance, Model.transform.position.y - 0.2f, Model.transform.position.y + 0.2f);
			Sim.Run("axis Throttle1NG 0.5", "frames 200");
			Assert.Equal(0, Body.velocity.y, 1);
			Transform rotor = Model.transform.Find("body/rotorBlades_mov/rotorBlades_rot");
			Quaternion spin = rotor.localRotation;
			Sim.Run("frames 1");
			Assert.NotEqual(spin, rotor.localRotation);
			// Forward cyclic lowers the nose (+X) and it flies forward; right cyclic rolls it to its
			// right (-Z); right rudder turns it clockwise.
			Sim.Run("axis Elevator1 1", "frames 20");
			Assert.True(Angle(Model.transform.eulerAngles.z) < -10 && Body.velocity.x > 0.3f, Model.transform.eulerAngles + " " + Body.velocity);
			Sim.Run("axis Elevator1 0", "frames 100", "axis Aileron1 1", "frames 20");
			Assert.True(Body.velocity.z < -0.3f, "" + Body.velocity);
			Sim.Run("axis Aileron1 0", "axis Rudder1 1", "frames 20");
			Assert.True(Body.angularVelocity.y > 1, "" + Body.angularVelocity);
			// Centred, the flybar and the coning bring it back level.
			Sim.Run("axis Rudder1 0", "frames 300");
			Assert.InRange(Angle(Model.transform.eulerAngles.x), -5, 5);
			Assert.InRange(Angle(Model.transform.eulerAngles.z), -5, 5);
		}
	}

	[Fact]
	public void ArcadeHeliFiresARocketAndARotorStrikeSwapsInItsCrashedForm()
	{
		using (new Server(Www)) {
			// On the touch sticks; the play scene's Fire button fires a rocket from the helicopter.
			Play("com.example.rcsim.heli3", "Helis/Quads", "Arcade Heli");
			Sim.Run("click Fire");
			GameObject rocket = GameObject.Find("Rocket");
			Assert.InRange((rocket.transform.position - Model.transform.position).magnitude, 0, 1);
			Assert.Equal(Mathf.Sqrt(15 * 15 + 2 * 2), rocket.GetComponent<Rigidbody>().velocity.magnitude, 0);
			// The rocket (a Sphere) removes itself after its 100 s.
			Sim.Run("frames 5050");
			Assert.Null(GameObject.Find("Rocket"));
			// Full right cyclic rolls it over on the ground and the main rotor hits the floor.
			Sim.Run("touch 600 150", "frames 1", "touch 680 150", "frames 200");
			Assert.Equal(2, Sim.Ctx.crashFlag);
			GameObject crashed = GameObject.Find("ModelObject");
			Assert.Null(crashed.GetComponent<HeliController>());
			Assert.NotNull(crashed.transform.Find("body/blade"));
			Sim.Run("frames 150");
			Assert.True(Sim.Shows("Crash!"));
		}
	}

	[Fact]
	public void ArcadeHeliDriftsWithTheWind()
	{
		using (new Server(Www)) {
			Play("com.example.rcsim.heli3", "Helis/Quads", "Arcade Heli", "controllerType\t2", "curWind\t6");
			Sim.Run("axis Throttle1NG 0.6", "frames 100", "axis Throttle1NG 0.5", "frames 200");
			Assert.True(new Vector2(Body.velocity.x, Body.velocity.z).magnitude > 0.5f, "" + Body.velocity);
			// Downwind.
			Vector3 wind = Sim.Ctx.wind.getWindVect(Model.transform.position);
			Assert.True(Vector3.Dot(Body.velocity, wind) > 0, Body.velocity + " " + wind);
		}
	}

	[Fact]
	public void ParkFlyerPullsWithItsPropellerAndItsWingsLiftIt()
	{
		using (new Server(Www)) {
			Play("com.example.rcsim.plane3", "Planes", "Park Flyer", "controllerType\t2");
			Propeller1 prop = Model.GetComponentInChildren<Propeller1>();
			Transform blades = Model.transform.Find("propeller1/blades");
			// Idle: no thrust. At rest the thrust is thrustZero times the throttle (half stick: half).
			Assert.Equal(0, prop.thrust, 1);
			Sim.Run("axis Throttle1NG 0.01", "frames 2");
			Assert.Equal(4, prop.thrust, 0);
			Quaternion turn = blades.localRotation;
			Sim.Run("axis Throttle1NG 1", "frames 2");
			Assert.NotEqual(turn, blades.localRotation);
			// The thrust rises to thrustOpt towards optSpeed, and the wings lift the plane off.
			Sim.Run("frames 120");
			Assert.True(prop.thrust > 9 && Body.velocity.z > 8, prop.thrust + " " + Body.velocity);
			Sim.Run("frames 120");
			Assert.True(Model.transform.position.y > 0.3f && Body.velocity.y > 1, "" + Model.transform.position);
			Assert.InRange(Sim.Ctx.groundDistance, Model.transform.position.y - 0.2f, Model.transform.position.y + 0.2f);
			// Right rudder yaws it clockwise; elevator +1 pitches the nose (+z) down.
			Sim.Run("axis Rudder1 1", "frames 10");
			Assert.True(Body.angularVelocity.y > 0.1f, "" + Body.angularVelocity);
			Sim.Run("axis Rudder1 0", "frames 20", "axis Elevator1 1", "frames 10");
			Assert.True(Body.angularVelocity.x > 0.1f, "" + Body.angularVelocity);
			// A boat's propeller pulls only in the water: 0.1 over it, it gives nothing.
			Model.GetComponent<ModelContext>().setMType(ModelControl.M_BOAT);
			Sim.Run("frames 1");
			Assert.Equal(0, prop.thrust, 1);
		}
	}

	[Fact]
	public void BalloonGameCountsDownPopsTheBalloonsAndTimesTheLap()
	{
		using (new Server(Www)) {
			PlayOn("Balloon Field", "com.example.rcsim.heli3", "Helis/Quads", "Arcade Heli", "controllerType\t2");
			// Three seconds with the throttle held at idle, counting down.
			Sim.Run("axis Throttle1NG 0.6", "frames 1");
			Assert.True(Sim.Shows("Start: 3") && Sim.Shows("Pop all balloons"));
			Assert.Equal(-1, Sim.Ctx.ctl.getAxis(Const.CH_THR));
			Sim.Run("frames 150");
			Assert.True(Sim.Shows("Balloons=5"));
			Assert.Equal(0.6f, Sim.Ctx.ctl.getAxis(Const.CH_THR), 2);
			// Each balloon that the model touches pops; the last one stops the clock.
			GameObject[] balloons = Enumerable.Range(1, 5).Select(i => GameObject.Find("Balloon" + i)).ToArray();
			foreach (GameObject b in balloons.Take(4)) { Model.transform.position = b.transform.position; Sim.Run("frames 2"); }
			Assert.True(Sim.Shows("Balloons=1"));
			Model.transform.position = balloons[4].transform.position;
			Sim.Run("frames 2");
			Assert.True(Sim.Shows("Your time=") && Sim.Shows("Best time="));
		}
	}

	[Fact]
	public void TrackHudCountsDownSwitchesControlsAndCamerasAndTimesTheLevel()
	{
		using (new Server(Www)) {
			PlayOn("Water Track", "com.example.rcsim.car3", "Cars", "Street Car", "controllerType\t2");
			WorldControl wc = Sim.Ctx.getGX().getWorldControl();
			Assert.True(Sim.Shows("Hit all targets to finish the sector") && Sim.Shows("Start: "));
			Sim.Run("click Jstk");
			Assert.True(Sim.Shows("Tilt") && Sim.Ctx.getGX().getControlSource() == 2);
			Sim.Run("click Tilt");
			Assert.Equal(0, Sim.Ctx.getGX().getControlSource());
			Sim.Run("click Cam:1");
			Assert.True(Sim.Shows("Cam:2") && Sim.Ctx.camMode == 5);
			// After the countdown (3 s at the car's 120 steps a second) there are no targets left:
			// each sector is done at its right gate.
			Sim.Run("frames 380");
			Assert.True(Sim.Shows("Sector1 Targets: 0"));
			Assert.True(wc.curLevel.curSector.sectorCompleted);
			Sim.Run("axis Throttle1NG 1");
			for (int i = 0; i < 1500 && !wc.curLevel.levelCompleted; i++) Sim.Run("frames 1");
			Assert.Equal(2, wc.getSectorInd());
			Sim.Run("frames 2");
			Assert.True(Sim.Shows("Completed. Time="));
		}
	}

	/// The force on a new copy of the model (as an acceleration) held at this velocity and attitude
	/// high in the air: its wings read their airspeed from its last step.
	static Vector3 Accel(Vector3 v, Vector3 euler)
	{
		GameObject plane = Object.Instantiate(Sim.Ctx.getModelGameItem(Sim.Ctx.curModel).gobj, new Vector3(0, 30, 0), Quaternion.Euler(euler));
		Rigidbody body = plane.GetComponent<Rigidbody>();
		for (int i = 0; i < 6; i++) {
			plane.transform.rotation = Quaternion.Euler(euler);
			body.velocity = v;
			body.angularVelocity = Vector3.zero;
			Sim.Run("frames 1");
		}
		Vector3 a = (body.velocity - v) / Time.fixedDeltaTime - Physics.gravity;
		Object.Destroy(plane);
		return a;
	}

	[Fact]
	public void WingsLiftByTheSignOfTheirAngleAndDragMostSideOn()
	{
		using (new Server(Www)) {
			Play("com.example.rcsim.plane3", "Planes", "Park Flyer", "controllerType\t2");
			Vector3 noseUp = Accel(new Vector3(0, 0, 10), new Vector3(-10, 0, 0));
			Vector3 noseDown = Accel(new Vector3(0, 0, 10), new Vector3(10, 0, 0));
			Vector3 flatFall = Accel(new Vector3(0, -10, 0), Vector3.zero);
			Assert.True(noseUp.y > 2 && noseDown.y < -2, noseUp + " " + noseDown);
			// Drag holds it back, and falling flat (90 degrees) it is largest.
			Assert.True(noseUp.z < 0 && noseDown.z < 0, noseUp + " " + noseDown);
			Assert.True(flatFall.y > noseUp.magnitude && Mathf.Abs(flatFall.z) < flatFall.y / 10, "" + flatFall);
		}
	}

	[Fact]
	public void StreetCarTurnedInItsBundleTakesItsCentreOfMassFromItsCgMarker()
	{
		string www = Path.Combine(Path.GetTempPath(), "simtest-www-" + Path.GetRandomFileName());
		SignInTests.CopyDir(Www, www);
		string bundle = Path.Combine(www, "store/car3/model.unity3d");
		File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("object ModelObject\n", "object ModelObject\nrotation 0 90 0\n")
			.Replace("\nprefab PrefabCrashed", "child CG\nposition 0.1 0 0\n\nprefab PrefabCrashed"));
		// On a device whose locale writes a decimal comma, the params' CG (0 0.04 0) is still read with its point.
		using (new Server(www)) {
			Sim.WithDecimalComma(() => Play("com.example.rcsim.car3", "Cars", "Street Car", "controllerType\t2"));
			Assert.True((Body.centerOfMass - new Vector3(0.1f, 0.04f, 0)).magnitude < 0.001f, "" + Body.centerOfMass);
		}
	}

	[Fact]
	public void StreetCarDrivesAndSteersOnItsWheels()
	{
		using (new Server(Www)) {
			Play("com.example.rcsim.car3", "Cars", "Street Car", "controllerType\t2");
			Sim.Run("axis Throttle1NG 0.6", "frames 400");
			// 80% power: the target speed is 8 m/s.
			Assert.Equal(8, Body.velocity.z, 0);
			Sim.Run("axis Aileron1 1", "frames 20");
			// Skill 1 steers 40% of 25 degrees; the inner wheel (right) gets 5 more.
			Assert.Equal(-75, Angle(Model.transform.Find("body/wheelRF-col").localEulerAngles.y), 1);
			Assert.Equal(-80, Angle(Model.transform.Find("body/wheelLF-col").localEulerAngles.y), 1);
			Assert.True(Body.angularVelocity.y > 0.5f, "" + Body.angularVelocity);
			// In the turn the anti-roll bars hold it nearly level.
			Sim.Run("axis Throttle1NG 1", "frames 100");
			Assert.InRange(Mathf.Abs(Angle(Model.transform.eulerAngles.z)), 0, 1);
		}
	}
}

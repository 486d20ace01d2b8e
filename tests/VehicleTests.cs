using UnityEngine;
using Xunit;

/// The stock car, boat and plane driven with the keyboard from the start, and the rules of their
/// wheels, wings and water.
public class VehicleTests
{
	static ModelControl Drive(string model, string field = null)
	{
		if (field == null) Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim." + model);
		else Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim." + model, "curLandscape\tcom.example.rcsim." + field);
		return Sim.Ctx.getModelControl();
	}

	static Transform Model { get { return Sim.Ctx.modelObject.transform; } }
	static Rigidbody Body { get { return Sim.Ctx.modelObject.GetComponent<Rigidbody>(); } }
	static float Yaw(Transform t) { return ((t.localEulerAngles.y % 360) + 540) % 360 - 180; }

	[Fact]
	public void CarDrivesToItsTargetSpeedBrakesAndSteersItsFrontWheels()
	{
		ModelControl mc = Drive("car1");
		Assert.Equal(0, Body.velocity.magnitude, 2);
		// Full pedal: the target speed is maxSpeed.
		Sim.Run("axis Throttle1NG 1", "frames 200");
		Assert.Equal(10, Body.velocity.magnitude, 0);
		Assert.Equal(0, Model.position.y, 1);
		// Half way: half the speed.
		Sim.Run("axis Throttle1NG 0.01", "frames 200");
		Assert.Equal(5, Body.velocity.magnitude, 0);
		// Steering turns the front wheels, the outer one less, and the car turns.
		Sim.Run("axis Aileron1 1", "frames 20");
		Transform lf = mc.findTransform("wheelLF-col", Model), rf = mc.findTransform("wheelRF-col", Model);
		float inner = Mathf.Abs(Yaw(rf) + 90), outer = Mathf.Abs(Yaw(lf) + 90);
		Assert.True(inner > outer && outer > 0, inner + " " + outer);
		Assert.True(Body.angularVelocity.y > 0.5f, "" + Body.angularVelocity);
		// The pedal released, it brakes to a stop.
		Sim.Run("axis Aileron1 0", "axis Throttle1NG -1", "frames 150");
		Assert.Equal(0, Body.velocity.magnitude, 1);
	}

	[Fact]
	public void CarsAntiRollBarsHoldItUpInATurn()
	{
		Drive("car1");
		Sim.Run("axis Throttle1NG 1", "frames 100", "axis Aileron1 1", "frames 100");
		float roll = Mathf.Abs(((Model.eulerAngles.z % 360) + 540) % 360 - 180);
		Assert.InRange(roll, 0.1f, 2f);
	}

	[Fact]
	public void BoatFloatsAtTheWaterLevelThrottlePushesItAndTheRudderTurnsIt()
	{
		Drive("boat1", "lake1");
		Sim.Run("frames 500");
		Assert.Equal(Sim.Ctx.lakeLevel, Model.position.y, 1);
		Assert.Equal(0, Body.velocity.magnitude, 1);
		Assert.Equal(0, Mathf.Abs(((Model.eulerAngles.z % 360) + 540) % 360 - 180), 0);
		Sim.Run("axis Throttle1NG 1", "frames 200");
		Assert.True(Body.velocity.x < -4, "" + Body.velocity);
		Assert.Equal(Sim.Ctx.lakeLevel, Model.position.y, 1);
		Sim.Run("axis Aileron1 1", "frames 50");
		Assert.True(Body.angularVelocity.y > 0.3f, "" + Body.angularVelocity);
		Sim.Run("axis Aileron1 -1", "frames 100");
		Assert.True(Body.angularVelocity.y < -0.3f, "" + Body.angularVelocity);
		// A propeller whose params leave out waterCoef takes its default and pushes as well.
		Sim.Start("controllerType\t2", "curModel\tcom.example.rcsim.boat1", "curLandscape\tcom.example.rcsim.lake1");
		GameItem gi = Sim.Ctx.getModelGameItem(Sim.Ctx.curModel);
		gi.paramLines = System.Array.FindAll(gi.paramLines, l => !l.StartsWith("waterCoef"));
		Sim.Run("click Start", "frames 200", "axis Throttle1NG 1", "frames 200");
		Assert.True(Body.velocity.x < -4, "" + Body.velocity);
	}

	[Fact]
	public void TransformingModelTurnsIntoTheFormItsSwitchAsks()
	{
		Sim.Start();
		GameItem gi = new GameItem { productIdentifier = "trans", paramLines = new[] {
			"modelMass 1", "",
			"part SimTransmitter transmitter tx",
			"part SimMotor motor heliMotor", "transformType " + ModelControl.TRANSFORM_HELI_ENG,
			"part SimMotor motor planeMotor", "transformType " + ModelControl.TRANSFORM_PLANE_ENG } };
		gi.loadParams();
		GameObject root = new GameObject("ModelObject");
		GameObject body = new GameObject("body");
		body.transform.SetParent(root.transform, false);
		ModelControl mc = root.AddComponent<ModelControl>();
		mc.init(gi, Sim.dataPath, null);
		// Two forms: it starts wholly a helicopter.
		Assert.Equal(3, mc.modelTransCapab);
		Assert.Equal(1f, Sim.Ctx.modelTransState);
		Assert.Equal(1f, mc.transHeliConv);
		Assert.Equal(1f, mc.transHeliEngine);
		Assert.Equal(0f, mc.transPlaneEngine);
		mc.transPlaneSwitch = 2;
		Sim.Run("frames 50");
		// Half way through the change both forms are partly there and neither engine runs.
		Assert.Equal(0.5f, mc.transPlaneConv, 1);
		Assert.Equal(0.5f, mc.transHeliConv, 1);
		Assert.Equal(0f, mc.transPlaneEngine);
		Sim.Run("frames 60");
		Assert.Equal(2f, Sim.Ctx.modelTransState);
		Assert.Equal(1f, mc.transPlaneConv);
		Assert.Equal(0f, mc.transHeliConv);
		Assert.Equal(1f, mc.transPlaneEngine);
		Assert.Equal(1f, mc.transPlaneSwitch);
	}

	[Fact]
	public void TailWheelSteersByItsTurnRatio()
	{
		Sim.Start("controllerType\t2");
		GameItem gi = new GameItem { productIdentifier = "taildragger", paramLines = new[] {
			"modelMass 1", "",
			"part SimTransmitter transmitter tx",
			"part SimReceiver receiver rx", "inputName tx", "inputType transmitter", "controlMode 0",
			"part BasicGear gear tailgear tailgear" } };
		gi.loadParams();
		GameObject root = new GameObject("ModelObject");
		GameObject body = new GameObject("body"), pivot = new GameObject("tailpivot");
		body.transform.SetParent(root.transform, false);
		pivot.transform.SetParent(body.transform, false);
		new GameObject("tailgear").transform.SetParent(pivot.transform, false);
		root.AddComponent<ModelControl>().init(gi, Sim.dataPath, null);
		// With no tailGearTurnRatio in its params, the wheel turns by the rudder times 1 degree.
		Sim.Run("axis Rudder1 0.5", "frames 5");
		Assert.Equal(Controller.calcExpo(-0.25f, 0.5f), Yaw(pivot.transform), 2);
	}

	[Fact]
	public void PlaneRollsOnItsGearTakesOffAndAnswersItsControls()
	{
		ModelControl mc = Drive("plane1");
		Assert.Equal(0, Body.velocity.magnitude, 2);
		// The wing's airfoil file in the model's folder is read (its table is the custom one).
		Assert.Equal(0.36f, new Airfoil().getLiftCoefV4(0, 3), 2);
		// Full throttle: the propeller pulls it along the ground (nose -X) on rolling wheels.
		Sim.Run("axis Throttle1NG 1", "frames 100");
		Assert.True(Body.velocity.x < -5, "" + Body.velocity);
		BasicGear nose = System.Array.Find(Sim.Ctx.modelObject.GetComponentsInChildren<BasicGear>(), g => g.gameObject.name == "nosegear");
		Assert.True(Mathf.Abs(nose.GetComponentInChildren<UniversalWheel>().RPM) > 100);
		// The wings lift it off and it climbs.
		Sim.Run("frames 300");
		Assert.True(Model.position.y > 10, "" + Model.position);
		// Elevator up pitches the nose up, aileron right rolls it right.
		Sim.Run("axis Throttle1NG 0.5", "frames 200");
		float pitch = Model.eulerAngles.z;
		Sim.Run("axis Elevator1 -0.5", "frames 50", "axis Elevator1 0");
		Assert.True(Delta(pitch, Model.eulerAngles.z) < -5, pitch + " " + Model.eulerAngles.z);
		Sim.Run("frames 250");
		Sim.Run("axis Aileron1 0.5", "frames 50", "axis Aileron1 0");
		Assert.True(Delta(0, Model.eulerAngles.x) > 10, "" + Model.eulerAngles);
	}

	static float Delta(float a, float b) { return ((b - a) % 360 + 540) % 360 - 180; }

	[Fact]
	public void AirfoilLiftAndDragFollowTheAngleOfAttackOnBothSides()
	{
		// The built-in tables, by the angle's size: lift and drag grow with it.
		Airfoil naca = new Airfoil();
		for (int type = 0; type < 3; type++) {
			Assert.True(naca.getLiftCoefV3(8, type) > naca.getLiftCoefV3(4, type) && naca.getLiftCoefV3(4, type) > 0);
			Assert.True(naca.getDragCoefV3(20, type) > naca.getDragCoefV3(5, type) && naca.getDragCoefV3(5, type) > 0);
		}
		// A table file of the model: signed lift on the negative side.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "simtest-" + System.IO.Path.GetRandomFileName());
		System.IO.Directory.CreateDirectory(dir + "/m");
		System.IO.File.Copy("../../../../Assets/Resources/models/plane1/ClarkY.txt", dir + "/m/ClarkY.txt");
		Airfoil clark = new Airfoil();
		// Its numbers have decimal points, on a device with a decimal comma too.
		Sim.WithDecimalComma(() => clark.readAirfoils(dir + "/", "m", "ClarkY"));
		Assert.Equal(3, clark.getAirfoilIndex());
		Assert.Equal(0.36f, clark.getLiftCoefV4(0, 3), 2);
		Assert.True(clark.getLiftCoefV4(-12, 3) < 0 && clark.getLiftCoefV4(12, 3) > 1);
		Assert.True(clark.getDragCoefV4(-12, 3) > clark.getDragCoefV4(0, 3));
		// A file whose angles do not rise is refused: the tables stay as they were.
		System.IO.File.WriteAllLines(dir + "/m/Bad.txt", new[] { "0 90 45 180", "1 1 1 1" });
		new Airfoil().readAirfoils(dir + "/", "m", "Bad");
		Assert.Equal(0.36f, clark.getLiftCoefV4(0, 3), 2);
	}
}

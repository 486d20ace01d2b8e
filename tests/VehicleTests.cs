using UnityEngine;
using Xunit;

/// The stock car, boat and plane driven with the keyboard from the start, and the rules of their
/// wheels, wings and water.
public class VehicleTests
{
	static ModelControl Drive(string model, string field = null)
	{
		if (field == null) Sim.Start("controllerType\t2", "curModel\tcom.example.rcsim." + model);
		else Sim.Start("controllerType\t2", "curModel\tcom.example.rcsim." + model, "curLandscape\tcom.example.rcsim." + field);
		Sim.Run("click Start", "frames 60");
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
}

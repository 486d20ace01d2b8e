/*
 * Flies the stock helicopter in the play scene and checks it through its rotor rpm, height,
 * attitude, velocity, heading, autopilot and sound. Each test starts through Fly, which loads the
 * play scene with keyboard control, then steers it with "axis" commands and lets "frames N"
 * advance the simulation before reading state. Heli and Body look up the model object again on
 * every read, so they always follow the current one.
 */
using UnityEngine;
using Xunit;

/// The stock helicopter in the play scene, flown with the keyboard from the start.
public class HelicopterTests
{
	/// <summary>
	/// Preference controllerType 2 makes the keyboard axes drive the channels; the five frames give
	/// the play scene time to load before getModelControl is called.
	/// </summary>
	static ModelControl Fly()
	{
		Sim.Start("controllerType\t2");
		Sim.Run("click Start", "frames 5");
		return Sim.Ctx.getModelControl();
	}

	static Transform Heli { get { return Sim.Ctx.modelObject.transform; } }
	static Rigidbody Body { get { return Sim.Ctx.modelObject.GetComponent<Rigidbody>(); } }

	[Fact]
	public void PlaySceneOpensWithTheHelicopterAtRestOnTheField()
	{
		ModelControl mc = Fly();
		Assert.Equal(Context.LEVEL_PLAY, Application.loadedLevel);
		Assert.Equal(4, mc.getProps().Length);
		Assert.Single(mc.getReceivers());
		// Left alone for 200 frames with the throttle untouched, it must stay on the ground, at
		// rest, with the rotor stopped.
		Sim.Run("frames 200");
		Assert.Equal(0, Heli.position.y, 2);
		Assert.Equal(0, Body.velocity.magnitude, 2);
		Assert.Equal(0, mc.rpm);
	}

	[Fact]
	public void ThrottleUpSpinsTheRotorAndClimbsDownItSettles()
	{
		ModelControl mc = Fly();
		// The rpm is sampled after 25 frames so it can be compared at 100: a higher later value
		// shows the rotor spins up over time rather than at once.
		Sim.Run("axis Throttle1NG 0.6", "frames 25");
		float early = mc.rpm;
		Sim.Run("frames 75");
		Assert.True(mc.rpm > early && early > 0, early + " " + mc.rpm);
		Assert.True(Heli.position.y > 1, "" + Heli.position.y);
		Assert.True(Body.velocity.y > 1, "" + Body.velocity.y);
		// Throttle 0.15 for 600 frames lets it come back down; height is checked to one decimal,
		// pitch and roll to whole degrees.
		Sim.Run("axis Throttle1NG 0.15", "frames 600");
		Assert.Equal(0, Heli.position.y, 1);
		Assert.Equal(0, Heli.eulerAngles.x, 0);
		// Roll goes through Delta because a roll just under zero reads near 360: Delta(0, 350) =
		// ((350 % 360 + 540) % 360) - 180 = 170 - 180 = -10.
		Assert.Equal(0, Mathf.Abs(Delta(0, Heli.eulerAngles.z)), 0);
	}

	/// The turn from angle a to angle b, in degrees from -180 to 180.
	static float Delta(float a, float b) { return ((b - a) % 360 + 540) % 360 - 180; }

	/// The heading in degrees, -180 to 180.
	static float Heading() { return Delta(0, Heli.eulerAngles.y); }

	[Fact]
	public void CyclicTiltsAndMovesItRudderTurnsItAndTheGyroHoldsTheHeading()
	{
		ModelControl mc = Fly();
		// Throttle 0.26 for 400 frames must lift it above half a unit before the cyclic tests
		// start.
		Sim.Run("axis Throttle1NG 0.26", "frames 400");
		Assert.True(Heli.position.y > 0.5f, "" + Heli.position.y);
		Sim.Run("axis Aileron1 0.5", "frames 50");
		// The nose is -x, the right side +z.
		Assert.True(Delta(0, Heli.eulerAngles.x) > 2, "bank " + Heli.eulerAngles.x);
		Assert.True(Body.velocity.z > 0.5f, "" + Body.velocity);
		Sim.Run("axis Aileron1 0", "axis Elevator1 0.5", "frames 50");
		Assert.True(Body.velocity.x < -0.5f, "" + Body.velocity);
		// With the sticks centred for 400 frames, the speed must round to 0 at zero decimals, that
		// is, fall below 0.5.
		Sim.Run("axis Elevator1 0", "frames 400");
		Assert.Equal(0, Body.velocity.magnitude, 0);
		// The rudder turns it; the tail rotor's pitch follows the rudder through the gyro.
		PhysicsProp tail = System.Array.Find(mc.getProps(), p => p.name == "tailrotor");
		// Vector3 is a value type, so thrust keeps the wash vector from before the rudder input,
		// to compare with the vector after it.
		Vector3 thrust = tail.propWashVect;
		float before = Heading();
		Sim.Run("axis Rudder1 0.5", "frames 50");
		// Delta keeps the heading change correct across the ±180 wrap; 50 frames of half rudder
		// must turn it more than 10 degrees.
		Assert.True(Mathf.Abs(Delta(before, Heading())) > 10, before + " " + Heading());
		Assert.NotEqual(thrust, tail.propWashVect);
		Sim.Run("axis Rudder1 0", "frames 100");
		// Centred, the heading holds, and comes back after a push.
		float held = Heading();
		// One push, ten frames, then 25 more frames each with a push, must knock the heading more
		// than 3 degrees off; the 150 free frames that follow must bring it back to the held
		// heading, to the whole degree.
		Body.AddTorque(new Vector3(0, 0.3f, 0));
		Sim.Run("frames 10");
		for (int i = 0; i < 25; i++) { Body.AddTorque(new Vector3(0, 0.3f, 0)); Sim.Run("frames 1"); }
		Assert.True(Mathf.Abs(Delta(held, Heading())) > 3, held + " " + Heading());
		Sim.Run("frames 150");
		Assert.Equal(0, Delta(held, Heading()), 0);
	}

	[Fact]
	public void BeginnerAutopilotStopsItWithTheSticksCentred()
	{
		Fly();
		// Half elevator for 100 frames builds forward speed, then the stick is centred so only the
		// autopilot can stop it.
		Sim.Run("axis Throttle1NG 0.3", "frames 300", "axis Elevator1 0.5", "frames 100", "axis Elevator1 0");
		Assert.True(Body.velocity.magnitude > 1, "" + Body.velocity);
		// With throttle near zero and the other sticks centred, the Beginner autopilot must keep
		// it above one unit and bring its speed below 0.05 within 300 frames.
		Sim.Run("click AP: Off", "click Beginner", "click Set On", "axis Throttle1NG 0.01", "frames 300");
		Assert.True(Heli.position.y > 1, "" + Heli.position);
		Assert.Equal(0, Body.velocity.magnitude, 1);
	}

	[Fact]
	public void TheSoundIsHeardInPlayNotInTheMenuAndFollowsTheRotorRpm()
	{
		// Without clicking Start it stays in the menu, where the model's sounds must all be muted.
		Sim.Start("controllerType\t2");
		AudioSource[] inMenu = Sim.Ctx.modelObject.GetComponentsInChildren<AudioSource>();
		Assert.NotEmpty(inMenu);
		Assert.All(inMenu, a => Assert.True(a.mute));
		Sim.Run("click Start", "frames 5");
		ModelControl mc = Sim.Ctx.getModelControl();
		Sim.Run("axis Throttle1NG 0.2", "frames 100");
		AudioSource[] sounds = Sim.Ctx.modelObject.GetComponentsInChildren<AudioSource>();
		float slow = 0;
		// The sum of pitch times volume over all sources gives one measure to compare between
		// throttle 0.2 and throttle 1.
		foreach (AudioSource a in sounds) slow += a.pitch * a.volume;
		Sim.Run("axis Throttle1NG 1", "frames 100");
		float fast = 0;
		foreach (AudioSource a in sounds) fast += a.pitch * a.volume;
		Assert.True(fast > slow && slow > 0, slow + " " + fast);
		Assert.Contains(sounds, a => a.isPlaying && !a.mute);
	}
}

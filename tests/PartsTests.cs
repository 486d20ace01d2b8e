using UnityEngine;
using Xunit;

/// The rules that the model's parts rest on.
public class PartsTests
{
	/// A part that gives fixed values on its channels, to drive a part under test.
	class Source : SimPart
	{
		public float[] ch = new float[100];
		public Source() : base("source", "src") { }
		public override float getControlData(float channel) { return ch[(int)channel]; }
	}

	static ParamsRecord Pr(params string[] lines) { return new ParamsRecord(lines); }

	[Fact]
	public void ParamsRecordGivesValuesOrTheDefault()
	{
		ParamsRecord pr = Pr("// a part", "maxRPM 1600 // the motor", "powerCurveWatts 0 300 450", "maxRPM 99", "name rotor", "CG 0 0.2 0.1 1 2 3");
		Assert.Equal(1600, pr.getParamNum(7000, "maxRPM"));
		Assert.Equal(450, pr.getParamNum("powerCurveWatts", 2));
		Assert.Equal(ParamsRecord.P_ERR, pr.getParamNum("powerCurveWatts", 3));
		Assert.Equal(5, pr.getParamNum(5, "powerCurveWatts", 3));
		Assert.Equal(ParamsRecord.P_ERR, pr.getParamNum("absent", 0));
		Assert.Equal(2, pr.getParamNum(2, "name"));
		Assert.Equal("rotor", pr.getParamVal("none", "name"));
		Assert.Equal("none", pr.getParamVal("none", "absent"));
		Assert.Equal(new Vector3(1, 2, 3), pr.getParamVect(Vector3.zero, "CG", 1));
		Assert.Equal(Vector3.one, pr.getParamVect(Vector3.one, "CG", 2));
	}

	static SimMotor Motor(Source s, params string[] lines)
	{
		GameObject go = new GameObject("model");
		SimMotor m = new SimMotor("motor", "motor");
		m.pr = Pr(lines);
		m.mctx = go.AddComponent<ModelControl>();
		m.Start();
		m.controllingPart = s;
		return m;
	}

	[Fact]
	public void MotorRunsToTheThrottleByItsPowerCurveAndGovernor()
	{
		Source s = new Source();
		SimMotor m = Motor(s, "maxRPM 1600", "powerCurveWatts 0 300 450 550 600 600", "inputThrotChanel 3", "driveshaft1OneWayBB 0");
		float rpm = 0;
		// Half throttle: the governor holds the rpm at half the maximum, under a load of a rotor.
		s.ch[3] = 0;
		for (int i = 0; i < 1000; i++) {
			rpm = m.getDrifeshaftRPM(1, 0.05f, 0.1f, 0.02f);
			m.FixedUpdate(0.02f);
		}
		Assert.InRange(rpm, 0.5f * 1600 * 0.95f, 0.5f * 1600 * 1.05f);
		// Full throttle, faster; closed, it runs down.
		s.ch[3] = 1;
		for (int i = 0; i < 1000; i++) {
			rpm = m.getDrifeshaftRPM(1, 0.05f, 0.1f, 0.02f);
			m.FixedUpdate(0.02f);
		}
		Assert.InRange(rpm, 1600 * 0.95f, 1600 * 1.05f);
		Assert.Equal(1f, m.getThrotPos());
		s.ch[3] = -1;
		for (int i = 0; i < 1000; i++) {
			rpm = m.getDrifeshaftRPM(1, 0.05f, 0.1f, 0.02f);
			m.FixedUpdate(0.02f);
		}
		Assert.True(rpm < 100, "rpm " + rpm);
		// Without a power curve in the params, the default one drives it.
		SimMotor d = Motor(s, "maxRPM 1600", "inputThrotChanel 3");
		s.ch[3] = 1;
		for (int i = 0; i < 500; i++) {
			rpm = d.getDrifeshaftRPM(1, 0.05f, 0.01f, 0.02f);
			d.FixedUpdate(0.02f);
		}
		Assert.True(rpm > 100, "rpm " + rpm);
		// The motor's own rotating mass slows its spin-up.
		SimMotor heavy = Motor(s, "maxRPM 1600", "inputThrotChanel 3", "motorRotatingMass 100", "motorRotatingMassDiam 10");
		d = Motor(s, "maxRPM 1600", "inputThrotChanel 3");
		float light = 0;
		for (int i = 0; i < 50; i++) {
			rpm = heavy.getDrifeshaftRPM(1, 0.05f, 0.01f, 0.02f);
			light = d.getDrifeshaftRPM(1, 0.05f, 0.01f, 0.02f);
			heavy.FixedUpdate(0.02f);
			d.FixedUpdate(0.02f);
		}
		Assert.True(rpm < light / 2, rpm + " " + light);
	}

	[Fact]
	public void GearedAndOneWayShafts()
	{
		Source s = new Source();
		SimMotor m = Motor(s, "maxRPM 1600", "driveshaft1OneWayBB 1", "driveshaft2GearRatio 5", "driveshaft2OneWayBB 0", "engineBrakingCoef 1", "inputThrotChanel 3");
		s.ch[3] = 1;
		float main = 0, tail = 0;
		for (int i = 0; i < 500; i++) {
			main = m.getDrifeshaftRPM(1, 0.05f, 0.1f, 0.02f);
			tail = m.getDrifeshaftRPM(2, 0.001f, 0.001f, 0.02f);
			m.FixedUpdate(0.02f);
		}
		// The tail shaft turns five times as fast as the engine.
		Assert.Equal(5 * m.getDrifeshaftRPM(1), m.getDrifeshaftRPM(2), 1);
		Assert.Equal(0.1f, m.getTorque(1), 3);
		// Throttle closed: the engine brakes, the main rotor on its one-way shaft keeps turning
		// and hands the engine no torque.
		s.ch[3] = -1;
		for (int i = 0; i < 100; i++) {
			main = m.getDrifeshaftRPM(1, 0.05f, 0.001f, 0.02f);
			m.getDrifeshaftRPM(2, 0.001f, 0.001f, 0.02f);
			m.FixedUpdate(0.02f);
		}
		Assert.True(main > m.getDrifeshaftRPM(1) + 100, main + " " + m.getDrifeshaftRPM(1));
		Assert.Equal(0f, m.getTorque(1));
	}

	[Fact]
	public void ReceiverPassesTheSticksOrMixesItsStabiliser()
	{
		GameObject go = new GameObject("model");
		go.AddComponent<Rigidbody>();
		ModelControl mc = go.AddComponent<ModelControl>();
		Source tx = new Source();
		tx.ch[1] = 0.5f;
		tx.ch[3] = 0.2f;
		tx.ch[6] = 0.3f;
		SimReceiver rx = new SimReceiver("receiver", "rx") { pr = Pr("controlMode 0"), mctx = mc };
		rx.Start();
		rx.controllingPart = tx;
		rx.FixedUpdate(0.02f);
		Assert.Equal(0.5f, rx.getControlData(1));
		Assert.Equal(0.3f, rx.getControlData(6));
		// With the stabiliser on and no cyclic gyro share, the sticks come through the mixing.
		rx.setHeliAP(1, 0, 0, 0, 0);
		rx.FixedUpdate(0.02f);
		Assert.Equal(0.5f, rx.getControlData(1), 3);
		Assert.Equal(0.2f, rx.getControlData(3), 3);
		// A plane's hover assist acts near the vertical only: upside down in level flight the
		// elevator passes.
		go.transform.rotation = Quaternion.Euler(180, 0, 0);
		tx.ch[2] = 0.4f;
		rx.setPlaneAP(1, 0, 0, 1, 0, 0);
		rx.FixedUpdate(0.02f);
		Assert.Equal(0.4f, rx.getControlData(2), 3);
		// No source: neutral sticks and the throttle closed.
		SimReceiver lone = new SimReceiver("receiver", "rx2") { pr = Pr(), mctx = mc };
		lone.Start();
		Assert.Equal(-1f, lone.getControlData(3));
		Assert.Equal(0f, lone.getControlData(1));
	}

	[Fact]
	public void GyroDampsTheRateAndHoldsTheHeading()
	{
		// Rate mode: the signal opposes the turn and stops with it.
		AxisGyro rate = new AxisGyro("rate");
		float turning = rate.updateGyroAxis(1, 0.02f, 0, 1, 0, 10, 1, 1, 0, 1, 0, 0, 0);
		Assert.True(turning < 0, "" + turning);
		Assert.Equal(0f, rate.updateGyroAxis(1, 0.02f, 0, 0, 0, 10, 1, 1, 0, 1, 0, 0, 0));
		// Heading hold: after the turn has stopped, the signal still pulls back by the angle.
		AxisGyro hold = new AxisGyro("hold");
		for (int i = 0; i < 10; i++) hold.updateGyroAxis(1, 0.02f, 0, 1, 0, 10, 1, 1, 0, 0, 1, 0, 0);
		float back = hold.updateGyroAxis(1, 0.02f, 0, 0, 0, 10, 1, 1, 0, 0, 1, 0, 0);
		Assert.True(back < 0, "" + back);
		Assert.Equal(-0.2f / 1 * 0.33f, back, 3);
	}

	[Fact]
	public void PropThrustGrowsWithTheSquareOfTheRpmAndWithPitch()
	{
		Airfoil wing = new Airfoil();
		float t1 = PropCalc.getPropThrustNt(47, 6, 800, 1, 0, wing);
		float t2 = PropCalc.getPropThrustNt(47, 6, 1600, 1, 0, wing);
		Assert.True(t1 > 0);
		Assert.Equal(4f, t2 / t1, 1);
		Assert.True(PropCalc.getPropThrustNt(47, 10, 1600, 1, 0, wing) > t2);
		Assert.Equal(0f, PropCalc.getPropThrustNt(47, 6, 0, 1, 0, wing));
	}
}

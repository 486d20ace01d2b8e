using UnityEngine;
using Xunit;

/// The sticks: touch, keyboard and gamepad, the gamepad setup scene and the stick modes.
public class ControlsTests
{
	static float Axis(int ch) { return Sim.Ctx.ctl.getAxis(ch); }

	[Fact]
	public void TouchDragMovesTheStickChannelsByTheSensitivity()
	{
		Sim.Start();
		Sim.Run("click Controls Setup");
		// The right stick's zone is the lower right quarter; full travel there is 59 px (medium).
		Sim.Run("touch 600 150", "frames 1", "touch 630 150", "frames 1");
		float aileron = Controller.calcExpo(-0.25f, 30f / 59f);
		Assert.Equal(aileron, Axis(Const.CH_AL), 2);
		Assert.Equal(0f, Axis(Const.CH_EL));
		// The stick preview of the controls setup tilts its gimbal as far.
		Transform roll = GameObject.Find("CamRJS").transform.Find("stick8/YGimbal_mov/YGimbal_rot/XGimbal_mov/XGimbal_rot");
		Assert.Equal(30 * aileron, roll.localEulerAngles.z, 1);
		// Within the dead zone nothing moves; released, the stick springs back.
		Sim.Run("touch 602 150", "frames 1");
		Assert.Equal(0f, Axis(Const.CH_AL));
		Sim.Run("release", "frames 2");
		Assert.Equal(0f, Axis(Const.CH_AL));
		// The throttle stick stays where it is left.
		Sim.Run("touch 200 150 1", "frames 1", "touch 200 180 1", "frames 1", "release 1", "frames 2");
		Assert.Equal(-1f + 30f / 59f, Axis(Const.CH_THR), 2);
		// High sensitivity: a drag goes twice as far as at medium (full travel 29.5 px).
		Sim.Ctx.curTouch = 3;
		Sim.Run("frames 1", "touch 600 150", "frames 1", "touch 610 150", "frames 1");
		Assert.Equal(Controller.calcExpo(-0.25f, 10f / 29.5f), Axis(Const.CH_AL), 2);
	}

	[Fact]
	public void KeyboardDrivesTheChannelsAndTheThrottleStays()
	{
		Sim.Start("controllerType\t2");
		Sim.Run("axis Aileron1 0.5", "axis Elevator1 -1", "axis Throttle1NG 0.6", "axis Rudder1 -0.5", "frames 1");
		Assert.Equal(Controller.calcExpo(-0.25f, 0.5f), Axis(Const.CH_AL), 3);
		Assert.Equal(-1f, Axis(Const.CH_EL), 3);
		Assert.Equal(0.6f, Axis(Const.CH_THR), 3);
		Assert.Equal(Controller.calcExpo(-0.25f, -0.5f), Axis(Const.CH_RUD), 3);
		Sim.Run("axis Throttle1NG 0", "frames 1");
		Assert.Equal(0.6f, Axis(Const.CH_THR), 3);
		// Stick mode 1 swaps elevator and throttle: the throttle's axis is Elevator1NG, and it stays.
		Sim.Ctx.controlMode = 1;
		Sim.Run("axis Throttle1 0.6", "axis Elevator1NG 0.5", "frames 1");
		Assert.Equal(0.5f, Axis(Const.CH_THR), 3);
		Sim.Run("axis Throttle1 0", "axis Elevator1NG 0", "frames 1");
		Assert.Equal(0.5f, Axis(Const.CH_THR), 3);
		Assert.Equal(0f, Axis(Const.CH_EL), 3);
	}

	static void Hold(string axis, string value)
	{
		Sim.Run("axis " + axis + " " + value, "frames 80", "axis " + axis + " 0");
	}

	[Fact]
	public void GamepadSetupFindsEachHeldStickAndTheGamepadThenDrives()
	{
		Sim.Start();
		Sim.Run("click Controls Setup", "click Controls: Touch", "click GamePad", "frames 3");
		Assert.Equal(Context.LEVEL_CONTROLLER_SETUP, Application.loadedLevel);
		Sim.Run("click Start");
		Assert.True(Sim.Shows("1. Hold LEFT stick full FORWARD"));
		Hold("X3", "-0.9");
		Assert.True(Sim.Shows("2. Hold LEFT stick full RIGHT"));
		Hold("X4", "0.8");
		Hold("X2", "0.7");
		Hold("X1", "-0.6");
		Assert.True(Sim.Shows("Control Sticks Assigned"));
		Sim.Run("click Save", "frames 3");
		Assert.Equal(Context.LEVEL_MENU, Application.loadedLevel);
		Assert.True(Sim.Shows("Controls: GamePad"));
		Assert.Equal(" 0 -1 1.6666666 1.6666666 0 1 1 1.4285715 1.4285715 0 2 -1 1.1111112 1.1111112 0 3 1 1.25 1.25 0", PlayerPrefs.GetString("GamePadData"));
		// Each axis drives its channel with its direction and scale.
		Sim.Run("axis X3 -0.45", "axis X2 0.35", "frames 1");
		Assert.Equal(0.5f, Axis(Const.CH_THR), 3);
		Assert.Equal(Controller.calcExpo(-0.25f, 0.5f), Axis(Const.CH_EL), 3);
		// Accepted, the gamepad is used again in the next run.
		Sim.Run("click Accept");
		Sim.Quit();
		Sim.Restart();
		Sim.Run("axis X4 0.4", "frames 1");
		Assert.Equal(Controller.calcExpo(-0.25f, 0.5f), Axis(Const.CH_RUD), 3);
	}

	[Fact]
	public void GamepadSetupTimesOutWhenNoStickIsHeld()
	{
		Sim.Start();
		Sim.Run("click Controls Setup", "click Controls: Touch", "click GamePad", "frames 3", "click Start");
		Hold("X3", "0.1");
		Sim.Run("frames 500");
		Assert.True(Sim.Shows("No stick movement detected"));
		Sim.Run("click Retry");
		Assert.True(Sim.Shows("Center all sticks"));
		Sim.Run("click Cancel", "frames 3");
		Assert.Equal(Context.LEVEL_MENU, Application.loadedLevel);
		Assert.Equal(0f, Sim.Ctx.controllerType);
	}

	[Fact]
	public void StickModesPutTheChannelsOnTheirSticks()
	{
		Sim.Start();
		Controller ctl = Sim.Ctx.ctl;
		Sim.Ctx.expo = 0;
		// Physical slots: 1 right stick sideways, 2 right forward, 3 left forward, 4 left sideways.
		// For each mode, the slot that each channel (aileron, elevator, throttle, rudder) reads.
		int[][] slots = { null, new[] { 1, 3, 2, 4 }, new[] { 1, 2, 3, 4 }, new[] { 4, 3, 2, 1 }, new[] { 4, 2, 3, 1 } };
		for (int mode = 1; mode <= 4; mode++) {
			Sim.Ctx.controlMode = mode;
			Sim.Run("frames 1");
			for (int slot = 1; slot <= 4; slot++) ctl.setAxis(slot, slot / 10f);
			for (int ch = 1; ch <= 4; ch++) Assert.Equal(slots[mode][ch - 1] / 10f, ctl.getAxis(ch), 3);
		}
		// Boats and cars: mode 5 as mode 1, 6 as mode 4.
		Sim.Ctx.mType = ModelControl.M_BOAT;
		Sim.Ctx.controlMode = 2;
		foreach ((int boatMode, int like) in new[] { (5, 1), (6, 4) }) {
			Sim.Ctx.controlModeBoat = boatMode;
			Sim.Run("frames 1");
			for (int slot = 1; slot <= 4; slot++) ctl.setAxis(slot, slot / 10f);
			for (int ch = 1; ch <= 4; ch++) Assert.Equal(slots[like][ch - 1] / 10f, ctl.getAxis(ch), 3);
		}
		// Mode 6 after 5: the left stick drives the throttle (mode 5's lock on it is gone).
		Sim.Run("click Controls Setup", "touch 200 150 1", "frames 1", "touch 200 180 1", "frames 1");
		Assert.Equal(30f / 59f, ctl.getAxis(Const.CH_THR), 2);
		// A locked throttle gives the locked value.
		ctl.LockThrottle(-0.5f, 1);
		Assert.Equal(-0.5f, ctl.getAxis(Const.CH_THR));
		Assert.True(ctl.isLocked());
	}

	[Fact]
	public void ExpoShapesAllButTheThrottleAndKeepsTheSign()
	{
		Assert.Equal(0.5f, Controller.calcExpo(0.5f, 0.25f), 4);
		Assert.Equal(-0.5f, Controller.calcExpo(0.5f, -0.25f), 4);
		Assert.Equal(0.3969f, Controller.calcExpo(-0.25f, 0.5f), 3);
		Assert.Equal(0f, Controller.calcExpo(-0.25f, 0f));
		Sim.Start();
		Sim.Ctx.deadBand = 0.1f;
		Sim.Run("frames 1");
		Controller ctl = Sim.Ctx.ctl;
		ctl.setAxis(Const.CH_AL, 0.5f);
		ctl.setAxis(Const.CH_THR, 0.5f);
		Assert.Equal(0.3969f, ctl.getAxis(Const.CH_AL), 3);
		Assert.Equal(0.5f, ctl.getAxis(Const.CH_THR), 3);
		// Within the dead band a channel reads 0.
		ctl.setAxis(Const.CH_AL, 0.05f);
		Assert.Equal(0f, ctl.getAxis(Const.CH_AL));
	}

	[Fact]
	public void GamepadRecordReadsBackWhatItWrites()
	{
		ControlerData a = new ControlerData();
		a.initCtlChans();
		a.ctlChanInd[2] = 7;
		a.ctlChanDir[2] = -1;
		a.ctlChanPosCoef[2] = 1.5f;
		a.ctlChanCenter[2] = 0.25f;
		ControlerData b = new ControlerData();
		b.initCtlChans();
		b.fromString(a.toString());
		Assert.Equal(a.toString(), b.toString());
		Assert.Equal("X8", b.ctlChanName[2]);
		// A record of another length changes nothing.
		b.fromString(" 1 1 1 1 0");
		Assert.Equal(a.toString(), b.toString());
	}
}

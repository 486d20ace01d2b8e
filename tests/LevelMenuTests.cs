/*
 * Checks the play scene's HUD and menus: hide and show, the stick and camera toggles, help, reset,
 * home, the helicopter and plane autopilot panels, throttle hold, idle up, smoke, the height and
 * speed readouts, and the crash menu. Play starts with the given preferences, each a tab-separated
 * key and value, and clicks Start. Pausing is checked through Time.timeScale, and what must
 * persist is checked through PlayerPrefs and a quit and restart.
 */
using UnityEngine;
using Xunit;

/// The play scene's menus, from the start.
public class LevelMenuTests
{
	static void Play(params string[] prefs)
	{
		Sim.Start(prefs);
		Sim.Run("click Start", "frames 5");
	}

	[Fact]
	public void HudButtonsHideShowToggleAndLeave()
	{
		Play("controllerType\t2");
		Assert.True(Sim.Shows("Help:On") || Sim.Shows("Help:Off"));
		Sim.Run("click Hide");
		Assert.False(Sim.Shows("Home"));
		Sim.Run("click Show");
		Assert.True(Sim.Shows("Home"));
		// showControlSticks is a float; the click must change its value, whatever it was.
		float sticks = Sim.Ctx.showControlSticks;
		Sim.Run("click sticks");
		Assert.NotEqual(sticks, Sim.Ctx.showControlSticks);
		Sim.Run("click cam");
		Assert.True(Sim.Ctx.showCloseCam);
		// Help shows the controls' help for its time.
		Sim.Run("frames 600");
		Assert.False(Sim.Shows("Controls Help"));
		Sim.Run("click help", "frames 1");
		Assert.True(Sim.Shows("Controls Help"));
		// Reset reloads the play scene instead of leaving it.
		Sim.Run("click Reset", "frames 3");
		Assert.Equal(Context.LEVEL_PLAY, Application.loadedLevel);
		Sim.Run("click Home", "frames 3");
		Assert.Equal(Context.LEVEL_MENU, Application.loadedLevel);
	}

	[Fact]
	public void HeliAutopilotPanelPausesSetsTheReceiversAndIsRemembered()
	{
		Play("controllerType\t2");
		Sim.Run("click AP: Off");
		// Opening the autopilot panel pauses the game; Set On resumes it.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Sim.Shows("Auto Level : 100"));
		// Expert preset, Auto Height toggled on, and slider1 at 0.4, which the saved record shows
		// as level 40.
		Sim.Run("click Expert", "click Auto Height: Off", "slide slider1 0.4", "click Set On");
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("setHeliAP controlMode=1", Sim.log.ToString());
		Assert.True(Sim.Shows("AP: On"));
		// On, gyro 100, level 3, level 40, stop 25, auto height on.
		Assert.Equal("1 100 3 40 25 1 0 0 0 0", PlayerPrefs.GetString("AutoPilotcom.example.rcsim.heli1").Trim());
		Sim.Quit();
		Sim.Restart();
		Sim.Run("click Start", "frames 5");
		Assert.True(Sim.Shows("AP: On"));
		// After the restart, the panel opens with the saved level of 40, not the 100 of the
		// default.
		Sim.Run("click AP: On");
		Assert.True(Sim.Shows("Auto Level : 40"));
		Sim.Run("click Set Off");
		Assert.True(Sim.Shows("AP: Off"));
	}

	[Fact]
	public void PlaneAutopilotPanelSetsTheReceiversAndThePropDamping()
	{
		// The curModel preference starts the plane instead of the helicopter.
		Play("controllerType\t2", "curModel\tcom.example.rcsim.plane1");
		Sim.Run("click AP: Off");
		Assert.Equal(0f, Time.timeScale);
		Sim.Run("click Intermediate", "click Set On");
		Assert.Equal(1f, Time.timeScale);
		string line = PlayerPrefs.GetString("AutoPilotcom.example.rcsim.plane1").Trim();
		// The first field of the record is the on flag.
		Assert.StartsWith("1 ", line);
		Assert.True(Sim.Shows("AP: On"));
		// Opened again on the Expert preset, the panel restores its 3D gyro.
		Sim.Run("click AP: On", "click Expert", "click Set On", "click AP: On");
		Assert.True(Sim.Shows("3D Gyro: 100"));
	}

	[Fact]
	public void ThrottleHoldIdleUpAndSmoke()
	{
		Play("controllerType\t2");
		ModelControl mc = Sim.Ctx.getModelControl();
		Sim.Run("click ThrHld:Off");
		// throttleHold reads 1 when on and 0 when off; idleUp works the same way.
		Assert.Equal(1f, Sim.Ctx.throttleHold);
		Assert.True(Sim.Shows("ThrHld:On"));
		// Held, the motor stays off whatever the stick says.
		Sim.Run("axis Throttle1NG 1", "frames 100");
		// At full stick for 100 frames, the held throttle must stay at 0 to one decimal.
		Assert.Equal(0f, mc.curThrot, 1);
		Sim.Run("click ThrHld:On", "click IdlUp:Off");
		Assert.Equal(0f, Sim.Ctx.throttleHold);
		Assert.Equal(1f, Sim.Ctx.idleUp);
		Sim.Run("click Smoke:Off");
		Assert.True(mc.smoke1System.isPlaying);
	}

	[Fact]
	public void ReadoutsShowTheHeightAndTheSpeed()
	{
		Play("controllerType\t2", "showCloseCam\t1");
		Sim.Run("axis Throttle1NG 0.6", "frames 200");
		// The readout is in feet, truncated after subtracting one: a ground distance of 2 gives 2
		// * 3.28 - 1 = 5.56, shown as "H: 5 ft".
		int feet = (int)(Sim.Ctx.groundDistance * 3.28f - 1);
		Assert.True(feet > 3, "" + feet);
		Assert.True(Sim.Shows("H: " + feet + " ft"));
		Assert.True(Sim.Shows("S: "));
	}

	[Fact]
	public void CrashShowsTheCrashMenuAfterTwoSecondsAndPausesAfterThree()
	{
		Play("controllerType\t2");
		// Full throttle for 150 frames and then a cut makes it fall; the loop waits up to 400
		// frames for the crash flag.
		Sim.Run("axis Throttle1NG 1", "frames 150", "axis Throttle1NG -1");
		for (int i = 0; i < 400 && Sim.Ctx.getModelControl().modelCrashFlag == 0; i++) Sim.Run("frames 1");
		Assert.Contains("LevelCrash", Sim.log.ToString());
		// 95 frames after the crash there is no menu yet, 105 frames after it there is, and the
		// game is still running; 50 frames later it is paused.
		Sim.Run("frames 95");
		Assert.False(Sim.Shows("Crash!"));
		Sim.Run("frames 10");
		Assert.True(Sim.Shows("Crash!"));
		Assert.Equal(1f, Time.timeScale);
		Sim.Run("frames 50");
		Assert.Equal(0f, Time.timeScale);
		// Leaving the crash menu for another field must go to the purchase scene with purchase
		// type 1 and undo the pause.
		Sim.Run("click Try Another Field", "frames 2");
		Assert.Equal(Context.LEVEL_PURCHASE, Application.loadedLevel);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, PurchaseMenu.type);
	}
}

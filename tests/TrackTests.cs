using System;
using System.IO;
using UnityEngine;
using Xunit;

/// The track game: the stock track field built sector by sector as the boat goes through its gates,
/// and the rules of the tiles, the Custom files and the gates.
public class TrackTests
{
	static WorldControl Start()
	{
		Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim.boat1", "curLandscape\tcom.example.rcsim.track1");
		return Sim.Ctx.getGX().getWorldControl();
	}

	static Transform Model { get { return Sim.Ctx.modelObject.transform; } }

	[Fact]
	public void TrackFieldBuildsSectorOneGateBodyGateEdgeToEdgeWithOneWater()
	{
		WorldControl wc = Start();
		SectorObject s = wc.curLevel.curSector;
		Assert.Equal(1, wc.getSectorInd());
		Assert.Equal(new Vector3(0, 0, 0), s.to[0].getWorldPos());
		Assert.Equal(s.to[0].getExitPos(), s.to[1].getEntryPos());
		Assert.Equal(s.to[1].getExitPos(), s.to[2].getEntryPos());
		// Gate, two channels, gate: 40 m along z.
		Assert.Equal(new Vector3(0, 0, 35), s.to[2].getExitPos());
		Assert.Equal(4, GameObject.Find("Tiles").GetComponentsInChildren<GateControl>().Length + 2);
		// The four water surfaces are one mesh, 2 m up (1 m over the floor).
		Mesh water = GameObject.Find("WaterTiles").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(4 * 8, water.vertexCount);
		Assert.Equal(2, water.bounds.max.y, 1);
		// The boat floats on the left gate's tile.
		Assert.Same(s.to[0].getGateObject(), wc.curentTile.tile);
		Assert.Equal(2, Model.position.y, 1);
		Sim.Quit();
	}

	/// Frames with the throttle open until the test holds (20 s at most).
	static void DriveUntil(System.Func<bool> done)
	{
		Sim.Run("axis Throttle1NG 1");
		for (int i = 0; i < 1000 && !done(); i++) Sim.Run("frames 1");
		Assert.True(done(), "model at " + Model.position);
	}

	[Fact]
	public void GoingThroughTheRightGateLoadsTheNextSectorAndTheLastCompletesTheLevel()
	{
		WorldControl wc = Start();
		SectorObject first = wc.curLevel.curSector;
		// The play scene's target challenge marks the sector completed once no targets are left.
		first.sectorCompleted = true;
		DriveUntil(() => wc.getSectorInd() == 2);
		SectorObject second = wc.curLevel.curSector;
		Assert.NotSame(first, second);
		// The old right gate is the new left gate; the old tiles are gone.
		Assert.Same(first.to[2], second.to[0]);
		Assert.True(first.to[1].isDestroyed() || first.to[1].tile == null);
		Assert.False(wc.curLevel.levelCompleted);
		// Sector 2 steps down 20 cm: the water level follows the tile the boat is on.
		DriveUntil(() => wc.curentTile == second.to[1].getAllTileObjects()[0]);
		Assert.Equal(-0.2f, Sim.Ctx.lakeLevel, 2);
		second.sectorCompleted = true;
		DriveUntil(() => wc.curLevel.levelCompleted);
		Assert.Equal(2, wc.getSectorInd());
		Sim.Quit();
	}

	[Fact]
	public void TiltSteersAndSwipesGiveFlyDiveAndTurn()
	{
		Sim.Play("curModel\tcom.example.rcsim.boat1", "curLandscape\tcom.example.rcsim.track1");
		// Full throttle on the left touch stick (it stays), then the helper's first pulse runs out.
		Sim.Run("touch 200 150 1", "frames 1", "touch 200 210 1", "frames 1", "release 1", "frames 150");
		Assert.True(Model.GetComponent<Rigidbody>().velocity.magnitude > 1);
		// The play scene's Jstk/Tilt button gives tilt: the sideways acceleration steers.
		Sim.Ctx.getGX().setControlSource(2);
		Sim.Run("tilt 0.4 0 -1", "frames 25");
		// (The boat's stick mode reads the aileron channel as its rudder.)
		Assert.Equal(Controller.calcExpo(-0.25f, 0.6f), Sim.Ctx.ctl.getAxis(Const.CH_RUD), 2);
		Assert.True(Model.GetComponent<Rigidbody>().angularVelocity.y > 0.3f, "" + Model.GetComponent<Rigidbody>().angularVelocity);
		Sim.Run("tilt 0 0 -1", "frames 2");
		Assert.Equal(0f, Sim.Ctx.ctl.getAxis(Const.CH_RUD), 2);
		// A swipe up gives a fly pulse on channel 6 (held for half of its second), a swipe down a
		// dive on 7, also while another finger rests on the screen.
		Assert.Equal(-1f, Sim.Ctx.ctl.getAxis(6));
		Sim.Run("touch 400 300", "frames 1", "touch 400 360", "frames 2", "release", "frames 1");
		Assert.Equal(Controller.calcExpo(-0.25f, 0.4f - 1f), Sim.Ctx.ctl.getAxis(6), 2);
		Sim.Run("frames 30");
		Assert.Equal(-1f, Sim.Ctx.ctl.getAxis(6));
		Sim.Run("touch 400 300", "frames 1", "touch 100 500 2", "frames 1", "touch 400 240", "frames 2", "release", "release 2", "frames 1");
		Assert.Equal(0f, Sim.Ctx.ctl.getAxis(7), 2);
		Sim.Quit();
	}

	const string Tiles = "landscapes/track1/Tiles";

	[Fact]
	public void TileNamesGiveTypesNextTypesStepsAndCameraMode()
	{
		TileObject lr = new TileObject("LR-Water1 0.5");
		Assert.Equal((int)TileObject.TileType.LR, lr.type);
		Assert.Equal((int)TileObject.TileType1.HOR, lr.type1);
		Assert.Equal(new[] { (int)TileObject.TileType.LR, (int)TileObject.TileType.RU, (int)TileObject.TileType.RD }, lr.nextType);
		Assert.Equal("Water1", lr.filename);
		Assert.Equal(0.5f, lr.stepY);
		Assert.Equal(0f, lr.getCamMode());
		TileObject corner = new TileObject("LD-Water1&c1 x");
		Assert.Equal((int)TileObject.TileType.LD, corner.type);
		Assert.Equal((int)TileObject.TileType1.COR, corner.type1);
		Assert.Equal(-1f, corner.direction);
		Assert.Equal(new[] { (int)TileObject.TileType.UD, (int)TileObject.TileType.DR, (int)TileObject.TileType.DL }, corner.nextType);
		Assert.Equal(0f, corner.stepY);
		Assert.Equal(1f, corner.getCamMode());
		Assert.Equal((int)TileObject.TileType.BAD, new TileObject("XX-Water1").type);
		Assert.Equal("BD_none", new TileObject("ab").name);
		// A step reads with its dot where the decimal separator is a comma.
		Sim.WithDecimalComma(() => Assert.Equal(-0.2f, new TileObject("DU-Water1 -0.2").stepY));
	}

	[Fact]
	public void TilesChainEdgeToEdgeAndCustomFilesReadCommentsScaleAndGates()
	{
		Sim.Start();
		TileObject a = new TileObject("DU-Water1");
		Assert.Equal(0, a.load(Tiles));
		a.setWorldPos(new Vector3(0, 0, 0));
		Assert.Equal(new Vector3(0, 0, -5), a.getEntryPos());
		Assert.Equal(new Vector3(0, 0, 5), a.getExitPos());
		TileObject b = new TileObject("DU-Water1 0.5");
		Assert.Equal(0, b.load(Tiles));
		b.attachAtPos(a.getExitPos());
		Assert.Equal(new Vector3(0, 0.5f, 10), b.getWorldPos());
		// A sideways tile enters on its -x edge.
		TileObject c = new TileObject("LR-Water1");
		Assert.Equal(0, c.load(Tiles));
		c.attachAtPos(b.getExitPos());
		Assert.Equal(b.getExitPos(), c.getEntryPos());
		Assert.Equal(b.getExitPos() + new Vector3(10, 0, 0), c.getExitPos());
		// Sector 2's file: a comment block, its gates, a scale for all its pieces (10 m by 15 m) and
		// a step down on the first.
		TileObject level = new TileObject("DU-CustomLevel2");
		Assert.Equal(0, level.load(Tiles));
		Assert.Equal("DU-CustomGateL", level.getLGateName());
		Assert.Equal("DU-CustomGateR", level.getRGateName());
		Assert.Equal(2, level.getAllTileObjects().Length);
		level.attachAtPos(new Vector3(0, 0, 0));
		Assert.Equal(new Vector3(0, -0.2f, 0), level.getEntryPos());
		Assert.Equal(new Vector3(0, -0.2f, 30), level.getExitPos());
		// A file with no gate lines keeps the default gates.
		Assert.Equal(0, new TileObject("LR-CustomGateL").load(Tiles));
		Assert.Equal("LR-CustomGateR", new TileObject("LR-CustomGateL").getRGateName());
		Sim.Quit();
	}

	[Fact]
	public void ForACarACustomFileOfAGateThenADryTileLoadsWithEveryTileFixedAndEntersAsItsFirst()
	{
		Sim.Start();
		Sim.Ctx.mType = ModelControl.M_CAR;
		// A copy of the course's tiles with a tile that has no water, whose floor has the default material.
		string res = Path.Combine(Path.GetTempPath(), "simtest-res-" + Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(res, "Common", "WallMaterials"));
		Directory.CreateDirectory(Path.Combine(res, "Tiles"));
		File.Copy(Path.Combine(Resources.root, Tiles, "Gate1.prefab"), Path.Combine(res, "Tiles", "Gate1.prefab"));
		File.Copy(Path.Combine(Resources.root, "Common", "WallMaterials", "WallMaterial.mat"), Path.Combine(res, "Common", "WallMaterials", "WallMaterial.mat"));
		File.WriteAllText(Path.Combine(res, "Tiles", "Default.mat"), "color 1 1 1 1\n");
		File.WriteAllText(Path.Combine(res, "Tiles", "Dry1.prefab"), "object Dry1\nchild Tile\nchild Tile/Floor1x1sq\nscale 5 0.1 5\n"
			+ "component MeshFilter\nsharedMesh Cube\ncomponent MeshRenderer\nsharedMaterial res:Tiles/Default\nchild TileObjects\n");
		File.WriteAllText(Path.Combine(res, "Tiles", "CustomGateDry.txt"), "DU-Gate1\nLR-Dry1\n");
		Environment.SetEnvironmentVariable("UNITY_RESOURCES", res);
		try {
			TileObject t = new TileObject("DU-CustomGateDry");
			Assert.Equal(0, t.load("Tiles"));
			t.organize();
			Assert.Same(t.getAllTileObjects()[0].tile, t.getGateObject());
			Assert.Equal("WallMaterial", t.getAllTileObjects()[1].tile.transform.Find("Tile/Floor1x1sq").GetComponent<Renderer>().sharedMaterial.name);
			// It is entered as its gate is, from -z: its entry edge lies along x.
			Assert.Equal(new Vector3(1, 0, 0), t.getEntryAxis());
		} finally {
			Environment.SetEnvironmentVariable("UNITY_RESOURCES", null);
		}
		Sim.Quit();
	}

	[Fact]
	public void MissingTilesAndLevelsEndInTheirErrors()
	{
		Sim.Start("curModel\tcom.example.rcsim.boat1", "curLandscape\tcom.example.rcsim.track1");
		Assert.Equal(-1f, new TileObject("DU-Nothing").load(Tiles));
		Assert.Equal(-1f, new TileObject("ab").load(Tiles));
		Assert.Equal(-6f, new TileObject("DU-CustomLevel9").load(Tiles));
		Assert.Equal(1f, new SectorObject(Vector3.zero).load(Tiles, "LR-", "CustomLevel", 9, null, null));
		// A field whose course is past its last level builds nothing and the scene goes on.
		Sim.Ctx.landItems[Sim.Ctx.curLandscape].curInd = 5;
		Sim.Run("click Start", "frames 30");
		Assert.Null(Sim.Ctx.getGX().getWorldControl().curentTile);
		Assert.DoesNotContain("Exception", Sim.log.ToString());
		Assert.Equal(2, Application.loadedLevel);
		Sim.Quit();
	}

	[Fact]
	public void GateLatchesACrossingWithItsDirection()
	{
		WorldControl wc = Start();
		GateControl gate = wc.curLevel.curSector.to[0].getGateObject().GetComponent<GateControl>();
		// The course stands still (its tile stays the gate's) and the model is moved by hand.
		wc.enabled = false;
		Model.GetComponent<Rigidbody>().isKinematic = true;
		float[][] passes = { new[] { -0.5f, 0.5f, 1.5f }, new[] { 0.5f, -0.5f, -1.5f }, new[] { -0.5f, -1.5f }, new[] { -0.5f, 0.5f } };
		float[] states = { 2, 1, 0, 0 };
		for (int i = 0; i < passes.Length; i++) {
			gate.clearGateState();
			foreach (float z in passes[i]) {
				Model.position = new Vector3(3, 2, z);
				Sim.Run("frames 1");
			}
			Assert.Equal(states[i], gate.getGateState());
		}
		Sim.Quit();
	}

	[Fact]
	public void ForACarTheCourseWaterIsSolidGround()
	{
		Sim.Play("controllerType\t2", "curModel\tcom.example.rcsim.car1", "curLandscape\tcom.example.rcsim.track1");
		WorldControl wc = Sim.Ctx.getGX().getWorldControl();
		DriveUntil(() => wc.curentTile == wc.curLevel.curSector.to[1].getAllTileObjects()[1]);
		Assert.Equal(2, Model.position.y, 1);
		Assert.False(wc.curentTile.tile.transform.Find("Tile/Water").GetComponent<FluidVolume>().enabled);
		Sim.Quit();
	}
}

/*
 * Tests the store scene against a Server process, from buying and downloading to selecting,
 * deleting and browsing. Most tests serve the shared www folder. One test builds a trimmed root so
 * the download fails, and its Server sets SIM_WEB_ADDRESS before Sim.Start reads it. Downloads
 * finish in the background, so WaitFor steps frames in real time until a GameItem reaches a state.
 * Imported items are added to Context's item arrays by hand before the store opens. The last test
 * calls the static Context.getNext and getPrev directly.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// The store scene with the server stand-in, from the start.
public class StoreTests
{
	static string Www { get { return Path.GetFullPath("../../../../stubs/server/www"); } }

	/// <summary>
	/// First throws if no model item has this id, which fails the test.
	/// </summary>
	static GameItem Item(string id) { return Sim.Ctx.modelItems.First(g => g.productIdentifier == id); }

	/// Frames at the engine's pace until the item reaches the state, 10 s at most.
	static void WaitFor(GameItem gi, float state)
	{
		// Up to 500 frames with a 20 ms sleep each gives about ten seconds; one more frame runs
		// whether or not the state came, so callers still assert it.
		for (int i = 0; i < 500 && gi.state != state; i++) { Sim.Run("frames 1"); Thread.Sleep(20); }
		Sim.Run("frames 1");
	}

	[Fact]
	public void BrowseStepsThroughTheKindAndSelectMakesItCurrent()
	{
		using (new Server(Www)) {
			Sim.Start();
			Sim.Run("click Model: Trainer Heli", "frames 2");
			Assert.Equal(Context.LEVEL_PURCHASE, Application.loadedLevel);
			Assert.True(Sim.Shows("Trainer Heli"));
			Sim.Run("click Next");
			// Next moves to the following model of the same kind; clicking Cars switches the kind
			// and shows a car that is ready.
			Assert.True(Sim.Shows("Scale Heli") && Sim.Shows("Status: In Store"));
			Sim.Run("click Cars");
			Assert.True(Sim.Shows("Buggy") && Sim.Shows("Status: Ready"));
			Sim.Run("click Select", "frames 3");
			Assert.Equal(Context.LEVEL_MENU, Application.loadedLevel);
			Assert.True(Sim.Shows("Model: Buggy"));
			// A field where a car may go comes with it.
			Assert.True(Sim.Shows("Field: Flying Field"));
			Sim.Run("click Field: Flying Field", "frames 2", "click Next");
			Assert.True(Sim.Shows("Water Track"));
		}
	}

	[Fact]
	public void PurchaseIsAnsweredUnpaidAndTheItemStaysLocked()
	{
		using (new Server(Www)) {
			Sim.Start();
			// An unpaid purchase leaves the item in the store with orderState 0.
			Sim.Run("click Model: Trainer Heli", "frames 2", "click Next", "click Purchase", "frames 2");
			Assert.True(Sim.Shows("Status: In Store"));
			Assert.Equal(Context.ST_IN_STORE, Item("com.example.rcsim.heli2").state);
			Assert.Equal(0f, Item("com.example.rcsim.heli2").orderState);
			Sim.Run("click Helicopter Pack", "frames 2");
			Assert.False(Sim.Shows("Helicopter Pack"));
			Assert.Equal(Context.ST_IN_STORE, Item("com.example.rcsim.heli2").state);
			// The licence test keeps an unpaid item locked.
			Sim.Run("wait 0.5");
			// The license test runs after half a second and must still leave the unpaid item in
			// the store.
			Sim.Ctx.lm.licenseTest(Sim.Ctx.modelItems, Sim.Ctx.landItems, 20);
			Assert.Equal(Context.ST_IN_STORE, Item("com.example.rcsim.heli2").state);
			Sim.Run("click Next", "click Previous");
			Assert.True(Sim.Shows("Scale Heli"));
		}
		// The server gone, the store says there is no connection.
		Sim.Run("wait 2.5");
		Assert.True(Sim.Shows("No Internet connection"));
	}

	[Fact]
	public void PaidItemDownloadsIntoItsCacheAndFlies()
	{
		using (new Server(Www)) {
			Sim.Start();
			Sim.Run("click Model: Trainer Heli", "frames 2", "click Next");
			GameItem gi = Item("com.example.rcsim.heli2");
			AppStore.PayForTest(true);
			// The finally turns payment off again so later tests are not paid.
			try { Sim.Run("click Purchase"); } finally { AppStore.PayForTest(false); }
			// Either state is accepted because the download may start in the same frame as the
			// click.
			Assert.True(gi.state == Context.ST_WAITING_TO_DOWNLOAD || gi.state == Context.ST_DOWNLOADING);
			Sim.Run("frames 1");
			Assert.True(Sim.Shows("Downloading"));
			WaitFor(gi, Context.ST_READY);
			Assert.Equal(Context.ST_READY, gi.state);
			// The unpacked content is under dataPath/rcsim/<product id>, and the check requires
			// that no Archive.zip is left there.
			string folder = Path.Combine(Sim.dataPath, "rcsim", "com.example.rcsim.heli2");
			Assert.True(File.Exists(Path.Combine(folder, "data", "body.ac")));
			Assert.False(File.Exists(Path.Combine(folder, "Archive.zip")));
			Sim.Run("click Select", "frames 3", "click Start", "frames 10");
			Assert.Equal("Scale Heli", Sim.Ctx.getModelGameItem(Sim.Ctx.curModel).title);
			// Flying the downloaded heli loads a model control with four props.
			Assert.Equal(4, Sim.Ctx.getModelControl().getProps().Length);
		}
	}

	[Fact]
	public void AFailedDownloadSaysSoRetriesAndIsNamedInTheCacheByTheContentFolders()
	{
		string root = Path.Combine(Path.GetTempPath(), "simtest-www-" + Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(root, "store", "heli2"));
		// The trimmed root has the two lists and the heli's info and params but no archive, so
		// each download fails.
		foreach (string f in new[] { "modelList.txt", "landscapeList.txt" }) File.Copy(Path.Combine(Www, f), Path.Combine(root, f));
		foreach (string f in new[] { "info.txt", "params.txt" }) File.Copy(Path.Combine(Www, "store", "heli2", f), Path.Combine(root, "store", "heli2", f));
		using (new Server(root)) {
			// The purchased preference marks the heli as owned, so opening its page starts the
			// download without a purchase.
			Sim.Start("purchased\t com.example.rcsim.heli2");
			Sim.Run("click Model: Trainer Heli", "frames 2", "click Next");
			GameItem gi = Item("com.example.rcsim.heli2");
			WaitFor(gi, Context.ST_DFAILED);
			Assert.True(Sim.Shows("Status: Download Failed"));
			Sim.Run("click Retry");
			Assert.True(gi.state == Context.ST_WAITING_TO_DOWNLOAD || gi.state == Context.ST_DOWNLOADING, "" + gi.state);
			WaitFor(gi, Context.ST_DFAILED);
			// The names of the cache: in the item's folder, or flat with dots.
			Assert.False(gi.fileExist("rcsim", "Archive.zip"));
			File.WriteAllText(Path.Combine(Sim.dataPath, "rcsim", "com.example.rcsim.heli2", "Archive.zip"), "x");
			Assert.True(gi.fileExist("rcsim", "Archive.zip"));
			Sim.Ctx.useContentFolders = false;
			Assert.False(gi.fileExist("rcsim", "Archive.zip"));
			File.WriteAllText(Path.Combine(Sim.dataPath, "rcsim.com.example.rcsim.heli2.Archive.zip"), "x");
			Assert.True(gi.fileExist("rcsim", "Archive.zip"));
		}
	}

	/// A first start with an imported heli, My Heli, at the end of the model list.
	static GameItem StartWithMyHeli()
	{
		Sim.Start();
		string folder = Path.Combine(Sim.dataPath, "UserModels", "MyHeli");
		Directory.CreateDirectory(Path.Combine(folder, "data"));
		// The imported heli is appended as ready and located in its own UserModels folder.
		GameItem mine = new GameItem { productIdentifier = "user.myheli", title = "My Heli", description = "", importedContent = 1,
			mType = ModelControl.M_HELI, state = Context.ST_READY, productLocation = folder };
		Sim.Ctx.modelItems = Sim.Ctx.modelItems.Concat(new[] { mine }).ToArray();
		return mine;
	}

	[Fact]
	public void DeleteRemovesAnImportedItemsFolderAndEntry()
	{
		GameItem mine = StartWithMyHeli();
		Sim.Run("click Model: Trainer Heli", "frames 2", "click Next");
		Assert.True(Sim.Shows("My Heli") && Sim.Shows("Delete"));
		Sim.Run("click Delete", "frames 2");
		// Delete removes the item's folder and its array entry and stays in the store scene.
		Assert.False(Directory.Exists(mine.productLocation));
		Assert.DoesNotContain(mine, Sim.Ctx.modelItems);
		Assert.Equal(Context.LEVEL_PURCHASE, Application.loadedLevel);
	}

	[Fact]
	public void DeletingTheSelectedModelSelectsAReadyOneThatFitsTheField()
	{
		StartWithMyHeli();
		// My Heli is made the current model, then its page is opened from the main panel.
		Sim.Run("click Model: Trainer Heli", "frames 2", "click Next", "click Select", "frames 3", "click Model: My Heli", "frames 2");
		Sim.Run("click Delete", "frames 2", "click Home", "frames 3");
		// After its deletion the menu shows the Trainer Heli, and play starts with no exception in
		// the log.
		Assert.True(Sim.Shows("Model: Trainer Heli"));
		Sim.Run("click Start", "frames 10");
		Assert.Equal(Context.LEVEL_PLAY, Application.loadedLevel);
		Assert.DoesNotContain("Exception", Sim.log.ToString());
	}

	[Fact]
	public void DeleteOnTheFieldScreenRemovesTheImportedFieldNotAModel()
	{
		Sim.Start();
		string folder = Path.Combine(Sim.dataPath, "UserModels", "MyField");
		Directory.CreateDirectory(folder);
		GameItem mine = new GameItem { productIdentifier = "user.myfield", title = "My Field", description = "", importedContent = 1,
			landPlaneFlag = 1, landHeliFlag = 1, landCarFlag = 1, state = Context.ST_READY, productLocation = folder };
		Sim.Ctx.landItems = Sim.Ctx.landItems.Concat(new[] { mine }).ToArray();
		GameItem[] models = Sim.Ctx.modelItems;
		Sim.Run("click Field: Flying Field", "frames 2");
		// Next is clicked up to ten times until the imported field comes up.
		for (int i = 0; i < 10 && !Sim.Shows("My Field"); i++) Sim.Run("click Next");
		Sim.Run("click Delete", "frames 2");
		Assert.False(Directory.Exists(folder));
		Assert.DoesNotContain(mine, Sim.Ctx.landItems);
		// The model array must be equal element by element, so deleting a field leaves the models
		// untouched.
		Assert.Equal(models, Sim.Ctx.modelItems);
		Assert.True(Sim.Shows("Flying Field"));
	}

	[Fact]
	public void UpdateProductsGivesTheStockModelsAndFieldsTheServersIds()
	{
		string work = Path.Combine(Path.GetTempPath(), "simtest-wd-" + Path.GetRandomFileName());
		string[] items = { "models/heli1", "landscapes/field1" };
		foreach (string item in items) {
			Directory.CreateDirectory(Path.Combine(work, "Assets/Resources", item));
			// Each productId.txt starts as "old" in a temporary working folder that
			// update-products rewrites.
			File.WriteAllText(Path.Combine(work, "Assets/Resources", item, "productId.txt"), "old\n");
		}
		string cwd = Directory.GetCurrentDirectory();
		using (new Server(Www)) {
			Sim.Start();
			Directory.SetCurrentDirectory(work);
			// The working directory is restored in finally, and the Server is stopped before the
			// files are read.
			try { Sim.Run("update-products"); } finally { Directory.SetCurrentDirectory(cwd); }
		}
		foreach (string item in items)
			Assert.Equal("com.example.rcsim." + Path.GetFileName(item), File.ReadAllLines(Path.Combine(work, "Assets/Resources", item, "productId.txt"))[0]);
	}

	[Fact]
	public void NextAndPreviousWrapRoundWithinTheCategory()
	{
		GameItem heli = new GameItem { mType = ModelControl.M_HELI }, plane = new GameItem { mType = ModelControl.M_PLANE };
		GameItem heli2 = new GameItem { mType = ModelControl.M_HELI };
		GameItem[] items = { heli, plane, heli2 };
		// In heli, plane, heli2: next from 0 is 2, next from 2 wraps to 0, next from -1 gives 0,
		// previous from 0 wraps to 2, and a lone plane at 1 returns 1.
		Assert.Equal(2, Context.getNext(items, 0, 0, ModelControl.M_HELI));
		Assert.Equal(0, Context.getNext(items, 2, 0, ModelControl.M_HELI));
		Assert.Equal(0, Context.getNext(items, -1, 0, ModelControl.M_HELI));
		Assert.Equal(2, Context.getPrev(items, 0, 0, ModelControl.M_HELI));
		Assert.Equal(1, Context.getPrev(items, 1, 0, ModelControl.M_PLANE));
		// Fields by kind: a boat field, a heli-only field.
		GameItem lake = new GameItem { landBoatFlag = 1 }, pad = new GameItem { landHeliFlag = 1 };
		GameItem[] fields = { lake, pad };
		// With the third argument 1 the list is read as fields: from index 1, kind 2 returns 1 and
		// kind 3 wraps to 0.
		Assert.Equal(1, Context.getNext(fields, 1, 1, 2));
		Assert.Equal(0, Context.getNext(fields, 1, 1, 3));
	}
}

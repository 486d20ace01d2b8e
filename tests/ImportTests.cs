/*
 * Tests model import in the import scene through a local HTTP server. Root copies the server's
 * user folder to a fresh temp folder, adds zips and lists that must fail, starts a Server there
 * and returns its address. Import types a URL, clicks Import and waits for the result, so each
 * test only checks the scene, the screen text and the files left under UserModels. The import
 * works only with a purchase recorded in the preferences (Bought); the last test covers the case
 * without one.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// The import scene with the server stand-in: user models from a zip or a list.
public class ImportTests
{
	/// A copy of the server's folder, its list pointing at the server's own port, with a zip
	/// without params.txt, a zip whose entry leaves the folder and a list of that zip.
	static string Root(Server[] holder)
	{
		// A random folder name keeps each test's files apart from the others'.
		string root = Path.Combine(Path.GetTempPath(), "simtest-www-" + Path.GetRandomFileName());
		// The path is relative to the test's working directory, four levels below the folder that
		// holds stubs.
		string www = Path.GetFullPath("../../../../stubs/server/www");
		Directory.CreateDirectory(Path.Combine(root, "user"));
		foreach (string f in Directory.GetFiles(Path.Combine(www, "user"))) File.Copy(f, Path.Combine(root, "user", Path.GetFileName(f)));
		// CreateEntry writes empty entries; only the entry names matter to these tests.
		using (ZipArchive z = ZipFile.Open(Path.Combine(root, "user", "NoParams.zip"), ZipArchiveMode.Create)) z.CreateEntry("NoParams/data/body.ac");
		using (ZipArchive z = ZipFile.Open(Path.Combine(root, "user", "Slip.zip"), ZipArchiveMode.Create)) z.CreateEntry("../Slip/params.txt");
		// The server is made after the files are copied but before the lists are written, because
		// each list line holds its address; holder hands it back so the caller can dispose it.
		holder[0] = new Server(root);
		// A list line is a zip URL optionally followed by a parameter, here modelMass 1.8, which
		// the list test expects as the first line of the imported params.txt.
		File.WriteAllText(Path.Combine(root, "user", "models.lst"), holder[0].address + "/user/OtherHeli.zip modelMass 1.8\n");
		File.WriteAllText(Path.Combine(root, "user", "slip.lst"), holder[0].address + "/user/Slip.zip\n");
		return holder[0].address;
	}

	static void Import(string url)
	{
		Sim.Run("type SliderObject5 " + url, "click Import");
		// The wait ends at the first of three cases: the scene leaves import (success), "Error
		// loading" shows, or 200 rounds pass; the 20 ms sleeps let real time pass for the HTTP
		// transfer, which frames alone do not give.
		for (int i = 0; i < 200 && Application.loadedLevel == Context.LEVEL_IMPORT && !Sim.Shows("Error loading"); i++) { Sim.Run("frames 1"); Thread.Sleep(20); }
		// Two more frames let a scene change finish before the caller asserts.
		Sim.Run("frames 2");
	}

	/// The preferences of a user who bought a store model: the import is enabled.
	const string Bought = "purchased\t com.example.rcsim.heli2";

	static string UserModels { get { return Path.Combine(Sim.dataPath, "UserModels"); } }

	[Fact]
	public void ZipIsImportedIntoTheUserModelsAndFlies()
	{
		Server[] server = new Server[1];
		string address = Root(server);
		// The using block disposes the server at its end, even when an assertion inside it fails.
		using (server[0]) {
			Sim.Start(Bought);
			Sim.Run("click User Content", "frames 3");
			Import(address + "/user/MyHeli.zip");
			Assert.Equal(Context.LEVEL_PURCHASE, Application.loadedLevel);
			Assert.True(File.Exists(Path.Combine(UserModels, "MyHeli", "data", "body.ac")));
			// A good import goes to the purchase scene, with the zip unpacked under its own name
			// and the zip itself not left behind.
			Assert.False(File.Exists(Path.Combine(UserModels, "MyHeli.zip")));
			Sim.Run("click Next");
			Assert.True(Sim.Shows("MyHeli") && Sim.Shows("Status: Ready"));
			Sim.Run("click Select", "frames 3", "click Start", "frames 10");
			Assert.Equal("MyHeli", Sim.Ctx.getModelGameItem(Sim.Ctx.curModel).title);
			Assert.Equal(4, Sim.Ctx.getModelControl().getProps().Length);
		}
		// The imported model is there again on the next start.
		Sim.Quit();
		Sim.Restart();
		Assert.Contains(Sim.Ctx.modelItems, g => g.title == "MyHeli" && g.importedContent == 1);
	}

	[Fact]
	public void ListImportsEachZipWithItsKeyFirstInTheParams()
	{
		Server[] server = new Server[1];
		string address = Root(server);
		using (server[0]) {
			Sim.Start(Bought);
			Sim.Run("click User Content", "frames 3");
			Import(address + "/user/models.lst");
			Assert.Equal(Context.LEVEL_PURCHASE, Application.loadedLevel);
			string[] lines = File.ReadAllLines(Path.Combine(UserModels, "OtherHeli", "params.txt"));
			Assert.Equal("modelMass 1.8", lines[0]);
			Assert.Equal(1.8f, Sim.Ctx.modelItems.First(g => g.title == "OtherHeli").getParamNum("modelMass"), 3);
		}
	}

	[Fact]
	public void FailedImportsSayErrorLoadingAndTheButtonWorksAgain()
	{
		Server[] server = new Server[1];
		string address = Root(server);
		using (server[0]) {
			Sim.Start(Bought);
			Sim.Run("click User Content", "frames 3");
			// An empty field is no URL.
			Sim.Run("click Import");
			Assert.True(Sim.Shows("Malformed URL"));
			// In turn: a zip without params, a missing file, a zip with an escaping entry, a
			// refused port, a list naming that zip, and a .txt URL; each must leave the scene in
			// import, show the error and turn the button back to "Import".
			foreach (string url in new[] { address + "/user/NoParams.zip", address + "/user/Absent.zip", address + "/user/Slip.zip", "http://127.0.0.1:1/x.lst", address + "/user/slip.lst", address + "/user/MyHeli.txt" }) {
				Import(url);
				Assert.Equal(Context.LEVEL_IMPORT, Application.loadedLevel);
				Assert.True(Sim.Shows("Error loading"), url);
				Assert.Contains("Button Import \"Import\"", string.Join("\n", Sim.Ui()));
			}
			// The entry that would leave the folder is not written.
			Assert.False(File.Exists(Path.Combine(Sim.dataPath, "Slip", "params.txt")));
		}
	}

	[Fact]
	public void ListverShowsItsDiagnostics()
	{
		Sim.Start();
		Sim.Run("click User Content", "frames 3", "type SliderObject5 listver", "click Import");
		// The word listver works without any purchase and shows the app identifier.
		Assert.True(Sim.Shows("App identifier=" + Application.identifier));
	}

	[Fact]
	public void WithNothingBoughtTheImportIsRefused()
	{
		Sim.Start();
		Sim.Run("click User Content", "frames 3");
		Assert.True(Sim.Shows("Import User Models Disabled"));
		Sim.Run("type SliderObject5 http://127.0.0.1:1/user/MyHeli.zip", "click Import", "frames 5");
		Assert.True(Sim.Shows("Import Disabled. Any stock model purchase fully enables Import User Models."));
		// Refused, the import must not even create the UserModels folder.
		Assert.False(Directory.Exists(UserModels));
	}
}

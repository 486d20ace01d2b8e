/*
 * Tests the sign-in scene and the LicenseManager's handling of a members server reply.
 * SignInScreen copies the resources to a temporary folder and turns on membersFlag through
 * options.txt. It points UNITY_RESOURCES at that folder only while Sim.Start runs, then opens the
 * sign-in screen. Most tests run a Server process on the shared www folder. Answer instead serves
 * a fixed reply from an in-process HttpListener while swapping Context.webAddress. The
 * LicenseManager test then checks the login code and the messages, and how licenseTest sets item
 * states from the parsed products.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// The sign-in scene with the members server stand-in, and the rules of a members reply.
public class SignInTests
{
	/// <summary>
	/// The relative path is resolved against the current working directory when the property is
	/// read.
	/// </summary>
	static string Www { get { return Path.GetFullPath("../../../../stubs/server/www"); } }

	/// A first start of a members app, on the sign-in screen.
	static void SignInScreen()
	{
		string res = Path.Combine(Path.GetTempPath(), "simtest-res-" + Path.GetRandomFileName());
		// The variable is cleared before Resources.root is read and again in finally, so the
		// override is in force only while Start runs.
		Environment.SetEnvironmentVariable("UNITY_RESOURCES", null);
		CopyDir(Resources.root, res);
		// This replaces any copied options.txt with the single membersFlag line.
		File.WriteAllText(Path.Combine(res, "options.txt"), "membersFlag 1\n");
		Environment.SetEnvironmentVariable("UNITY_RESOURCES", res);
		try {
			Sim.Start();
		} finally {
			Environment.SetEnvironmentVariable("UNITY_RESOURCES", null);
		}
		Sim.Run("click Sign In", "frames 3");
	}

	/// <summary>
	/// Copies the folder recursively; File.Copy does not overwrite, so the target is expected to be
	/// a new folder, as the random temporary name here gives.
	/// </summary>
	internal static void CopyDir(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
	}

	[Fact]
	public void SignInChecksTheFieldsAndShowsTheServersRefusal()
	{
		using (Server server = new Server(Www)) {
			SignInScreen();
			Assert.Equal(Context.LEVEL_SIGNIN, Application.loadedLevel);
			// A two-letter user id is refused with "User Id missing", and a missing password is
			// refused next; neither attempt sends a request, as the log check shows.
			Sim.Run("type user ab", "type password secret", "click Sign In");
			Assert.True(Sim.Shows("User Id missing"));
			Sim.Run("type user pilot1", "click Sign In");
			Assert.True(Sim.Shows("Password is missing"));
			Assert.DoesNotContain("cmd=purchases", server.Log());
			Sim.Run("type user pilot1", "type password secret", "click Sign In");
			Assert.True(Sim.Shows("Members sign-in is not available on this server."));
			// The server logs the purchases post with the password masked as three asterisks, and
			// a refusal leaves membersLogin at 0.
			Assert.Contains("POST cmd=purchases user=pilot1 pwd=***", server.Log());
			Assert.Equal(0f, Sim.Ctx.membersLogin);
		}
		// The server stopped: not online.
		Sim.Run("type user pilot1", "type password secret", "click Sign In");
		Assert.True(Sim.Shows("You are not online"));
	}

	[Fact]
	public void GuestSignsOutPostsItsInfoAndGoesBackToTheMenu()
	{
		using (Server server = new Server(Www)) {
			SignInScreen();
			// A user is saved first so the test can show that signing in as a guest clears it.
			PlayerPrefs.SetString("user", "pilot1");
			Sim.Run("click Sign In as Guest", "frames 3");
			Assert.Equal(Context.LEVEL_MENU, Application.loadedLevel);
			Assert.Equal("", PlayerPrefs.GetString("user", ""));
			Assert.Contains("POST cmd=guestinfo", server.Log());
		}
	}

	[Fact]
	public void SignOutAndAFailedSyncDoWhatTheySay()
	{
		using (new Server(Www)) {
			SignInScreen();
			// menuState is set directly to reach the sync panel, and two frames let the scene
			// rebuild it.
			SignInMenu.menuState = 2;
			Sim.Run("frames 2", "click Sync My Content");
			Assert.Equal(Context.LEVEL_SIGNIN, Application.loadedLevel);
			Assert.True(Sim.Shows("Text lab2 \""));
			SignInMenu.menuState = 1;
			Sim.Ctx.membersLogin = 1;
			Sim.Run("frames 2", "click Sign Out", "frames 3");
			Assert.Equal(0f, Sim.Ctx.membersLogin);
			Assert.Equal(0f, SignInMenu.menuState);
			Assert.True(Sim.Shows("Sign in with your"));
		}
	}

	/// A members server that answers every post with the reply the test gives.
	static string Answer(string reply, Action<string> signIn)
	{
		// Binding to port 0 and stopping again yields a free port for the HttpListener; the port
		// could be taken in between, which the test accepts.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		string wa = "http://127.0.0.1:" + port;
		HttpListener http = new HttpListener();
		http.Prefixes.Add(wa + "/");
		http.Start();
		Task.Run(() => {
			while (http.IsListening) {
				HttpListenerContext c;
				// GetContext throws once Stop is called, which ends the serving loop.
				try { c = http.GetContext(); } catch { return; }
				// A GET is answered with the address to post to; every other method receives the
				// test's reply text.
				byte[] b = Encoding.UTF8.GetBytes(c.Request.HttpMethod == "GET" ? wa + "/post" : reply);
				c.Response.OutputStream.Write(b, 0, b.Length);
				c.Response.Close();
			}
		});
		string old = Sim.Ctx.webAddress;
		Sim.Ctx.webAddress = wa;
		// The HttpListener is stopped and webAddress restored in finally, even when the sign-in
		// throws.
		try { signIn(wa); } finally { http.Stop(); Sim.Ctx.webAddress = old; }
		return wa;
	}

	[Fact]
	public void ReplyGivesTheCodeTheMessageAndTheProductsWhoseLicencesUnlockItems()
	{
		Sim.Start();
		LicenseManager lm = Sim.Ctx.lm;
		GameItem owned = new GameItem { productIdentifier = "p.owned", localContent = 0 };
		GameItem rented = new GameItem { productIdentifier = "p.rented", localContent = 1 };
		GameItem expired = new GameItem { productIdentifier = "p.expired", localContent = 1, state = 1 };
		GameItem used = new GameItem { productIdentifier = "p.used", localContent = 1, state = 1 };
		GameItem[] items = { owned, rented, expired, used };
		DateTime now = DateTime.UtcNow;
		// Records are separated by <> and fields by (); the timed licences use dates relative to
		// now, so one window is current and the other ended two days ago.
		string reply = "\"0<>4<>p.owned()Owned()A model()1.99()1" +
			"<>p.rented()Rented()A model()0.99()3()" + now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "()" + now.AddDays(5).ToString("yyyy-MM-dd HH:mm:ss") +
			"<>p.expired()Expired()A model()0.99()3()" + now.AddDays(-9).ToString("yyyy-MM-dd HH:mm:ss") + "()" + now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss") +
			"<>p.used()Used()A model()0.99()2\"";
		float code = -1;
		Answer(reply, wa => code = lm.login(wa, "pilot1", "secret"));
		Assert.Equal(0f, code);
		Assert.Equal(1f, Sim.Ctx.membersLogin);
		Assert.Equal("pilot1", PlayerPrefs.GetString("user"));
		// With no land list and the value 20, licenseTest applies the parsed products to the four
		// model items.
		lm.licenseTest(items, null, 20);
		// Entitlement: unlocked, to download; timed within its dates: unlocked; timed past its end
		// and a used-up consumable: locked.
		Assert.Equal(5f, owned.state);
		Assert.Equal(1f, rented.state);
		Assert.True(expired.state == 0, expired.state + " " + rented.state + " " + owned.state + " " + used.state);
		Assert.Equal(0f, used.state);
		// A refusal: a negative code, and the message.
		Answer("-3<>Wrong password", wa => code = lm.login(wa, "pilot1", "secret"));
		// A negative server code comes back from login as 1, with the text after <> as the
		// message.
		Assert.Equal(1f, code);
		Assert.Equal("Wrong password", lm.getLoginMsg());
		// A server error: a positive code.
		Answer("5<>Try later", wa => code = lm.login(wa, "pilot1", "secret"));
		Assert.Equal(2f, code);
		Assert.Equal("Try later", lm.getLoginMsg());
	}
}

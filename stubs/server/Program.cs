// Stands in for the game's content and members server: serves a folder on 127.0.0.1 and answers
// the game's posts. A members login (cmd=purchases) is always refused; there is no account, key
// or setting that lets one pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Takes the port (default 8765) and the root folder from the arguments or the environment, exits
/// with code 2 on a bad value, then hands each request to its own task. A GET serves a file that
/// resolves inside the root; the two endpoint-name files, when absent, answer with this server's
/// /endpoint address. A POST to /endpoint reads a form body of at most 1 MiB and answers by its cmd
/// field, logging the fields with pwd masked. Other requests get 405, and a thrown error gets 500.
/// </summary>
static class Program {
	static int port;
	static string root;

	static int Main(string[] args) {
		string p = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SIM_SERVER_PORT");
		port = 8765;
		if (!string.IsNullOrEmpty(p) && (!int.TryParse(p, out port) || port < 1 || port > 65535)) {
			Console.Error.WriteLine("bad port: " + p);
			return 2;
		}
		string r = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SIM_SERVER_ROOT");
		root = Path.GetFullPath(string.IsNullOrEmpty(r) ? DefaultRoot() : r).TrimEnd(Path.DirectorySeparatorChar);
		if (!Directory.Exists(root)) {
			Console.Error.WriteLine("no such folder: " + root);
			return 2;
		}
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		try {
			listener.Start();
		} catch (Exception e) {
			Console.Error.WriteLine("cannot listen on port " + port + ": " + e.Message);
			return 1;
		}
		Console.WriteLine("root " + root);
		Console.WriteLine("listening on http://127.0.0.1:" + port);
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			Task.Run(() => Handle(ctx));
		}
	}

	// The folder www next to Server.csproj: found above the program's location, else from the
	// current directory (the repo root or stubs/server).
	static string DefaultRoot() {
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Server.csproj"))) return Path.Combine(d.FullName, "www");
		string s = Path.Combine(Directory.GetCurrentDirectory(), "stubs", "server", "www");
		return Directory.Exists(s) ? s : Path.Combine(Directory.GetCurrentDirectory(), "www");
	}

	static void Handle(HttpListenerContext ctx) {
		HttpListenerResponse res = ctx.Response;
		try {
			string path = ctx.Request.RawUrl ?? "/";
			int q = path.IndexOfAny(new[] { '?', '#' });
			if (q >= 0) path = path.Substring(0, q);
			path = Uri.UnescapeDataString(path);
			if (ctx.Request.HttpMethod == "GET") Get(path, res);
			else if (ctx.Request.HttpMethod == "POST" && path == "/endpoint") Post(ctx.Request, res);
			else {
				Console.WriteLine(ctx.Request.HttpMethod + " " + Clean(path) + " 405");
				Reply(res, 405, "method not allowed");
			}
		} catch (ObjectDisposedException) {
			// The listener already answered (a 411 for a body without a length).
		} catch (Exception e) {
			Console.WriteLine("error " + Clean(e.Message));
			try { Reply(res, 500, "error"); } catch (Exception) { }
		}
	}

	static void Get(string path, HttpListenerResponse res) {
		string rel = path.TrimStart('/');
		string full = Path.GetFullPath(Path.Combine(root, rel));
		bool safe = rel.Length > 0 && Array.IndexOf(rel.Split('/', '\\'), "..") < 0 && rel.IndexOf('\\') < 0
			&& rel.IndexOf('\0') < 0 && full.StartsWith(root + Path.DirectorySeparatorChar);
		if (safe && File.Exists(full)) {
			Console.WriteLine("GET " + Clean(path) + " 200");
			Reply(res, 200, File.ReadAllBytes(full), ContentType(full));
		} else if (path == "/absoluteSimServerEndPoint.txt" || path == "/calraTixServerEndPoint.txt") {
			Console.WriteLine("GET " + path + " 200");
			Reply(res, 200, "http://127.0.0.1:" + port + "/endpoint");
		} else {
			Console.WriteLine("GET " + Clean(path) + " 404");
			Reply(res, 404, "not found");
		}
	}

	static void Post(HttpListenerRequest req, HttpListenerResponse res) {
		if (req.ContentLength64 > 1 << 20) {
			Console.WriteLine("POST /endpoint 413");
			Reply(res, 413, "too large");
			return;
		}
		string body;
		using (StreamReader sr = new StreamReader(req.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
		Dictionary<string, string> f = new Dictionary<string, string>();
		StringBuilder log = new StringBuilder();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int e = pair.IndexOf('=');
			string k = WebUtility.UrlDecode(e < 0 ? pair : pair.Substring(0, e));
			string v = e < 0 ? "" : WebUtility.UrlDecode(pair.Substring(e + 1));
			f[k] = v;
			if (k != "cmd") log.Append(" " + Clean(k) + "=" + (k == "pwd" ? "***" : Clean(v)));
		}
		string cmd;
		f.TryGetValue("cmd", out cmd);
		Console.WriteLine("POST cmd=" + Clean(cmd ?? "") + " " + log.ToString().TrimStart());
		if (cmd == "comment") {
			string data;
			f.TryGetValue("data", out data);
			Console.WriteLine("comment: " + Clean(WebUtility.UrlDecode(data ?? "")));
			Reply(res, 200, "ok");
		} else if (cmd == "guestinfo") {
			Reply(res, 200, "ok");
		} else if (cmd == "purchases") {
			// The format LicenseManager.login parses: a code below 0 refuses, the next record is shown.
			Reply(res, 200, "-1<>Members sign-in is not available on this server.");
		} else {
			Reply(res, 400, "unknown command");
		}
	}

	static string ContentType(string file) {
		switch (Path.GetExtension(file).ToLowerInvariant()) {
			case ".txt": return "text/plain; charset=utf-8";
			case ".xml": return "text/xml";
			case ".json": return "application/json";
			case ".html": return "text/html";
			case ".png": return "image/png";
			case ".jpg": case ".jpeg": return "image/jpeg";
			default: return "application/octet-stream";
		}
	}

	// Log lines stay one line each.
	static string Clean(string s) { return s.Replace("\r", "\\r").Replace("\n", "\\n"); }

	static void Reply(HttpListenerResponse res, int code, string text) {
		Reply(res, code, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
	}

	static void Reply(HttpListenerResponse res, int code, byte[] data, string type) {
		res.StatusCode = code;
		res.ContentType = type;
		res.ContentLength64 = data.Length;
		res.OutputStream.Write(data, 0, data.Length);
		res.Close();
	}
}

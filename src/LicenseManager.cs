/// <summary>
/// Signs a user in against a web server, keeps the products the server returns, and periodically
/// turns game items on or off from them. login first reads a request address from a text file under
/// ctx.webAddress, then posts the credentials and parses a reply of "&lt;&gt;"-separated fields
/// into product objects, saving the credentials in PlayerPrefs on success. licenseTest, called with
/// a frame delta, throttles itself, stamps the current time and runs license over two item arrays,
/// where checkLicense matches each item against the stored products. Until a login fills prod,
/// prodNum stays 0 and no item is changed.
/// </summary>
public class LicenseManager
{
	public float LIC_ENABLED = 1.0f;
	public float LIC_DISABLED = 0.0f;
	public float LIC_NOACTION = -1.0f;

	/// <summary>
	/// Countdown to the next license pass; starting at 0 makes the first licenseTest call run at
	/// once.
	/// </summary>
	private float checkInt1 = 0;
	/// <summary>
	/// Interval that checkInt1 is reset to, in the same units as the dt passed to licenseTest.
	/// </summary>
	private float checkInt = 10.0f;

	/// <summary>
	/// Count of entries in prod; 0 means no products are loaded and checkLicense takes no action.
	/// </summary>
	private int prodNum;
	private product[] prod;

	private Context ctx;
	private string webAddr = "";
	private string errorMsg = "Unknown error";
	/// <summary>
	/// Result of the last login: 0 success, 1 rejected or bad input, 2 offline or server error.
	/// </summary>
	private float loginCode;

	/// <summary>
	/// Captured once per licenseTest pass so every item in both arrays is compared against the same
	/// instant.
	/// </summary>
	private System.DateTime curTime;
	/// <summary>
	/// Separators for the reply fields and for the fields inside one product record.
	/// </summary>
	private string[] d1 = new string[1] { "<>" };
	private string[] d2 = new string[1] { "()" };
	private float test;

	public LicenseManager(Context c)
	{
		prodNum = 0;
		ctx = c;
	}

	public string getLoginMsg()
	{
		UnityEngine.Debug.Log("error msg=" + errorMsg);
		return errorMsg;
	}
	/// <summary>
	/// Clears the signed-in flag and product count and deletes the saved credentials, so the
	/// no-argument login returns 1 afterwards; prod stays allocated but is ignored while prodNum is
	/// 0.
	/// </summary>
	public void logout(string wa)
	{
		UnityEngine.Debug.Log("logout");
		ctx.membersLogin = 0;
		prodNum = 0;
		UnityEngine.PlayerPrefs.DeleteKey("user");      //Set as user default
		UnityEngine.PlayerPrefs.DeleteKey("pwd");       //Set as pwd default
		UnityEngine.PlayerPrefs.Save();
	}
	/// <summary>
	/// Signs in again with credentials saved by an earlier successful login; returns 1 without
	/// contacting the server when either is missing.
	/// </summary>
	public float login(string wa)
	{
		string u = UnityEngine.PlayerPrefs.GetString("user", "");
		string p = UnityEngine.PlayerPrefs.GetString("pwd", "");
		if (u == "") return 1;
		if (p == "") return 1;
		return login(wa, u, p);
	}

	public float login(string wa, string usr, string pwd)
	{
		if (usr.Length < 4)
		{
			errorMsg = "User Id missing";
			return 1; //user must be at least 4 chars
		}
		if (pwd.Length < 1)
		{
			errorMsg = "Password is missing";
			return 1;
		}

		webAddr = wa;
		loginCode = 0;
		errorMsg = "You are logged in";

		// Any user id containing "logout" signs out instead, returning 10 without a request.
		if (usr.IndexOf("logout") >= 0)
		{
			logout(wa);
			errorMsg = "You are logged out";
			return 10;
		}

		// For this user id no request is sent: the context flags are reset, then each code found
		// in the password switches one flag, and 0 is returned without saving credentials or
		// setting membersLogin. Codes are checked in order, so with both "dm1" and "dm3" present
		// demoMode ends as 3.
		if (usr == "devuser01")
		{
			ctx.deleteCache = false;
			ctx.testPurchase = 0;
			ctx.erasePurchases = 0;
			ctx.demoMode = 0;
			ctx.membersFlag = 0f;
			ctx.standAloneRun = false;
			if (pwd.IndexOf("dct") >= 0) ctx.deleteCache = true;
			if (pwd.IndexOf("dcf") >= 0) ctx.deleteCache = false;
			if (pwd.IndexOf("tp0") >= 0) ctx.testPurchase = 0;
			if (pwd.IndexOf("tp1") >= 0) ctx.testPurchase = 1;
			if (pwd.IndexOf("ep0") >= 0) ctx.erasePurchases = 0;
			if (pwd.IndexOf("ep1") >= 0) ctx.erasePurchases = 1;
			if (pwd.IndexOf("dm0") >= 0) ctx.demoMode = 0;
			if (pwd.IndexOf("dm1") >= 0) ctx.demoMode = 1;
			if (pwd.IndexOf("dm2") >= 0) ctx.demoMode = 2;
			if (pwd.IndexOf("dm3") >= 0) ctx.demoMode = 3;
			if (pwd.IndexOf("mf0") >= 0) ctx.membersFlag = 0f;
			if (pwd.IndexOf("mf1") >= 0) ctx.membersFlag = 1f;
			if (pwd.IndexOf("sat") >= 0) ctx.standAloneRun = true;
			if (pwd.IndexOf("saf") >= 0) ctx.standAloneRun = false;
			return loginCode;
		}

		loginCode = 1;
		UnityEngine.WWWForm fields = new UnityEngine.WWWForm();
		fields.AddField("user", usr);
		fields.AddField("pwd", pwd);
		fields.AddField("cmd", "purchases");
		fields.AddField("device", UnityEngine.SystemInfo.deviceUniqueIdentifier);
		fields.AddField("apiKey", "ABC");
		fields.AddField("version", "2");
		fields.AddField("useTime", "" + ctx.getTotalUseTime());
		fields.AddField("os", ctx.platformName);     // Apple iOS, Android OS

		UnityEngine.WWW www;
		string url = null;

		// The request address is itself read from a text file on the server, so a failed fetch
		// here counts as offline (code 2).
		string u1 = ctx.webAddress + "/calraTixServerEndPoint.txt";
		UnityEngine.Debug.Log("server url=" + u1);
		www = new UnityEngine.WWW(u1);
		// Blocks the calling thread, polling until the download finishes.
		do
		{
		} while (!www.isDone);
		if (www.error == null) url = www.text.Trim();
		if (url == null)
		{
			loginCode = 2;
			errorMsg = "You are not online 1";
			return loginCode;
		}

		www = new UnityEngine.WWW(url, fields);
		do
		{
		} while (!www.isDone);
		string str;
		if (www.error != null)
		{
			loginCode = 2;
			errorMsg = "You are not online 2";
			return loginCode;
		}
		str = www.text;
		www.Dispose();
		str = str.Trim();
		if (str == null)
		{
			loginCode = 2;
			errorMsg = "Server not available 1";
			return loginCode;
		}

		// Quotes around the whole reply are stripped before splitting.
		str = str.TrimStart('"');
		str = str.TrimEnd('"');

		// Reply layout is status<>count<>record<>record..., each record's fields joined by "()".
		// Empty pieces are dropped, so later fields shift position when one is blank.
		string[] sa = str.Split(d1, System.StringSplitOptions.RemoveEmptyEntries);
		if (sa == null || sa.Length == 0)
		{
			loginCode = 2;
			errorMsg = "Server not available 2";
			return loginCode;
		}

		// A status that fails to parse becomes -1, so a garbled reply counts as a rejected login
		// (code 1) with the second field, if any, as the message; a positive status is a
		// server-side error (code 2).
		int n = getInt(sa[0]); //error
		if (n < 0)
		{
			loginCode = 1;
			if (sa.Length > 1) errorMsg = sa[1];
			else errorMsg = "Log in failed";
			return loginCode;
		}
		if (n > 0)
		{
			loginCode = 2;
			if (sa.Length > 1) errorMsg = sa[1].Trim();
			else errorMsg = "Log in failed";
			return loginCode;
		}
		// Example: reply "0<>1<>gold()Gold pack()All extras()1.99()1" gives one product with id
		// gold, price 1.99 and type 1. A count of 0 or a missing count keeps the earlier product
		// list.
		n = sa.Length > 1 ? getInt(sa[1]) : 0; //num of products
		if (n > 0)
		{
			prodNum = n;
			prod = new product[prodNum];
			for (int i = 0; i < prodNum; i++)
			{
				prod[i] = new product();

				sa[i + 2] = sa[i + 2].Trim();
				string[] pa = sa[i + 2].Split(d2, System.StringSplitOptions.RemoveEmptyEntries);
				if (pa.Length > 0) prod[i].id = pa[0];
				if (pa.Length > 1) prod[i].title = pa[1];
				if (pa.Length > 2) prod[i].desc = pa[2];
				if (pa.Length > 3) prod[i].price = getFloat(pa[3]);
				if (pa.Length > 4) prod[i].type = getInt(pa[4]);
				// Dates that fail to parse become DateTime.MinValue, which init treats as invalid
				// for a timed product.
				if (pa.Length > 5) prod[i].startDate = getDate(pa[5]);
				if (pa.Length > 6) prod[i].endDate = getDate(pa[6]);
				// init may download a package list, so this loop can block once per package
				// product.
				prod[i].init(webAddr);
			}
		}
		loginCode = 0;
		errorMsg = "You are logged in";
		// Saved only after a successful server reply; the no-argument login reads these back.
		UnityEngine.PlayerPrefs.SetString("user", usr);        //Set as user default
		UnityEngine.PlayerPrefs.SetString("pwd", pwd);         //Set as pwd default
		UnityEngine.PlayerPrefs.Save();
		ctx.membersLogin = 1;
		return loginCode;
	}

	//============ Guest User Section ===============
	//Returns 0 on success, 2 when the server end point is unavailable, 3 on a request error.
	public float guestInfo(string wa)
	{
		// Sends only device and usage fields; the reply body is never read, so 0 means the request
		// completed, not that the server accepted it.
		webAddr = wa;
		UnityEngine.WWWForm fields = new UnityEngine.WWWForm();
		fields.AddField("cmd", "guestinfo");
		fields.AddField("device", UnityEngine.SystemInfo.deviceUniqueIdentifier);
		fields.AddField("apiKey", "ABC");
		fields.AddField("version", "2");
		fields.AddField("useTime", "" + ctx.getTotalUseTime());
		fields.AddField("os", ctx.platformName);     // Apple iOS, Android OS
		UnityEngine.WWW www;
		string url = null;

		www = new UnityEngine.WWW(ctx.webAddress + "/calraTixServerEndPoint.txt");
		do
		{
		} while (!www.isDone);
		if (www.error == null) url = www.text.Trim();
		if (url == null)
		{
			return 2;
		}

		www = new UnityEngine.WWW(url, fields);
		do
		{
		} while (!www.isDone);
		if (www.error != null)
		{
			return 3;
		}
		return 0;
	}
	//=======================================

	private float getFloat(string s)
	{
		// Missing, empty or unparsable text all yield -1.
		try
		{
			if (s == null) return -1;
			if (s.Length == 0) return -1;
			return float.Parse(s);
		}
		catch (System.Exception)
		{
			return -1;
		}
	}
	private int getInt(string s)
	{
		// Same -1 convention as getFloat; login relies on it so a non-numeric status counts as a
		// failure.
		try
		{
			if (s == null) return -1;
			if (s.Length == 0) return -1;
			return int.Parse(s);
		}
		catch (System.Exception)
		{
			return -1;
		}
	}
	private System.DateTime getDate(string s)
	{
		try
		{
			// Appending GMT makes DateTime.Parse read the text as UTC and convert it to local
			// time, matching curTime taken from DateTime.Now.
			if (s.IndexOf("GMT") < 0) s += " GMT";
			return System.DateTime.Parse(s);
		}
		catch (System.Exception)
		{
			return System.DateTime.MinValue;
		}
	}


	public void licenseTest(GameItem[] it1, GameItem[] it2, float dt)
	{
		// Example: with checkInt 10 and dt 0.5 per call, a pass runs on the first call and then on
		// every 20th call.
		checkInt1 -= dt;
		if (checkInt1 > 0) return;
		checkInt1 = checkInt;

		curTime = System.DateTime.Now;

		license(it1);
		license(it2);
		return;
	}
	/// <summary>
	/// Only items with purchasedState 0 are changed: a disabled result sets state 0, an enabled one
	/// sets 1, or 5 when localContent is 0; LIC_NOACTION leaves the item as is.
	/// </summary>
	public void license(GameItem[] it)
	{
		if (it == null) return;

		for (int i = 0; i < it.Length; i++)
		{
			float f = checkLicense(it[i]);
			if (f == LIC_DISABLED)
			{
				if (it[i].purchasedState == 0)
				{
					it[i].state = 0;
				}
			}
			if (f == LIC_ENABLED)
			{
				if (it[i].purchasedState == 0)
				{
					it[i].state = 1;
					if (it[i].localContent == 0) it[i].state = 5;
				}
			}
		}
	}
	/// <summary>
	/// Every matching product is visited and later matches overwrite earlier ones, except that an
	/// active timed product stops the scan with LIC_ENABLED. Example: an entitlement match followed
	/// by a consumable with currentValue 0 gives LIC_DISABLED.
	/// </summary>
	private float checkLicense(GameItem it)
	{
		if (it == null) return LIC_NOACTION;
		if (prodNum == 0) return LIC_NOACTION;

		float ret = LIC_NOACTION;
		for (int i = 0; i < prod.Length; i++)
		{
			bool is1 = false;
			// A product matches an item through its package list, its group of item types, or its
			// id, checked in that order.
			if (prod[i].isPackage)
			{
				for (int j = 0; j < prod[i].packNames.Length; j++)
				{
					if (it.productIdentifier == prod[i].packNames[j]) { is1 = true; break; }
				}
			}
			else if (prod[i].isGroup)
			{
				if (prod[i].groupMatch(it.mType)) is1 = true;
			}
			else if (it.productIdentifier == prod[i].id)
				is1 = true;
			if (is1)
			{
				if (prod[i].type == product.TYPE_TIMED)
				{
					ret = LIC_DISABLED;
					// The active window excludes the start instant but includes the end; an
					// expired or not-yet-started timed product disables the item unless a later
					// match enables it.
					if (System.DateTime.Compare(prod[i].startDate, curTime) < 0 && System.DateTime.Compare(curTime, prod[i].endDate) <= 0)
					{
						ret = LIC_ENABLED; break;
					}
				}
				if (prod[i].type == product.ENTITLEMENT)
				{
					ret = LIC_ENABLED;
				}
				if (prod[i].type == product.TYPE_CONSUMABLE)
				{
					if (prod[i].currentValue > 0) ret = LIC_ENABLED;
					else ret = LIC_DISABLED;
				}
			}
		}
		return ret;
	}
}

/// <summary>
/// Holds one product parsed from the login reply and works out, in init, whether it is valid and
/// which items it covers. Ids containing "package" load a newline-separated list of product ids
/// from the server into packNames; ids containing a group word fill groupHT with item type numbers
/// as string keys, which groupMatch tests. type selects how LicenseManager judges the license: on
/// whenever matched, on while currentValue is positive, or on between startDate and endDate.
/// </summary>
public class product
{
	public static int ENTITLEMENT = 1;
	public static int TYPE_CONSUMABLE = 2;
	public static int TYPE_TIMED = 3;

	public string id = "";
	public string title = "";
	public string desc = "";
	public int type = ENTITLEMENT;   // 1:Entitlement, 2:Consumable, 3:Timed
	public bool isValid;
	public bool isPackage;
	public string[] packNames;
	public bool isGroup;
	public int groupType;
	/// <summary>
	/// Keys are item type numbers as text, so groupMatch converts its int the same way before
	/// looking up.
	/// </summary>
	private System.Collections.Hashtable groupHT = new System.Collections.Hashtable();
	public float price;
	/// <summary>
	/// Default to the time of construction; login replaces them only when the reply has those
	/// fields.
	/// </summary>
	public System.DateTime startDate = System.DateTime.UtcNow;
	public System.DateTime endDate = System.DateTime.UtcNow;
	public float startValue;
	public float currentValue;
	private long sDate, eDate;

	public bool groupMatch(int i)
	{
		return groupHT.ContainsKey("" + i);
	}

	public void init(string webAddress)
	{
		isValid = true;
		isGroup = false;
		groupType = -1;
		groupHT = new System.Collections.Hashtable();
		// isValid records missing text fields, an unknown type, or a timed product whose start is
		// not before its end.
		if (id.Length == 0 || title.Length == 0 || desc.Length == 0) isValid = false;
		if (type != TYPE_CONSUMABLE && type != ENTITLEMENT && type != TYPE_TIMED) isValid = false;
		if (type == TYPE_TIMED)
		{
			if (startDate == System.DateTime.MinValue) isValid = false;
			if (endDate == System.DateTime.MinValue) isValid = false;
			if (System.DateTime.Compare(startDate, endDate) >= 0) isValid = false;
		}
		// Blocks until the list file downloads; a failed download only logs the error and leaves
		// isPackage false, so the product then matches by group or id.
		if (id.IndexOf("package") >= 0)  // package
		{
			string url = id + ".txt";
			try
			{
				UnityEngine.Debug.Log("Loading " + webAddress + "/Packages/" + url);
				UnityEngine.WWW www;
				www = new UnityEngine.WWW(webAddress + "/Packages/" + url);
				do
				{
				} while (!www.isDone);
				if (www.error == null && www.text != null)
				{
					url = www.text;
					url = url.Trim();
					// One product id per line; trimming each also drops carriage returns.
					string[] a = url.Split('\n');
					if (a != null && a.Length > 0)
					{
						isPackage = true;
						packNames = new string[a.Length];
						UnityEngine.Debug.Log("===>Composite product, length=" + a.Length);
						for (int i = 0; i < a.Length; i++)
						{
							packNames[i] = a[i].Trim();
							UnityEngine.Debug.Log("    Composite product, prodId=" + packNames[i]);
						}
					}
				}
				if (www.error != null) UnityEngine.Debug.Log("www error=" + www.error);
			}
			catch (System.Exception)
			{
				isValid = false;
			}
		}
		//check whether group product
		if (id.IndexOf("allplanes") >= 0)
		{
			isGroup = true;
			groupHT["2"] = "plane";
		}
		if (id.IndexOf("allhelis") >= 0)
		{
			isGroup = true;
			groupHT["1"] = "heli";
		}
		if (id.IndexOf("allboats") >= 0)
		{
			isGroup = true;
			groupHT["3"] = "boat";
		}
		if (id.IndexOf("allcars") >= 0)
		{
			isGroup = true;
			groupType = 4;
			groupHT["4"] = "car";
		}
		if (id.IndexOf("allfields") >= 0)
		{
			isGroup = true;
			groupHT["0"] = "field";
		}
		// Covers every type key the other group words use.
		if (id.IndexOf("allcontent") >= 0)
		{
			isGroup = true;
			groupHT["0"] = "field";
			groupHT["1"] = "heli";
			groupHT["2"] = "plane";
			groupHT["3"] = "boat";
			groupHT["4"] = "car";
		}
	}

	public string print()
	{
		string str = "";
		string ss = "none";
		string es = "none";
		// Dates are shown in UTC with a GMT suffix, the form getDate accepts.
		ss = startDate.ToUniversalTime().ToString() + " GMT";
		es = endDate.ToUniversalTime().ToString() + " GMT";
		str = str + "id=" + id + " title=" + title + " desc=" + desc + " price=" + price + " type=" + type + " start=" + ss + " end=" + es;
		return str;
	}
}

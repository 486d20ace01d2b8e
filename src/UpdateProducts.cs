using UnityEngine;

/// <summary>
/// Rewrites local productId.txt files so they match product IDs taken from the lists on the server.
/// </summary>
public class UpdateProducts
{
    private string basePath = "Assets/Resources/";
    private Context ctx;

    // Update local productId's with used in a cloud
    public void update(Context c)
    {

        // Any exception ends the whole update silently, so later entries and the landscape list
        // are skipped.
        try
        {
            ctx = c;

            // Parse models file
            System.Collections.Hashtable list = null;

            Debug.Log("***** Update Local Content ProductID's");
            list = parseLines(FileUtils.readWebFileLines(ctx.webAddress + "/" + ctx.modelList));

            // Update local list
            if (list != null)
            {
                // Each key is a product ID and each value is a path. The part of the path after
                // the first '/' selects the local model folder.
                foreach (string s in list.Keys)
                {
                    string v = (string)list[s];
                    if (v != null) {
                        int i = v.IndexOf("/");
                        v = v.Substring(i + 1);
                        v = "models/" + v;
                        // Only existing productId files are overwritten. Entries with no local
                        // folder are ignored.
                        if (FileUtils.ReadAllLines("", basePath + v, "productId.txt") != null)
                        {
                            FileUtils.WriteAllLines("", basePath + v, "productId.txt", new string[] { s,"\n"});
                            Debug.Log("*** local model " + basePath + v + " ===>prodictID set to " + s);
                        }
                    }
                }
            }

            // Parse landscapes file
            list = parseLines(FileUtils.readWebFileLines(ctx.webAddress + "/" + ctx.landscapeList));

            if(list!=null) {
                foreach(string s in list.Keys) {
                    string v=(string)list[s];
                    if (v != null) {
                        int i = v.IndexOf("/");
                        v = v.Substring(i + 1);
                        v = "landscapes/" + v;
                        if (FileUtils.ReadAllLines("", basePath + v, "productId.txt") != null) {
                            FileUtils.WriteAllLines("", basePath + v, "productId.txt", new string[] { s, "\n" });
                            Debug.Log("*** local landscape " + basePath + v + " ===>productID set to " + s);
                        }
                    }
                }
            }
        } catch (System.Exception) { }

    }

    // do basic <name> <path> format parsing
	
    public System.Collections.Hashtable parseLines(string[] paramLines)
    {
        System.Collections.Hashtable list=new System.Collections.Hashtable();

        if (paramLines == null) return null;

        for (int k = 0; k < paramLines.Length; k++)
        {
            try
            {
                string line = paramLines[k].Trim();
                // The first blank line ends parsing, and any lines after it are ignored.
                if (line.Length == 0) break; // end

                int i = line.IndexOf("//");
                if (i == 0) continue; // skip comment line
                // Anything after "//" on a line is treated as a trailing comment and removed.
                if (i > 0) line = line.Substring(0, i);

                char[] separator = { ' ' };
                string[] pr = line.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

                if (pr == null) continue;
                // Lines with fewer than two tokens are skipped. Tokens after the second are
                // ignored.
                if (pr.Length < 2) continue;

                list.Add(pr[0], pr[1]);
            } catch (System.Exception) { }
        }

        return list;
    }
}

/*
 * Downloads the model and landscape lists named by the context and parses each into id-to-path
 * pairs with parseLines. It then rewrites productId.txt with the id in each matching local folder
 * under Assets/Resources. Folders that have no productId.txt yet are left untouched.
 */
using UnityEngine;

public class UpdateProducts
{
    private string basePath = "Assets/Resources/";
    private Context ctx;

    // Update local productId's with used in a cloud
    public void update(Context c)
    {

        // Any exception silently stops the remaining updates, so if the model pass throws, the
        // landscape pass is skipped as well.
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
                foreach (string id in list.Keys)
                {
                    string folder = (string)list[id];
                    if (folder != null) {
                        // This drops the first path segment, so "x/car1" becomes "models/car1".
                        // With no slash, IndexOf returns -1 and the whole path is kept.
                        int i = folder.IndexOf("/");
                        folder = folder.Substring(i + 1);
                        folder = "models/" + folder;
                        if (FileUtils.ReadAllLines("", basePath + folder, "productId.txt") != null)
                        {
                            FileUtils.WriteAllLines("", basePath + folder, "productId.txt", new string[] { id,"\n"});
                            Debug.Log("*** local model " + basePath + folder + " ===>prodictID set to " + id);
                        }
                    }
                }
            }

            // Parse landscapes file
            list = parseLines(FileUtils.readWebFileLines(ctx.webAddress + "/" + ctx.landscapeList));

            if(list!=null) {
                foreach(string id in list.Keys) {
                    string folder=(string)list[id];
                    if (folder != null) {
                        int i = folder.IndexOf("/");
                        folder = folder.Substring(i + 1);
                        folder = "landscapes/" + folder;
                        if (FileUtils.ReadAllLines("", basePath + folder, "productId.txt") != null) {
                            FileUtils.WriteAllLines("", basePath + folder, "productId.txt", new string[] { id, "\n" });
                            Debug.Log("*** local landscape " + basePath + folder + " ===>productID set to " + id);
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

        // A null input yields null, which update treats as nothing to do.
        if (paramLines == null) return null;

        for (int k = 0; k < paramLines.Length; k++)
        {
            try
            {
                string line = paramLines[k].Trim();
                // The first blank line ends parsing, and any lines after it are ignored.
                if (line.Length == 0) break; // end

                // Lines starting with // are skipped, and text after a later // is cut off, so "42
                // a/b // note" keeps "42 a/b".
                int i = line.IndexOf("//");
                if (i == 0) continue; // skip comment line
                if (i > 0) line = line.Substring(0, i);

                char[] separator = { ' ' };
                string[] words = line.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

                if (words == null) continue;
                if (words.Length < 2) continue;

                // Only the first two words are kept. A duplicate id makes Hashtable.Add throw, and
                // the catch swallows it, so the first entry wins.
                list.Add(words[0], words[1]);
            } catch (System.Exception) { }
        }

        return list;
    }
}

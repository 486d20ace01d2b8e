/*
 * Static helpers for text and byte files under a data directory, plus reading lines from a URL.
 * Local paths are built as cPath1(appDataPath) + cPath(path) + file, so each part ends in a single
 * slash before the next is added. Most readers return null instead of throwing when the source
 * cannot be opened or holds no lines. The delete helpers and the line writer swallow their errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Net;

public class FileUtils {
	static bool debugFlag=false;
	
	/// <summary>
	/// Reads the URL through WebClient and drops empty lines; returns null when no non-empty line
	/// arrives or when opening or reading throws.
	/// </summary>
	public static string[] readWebFileLines(string url) {
		if (debugFlag)
		{
		Debug.Log("readWebFileLines: "+url);
		}
		try {
			List<string> list = new List<string>();
			StreamReader sr = new StreamReader( new WebClient().OpenRead(url) );
			string line;
			while ( (line = sr.ReadLine()) != null) {
				if (line.Length > 0)
				list.Add(line);
			}
			sr.Dispose();
			if (list.Count == 0) {
				if (debugFlag)
				{
				Debug.Log("readWebFileLines returns null");
				}
				return null;
			}
			string[] retLines = list.ToArray();
			if (debugFlag)
			{
			Debug.Log("readWebFileLines returns lines #="+retLines.Length);
			}
			return retLines;
		}
		catch(Exception e) {
			if (debugFlag)
			{
			Debug.Log("readWebFDileLines error: "+e.Message);
			}
			return null;
		}		
	}

	/// <summary>
	/// Unlike readWebFileLines, this keeps empty lines; it returns null if the file cannot be
	/// opened or is empty.
	/// </summary>
	public static string[] ReadAllLines(string appDataPath, string path, string file)
	{
		StreamReader sr=createStreamReader(appDataPath, path, file);
		if (sr == null)
		{
			return null;
		}
		List<string> list = new List<string>();
		String line;
		while( (line = sr.ReadLine()) != null)
		{
			list.Add(line);
		}
		sr.Close();
		
		if (list.Count == 0)
		{
			return null;
		}
		
		string [] lines = new string[list.Count];
		
		for (int i = 0; i < list.Count; i++)
		{
			lines[i] = list[i];
		}
		return lines;
	}
	
	/// <summary>
	/// A null array does nothing, and a failed write is logged with the full file name but not
	/// rethrown.
	/// </summary>
	public static void WriteAllLines(string appDataPath, string path, string file, string[] lines)
	{
		try {
			if (lines == null)
			{
				return;
			}
			string fullfn = cPath1(appDataPath)+cPath(path)+file;
			try
			{
       			File.WriteAllLines(fullfn, lines);
		    }
    		catch(Exception e) {
				Debug.Log("FileUtils: WriteAllLines: filename="+fullfn);
				Debug.Log("write exception "+e);
				return;
			}
       	}
	    catch (Exception) {
	    }
	}
	
	/// <summary>
	/// Removes one leading and one trailing slash or backslash and then appends "/", so "/models/"
	/// becomes "models/"; null or empty gives "", so the file joins straight onto the base.
	/// </summary>
	public static string cPath(string path)
	{
		if (path == null)
		{
			return "";
		}
		if (path == "")
		{
			return "";
		}
		if (path.EndsWith("/"))
		{
			path = path.Substring(0, path.Length - 1);
		}
		if (path.EndsWith("\\"))
		{
			path = path.Substring(0, path.Length - 1);
		}
		if (path.StartsWith("/"))
		{
			path = path.Substring(1);
		}
		if (path.StartsWith("\\"))
		{
			path = path.Substring(1);
		}
		return path + "/";
	}
	
	/// <summary>
	/// Like cPath but keeps a leading slash, so an absolute root survives; "C:\data\" becomes
	/// "C:\data/".
	/// </summary>
	public static string cPath1(string path)
	{
		if (path == null)
		{
			return "";
		}
		if (path == "")
		{
			return "";
		}
		if (path.EndsWith("/"))
		{
			path = path.Substring(0, path.Length - 1);
		}
		if (path.EndsWith("\\"))
		{
			path = path.Substring(0, path.Length - 1);
		}
		return path + "/";
	}

	/// <summary>
	/// Example: ("/data", "models/", "x.ac") gives "/data/models/x.ac".
	/// </summary>
	public static string getStoredFileName(string appDataPath, string path, string file)
	{
		return cPath1(appDataPath)+cPath(path)+file;
	}
	
	/// <summary>
	/// FileMode.Create replaces any existing file, and unlike the other writers this lets
	/// exceptions reach the caller.
	/// </summary>
	public static void WriteAllBytes(string appDataPath, string path, string file, byte[] bytes)
	{
		FileStream fs = new FileStream(cPath1(appDataPath)+cPath(path)+file, FileMode.Create);
		fs.Write(bytes, 0, bytes.Length);
		fs.Close();
	}

	public static byte[] ReadAllBytes(String name)
	{
		return File.ReadAllBytes(name);
	}
	
	/// <summary>
	/// Any exception while opening yields null; the caller owns the returned reader and has to
	/// close it.
	/// </summary>
	public static StreamReader createStreamReader(string appDataPath, string path, string file)
	{
		string fullfn = cPath1(appDataPath)+cPath(path)+file;
		try
		{
			return new StreamReader(fullfn);
		}
		catch (Exception) {}
		return null;
    }
	
	public static string [] GetDirectories(String path)
	{
		return Directory.GetDirectories(path);
	}	

	public static bool FileExists(string appDataPath,  String path, String file)
	{
		string fullfn = cPath1(appDataPath)+cPath(path)+file;
		return File.Exists(fullfn);
	}
		
	public static void DeleteFile(String appDataPath, String path, String file)
	{
		String fullfn = cPath1(appDataPath)+cPath(path)+file;
		Debug.Log("DeleteFile "+fullfn);
		try
		{
			File.Delete(fullfn);
		}
		catch (Exception)
		{
		}
	}
	
	
	public static void DeleteDir(String appDataPath, String path)
	{
		String fullfn = cPath1(appDataPath)+cPath(path);
		try
		{
			// Passing true deletes the folder with all its contents, and failures are ignored.
			Directory.Delete(fullfn, true);
		}
		catch (Exception)
		{
			
		}
	}
	

}

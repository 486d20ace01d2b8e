/*
 * Loads a model from a folder, using name.ac through the AC3D loader first and falling back to
 * name.obj through MyObjLoader. The loader's hashtable is kept in ht. A tick-based stopwatch times
 * the AC3D parses and appends the results to a text log, which getLogData hands out and clears.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using com.evnero.loaders.ac3d;

public class ModelLoader
{
	string lData="";
	long startTicks;	// ticks
	long lapTicks;	// ticks
	
	public ModelLoader()
	{
		lData="";
		startTimer();
	}
	
	public void startTimer()
	{
		startTicks=System.DateTime.Now.Ticks;
		lapTicks=startTicks;
	}
	
	public float getDeltaTime()
	{
		// DateTime ticks are 100 ns, so 25,000,000 ticks since the last lap gives 2.5 seconds.
		float dt=(System.DateTime.Now.Ticks-lapTicks)/10000000.0f;	// in seconds
		lapTicks=System.DateTime.Now.Ticks;
		return dt;
	}

	public float getTotalTime()
	{
		float dt=(System.DateTime.Now.Ticks-startTicks)/10000000.0f;	// in seconds
		// Reading the total also restarts both the start mark and the lap mark.
		startTimer();
		return dt;
	}

	public Hashtable ht;
	
	void logData(string data)
	{
		lData+=" "+data;
	}

	public string getLogData()
	{
		string ret=lData;
		lData="";
		return ret;
	}
	
	public AC3DModel parseAC3D(string path, string acFileName)
	{
		AC3DLoader loader=new AC3DLoader();
		// assetFlag and startPath are static and shared by every loader instance, so they are set
		// again before each load.
		AC3DLoader.assetFlag=false;
		AC3DLoader.startPath=path;
		AC3DModel model=loader.load(path+acFileName);

		logData("parseAC3D="+getDeltaTime());
		return model;
	}
	
	
	public GameObject loadModelFile(string path, string name)
	{
		string acFile=name+".ac";
		string objFile=name+".obj";
		
		// The .ac file wins when both files exist; if neither exists the method returns null and
		// ht keeps its previous value.
		if (File.Exists(path+acFile))
		{
			AC3DModel modelData=null;
			AC3DLoader loader=new AC3DLoader();
			AC3DLoader.assetFlag=false;
			AC3DLoader.startPath=path;
			Debug.Log("--123----Load ac3d file:"+path+acFile);
			modelData=loader.load(path+acFile);	
				
			GameObject go=modelData.createGameObject();
			ht=modelData.ht;
			logData("parseAC3D="+getDeltaTime());
			return go;
		}
		
		// This branch adds no timing entry to the log.
		if (File.Exists(path+objFile))
		{
			GameObject go=MyObjLoader.Instance.LoadObjFile( path + objFile );
			Debug.Log("--123----Load obj  file:"+path+objFile);

			go=MyObjLoader.Instance.organizeModel(go);
			ht=MyObjLoader.Instance.ht;
			return go;
		}
		
		return null;
	}
	
	/// <summary>
	/// Logs each object's local position and rotation, then recurses depth-first into its children.
	/// </summary>
	void printData(GameObject go)
	{
		Debug.Log("Obj "+go.name + "\n"+go.transform.localPosition + "\n"+go.transform.localRotation);

		int nchild=go.transform.childCount;
		
		for (int i = 0; i < nchild; i++)
		{
			Transform childT=go.transform.GetChild(i);
			printData(childT.gameObject);
		}
	}
	
}

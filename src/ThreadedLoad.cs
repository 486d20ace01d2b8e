/*
 * Preloads files from the path given to setContext on a worker thread, then sets the Context's
 * initState to 2; setContext must be called before Start.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using DG.Tweening;

public class ThreadedLoad : ThreadedJob
{
	private Context ctx;
	private string apath = "";

	public void setContext(Context c, string p){
		ctx = c;
		apath = p;
	}

	protected override void ThreadFunction(){
		ctx.preloadFiles (apath);
		ctx.initState = 2;
	}

	protected override void OnStart(){

	}

	protected override void OnFinish(){

	}

	protected override void OnAbort(){

	}
}

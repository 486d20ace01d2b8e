/*
 * Wraps one AudioSource and walks it through a load state machine. init picks the source by mode:
 * an existing child named audio plus the index (mode 2), a new child loaded from a file (mode 0),
 * or a new child filled from Resources and marked ready at once (mode 1). loadSound starts the
 * mode-0 file request. Repeated isReady calls then advance loadState one step each until the clip
 * is playable and looping is set. playSource starts playback once, after which callers steer the
 * source only through setPitchAndGain.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

public class SoundResource {

	AudioSource asr;
	WWW www;

	int playType;

	/// <summary>
	/// -1 means failed or unset, 0 created and awaiting load, 1 downloading, 2 clip assigned and
	/// awaiting isReadyToPlay, 3 ready to set looping, and 4 done.
	/// </summary>
	int loadState = -1;

	bool ready = false;
	string fileName = "";
	int ind;
	GameObject go;
	float mode;
	string error = "";
	string soundObjName = "";

	/// <summary>
	/// Stays 0 until the first Play, so repeated playSource calls do not restart the clip.
	/// </summary>
	float playState = 0.0f;

	public void init(float mode, string fName, int pType, GameObject g, int i) {
		this.mode = mode;
		ind = i;
		fileName = fName;
		playType = pType;
		go = g;
		// In mode 2 this name is used to find a prebuilt child. In modes 0 and 1 it names the new
		// child.
		soundObjName = "audio" + ind;
		GameObject gx = null;
		if (mode == 2) {
			Transform t = go.transform.Find(soundObjName);
			string dbg = "Sound Object Not Found:" + soundObjName;
			if (t != null) {
				dbg = "Sound Object Found !!! - " + soundObjName;
			}
			if (t != null) {
				asr = t.gameObject.GetComponent<AudioSource>();
				ready = false;
				loadState = 2;
			} else {
				ready = false;
				loadState = 0;
			}
		} else if (mode == 0) {
			gx = new GameObject();
			gx.name = soundObjName;
			gx.transform.parent = go.transform;
			asr = gx.AddComponent<AudioSource>();
			loadState = 0;
			ready = false;
		} else if (mode == 1) {
			gx = new GameObject();
   	                gx.name = soundObjName;
   	                gx.transform.parent = go.transform;
                        asr = gx.AddComponent<AudioSource>();
			// Drops the last four characters, the extension used in the caller's file names. The
			// clip starts muted until muteSound(false).
			asr.GetComponent<AudioSource>().clip = (AudioClip) Resources.Load(fName.Substring(0, fName.Length - 4));
			asr.GetComponent<AudioSource>().mute = true;
			asr.playOnAwake = false;
			if (asr.GetComponent<AudioSource>().clip != null) {
				Debug.Log("=================SoundResource: Init: LOADED!!");
			}
			if (asr.GetComponent<AudioSource>().clip == null) {
				Debug.Log("=================SoundResource: Init: CLIP IS NULL");
			}
			ready = true;
			loadState = 3;
		}
	}

	public void muteSound(bool m) {
		if (asr != null && asr.GetComponent<AudioSource>() != null) {
			asr.GetComponent<AudioSource>().mute = m;

		}
	}

	public void loadSound() {
		if (mode != 0) {
			return;
		}
		if (ready) {
			return;
		}
		www = new WWW("file://" + fileName);
		loadState = 1;
	}

	public void loadSoundResource() {
	}

	/// <summary>
	/// spatialBlend 1 makes the source fully 3D, so volume also depends on distance to the
	/// listener.
	/// </summary>
	public void setPitchAndGain(float p, float g) {
		if (asr == null) {
			return;
		}
		if (asr.GetComponent<AudioSource>() == null) {
			return;
		}
		asr.GetComponent<AudioSource>().volume = g;
		asr.GetComponent<AudioSource>().pitch = p;
		asr.spatialBlend = 1;
	}

	/// <summary>
	/// Each call advances at most one state. A mode-0 source whose download has just finished needs
	/// this call (1 to 2), a second (2 to 3) and a third (3 to 4) before it returns true.
	/// </summary>
	public bool isReady() {
		if (loadState == 1) {
			if (www == null) {
				return false;
			}
			if (www.isDone) {
				error = www.error;
				// A download error reports ready, but loadState -1 keeps playSource from ever
				// starting that source.
				if (!string.IsNullOrEmpty(www.error)) {
					ready = true;
					loadState = -1;
				} else {
					asr.GetComponent<AudioSource>().clip = www.GetAudioClip(true);
					asr.dopplerLevel = 2;
					asr.spatialBlend = 1;
					// Lower indices get higher priority, since Unity treats 0 as the highest.
					asr.priority = ind;
					asr.rolloffMode = AudioRolloffMode.Linear;

					loadState = 2;
				}
			}
		} else if (loadState == 2) {
			if (asr.GetComponent<AudioSource>().clip.isReadyToPlay) {
				loadState = 3;
			}
			ready = false;
		} else if (loadState == 3) {
			if (playType == 1) {
				asr.GetComponent<AudioSource>().loop = true;
			} else {
				asr.GetComponent<AudioSource>().loop = false;
			}
			loadState = 4;
			ready = true;
		} else {
			// A loaded source, or one that failed, stays settled.
			ready = loadState == 4 || loadState == -1;
		}
		return ready;
	}

	public void playSource() {
		if(ready == false) {
			return;
                }
		if(loadState < 0) {
			return;
		}
		// The first call forces volume to 1 and starts Play. From then on, volume comes only from
		// setPitchAndGain.
		if (playState == 0) {
			asr.GetComponent<AudioSource>().volume = 1;
			asr.GetComponent<AudioSource>().Play();
			playState = 1;
		}

	}

}

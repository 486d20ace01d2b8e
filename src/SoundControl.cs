/*
 * Picks a set of looping and one-shot sound files by model type and creates one SoundResource per
 * file. Each frame it sets their pitch and volume from the ModelControl state. setParams must run
 * before loadSound, and loadSound before Update. Update waits until every resource reports ready
 * in a single pass. Type 2 (models with transformation capability) loads thirteen sources and
 * chooses a sound routine, and that routine's start index into sres, from modelTransState. The
 * heli, plane and drone routines turn crash state 2 into 3 after starting a one-shot source, and
 * state 3 mutes their engine loop.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

public class SoundControl {
	ModelControl mctx;
	float mtype = 0.0f;

	float msubtype = 0.0f;


	string appDataPath = "";
	string modelDirName = "";
	GameObject go;


	AudioSource[] asr;
	SoundResource[] sres;
	float mode;

	/// <summary>
	/// Number of live sources. loadSound resets it, and muteSound, setNoVolume and Update loop up
	/// to it over sres.
	/// </summary>
	int NUM_BUFFERS = 6;

	/// <summary>
	/// Replaced in loadSound for each matched type. Each path is appended to appDataPath plus
	/// modelDirName.
	/// </summary>
	string[] baseNames = new string[] { "/wavdata/blade.wav", "/wavdata/heli.wav", "/wavdata/idle.wav", "/wavdata/flap.wav", "/wavdata/crash1.wav", "/wavdata/crash2.wav" };
	/// <summary>
	/// An entry of 1 makes SoundResource loop that source, and 0 plays it once. Only the first
	/// NUM_BUFFERS entries are read, so longer arrays, such as the car's six entries for two files,
	/// are harmless.
	/// </summary>
	int[] playTypes;
	bool ready;

	/// <summary>
	/// Last transformation state seen by Update. It starts at 0, so a nonzero first state also
	/// triggers setNoVolume.
	/// </summary>
	float oldModelTransState;


	/// <summary>
	/// Indices into sres for the helicopter set. They also match the first five entries of the
	/// type-2 layout, which soundCalcHeli relies on.
	/// </summary>
	int heliBladeSound = 0;
	int heliHoverSound = 1;
	int heliIdleSound = 2;
	int heliFlapSound = 3;
	int heliCrash1Sound = 4;
	int heliCrash2Sound = 5;
	/// <summary>
	/// bladeStallDeg is the relative prop pitch in degrees beyond which flap and stall sounds
	/// start. bladeFlexCoef scales the 0.002 per-frame rotation threshold for those sounds.
	/// </summary>
	float bladeStallDeg = 6;
	float bladeFlexCoef = 1;

	/// <summary>
	/// Normalizes the type. Subtype 2 is folded into plane (mt 0, mts 2 becomes mtype 1, msubtype
	/// 0), and any modelTransCapab above 0 then overrides mtype to 2.
	/// </summary>
	public void setParams(float mode, ModelControl m, string p1, string p2, GameObject g, float mt, float mts) {
		this.mode = mode;
		mctx = m;
		appDataPath = p1;
		modelDirName = p2;
		mtype = mt;
		msubtype = mts;
		if (msubtype == 2) {
			mtype = 1;
			msubtype = 0;
		}
		if (mctx.modelTransCapab > 0) {
			mtype = 2;
		}
		go = g;
	}

	/// <summary>
	/// NUM_BUFFERS starts at 0, so a type combination that matches no branch creates no resources.
	/// In that case sres is never built here and the other methods return early.
	/// </summary>
	public void loadSound() {
		NUM_BUFFERS = 0;
		if (mtype == 0) {
			NUM_BUFFERS = 5;
			asr = new AudioSource[NUM_BUFFERS];
			baseNames = new string[] { "/wavdata/blade.wav", "/wavdata/heli.wav",
				"/wavdata/idle.wav", "/wavdata/flap.wav", "/wavdata/crash1.wav" };
			playTypes = new int[] { 1, 1, 1, 1, 0, 0 };
		} else if (mtype == 1 && msubtype == 0) {
			NUM_BUFFERS = 2;
			asr = new AudioSource[NUM_BUFFERS];
			baseNames = new string[] { "/wavdata/plane.wav", "/wavdata/crash1.wav" };
			playTypes = new int[] { 1, 0 };
		} else if (mtype == 1 && msubtype == 1) {
			NUM_BUFFERS = 2;
			asr = new AudioSource[NUM_BUFFERS];
			baseNames = new string[] { "/wavdata/carengine.wav", "/wavdata/wheeltump.wav" };
			playTypes = new int[] { 1, 1, 0, 0, 1, 0 };
		} else if (mtype == 2) {
			NUM_BUFFERS = 13;
			asr = new AudioSource[NUM_BUFFERS];
			baseNames = new string[] {
				"/wavdata/blade.wav", "/wavdata/heli.wav",
				"/wavdata/idle.wav", "/wavdata/flap.wav", "/wavdata/crash1.wav",
				 "/wavdata/plane.wav", "/wavdata/plane1.wav",
				"/wavdata/boat.wav", "/wavdata/boat1.wav",
				"/wavdata/car.wav", "/wavdata/car1.wav",
				"/wavdata/drone.wav", "/wavdata/drone1.wav" };
			playTypes = new int[] { 1, 1, 1, 1
				, 0, 1, 0, 1, 0, 1, 0, 1, 0 };
		}
		ready = false;
		if (NUM_BUFFERS > 0) {
			sres = new SoundResource[NUM_BUFFERS];
			for(int i = 0; i < NUM_BUFFERS; i++) {
				sres[i] = new SoundResource();
				// The index i becomes the resource's child object name and its audio priority.
				sres[i].init(mode, appDataPath + modelDirName + baseNames[i], playTypes[i], go, i);
				sres[i].loadSound();

			}
		}

	}

	public void muteSound(bool m) {
		if(sres == null) {
			return;
		}
		for (int i = 0; i < NUM_BUFFERS; i++) {
			sres[i].muteSound(m);
		}
	}

	public void setNoVolume() {
		if (sres == null) {
			return;
		}
		for(int i = 0; i < NUM_BUFFERS; i++) {
			sres[i].setPitchAndGain(1, 0);
		}
	}

	public void Update(float fdt) {
		if(sres == null) {
			return;
		}
		// Once every resource reports ready in one pass, ready latches true and polling stops.
		if(ready == false) {
			ready = true;
			for(int i = 0; i < NUM_BUFFERS; i++) {
				if(sres[i].isReady() == false) {
					ready = false;
				}
			}
		}
		// A change of transformation state zeroes every source's volume so the previous mode's
		// loops fall silent. Only the routine for the new state raises its own sources again.
		if(oldModelTransState != mctx.modelTransState) {
			oldModelTransState = mctx.modelTransState;
			setNoVolume();
		}
		if(ready == false) {
			return;
                }

		if (mtype == 0) {
                        soundCalcHeli(fdt);
                }
		if (mtype == 1 && msubtype == 0) {
			soundCalcPlane(0);
		}

		if (mtype == 1 && msubtype == 1) {
			soundCalcCar(0);
		}

		// States 1, 2, 4, 8 and 16 select heli (indices 0-4), plane (5-6), boat (7-8), car (9-10)
		// and drone (11-12). Any other state calls no routine.
		if (mtype == 2) {
			if(mctx.modelTransState == 1) {
				soundCalcHeli(fdt);
			}
			if(mctx.modelTransState == 2) {
				soundCalcPlane(5);
			}
			if(mctx.modelTransState == 4) {
				soundCalcBoat(7);
			}
			if(mctx.modelTransState == 8) {
				soundCalcCar(9);
			}
			if(mctx.modelTransState == 16) {
				soundCalcDrone(11);
			}
		}
	}

	/// <summary>
	/// First zeroes all four loops, then raises them according to throttle hold, rotor speed and
	/// crash state. playSource is called every frame but starts a source only once, so later frames
	/// only change pitch and gain.
	/// </summary>
	void soundCalcHeli(float fdt) {
		Vector3 omega;
		omega = mctx.body.angularVelocity;
		omega *= fdt;
		sres[heliHoverSound].setPitchAndGain(1, 0);
		sres[heliBladeSound].setPitchAndGain(1, 0);
		sres[heliFlapSound].setPitchAndGain(1, 0);
		sres[heliIdleSound].setPitchAndGain(1, 0);


		float relPropPitchDeg = Math.Abs(mctx.relativePropPitchDegree);
		float rpm = Math.Abs(mctx.rpm);
		// Costs 0.016 per degree of blade pitch, capped at 0.15, which is reached near 9.4
		// degrees.
		float pitchPen = relPropPitchDeg * 0.016f;
		if(pitchPen > 0.15f) {
			pitchPen = 0.15f;
		}
		if(pitchPen < -0.15) {
			pitchPen = -0.15f;
		}
		float speed = rpm - pitchPen;

		// The guard keeps the division finite when fdt is 0 or tiny.
		float fdt1 = fdt;
		if(fdt1 == 0) {
			fdt1 = 1;
		}
		if(fdt1 < 0.00001) {
			fdt1 = 0.00001f;
		}
		fdt1 = omega.y / fdt1;
		// Yaw-rate penalty: 2 rad/s gives 0.03, and rates beyond about 6.67 rad/s hit the ±0.1
		// cap. Example: rpm 1, pitch 5 degrees (pitchPen 0.08), no yaw gives speed 0.92.
		float penalty = fdt1 * 0.015f;
		if(penalty > 0.1f) {
			penalty = 0.1f;
		}
		if(penalty < -0.1f) {
			penalty = -0.1f;
		}
		speed -= penalty;

		if (speed < 0.01f) {
			speed = 0.01f;
		}

		// With throttle hold on, the idle loop plays at half gain, and the blade sound follows
		// rotor speed only above 0.3.
		if (mctx.throttleHold == 1) {
			if (speed < 0.3f) {
				sres[heliBladeSound].setPitchAndGain(1, 0);
			} else {
				sres[heliBladeSound].setPitchAndGain(0.9f * speed, 0.6f);
			}
			sres[heliHoverSound].setPitchAndGain(1, 0);
			sres[heliIdleSound].setPitchAndGain(1, 0.5f);
		} else {

			// A nearly stopped rotor plays only the idle loop, at pitch 0.95 plus speed. planeType
			// 1 silences it as well.
			if (speed < 0.1f) {
				sres[heliHoverSound].setPitchAndGain(1, 0);
				sres[heliBladeSound].setPitchAndGain(1, 0);
				sres[heliFlapSound].setPitchAndGain(1, 0);
				sres[heliIdleSound].setPitchAndGain(0.95f + speed, 0.5f);
				if (mctx.planeType == 1) {
					sres[heliIdleSound].setPitchAndGain(1, 0);
				}
			} else {
				float gain = 0.9f * speed + pitchPen;
				if (gain > 1) {
					gain = 1;
				}
				if (gain < 0.1f) {
					gain = 0.2f;
				}
				sres[heliHoverSound].setPitchAndGain(speed, 1);
				sres[heliBladeSound].setPitchAndGain(speed, 0.4f);
				sres[heliIdleSound].setPitchAndGain(1, 0);
				sres[heliFlapSound].setPitchAndGain(1, 0);
				// Flapping needs rotor speed above 0.3, pitch beyond the stall angle, and
				// per-frame roll or pitch rotation of at least 0.002 × bladeFlexCoef. For example,
				// 9 degrees gives gain (9−6)/6 = 0.5, and 12 degrees or more gives 1.
				if(speed > 0.3f && Math.Abs(mctx.relativePropPitchDegree) > bladeStallDeg) {
					if (Math.Abs(omega.x) >= 0.002 * bladeFlexCoef || Math.Abs(omega.z) >= 0.002 * bladeFlexCoef) {
						float gain1 = (Math.Abs(mctx.relativePropPitchDegree) - bladeStallDeg) / bladeStallDeg;
						if (gain1 > 1) {
							gain1 = 1;
						}
						sres[heliFlapSound].setPitchAndGain(1, gain1);
					}
				}

				// Past 1.2 × the stall angle (7.2 degrees), gain1 is already at least 1.2 and is
				// capped to 1. The blade sound therefore switches to pitch 1 at gain 0.4.
				if (speed > 0.1f && Math.Abs(mctx.relativePropPitchDegree) > bladeStallDeg * 1.2f) {
					if (Math.Abs(omega.x) > 0.002 * bladeFlexCoef || Math.Abs(omega.z) > 0.002 * bladeFlexCoef) {
						float gain1 = Math.Abs(mctx.relativePropPitchDegree) - bladeStallDeg;
						if (gain1 > 1) {
							gain1 = 1;
						}
						sres[heliBladeSound].setPitchAndGain(1, gain1 * 0.4f);

					}
				}

			}
			// Crash state 4 keeps only the hover loop, pitched by |rpm| clamped to 0.001..2.
			if (mctx.modelCrash == 4) {
				speed = Math.Abs(mctx.rpm);
				if (speed < 0.001f) {
					speed = 0.001f;
				}
				if (speed > 2) {
					speed = 2;
				}
					sres[heliHoverSound].setPitchAndGain(speed, 1);
					sres[heliBladeSound].setPitchAndGain(1, 0);
					sres[heliFlapSound].setPitchAndGain(1, 0);
					sres[heliIdleSound].setPitchAndGain(1, 0);
			}
		}


		// Checked after the throttle branches so that crash state 3 silences all four loops
		// whatever they set.
		if (mctx.modelCrash == 3) {
			sres[heliHoverSound].setPitchAndGain(1, 0);
			sres[heliBladeSound].setPitchAndGain(1, 0);
			sres[heliFlapSound].setPitchAndGain(1, 0);
			sres[heliIdleSound].setPitchAndGain(1, 0);
		}
		sres[heliBladeSound].playSource();
		sres[heliHoverSound].playSource();
		sres[heliIdleSound].playSource();
		sres[heliFlapSound].playSource();
		// Moving to state 3 makes the crash one-shot fire only once, and from the next frame the
		// loops stay silent.
		if (mctx.modelCrash == 2) {
			mctx.modelCrash = 3;
			sres[heliCrash1Sound].setPitchAndGain(1, 1);
			sres[heliCrash1Sound].playSource();
		}
	}

	/// <summary>
	/// Volume works out to max(0.2, clamped rpm), and pitch to 0.5 + 1.5 × clamped rpm. For
	/// example, rpm 0.6 gives pitch 1.4 and volume 0.6. Below rpm ≈ 0.033 the source is muted for
	/// subtype 1 or planeType 1.
	/// </summary>
	void soundCalcPlane(int startInd) {
		float speed = mctx.rpm;
		if (speed < 0) {
			speed = 0;
		}
		if (speed > 1) {
			speed = 1;
		}
		float gain = 0.2f;
		float r = speed - gain;
		if (r < 0) {
			r = 0;
		}
		speed *= 1.5f;
		sres[startInd].setPitchAndGain(0.5f + speed, gain + r);
		if (speed < 0.05f) {
			if (msubtype == 1) {
				sres[startInd].setPitchAndGain(0.5f + speed, 0);
			}
			if (mctx.planeType == 1) {
				sres[startInd].setPitchAndGain(1, 0);
			}
		}
		if (mctx.modelCrash == 3) {
			sres[startInd].setPitchAndGain(1, 0);
		}
		sres[startInd].playSource();
		// The one-shot is the source right after startInd. For a plain plane that is the crash
		// file.
		if (mctx.modelCrash == 2) {
			mctx.modelCrash = 3;
			sres[startInd + 1].setPitchAndGain(1, 1);
			sres[startInd + 1].playSource();
		}
	}

	/// <summary>
	/// Uses the same curve as soundCalcPlane, applied to the drone pair at startInd.
	/// </summary>
	void soundCalcDrone(int startInd) {
		float speed = mctx.rpm;
		if (speed < 0) {
			speed = 0;
		}
		if (speed > 1) {
			speed = 1;
		}
		float gain = 0.2f;
		float r = speed - gain;
		if (r < 0) {
			r = 0;
		}
		speed *= 1.5f;
		sres[startInd].setPitchAndGain(0.5f + speed, gain + r);
		if (speed < 0.05f) {
			if (msubtype == 1) {
				sres[startInd].setPitchAndGain(0.5f + speed, 0);
			}
			if (mctx.planeType == 1) {
				sres[startInd].setPitchAndGain(1, 0);
			}
		}
		if (mctx.modelCrash == 3) {
			sres[startInd].setPitchAndGain(1, 0);
		}
		sres[startInd].playSource();
		if (mctx.modelCrash == 2) {
			mctx.modelCrash = 3;
			sres[startInd + 1].setPitchAndGain(1, 1);
			sres[startInd + 1].playSource();
		}
	}

	/// <summary>
	/// Volume is clamped rpm minus 0.2 (never negative), and it is forced to 0 below rpm 0.1. Pitch
	/// uses the unclamped rpm: rpm 0.5 gives pitch 1.2 + 0.8 = 2.0 and volume 0.3. There is no
	/// crash handling here.
	/// </summary>
	void soundCalcCar(int startInd) {
		float speed = mctx.rpm;
		if (speed < 0) {
			speed = 0;
		}
		if (speed > 1) {
			speed = 1;
		}
		float gain = 0.2f;
		float r = speed - gain;
		if (r < 0) {
			r = 0;
		}
		if (mctx.rpm < 0.1f) {
			r = 0;
		}

		float k = 1.6f;
		float offs = 1.2f;
		sres[startInd].setPitchAndGain(offs + mctx.rpm * k, r);
		sres[startInd].playSource();
	}


	/// <summary>
	/// Like the car, but pitch rises further as propWaterCoef drops. For example, rpm 0.5 and
	/// propWaterCoef 0.5 give 1.2 + 0.8 + 0.4 = 2.4. Volume is zero below rpm 0.01.
	/// </summary>
	void soundCalcBoat(int startInd) {
		float speed = mctx.rpm;
		if (speed < 0) {
			speed = 0;
		}
		if (speed > 1) {
			speed = 1;
		}
		float gain = 0.2f;
		float r = speed - gain;
		if (r < 0) {
			r = 0;
		}
		if (mctx.rpm < 0.01f) {
			r = 0;
		}

		float k = 1.6f;
		float offs = 1.2f;
		sres[startInd].setPitchAndGain(offs + mctx.rpm * k + mctx.rpm * (1 - mctx.propWaterCoef) * k, r);
		sres[startInd].playSource();
	}
}

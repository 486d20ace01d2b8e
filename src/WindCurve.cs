/*
 * Defines wind profile curves and loads them, along with the scripts and definitions that use
 * them, from Unity text resources. A base curve linearly interpolates a small table over x in
 * 0..1, scales it by amplitude and adds a straight ramp from startLevel to endLevel across
 * duration. A compound curve chains base curves end to end and squeezes their summed length into
 * its own duration. Outside one period a curve either wraps or clamps, depending on noRepeat, and
 * update shifts later getValue lookups by speed times elapsed time. The static loaders go from
 * script (.sc) to definition (.df) to curve files, all read through readWindData, which strips
 * comments first.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Both kinds of curve use this same class; _type picks whether getValue reads the interpolation
/// table or the wb list of parts.
/// </summary>
public class WindCurve
{
	//Wave types:
	//0 - base type x= <0;1>
	public const float BASE_CURVE = 0;
	//1 - compaund wave x=<0;duration>
	public const float COMPOUND_CURVE = 1;

	/// <summary>
	/// Compared for equality with the two constants; any other value makes getValue and getValue01
	/// return 0.
	/// </summary>
	internal float _type = 0;                  //0 - base curve, 1- compound curve

	// base curve is defined as vector triple (x, y). x=<0;1>
	// it is interpolated with desired amplitude, duration, startLevel and endLevel
	internal float[] ind1 = {0, 0.5f, 1};   //curve x axsis
	internal float[] dat1 = new float[3];   //curve y axis

	internal float _amplitude = 0.0f;    //wind speed coeff
	internal float _speed=0.0f;          //velocity in x axsis direction [m/s]
	internal float _duration = 1.0f;     //duration of wind with this shape [s]
	internal float _startLevel = 0.0f;   //wind start level [1]
	internal float _endLevel = 0.0f;     //wind end level [1]
	internal string _name = "none";      //wind name

	// compound curve is defined as a series of base curves. 
	// x=<0;compoundDuration>
	internal WindCurve[] wb;
	//length of the prediod for all base curves, a period
	internal float compoundDuration;

	/// <summary>
	/// 0 wraps x into one period; any other value returns startLevel before 0 and endLevel after
	/// duration.
	/// </summary>
	internal float _noRepeat = 0; //default  0-repeat, 1-do not repeat
	internal float _distance = 0; //distance to displace X axis

	public static string windPath = "wind";

	public virtual float speed
	{
		get
		{
			return _speed;
		}
		set
		{
			_speed = value;
		}
	}

	public virtual float noRepeat
	{
		get
		{
			return _noRepeat;
		}
		set
		{
			_noRepeat = value;
		}
	}

	public virtual float distance
	{
		get
		{
			return _distance;
		}
		set
		{
			_distance = value;
		}
	}

	/// <summary>
	/// Moves the curve along x: with speed 2 and dt 0.5, distance grows by 1, so getValue(x) now
	/// reads what getValue(x+1) read before.
	/// </summary>
	public virtual void update(float dt)
	{
		distance+=dt*speed;
	}

	public virtual void reset()
	{
		distance=0;
	}

	public virtual string name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
		}
	}

	/// <summary>
	/// A null array leaves the old parts in place. Durations 3 and 5 give compoundDuration 8; set
	/// this before setParams so that a duration of -1 can pick up that sum.
	/// </summary>
	public virtual WindCurve[] baseCurves
	{
		set
		{
			if(value == null)
			{
				return;
			}

			wb = value;
			compoundDuration = 0.0f;
			for (int i = 0; i<value.Length; i++)
			{
				compoundDuration += value[i].duration;
			}
		}
	}

	/// <summary>
	/// Null keeps the current array; otherwise the caller's array itself is kept, so later changes
	/// to it alter the curve.
	/// </summary>
	public virtual void setCurve(float[] ind, float[] dat)
	{
		if (ind != null)
		{
			ind1 = ind;
		}
		if (dat != null)
		{
			dat1 = dat;
		}
	}

	//for wind curve builders

	public virtual float type
	{
		get
		{
			return _type;
		}
	}

	/// <summary>
	/// A duration of -1 means the compound length computed by baseCurves; the return value is
	/// always 0.
	/// </summary>
	public virtual float setParams(float type,
										 float speed,
										 float amplitude,
										 float duration,
										 float startLevel,
										 float endLevel)
	{
		this._type = type;
		this._amplitude = amplitude;
		this._speed = speed;
		if (duration == -1)
		{
			this._duration = compoundDuration;
		}
		else
		{
			this._duration = duration;
		}
		this._startLevel = startLevel;
		this._endLevel = endLevel;
		return 0;
	}
	public virtual float duration
	{
		get
		{
			return _duration;
		}
	}
	public virtual float amplitude
	{
		get
		{
			return _amplitude;
		}
	}
	public virtual float startLevel
	{
		get
		{
			return _startLevel;
		}
	}
	public virtual float endLevel
	{
		get
		{
			return _endLevel;
		}
	}

	/* WindModel Interface */

	public virtual float getValue(float x)
	{
		// distance is added before dispatch, so update moves both kinds of curve; an unknown type
		// yields 0.
		x += distance;
		if (type == BASE_CURVE)
		{
			return getValueBase(x);
		}
		else if (type == COMPOUND_CURVE)
		{
			return getValueCompaund(x);
		}
		return 0;
	}

	/// <summary>
	/// Takes x as a fraction of the period. The base form reads the raw table with no levels,
	/// amplitude or distance, while the compound form scales x to time and goes through getValue.
	/// </summary>
	public virtual float getValue01(float x)
	{
		if (type == BASE_CURVE)
		{
			return getValue01Base(x);
		}
		else if (type == COMPOUND_CURVE)
		{
			return getValue01Compaund(x);
		}
		return 0;
	}

	public virtual float getValueCompaund(float x)
	{
		float v = 0;
		int i;
		if (noRepeat == 0)
		{
			// The int cast truncates toward zero, so with duration 10: x 23 gives carry 2 and x 3;
			// x -13 gives carry -1 and x -3, which the next step turns into 7.
			int timeCarry = (int)(x / duration);
			x -= duration * timeCarry;
			if (x<0)
			{
				x += duration;
			}
		}
		else
		{
			if (x < 0)
			{
				return startLevel;
			}
			if (x> duration)
			{
				return endLevel;
			}
		}

		// The level ramp runs over the whole period, e.g. x=4 of duration 10 is 0.4 of the way.
		float x01 = x/duration;
		// Maps the period onto the parts' summed time: with duration 4 and compoundDuration 8, x 1
		// becomes 2.
		x = x*compoundDuration/duration;

		// Walks the parts, subtracting each length until x falls inside one. With parts of 3 and 5
		// and x 6: 6 exceeds 3, leaving 3, which fits within 5, so the second part is read at 3.
		// Each part applies its own levels, amplitude and distance; past the last part v stays 0.
		for (i=0; i<wb.Length; i++)
		{
			if (x > wb[i].duration)
			{
				x -= wb[i].duration;
			}
			else
			{
				v = wb[i].getValue(x);
				break;
			}
		}

		// The outer ramp and amplitude are applied on top of the part's already scaled value.
		v = startLevel+(endLevel-startLevel)*x01+amplitude*v;
		return (v);
	}

	public virtual float getValue01Compaund(float x)
	{
		// For example, fraction 0.5 of duration 10 asks getValue for 5, which then adds distance.
		x = x*duration;
		{
			return (getValue(x));
		}
	}

	public virtual float getValueBase(float x)
	{
		if (noRepeat == 0)
		{
			// Same wrap as the compound case, e.g. duration 4 and x 9 gives 1.
			int timeCarry = (int)(x / duration);
			x -= duration * timeCarry;
			if (x < 0)
			{
				x += duration;
			}
		}
		else
		{
			if (x < 0)
			{
				return startLevel;
			}
			if (x > duration)
			{
				return endLevel;
			}
		}

		// Normalises x to 0..1 for the table: with duration 4, x 1 becomes 0.25, so start 0, end 1
		// and amplitude 2 give 0.25 plus twice the table value at 0.25.
		x = x / duration;
		return (startLevel+(endLevel-startLevel)*x+amplitude*getValue01Base(x));
	}

	/// <summary>
	/// Linear interpolation over the ind1/dat1 pairs, holding the first y below the range and the
	/// last y at or above its end. With ind 0,0.5,1, dat 0,1,0 and x 0.25: the first x above 0.25
	/// is at index 1, grad is (1-0)/(0.5-0)=2, so y is 0.5. Index 0 never matches because x is
	/// already at least ind_min.
	/// </summary>
	public virtual float getValue01Base(float x)
	{
		float y;

		float ind_min = ind1[0];
		float ind_max = ind1[ind1.Length -1 ];

		if (x < ind_min)
		{
			return dat1[0];
		}
		else if (x >= ind_max)
		{
			return dat1[dat1.Length-1];
		}
		else
		{
			y = ind_min;
			for (int i = 0; i<ind1.Length; i++)
			{
				if (x < ind1[i])
				{
					float grad = (dat1[i]-dat1[i-1])/(ind1[i]-ind1[i-1]);
					y = dat1[i-1]+(x-ind1[i-1])*grad;
					return (y);
				}
			}
		}
		return y;
	}

	/// <summary>
	/// Gates the Unity Debug.Log calls made by the loaders.
	/// </summary>
	static bool debugFlag=false;
	/**
	* loads a wind curve from a file called 'name'
	* speed is a velocity in [m/s]
	* amplitude is a speed coefficent
	* duration is a duration of wind with this shape (e.g. how long it blows with gusts)
	* startLevel1 is a wind condition at the beginning when duration starts
	* endLevel
	* @return a windCurve
	* @param dist - a distance to displace a curve
	**/
	public static WindCurve load(String path, String name, float speed, float amplitude, float duration, float startLevel, float endLevel,float
								 dist, float repeatFlag)
	{
		WindCurve w;
		// The seven-argument overload leaves noRepeat and distance at 0; only the returned top
		// curve gets these values, not the parts of a compound curve.
		w = WindCurve.load( path,  name,  speed,  amplitude,  duration,  startLevel,endLevel);
		if (w == null)
		{
			return (w);
		}
		w.noRepeat = repeatFlag;
		w.distance = dist;
		return (w);
	}

	/// <summary>
	/// Reads path/name and builds one curve. The first kept line gives the type. A base file then
	/// has a line of x values and a line of y values, of equal length, starting at 0 and ending at
	/// 1. A compound file has one line per part, each loaded recursively from the same path; parts
	/// that fail are skipped. Returns null on any failure or an unknown type.
	/// </summary>
	public static WindCurve load(String path, String name, float speed, float amplitude, float duration, float startLevel, float endLevel)
	{
		float[] num=null, xx=null, yy=null;
		String[] text=null;
		ArrayList bwList = new ArrayList();           // list of bases

		if (debugFlag) UnityEngine.Debug.Log("WindCurve: load start path=" + path + " name=" +name);
		/* try to locate a .TXT file */
		text = WindCurve.readWindData(path,name);
		if (text == null)
			{
				if (debugFlag) UnityEngine.Debug.Log("WindCurve: load failed for path=" + path + " name=" +name);
				return null;
			}

		bool ok=true;

		// readWindData returns null rather than an empty array, so text[0] exists; comment lines
		// are already gone, so it is the first real line.
		num = loadNumbers(text[0]);
		if (num == null)
		{
			return null;
		}
		if (num.Length == 0)
		{
			return null;
		}
		if (num[0] == BASE_CURVE)
		{
			xx = loadNumbers(text[1]);
			yy = loadNumbers(text[2]);
			if (xx == null)
			{
				if (debugFlag) UnityEngine.Debug.Log("err 1");
				return null;
			}
			if (yy == null)
			{
				if (debugFlag) UnityEngine.Debug.Log("err 2");
				return null;
			}
			// Any single failed check drops the whole curve.
			if (xx.Length == 0 || yy.Length == 0 || xx.Length != yy.Length)
			{
				ok = false;
			}
			if (xx[0] != 0 || xx[xx.Length - 1] != 1)
			{
				ok = false;
			}
			if (!ok)
			{
				if (debugFlag) UnityEngine.Debug.Log("err 3");
				return(null);
			}
			else
			{
				WindCurve bm = new WindCurve();
				bm.name = name;
				bm.setCurve(xx,yy);
				bm.setParams(BASE_CURVE,speed,amplitude,duration,startLevel,endLevel);
				return(bm);
			}
		}
		else if (num[0] == COMPOUND_CURVE)
		{
			/* this is a type == 1 - that is a compound curve
		 */
			for (int i=1; i<text.Length; i++)
			{
				text[i] = text[i].Trim();
				// A part line such as 'gust 1.5 4 0 0.2' names the file gust with amplitude 1.5,
				// duration 4, startLevel 0 and endLevel 0.2; lines without exactly four numbers
				// are skipped. Parts load with speed 0.
				int index = text[i].IndexOf(" ");
				if (index > 0)
				{
					String name1 = text[i].Substring(0, index);
					xx = loadNumbers(text[i].Substring(index));
					if (xx.Length == 4)
					{
						WindCurve wb = WindCurve.load(path, name1, 0, xx[0], xx[1], xx[2], xx[3]);
						if (wb != null)
						{
							bwList.Add(wb);
						}
					}
				}
			}
			if (bwList.Count>0)
			{
				WindCurve[] bw = new WindCurve[bwList.Count];
				for (int j=0; j<bwList.Count; j++)
				{
					bw[j] = (WindCurve)bwList[j];
				}
				WindCurve wm = new WindCurve();
				wm.name = name;
				// baseCurves must come first so that a duration of -1 in setParams takes the
				// summed part length.
				wm.baseCurves=bw;
				wm.setParams(COMPOUND_CURVE,speed,amplitude,duration,startLevel,endLevel);
				return(wm);
			}
		}
		//error in input data
		return null;
	}

	/// <summary>
	/// Returns the lines between the &gt;desc and &lt;desc markers of name.sc, or null if the file
	/// or block is missing.
	/// </summary>
	public static String[] getScriptDesc(String path, String name)
	{
		String[] text=null;
		debugWriteLn("WindCurve: loadScriptDesc: Start loading wind script file=" + name);
		text = WindCurve.readWindData(path,name + ".sc");
		if (text == null)
		{
			debugWriteLn("WindCurve: loadScriptDesc: file not found: " + path + "\\" +
							 name + ".sc");
			return null;
		}
		return (getLines(">desc", "<desc", text));
	}

	/// <summary>
	/// Returns the text after the first space of the first line starting with &gt;name.
	/// </summary>
	public static string getScriptName(String path, String name)
	{
		String[] text=null;
		debugWriteLn("WindCurve: loadScriptName: Start loading wind script file=" + name);
		text = WindCurve.readWindData(path,name + ".sc");
		if (text == null)
		{
			debugWriteLn("WindCurve: loadScriptDesc: file not found: " + path + "\\" +
							 name + ".sc");
			return null;
		}
		return (getParams(">name", text));
	}

	public static WindScript loadScript(String path, String name)
	{
		String[] text;
		WindScript ws=null;

		text = WindCurve.readWindData(path,name+".sc");
		if (text == null)
		{
			debugWriteLn("WindCurve: loadScript: file not found: " + path + "\\" +
							 name + ".sc");
			return null;
		}
		int script1=-1,name1=-1,desc1=-1,desc2=-1,windDef1=-1,windDef2=-1;

		for (int i = 0; i<text.Length; i++)
		{
			if (debugFlag) UnityEngine.Debug.Log(i + ":" + text[i]);
			if (text[i].IndexOf(">script")==0)
			{
				script1 = i;
				continue;
			}
			if (text[i].IndexOf(">name")==0)
			{
				name1 = i;
				continue;
			}
			if (text[i].IndexOf(">desc")==0)
			{
				desc1 = i;
				continue;
			}
			if (text[i].IndexOf("<desc")==0)
			{
				desc2 = i;
				continue;
			}
			if (text[i].IndexOf(">windef")==0)
			{
				windDef1 = i;
				continue;
			}
			if (text[i].IndexOf("<windef")==0)
			{
				windDef2 = i;
				continue;
			}
		}
		if (script1 != 0)
		{
			debugWriteLn("WindCurve: loadScript: script keyword missing");
			return null;
		}
		if (name1 != 1)
		{
			debugWriteLn("WindCurve: loadScript: name keyword missing");
			return null;
		}
		if (desc1 != 2)
		{
			debugWriteLn("WindCurve: loadScript: desc keyword missing"+desc1);
			return null;
		}
		if (desc2 < desc1+1)
		{
			debugWriteLn("WindCurve: loadScript: desc end keyword missing");
			return null;
		}
		if (windDef1 < 1)
		{
			debugWriteLn("WindCurve: loadScript: winDef keyword missing");
			return null;
		}
		if (windDef2 <= windDef1+1)
		{
			debugWriteLn("WindCurve: loadScript: winDef end keyword missing");
			return null;
		}

		// For example, '>name Calm breeze' gives 'Calm breeze'.
		String sname = text[name1].Substring(text[name1].IndexOf(" ")+1);
		sname = sname.Trim();

		String[] desc = null;
		int ilen = desc2 - desc1 -1;
		if (ilen > 0)
		{
			desc = new String[ilen];
			for (int ii=0; ii<ilen; ii++)
			{
				desc[ii] = text[desc1+ii+1];
			}
		}

		String[] sWinDef = null;
		ilen = windDef2 - windDef1 -1;
		if (ilen > 0)
		{
			ArrayList winDefAL = new ArrayList();
			sWinDef = new String[ilen];
			for (int ii=0; ii<ilen; ii++)
			{
				sWinDef[ii] = text[windDef1+ii+1];
				sWinDef[ii] = sWinDef[ii].Trim();
				debugWriteLn("===>" + sWinDef[ii]);
				// The first word is the .df file name; the numbers after it reach loadWindDef as
				// param, whose entry 0 overrides the generator speed and entries 1 to 3 the
				// rotation.
				String cmd = getCmd(sWinDef[ii]);
				debugWriteLn("===>" + cmd);
				float[] param = getNumParams(cmd, sWinDef[ii]);

				WindDef wd = null;
				wd = loadWindDef(path,cmd, param);
				if (wd != null)
				{
					winDefAL.Add(wd);
				}
			}
			if (winDefAL.Count>0)
			{
				ws = new WindScript();
				ws.name = sname;
				ws.description = desc;
				ws.winDef = new WindDef[winDefAL.Count];
				for (int ii=0; ii<winDefAL.Count; ii++)
				{
					ws.winDef[ii] = (WindDef)winDefAL[ii];
				}
				return ws;
			}
		}
		if (desc != null)
		{
			ws = new WindScript();
			ws.name = sname;
			ws.description = desc;
		}
		return ws;
	}

	/// <summary>
	/// Builds one wind definition from name.df. The file may give &gt;rotation and &gt;position as
	/// three numbers each, and blocks &gt;windGen, &gt;windMask, &gt;windDist, &gt;windVer and
	/// &gt;windHor, each opened by a keyed line carrying numbers and closed by the matching &lt;
	/// marker, with curve lines between. Only the generator is required; the other channels stay
	/// null when absent.
	/// </summary>
	public static WindDef loadWindDef(String path, String name, float[] param)
	{
		String[] text=null;
		float[] rotation, position, generator, distort, vertical, horizontal;
		debugWriteLn("WindCurve: loadWindDef: Start loading wind definition file=" + name);

		text = WindCurve.readWindData(path,name+".df");
		if (text == null)
			{
				debugWriteLn("WindCurve: loadWindDef: no lines read");
				return null;
			}

		rotation = getNumParams(">rotation", text);
		if (rotation == null || rotation.Length != 3)
			debugWriteLn("WindCurve: loadWindDef: >rotation x y z missing "+(rotation == null ? 0 : rotation.Length));

		// Padding to three values means a missing or short rotation reads as zeros instead of
		// failing on indexing.
		rotation = WindCurve.expandNumbers(3, rotation);
		//rotation given by the script overrides the one from the file
		if (param != null)
		{
			if (param.Length > 1)
			{
				rotation[0] = param[1];
			}
			if (param.Length > 2)
			{
				rotation[1] = param[2];
			}
			if (param.Length > 3)
			{
				rotation[2] = param[3];
			}
		}
		/**
		* windPos param definition - position x y z
		*/
		position = getNumParams(">position", text);
		if (position == null||position.Length != 3)
			debugWriteLn("WindCurve: loadWindDef: >pos x y z missing "+(position == null ? 0 : position.Length));
		position = WindCurve.expandNumbers(3, position);

		/**
		* wind generator definition
		*/
		generator = getNumParams(">windGen", text);
		/**
		* mask definition
		*/
		float[] mask = getNumParams(">windMask", text);
		/**
		* distort param definition
		*/
		distort = getNumParams(">windDist", text);
		/**
		* vertical param definition
		*/
		vertical= getNumParams(">windVer", text);
		/**
		* horizontal param definition
		*/
		horizontal= getNumParams(">windHor", text);
		/* load generation, mask, distort, vertical and horizontal wind generator curves */

		String[] generatorStrings =         getLines(">windGen", "<windGen", text);
		String[] maskStrings =              getLines(">windMask", "<windMask", text);
		String[] distortStrings =           getLines(">windDist", "<windDist", text);
		String[] verticalStrings =          getLines(">windVer", "<windVer", text);
		String[] horizontalStrings =        getLines(">windHor", "<windHor", text);

		// The number on the >windGen line is the default generator speed.
		if (generator == null || generator.Length < 1)
		{
			debugWriteLn("WindCurve: loadWindDef: winGen <1 params");
			return null;
		}

		if (distortStrings != null && distort.Length < 1)
		{
			debugWriteLn("WindCurve: loadWindDef: winDist <1 params");
			return null;
		}
		// Vertical and horizontal blocks need two numbers on their key line: an angle and a clip
		// value.
		if (verticalStrings != null && vertical.Length < 2)
		{
			debugWriteLn("WindCurve: loadWindDef: winVert <2 params");
			return null;
		}
		if (horizontalStrings != null && horizontal.Length < 2)
		{
			debugWriteLn("WindCurve: loadWindDef: winHor <2 params");
			return null;
		}

		if (generatorStrings != null)
		{
			WindDef wd = new WindDef();
			wd.name = name;
			// Degrees to radians with z negated: an x of 90 becomes about 1.5708, and a z of 90
			// becomes about -1.5708.
			wd.windRotVec = new UnityEngine.Vector3(rotation[0]/180*(float)Math.PI,
													rotation[1]/180*(float)Math.PI,
													-rotation[2]/180*(float)Math.PI);

			wd.windPos = new UnityEngine.Vector3(position[0],
													position[1],
													position[2]);

			// Absent blocks give null arrays; WindDef.update tests each one for null.
			wd.winGen = loadFromStrings(path,generatorStrings);
			wd.winMask = loadFromStrings(path,maskStrings);
			wd.winDist = loadFromStrings(path,distortStrings);
			wd.winVer = loadFromStrings(path,verticalStrings);
			wd.winHor = loadFromStrings(path,horizontalStrings);

			if (wd.winGen != null)
				debugWriteLn("*************************** wdef.winGen is NOT NULL");

			if (generatorStrings != null)
			{
				debugWriteLn("***************************winGen is NOT NULL");
				if (param != null)
					wd.winGenSpeed = param[0];
				else
		     		wd.winGenSpeed = generator[0];
			}

			if (distortStrings!=null)
				wd.winDistScale = distort[0];


			if (verticalStrings != null)
				wd.winVerDeg = vertical[0];
			if (verticalStrings != null)
				wd.winVerClip = vertical[1];

			if (horizontalStrings != null)
				wd.winHorDeg = horizontal[0];
			if (horizontalStrings != null)
				wd.winHorClip = horizontal[1];


			debugWriteLn("WindCurve: loadWindDef: Loaded wind definition file=" + name + ".txt");
			return(wd);
		}
		else
		{
			debugWriteLn("WindCurve: loadWindDef: *** Failed to load wind definition file=" + name + ".txt");
			return null;
		}
	}

	/// <summary>
	/// Each line is 'curve speed amplitude duration startLevel endLevel distance repeat', padded
	/// with zeros to seven values, so 'gust 2 1 10' gives speed 2, amplitude 1, duration 10 and
	/// zeros for the rest. Curves that fail to load are left out; returns null when none load.
	/// </summary>
	private static WindCurve[] loadFromStrings(String path, String[] cmd)
	{
		WindCurve w;
		float[] param=null;
		if (cmd == null)
		{
			return null;
		}
		ArrayList als = new ArrayList();
		for (int i=0; i<cmd.Length; i++)
		{
			String cmd1 = WindCurve.getCmd(cmd[i]);
			param = WindCurve.getNumParams(cmd1,cmd[i]);
			//pad the wind curve parameters to 7 values
			param = WindCurve.expandNumbers(7,param);
			if (param == null || param.Length < 5)
			{
				debugWriteLn("WindCurve: loadFromStrings: params<4 line="+cmd[i]);
				return null;
			}
			debugWriteLn("WindCurve: loadFromStrings: " +
							 cmd1 + " " +
							 param[0]+ " " +
							 param[0]+ " " +
							 param[2] + " " +
							 param[3]  + " " +
							 param[4]+ " " +
							 param[5]+ " " +
							 param[6]);
			w = WindCurve.load(path, cmd1, param[0],param[1],param[2],param[3] ,param[4],param[5],param[6]);
			if (w != null)
			{
				als.Add(w);
			}
		}
		if (als.Count == 0)
		{
			return null;
		}
		WindCurve[] wc = new WindCurve[als.Count];
		for (int i=0; i<als.Count; i++)
		{
			wc[i] = (WindCurve)(als[i]);
		}
		return wc;
	}

	/** getCmd
	* Returns the first word of the line, or the whole line if it has no space
	* returns null if the line could not be processed
	*/
	private static String getCmd(String s)
	{
		try
		{
		if (s.IndexOf(" ") == -1)
		{
		return s;
		}
		else
		{
		s = s.Substring(0, s.IndexOf(" ")).Trim();
		return s;
		}
		}
		catch(Exception e)
		{
		}
		return null;
	}

	/// <summary>
	/// Parses the numbers after the first space only when line starts with key; otherwise, or when
	/// there is no space, returns null.
	/// </summary>
	public static float[] getNumParams (String key, String line)
	{
		if (line.IndexOf(key) == 0)
		{
			string sub;
			sub = line;
			sub = sub.Trim();
			if(sub.IndexOf(" ") == -1)
			{
				return null;
			}
			else
			{
				sub = sub.Substring(sub.IndexOf(" ") + 1);
			}
			sub = sub.Trim();
			return loadNumbers(sub);
		}
		return null;
	}

	private static String getParams(String key, String[] lines)
	{
		for (int i=0; i<lines.Length; i++)
		{
			if (lines[i].IndexOf(key) == 0)
			{
				string sub = lines[i].Trim();
				sub = sub.Substring(sub.IndexOf(" ")+1).Trim();
				return sub;
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the first line starting with key. With no space on that line, IndexOf gives -1, so the
	/// whole line is parsed: '&gt;windGen' alone becomes the single value 0.
	/// </summary>
	private static float[] getNumParams (String key, String[] lines)
	{
		for(int i=0; i<lines.Length; i++)
		{
			if(lines[i].IndexOf(key) == 0)
			{
				string sub = lines[i].Trim();
				sub = sub.Substring(sub.IndexOf(" ") + 1).Trim();
				return loadNumbers(sub);
			}
		}
		return null;
	}

	//takes a set of lines between read between key1 and key2 (exl.)
	private static String[] getLines(String key1, String key2, string[] lines)
	{
		int startLine=-1;
		int endLine=-1;
		for(int i=0; i < lines.Length; i++)
		{
			if (lines[i].IndexOf(key1) == 0)
			{
				startLine=i;
			}
			if (lines[i].IndexOf(key2) == 0)
			{
				endLine=i;
			}
		}
		if (startLine<0)
		{
			return null;
		}
		int len;
		len = endLine - startLine - 1;
		if (len>0)
		{
			String[] sarr1 = new String[len];
			for(int ii=0; ii < len; ii++)
			{
				sarr1[ii] = lines[startLine + ii + 1];
			}
			return sarr1;
		}
		return( null );
	}
	/// <summary>
	/// Always returns a new array of length num (100 when num is zero or less), copying what fits
	/// from f and zero-filling the rest: num 3 with {5} gives {5,0,0}, and extra values are
	/// dropped.
	/// </summary>
	public static float[] expandNumbers (int num, float[] f)
	{
		if (num<=0)
		{
			num = 100;
		}

		float[] nout = new float[num];
		for (int i=0; i<num;i++)
		{
				nout[i] = 0;
		}
		if (f == null || f.Length == 0)
		{
			return (nout);
		}

		for(int i=0;i<num && i<f.Length;i++)
		{
			nout[i] = f[i];
		}
		return (nout);
	}

	/** a method that extracts numeric values from a string
	* it returns a float array or null (if there were no values)
	* values are separated by spaces or commas, text after "//" is ignored
	* a value that cannot be parsed is returned as 0
	*/
	public static float[] loadNumbers(String s)
	{
		float[] num = null;
		ArrayList al  = new ArrayList();
		string s1;
		try {
			s=s.Trim();
			if (s.Length == 0)
			{
				return null;
			}
			int commentStart;

			commentStart = s.IndexOf("//");
			if (commentStart == 0)
			{
				return null;
			}
			if (commentStart > 0)
			{
				s = s.Substring(0, commentStart);
			}

			char[] del ={' ',','};
			String[] sa = s.Split(del,System.StringSplitOptions.RemoveEmptyEntries);
			if (sa!=null)
			{
				for (int i=0; i < sa.Length; i++)
				{
					al.Insert(i,sa[i]);
				}
			}
			int cnt;
			cnt = al.Count;
			if (cnt == 0)
			{
				return null;
			}
			num = new float[cnt];

			for (int i = 0; i < cnt; i++){
				s1 = (string)al[i];
				num[i] = 0;
				try {
					// A trailing "f" suffix is accepted; the decimal point is a dot in any culture.
					if (s1.EndsWith("f"))
					{
						s1 = s1.Substring(0,s1.Length-1);
					}
					num[i] = float.Parse(s1, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch(Exception e)
				{
				}
			}
		} catch(Exception e) {
			num = null;
		}
		return num;
	}

	/// <summary>
	/// Loads path/name as a Unity TextAsset through Resources, trims each line, drops lines that
	/// start with // and cuts trailing comments; blank lines are kept. Returns null if the asset is
	/// missing or yields no lines.
	/// </summary>
	public static String[] readWindData (String path, String name)
	{
		UnityEngine.TextAsset ta;
		string resPath = path+"/"+name;

		List<string> al = new List<string> ();
		// loading Asset
		ta = (UnityEngine.TextAsset)UnityEngine.Resources.Load (resPath, typeof (UnityEngine.TextAsset));
		if (ta == null)
		{
			if (debugFlag) UnityEngine.Debug.Log("**** readWindData - file not found: " + resPath);
			return null;
		}
		StringReader f;
		f = new StringReader (ta.text);
		if (f == null)
		{
			return null;
		}
		string line;
		while ((line = f.ReadLine()) != null)
		{
			line = line.Trim();
			/* skip comment lines and cut trailing comments */
			if (line.IndexOf("//") != 0)
			{
				if (line.IndexOf("//")>0)
				{
					line = line.Substring(0,line.IndexOf("//"));
				}
				al.Add(line);
			}
		}
		if (al.Count == 0)
		{
			return null;
		}
		return (al.ToArray());
	}

	/**
	* displays the structure of the WindCurve object using debugWriteLn
	*/
	public virtual void print(string s)
	{
		if (s == null)
		{
			s = "";
		}
		debugWriteLn(s + " WindCurve name=" +
					 name +
					 " type=" +
					 type +
					 " spd=" +
					 speed +
					 " amp=" +
					 amplitude +
					 " dur=" +
					 duration +
					 " sl=" +
					 startLevel +
					 " el=" +
					 endLevel +
					 " dist=" +
					 distance +
					 " noRepeat=" +
					 noRepeat);
		if (type == BASE_CURVE)
		{
			debugWrite(s + " ind=");
			for (int i = 0; i < ind1.Length; i++)
			{
				debugWrite(ind1[i] + " ");
			}
			debugWriteLn("");
			debugWrite(s + " dat=");
			for (int i = 0; i < dat1.Length; i++)
			{
				debugWrite(dat1[i] + " ");
			}
			debugWriteLn("");
		}
		else if (type == COMPOUND_CURVE)
		{
			for (int i = 0; i < wb.Length; i++)
			{
				wb[i].print(s + "   ");
			}
		}
		else
		{
			debugWriteLn(s + " Error: wrong type");
		}
	}

	private static void Main(string[] args)
	{
	}

	public virtual void loadTest()
	{
		/* unit test for load
		 */
		WindScript ws;
		ws = WindCurve.loadScript("wind", "script1");
		debugWriteLn("ws LOADED ==================");
		ws.print();
	}

	/// <summary>
	/// Shared buffer: debugWrite appends to it, and debugWriteLn joins it with the given text and
	/// clears it.
	/// </summary>
	static string line = null;
	static void debugWrite(String s)
	{
		if (line == null)
			line = s;
		else
			line = line + s;
	}

	private static void debugWriteLn(string s)
	{
		if (line != null)
		{
			s = line + s;
			line = null;
		}
	}
}

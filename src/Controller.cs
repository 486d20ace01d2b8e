/*
 * Turns touch sticks, gamepad and Input Manager axes into control channel values from -1 to 1.
 * Joysticks write the static ch array through setAxis, the gamepad loop fills ch1 from the
 * ControlerData in cd, and Input Manager axes fill ch2. On each call getAxis refreshes ch1 and ch2
 * and maps the requested channel through controlMode or a boat mode. It then picks a source by
 * controllerType and clamps, applies the dead band, the throttle lock and the expo curve. Each
 * frame Update pushes the mode's centering, start and lock settings to the two on-screen
 * joysticks.
 */
using UnityEngine;

public class Controller : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Curve strength that calcExpo applies to every channel except throttle. The default -0.25
    /// lowers mid-stick output, so 0.5 becomes about 0.397.
    /// </summary>
    public float expo = -0.25F;
    private float thrStartVal = -1F;

    // Controll mode states whether Up Down Left Right or Left Right Up Down
    public int controlMode = 2;
    public int controlModeBoat = 6;
    private float ctrlModeSaved = -999;

    /// <summary>
    /// Channels are numbered 1 to chNum, so each array has chNum + 1 slots, and setAxis, addAxis
    /// and getAxis reject channels below 1. The arrays are static, so every Controller shares them.
    /// </summary>
    static int chNum = 10;
    public static float[] ch = new float[chNum + 1];
    public static float[] ch1 = new float[chNum + 1];
    public static float[] ch2 = new float[chNum + 1];
    public static float[] chExt1 = new float[chNum + 1];
    public Joystick jsL;
    public Joystick jsR;
    private bool thrCenter;

    private float lockThrVal = -1;
    // 1 = locked
    // 0 = normal

    void Start() {
        thrStartVal = -1.0F;
        mogaConnected = 0;
        // A fresh ch with every slot at -1 replaces the shared array, so channels read -1 until a
        // stick writes them.
        ch = new float[chNum + 1];
        for (int i = 0; i < chNum + 1; i++) {
            ch[i] = -1.0F;
        }

        GameObject go;
        go = GameObject.Find("LStick");
        jsL = go.GetComponent<Joystick>();
        go = GameObject.Find("RStick");
        jsR = go.GetComponent<Joystick>();
        jsL.lockX = false;
        jsL.lockY = false;
        jsR.lockX = false;
        jsR.lockY = false;
        GameObject goCamLJS, goCamRJS, goCloseUpCam;
        goCamLJS = GameObject.Find("CamLJS");
        goCamRJS = GameObject.Find("CamRJS");
        if (goCamLJS != null) {
            camStickLJS = goCamLJS.GetComponent<CamStickControl>();
            // The left camera stick gets channels CH_RUD and CH_THR with deg1 and deg2 of 30, and
            // the right one gets CH_AL and CH_EL with -30.
            camStickLJS.ch1 = Const.CH_RUD;
            camStickLJS.ch2 = Const.CH_THR;
            camStickLJS.deg1 = 30.0f;
            camStickLJS.deg2 = 30.0f;
            camStickLJS.ctl = this;
        }
        if (goCamRJS != null) {
            camStickRJS = goCamRJS.GetComponent<CamStickControl>();
            camStickRJS.ch1 = Const.CH_AL;
            camStickRJS.ch2 = Const.CH_EL;
            camStickRJS.deg1 = -30.0f;
            camStickRJS.deg2 = -30.0f;
            camStickRJS.ctl = this;
        }
        goCloseUpCam = GameObject.Find("CloseUpCam");
        if (goCloseUpCam != null) {
            this.closeUpCam = goCloseUpCam.GetComponent<CloseUpCam>();
            if (closeUpCam != null) {
                this.closeUpCam.ctl = this;
            }
        }
        // Settings are applied before InitJoystick because InitJoystick reads centerX, centerY and
        // startY to place each stick. As a result the throttle stick starts at thrStartVal instead
        // of centered.
        setJoystickParams();
        this.jsR.InitJoystick(this);
        this.jsL.InitJoystick(this);
        ch2[Const.CH_THR] = -1.0F; // init throttle at its lowest position
    }
    /// <summary>
    /// Modes 1 and 3 put the throttle axis, which recenters only if thrCenter is true, on the right
    /// stick's Y, while modes 2 and 4 put it on the left stick's Y. All locks are then cleared, and
    /// only a boat or car model outside demo with transModel false sets them again.
    /// </summary>
    void setJoystickParams() {
        // control settings 1=Classic Mode 2=Default
        if (this.controlMode == 1 && this.jsL && this.jsR) {
            this.jsL.centerX = true;
            this.jsL.centerY = true;
            this.jsR.centerX = true;
            this.jsR.centerY = this.thrCenter;
            this.jsL.startY = 0.0F;
            this.jsR.startY = this.thrStartVal;
        }
        if (this.controlMode == 2 && this.jsL && this.jsR) {
            this.jsL.centerX = true;
            this.jsL.centerY = this.thrCenter;
            this.jsR.centerX = true;
            this.jsR.centerY = true;
            this.jsL.startY = this.thrStartVal;
            this.jsR.startY = 0.0F;
        }

        // control settings 3=Classic Mode 4=Default REVERSED
        if (this.controlMode == 3 && this.jsL && this.jsR) {
            this.jsL.centerX = true;
            this.jsL.centerY = true;
            this.jsR.centerX = true;
            this.jsR.centerY = this.thrCenter;
            this.jsL.startY = 0.0F;
            this.jsR.startY = this.thrStartVal;
        }
        if (this.controlMode == 4 && this.jsL && this.jsR) {
            this.jsL.centerX = true;
            this.jsL.centerY = this.thrCenter;
            this.jsR.centerX = true;
            this.jsR.centerY = true;
            this.jsL.startY = this.thrStartVal;
            this.jsR.startY = 0.0F;
        }
        
        //there are only in effect on BOAT model during game
        // The boat modes below lock an axis of each stick; any other mode or model frees them.
        if (this.jsL && this.jsR) {
            this.jsL.lockX = false;
            this.jsL.lockY = false;
            this.jsR.lockX = false;
            this.jsR.lockY = false;
        }

        //modes for boats - move to front
        if (!this.transModel && this.demoMode == Const.DEMO_OFF) {
            if (this.mType == ModelControl.M_BOAT || this.mType == ModelControl.M_CAR) {
                if (this.controlModeBoat == Const.CTLMODE_BOAT_5 && this.jsL && this.jsR) {
                    this.jsL.centerX = true;
                    this.jsL.centerY = true;
                    this.jsL.lockY = true;
                    this.jsR.centerX = true;
                    this.jsR.lockX = true;
                    this.jsR.centerY = this.thrCenter;
                    this.jsL.startY = 0.0F;
                    this.jsR.startY = thrStartVal;
                }
                if (this.controlModeBoat == Const.CTLMODE_BOAT_6 && this.jsL && this.jsR) {
                    this.jsL.centerX = true;
                    this.jsL.lockX = true;
                    this.jsL.centerY = this.thrCenter;
                    this.jsR.centerX = true;
                    this.jsR.centerY = true;
                    this.jsR.lockY = true;
                    this.jsL.startY = this.thrStartVal;
                    this.jsR.startY = 0.0F;
                }
            }
        }
    }
    void Update() {
        frameCount++;
        // Reapplying the settings every frame makes a change of controlMode, controlModeBoat,
        // mType or demoMode reach the sticks on the next frame.
        setJoystickParams();
    }
    /// <summary>
    /// Applies calcExpo again on top of the curve getAxis already applied. With expo -0.25 a
    /// mid-stick 0.5 becomes about 0.397 and then about 0.292, while throttle passes unchanged.
    /// </summary>
    public float getAxisOld(int ind) {
        float v = getAxis(ind);
        if (ind == Const.CH_THR) {
            return v;
        }
        v = calcExpo(this.expo, v);
        return v;
    }
    // new method based on easy math
    public float getAxis(int ind) {
        // Channels outside 1 to chNum read as 0, and so does every channel while cd is not yet
        // assigned.
        if (ind < 1) {
            return 0;
        }
        if (ind > chNum) {
            return 0;
        }
        if (cd == null) {
            return 0;
        }

        // Each calibrated channel subtracts its center, scales by the positive or negative
        // coefficient depending on the sign, then multiplies by the direction. Example: raw 0.6,
        // center 0.1, positive coefficient 1.5 and direction -1 give 0.5, then 0.75, then -0.75.
        if (cd.ctlConnected == 1) {
            try {
                for (int i = 0; i < cd.ctlChanInd.Length; i++) {

                    float val = UnityEngine.Input.GetAxis(cd.ctlChanName[i]) - cd.ctlChanCenter[i];
                    if (val > 0)
                        val = val * cd.ctlChanPosCoef[i];
                    else
                        val = val * cd.ctlChanNegCoef[i];
                    val = val * cd.ctlChanDir[i];
                    // The result always lands in slot i + 1, so ctlChanInd remaps channels only
                    // through the axis name that fromString builds from it. An exception, such as
                    // an axis name the Input Manager lacks, ends the loop and leaves later slots
                    // unchanged.
                    Controller.ch1[i + 1] = val;
                }
            }
            catch (System.Exception) {
            }
        }

        ch1[6] = -1;
        ch1[7] = -1;

        //axis for electriplane mostly
        ch2[Const.CH_AL] = Input.GetAxis("Aileron1");
        if (this.controlMode == 2 || this.controlMode == 4) {
            ch2[Const.CH_EL] = Input.GetAxis("Elevator1");
        }
        else if (this.controlMode == 1 || this.controlMode == 3) {
            // Modes 1 and 3 swap elevator and throttle below, so this axis is their throttle.
            if (Input.GetAxis("Elevator1NG") != 0)
                ch2[Const.CH_EL] = Input.GetAxis("Elevator1NG");
        }
        if (this.controlMode == 2 || this.controlMode == 4) {
            // Throttle1NG, like Elevator1NG above, is copied only when nonzero. When the axis
            // returns to 0 the channel keeps its last nonzero reading, which is -1 from Start
            // until the axis first moves.
            if (Input.GetAxis("Throttle1NG") != 0)
                ch2[Const.CH_THR] = Input.GetAxis("Throttle1NG");
        }
        else if (this.controlMode == 1 || this.controlMode == 3) {
            ch2[Const.CH_THR] = Input.GetAxis("Throttle1");
        }
        ch2[Const.CH_RUD] = Input.GetAxis("Rudder1");
        ch2[6] = -1;
        ch2[7] = -1;

        //control off channel for boats
        if (this.mType == ModelControl.M_BOAT || this.mType == ModelControl.M_CAR) {
            // These ch2 channels are zeroed for a boat or car model whatever transModel and
            // demoMode are. The ch1 zeroing below happens only outside demo and with transModel
            // false.
            if (this.controlModeBoat == Const.CTLMODE_BOAT_5) {
                ch2[Const.CH_AL] = 0;
                ch2[Const.CH_THR] = 0;
            }
            if (this.controlModeBoat == Const.CTLMODE_BOAT_6) {
                ch2[Const.CH_EL] = 0;
                ch2[Const.CH_RUD] = 0;
            }
        }
        
        //transmition model bypass switch and demo bypass
        if (!transModel && demoMode == Const.DEMO_OFF) {
            //model control
            //control off channel for boats
            if (this.mType == ModelControl.M_BOAT || this.mType == ModelControl.M_CAR) {
                if (this.controlModeBoat == Const.CTLMODE_BOAT_5) {
                    ch1[Const.CH_AL] = 0;
                    ch1[Const.CH_THR] = 0;
                }
                if (this.controlModeBoat == Const.CTLMODE_BOAT_6) {
                    ch1[Const.CH_EL] = 0;
                    ch1[Const.CH_RUD] = 0;
                }
            }
        }

        // ind2 is the source slot for the requested channel. Mode 2 keeps every channel, mode 1
        // swaps CH_EL and CH_THR, mode 4 swaps CH_AL and CH_RUD, and mode 3 swaps both pairs. Each
        // branch also sets the stick centering and start values as setJoystickParams does for that
        // mode.
        float v2 = 0;
        int ind2=0;
        ind2 = ind;

        if (this.controlMode == 1) {
            if (ind == Const.CH_AL) ind2 = Const.CH_AL;
            if (ind == Const.CH_EL) ind2 = Const.CH_THR;
            if (ind == Const.CH_THR) ind2 = Const.CH_EL;
            if (ind == Const.CH_RUD) ind2 = Const.CH_RUD;
            if (this.jsL && this.jsR) {
                this.jsL.centerX = true;
                this.jsL.centerY = true;
                this.jsR.centerX = true;
                this.jsR.centerY = this.thrCenter;
                this.jsL.startY = 0.0F;
                this.jsR.startY = this.thrStartVal;
            }
        }
        if (this.controlMode == 2) {
            if (ind == Const.CH_AL) ind2 = Const.CH_AL;
            if (ind == Const.CH_EL) ind2 = Const.CH_EL;
            if (ind == Const.CH_THR) ind2 = Const.CH_THR;
            if (ind == Const.CH_RUD) ind2 = Const.CH_RUD;
            if (this.jsL && this.jsR) {
                this.jsL.centerX = true;
                this.jsL.centerY = this.thrCenter;
                this.jsR.centerX = true;
                this.jsR.centerY = true;
                this.jsL.startY = this.thrStartVal;
                this.jsR.startY = 0.0F;
            }
        }
        if (this.controlMode == 3) {
            if (ind == Const.CH_AL) ind2 = Const.CH_RUD;
            if (ind == Const.CH_EL) ind2 = Const.CH_THR;
            if (ind == Const.CH_THR) ind2 = Const.CH_EL;
            if (ind == Const.CH_RUD) ind2 = Const.CH_AL;
            if (this.jsL && this.jsR) {
                this.jsL.centerX = true;
                this.jsL.centerY = true;
                this.jsR.centerX = true;
                this.jsR.centerY = this.thrCenter;
                this.jsL.startY = 0.0F;
                this.jsR.startY = this.thrStartVal;
            }
        }
        if (this.controlMode == 4) {
            if (ind == Const.CH_AL) ind2 = Const.CH_RUD;
            if (ind == Const.CH_EL) ind2 = Const.CH_EL;
            if (ind == Const.CH_THR) ind2 = Const.CH_THR;
            if (ind == Const.CH_RUD) ind2 = Const.CH_AL;
            if (this.jsL && this.jsR) {
                this.jsL.centerX = true;
                this.jsL.centerY = this.thrCenter;
                this.jsR.centerX = true;
                this.jsR.centerY = true;
                this.jsL.startY = this.thrStartVal;
                this.jsR.startY = 0.0F;
            }
        }
        //there are only in effect on BOAT model during game
        //modes for boats
        if (!transModel && demoMode == Const.DEMO_OFF) {
            // A boat or car model outside demo with transModel false overrides the mapping above:
            // BOAT_5 maps channels as mode 1 does and BOAT_6 as mode 4 does.
            if (mType == ModelControl.M_BOAT || mType == ModelControl.M_CAR) {
                if (this.controlModeBoat == Const.CTLMODE_BOAT_5) { //=Classic Mode 2
                    if (ind == Const.CH_AL) ind2 = Const.CH_AL;
                    if (ind == Const.CH_EL) ind2 = Const.CH_THR;
                    if (ind == Const.CH_THR) ind2 = Const.CH_EL;
                    if (ind == Const.CH_RUD) ind2 = Const.CH_RUD;
                    if (this.jsL && this.jsR) {
                        this.jsL.centerX = true;
                        this.jsL.centerY = true;
                        this.jsR.centerX = true;
                        this.jsR.centerY = this.thrCenter;
                        this.jsL.startY = 0.0F;
                        this.jsR.startY = this.thrStartVal;
                    }
                }
            }
        }
        if (!transModel && demoMode == Const.DEMO_OFF) {
            if (mType == ModelControl.M_BOAT || mType == ModelControl.M_CAR) {
                if (this.controlModeBoat == Const.CTLMODE_BOAT_6) { //=Classic Mode 4
                    if (ind == Const.CH_AL) ind2 = Const.CH_RUD;
                    if (ind == Const.CH_EL) ind2 = Const.CH_EL;
                    if (ind == Const.CH_THR) ind2 = Const.CH_THR;
                    if (ind == Const.CH_RUD) ind2 = Const.CH_AL;
                    if (this.jsL && this.jsR) {
                        this.jsL.centerX = true;
                        this.jsL.centerY = this.thrCenter;
                        this.jsR.centerX = true;
                        this.jsR.centerY = true;
                        this.jsL.startY = this.thrStartVal;
                        this.jsR.startY = 0.0F;
                    }
                }
            }
        }
        // controllerType 0 adds the stick channel to the gamepad channel, 1 uses the gamepad alone
        // and 2 uses the Input Manager axes. Any other value leaves v2 at 0 unless directDrive
        // applies.
        if (this.controllerType == 0) {
            v2 = ch[ind2] + ch1[ind2];
        }
        if (this.controllerType == 1) {
            v2 = ch1[ind2];
        }
        if (this.controllerType == 2) {
            v2 = ch2[ind2];
        }
        if (this.directDrive == 1 && ind2 >= 1 && ind2 <= 4) {
            v2 = chExt1[ind2];
        }
        // Clamping first turns a sum such as stick 0.8 plus gamepad 0.5 into 1, and gives the dead
        // band and curve a value within -1 to 1.
        if (v2 > 1.0F) {
            v2 = 1.0F;
        }
        if (v2 < -1.0F) {
            v2 = -1.0F;
        }

        //trim deadband
        if (this.deadBand > 0.0) {
            // Only values strictly inside the band become 0: with deadBand 0.05, both 0.03 and
            // -0.049 read 0 while 0.05 passes.
            if (v2 < this.deadBand && v2 > -this.deadBand) {
                v2 = 0.0f;
            }
        }

        // The lock tests the requested channel, not the mapped slot, so it holds throttle
        // whichever source the mode maps it to.
        if (this.lockThrFlag == 1 && ind == Const.CH_THR) { //return constatn val
            return lockThrVal;
        }
        if (ind == Const.CH_THR) {
            return v2;
        }
        v2 = calcExpo(this.expo, v2);
        return v2;
    }

    /// <summary>
    /// Only a flag of exactly 1 locks, as isLocked and getAxis test it. Joystick.Update also stops
    /// moving the sticks while the throttle is locked.
    /// </summary>
    public void LockThrottle(float thrVal, float thrFlag) {
        lockThrVal = thrVal;
        lockThrFlag = thrFlag;
    }
    public bool isLocked() {
        if (this.lockThrFlag == 1)
            return true;
        return false;
    }

    /// <summary>
    /// Raises the magnitude to a power and restores the sign, so -1, 0 and 1 map to themselves. A
    /// positive expo uses the power 1 - expo, which lifts small values (expo 0.5 turns 0.5 into
    /// about 0.707). A zero or negative expo uses 1 / (1 + expo), which lowers them (expo -0.25
    /// turns 0.5 into about 0.397). Clamping expo to 0.95 and -0.95 keeps the power between 0.05
    /// and 20.
    /// </summary>
    public static float calcExpo(float expo, float value) {
        //avoid negativeNumbers
        float sign = 1.0f;
        if (value < 0) {
            sign = -1;
            value = -value;
        }
        float calc = 0.0f;
        if (expo > 0) {
            if (expo >= 0.95f)
                expo = 0.95f;
            calc = (float)System.Math.Exp((1.0f - expo) * System.Math.Log(value));
            if (calc != calc)
                calc = value;
            return calc * sign;
        }
        else {
            if (expo < -0.95f)
                expo = -0.95f;
            calc = (float)System.Math.Exp(System.Math.Log(value) / (1.0f + expo));
            if (calc != calc)
                calc = value;
            return calc * sign;
        }
    }

    public void setAxis(int i, float f) {
        if (f > 1.0f)
            f = 1.0f;
        if (f < -1.0f)
            f = -1.0f;
        if (i < 1)
            return;
        if (i > chNum)
            return;
        ch[i] = f;
    }
    /// <summary>
    /// Adds the clamped value without clamping the sum, so two adds of 0.8 to a channel at 0 leave
    /// 1.6 in ch. getAxis clamps it to 1 when read.
    /// </summary>
    public void addAxis(int i, float f) {
        if (f > 1.0f)
            f = 1.0f;
        if (f < -1.0f)
            f = -1.0f;
        if (i < 1)
            return;
        if (i > chNum)
            return;
        ch[i] = ch[i] + f;
    }

    public float mogaConnected;
    public float directDrive = 0;
    public bool transModel = false;
    public float camMode = 0F;
    public float showControlSticks;
    public bool showCloseCam = false;
    public CloseUpCam closeUpCam;
    private float controllerType_=0;

    public float controllerType {
        get { return controllerType_; }
        set {
            controllerType_ = value;
        }
    }

    public int demoMode = 0;

    private int frameCount;

    public float deadBand;
    public int mType = 0;

    public ControlerData cd;

    CamStickControl camStickRJS;
    CamStickControl camStickLJS;

    private float lockThrFlag = 0;

}

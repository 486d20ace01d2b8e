/*
 * Runs an on-screen touch stick that turns one finger's drag into an x and y position from -1 to
 * 1. It moves its GUITexture knob to match and writes the result to a Controller on xChannel and
 * yChannel. Controller sets the centering, start and lock fields and links itself through
 * InitJoystick, and until then Update does nothing. Each frame Update resizes the touch zone,
 * claims or releases a finger and turns the finger's offset into a position. It then clamps that
 * position, applies the dead zone and locks, and writes it.
 */
using UnityEngine;

public class Boundary {
    public Vector2 min = Vector2.zero;
    public Vector2 max = Vector2.zero;
}


public class Joystick : MonoBehaviour {
    public Vector2 deadZone = Vector2.zero;
    public bool normalize = false;
    public bool fixedStickPosition = true;
    public bool centerAtTouch = true;
    public int stickMoveX = 150;
    public int stickMoveY = 150;
    public Rect touchzoneRelPos = new Rect(0.25f, 1.0f, 0.5f, 1.0f);
    Rect touchzoneInset = new Rect(-100.0f, -100.0f, 200.0f, 200.0f);
    public int touchzoneMaxMoveX = 200;
    public int touchzoneMaxMoveY = 200;
    public Vector2 position;
    public bool centerX = true;
    public bool centerY = true;
    public float startX = 0.0F;
    public float startY = -1.0F;
    public float gravityX = 1.0f;
    public float gravityY = 1.0f;
    public float timeX = 2.0F;
    public float timeY = 2.0F;
    public bool lockX;
    public bool lockY;

    Vector2 positionLeft;

    private Vector2 fingerDownPos;
    private float fingerDownTime;
    private int lastFingerId = -1;  // Finger last used for this joystick
    float firstDeltaTime = 0.5f;    // Time since started contact

    GUITexture gui;
    Rect guiInset;
    Vector2 guiCenter;
    public int xChannel = 1;       // stick 'x' control channel
    public int yChannel = 2;       // stick 'y' control channel
    Vector3 tmpv3;
    Rect tmprect;
    Color tmpclr;
    Controller ctl;
    float diagSize = 5;

    public float curTouch = 2;
    public float fixedTouch = 1;

    public void Start() {
        gui = (GUITexture)base.GetComponent(typeof(GUITexture));
        if (gui != null) {
            guiInset = gui.pixelInset;
        }
        // The transform position is read as a screen fraction to find the pixel center. The knob
        // inset is moved there and the transform is zeroed, so the pixel inset alone places the
        // GUITexture, which must be present.
        guiCenter.x = base.transform.position.x * Screen.width;
        guiCenter.y = base.transform.position.y * Screen.height;
        tmprect = guiInset;
        tmprect.x = guiCenter.x + guiInset.x;
        tmprect.y = guiCenter.y + guiInset.y;
        gui.pixelInset = tmprect;
        base.transform.position = base.transform.position * 0F;
        diagSize = getDiagSize();
        setTouchSizes();
        if (this.centerX) {
            this.position.x = 0.0f;
        }
        else {
            this.position.x = this.startX;
        }
        if (this.centerY) {
            this.position.y = 0.0f;
        }
        else {
            this.position.y = this.startY;
        }
        gui.pixelInset = tmprect;
    }
    //set touch
    private void setTouchSizes() {
        float screenSz = 0.4F;

        // Screens under 6 inches diagonal allow a drag of half the screen height and larger
        // screens 0.3, scaled to 1, 0.66 or 0.33 by curTouch 1, 2 or 3. Example: 1080 pixels high,
        // 5 inches, curTouch 2: 0.5 × 0.66 = 0.33, a drag limit of 356 pixels and, by integer
        // halving, a stickMoveX of 178.
        if (diagSize < 6)
            screenSz = 0.5F;
        else
            screenSz = 0.3F;

        float zoom = 1.0f;

        if (this.curTouch == 1)
            zoom = 1.0f;
        if (this.curTouch == 2)
            zoom = 0.66f;
        if (this.curTouch == 3)
            zoom = 0.33f;

        // fixedTouch 1 lets the origin follow where the finger lands and 2 pins it to the stick
        // center. Other values keep the current setting.
        if (this.fixedTouch == 1)
            this.fixedStickPosition = false;
        if (this.fixedTouch == 2)
            this.fixedStickPosition = true;

        screenSz = screenSz * zoom;
        touchzoneMaxMoveX = (int)(Screen.height * screenSz);
        touchzoneMaxMoveY = (int)(Screen.height * screenSz);
        stickMoveX = (int)(touchzoneMaxMoveX / 2 * 1.0f);
        stickMoveY = (int)(touchzoneMaxMoveY / 2 * 1.0f);

        // touchzoneRelPos gives the zone's center, width and height as screen fractions. With the
        // default on a 1920 by 1080 screen the zone spans x 0 to 960 and y 540 to 1620.
        touchzoneInset.width = touchzoneRelPos.width * Screen.width;
        touchzoneInset.height = touchzoneRelPos.height * Screen.height;
        touchzoneInset.x = touchzoneRelPos.x * Screen.width - (touchzoneInset.width / 2.0f);
        touchzoneInset.y = touchzoneRelPos.y * Screen.height - (touchzoneInset.height / 2.0f);
    }

    public float getDiagSize() {
        // Screen.dpi is 0 when unknown, so the size falls back to 4 inches, which is also the
        // minimum. Example: 1920 by 1080 at 440 dpi is about 4.36 by 2.45 inches, a diagonal near
        // 5.0.
        if (Screen.dpi <= 0)
            return 4;
        float x = Screen.width / Screen.dpi;
        float y = Screen.height / Screen.dpi;
        float diag = Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));
        if (diag < 4)
            return 4;
        return diag;
    }
    public void Disable() {
        gameObject.active = false;
    }
    public void InitJoystick(Controller c) {
        ctl = c;
        if (this.centerX) {
            this.position.x = 0.0f;
        }
        else {
            this.position.x = this.startX;
        }
        if (this.centerY) {
            this.position.y = 0.0f;
        }
        else {
            this.position.y = this.startY;
        }
    }
    /// <summary>
    /// Only axes set to center return to 0, so a non-centering axis keeps its value. positionLeft
    /// saves that value so the next touch moves relative to it instead of jumping back.
    /// </summary>
    public void ResetJoystick() {
        if (this.centerX) {
            this.position.x = 0.0f;
        }
        if (this.centerY) {
            this.position.y = 0.0f;
        }
        tmprect = guiInset;
        tmprect.x = this.guiCenter.x + position.x * stickMoveX + guiInset.x;
        tmprect.y = this.guiCenter.y + position.y * stickMoveY + guiInset.y;
        if (gui != null) {
            gui.pixelInset = tmprect;
        }
        lastFingerId = -1;
        this.positionLeft = this.position;
        fingerDownPos = Vector2.zero;
    }
    public bool IsFingerDown() {
        return (lastFingerId != -1);
    }
    public void LatchedFinger(int fingerId) {
        if (lastFingerId == fingerId) {
            this.ResetJoystick();
        }
    }
    public void Update1() {
    }
    Vector2 touchPos2;
    Vector2 touchPos1;
    Vector2 touchPosOld;
    float flagX = 0;
    float flagY = 0;
    float time1x = 0;
    float time1y = 0;
    float myTouch;

    public void Update() {
        if (ctl == null)
            return;
        if (ctl.isLocked())
            return;
        setTouchSizes();
        myTouch = 0;
        int count = Input.touchCount;
        bool foundFinger = false;
        for (int i = 0; i < count; i++) {
            // When the finger holding the stick is no longer touching, the reset below snaps
            // centered axes back to 0 and frees the stick for a new finger.
            if (Input.GetTouch(i).fingerId == lastFingerId) {
                foundFinger = true;
            }
        }
        if (foundFinger == false) {
            time1x = 0;
            time1y = 0;
            ResetJoystick();
        }

        touchPos2 = this.guiCenter;
        for (int i = 0; i < count; i++) {
            Touch touch = Input.GetTouch(i);

            touchPos2 = touch.position;
            if (touchzoneInset.Contains(touch.position)) {
                // A touch inside the zone takes over the stick while no finger holds it, and its
                // origin is either the stick center or the touch point.
                if (lastFingerId == -1) {
                    lastFingerId = touch.fingerId;
                    if (this.fixedStickPosition) {
                        touchPos1.x = guiCenter.x;
                        touchPos1.y = guiCenter.y;

                    }
                    else {
                        touchPos1.x = touch.position.x;
                        touchPos1.y = touch.position.y;
                    }
                    time1x = 0;
                    time1y = 0;
                }
            }

            if (lastFingerId == touch.fingerId) {
                // The drag is clamped to the full touchzoneMaxMove around the origin but divided
                // by half of it, so half the allowed drag already reaches 1. Example: limit 356,
                // finger 89 pixels right of origin: 89 / 178 = 0.5, plus positionLeft.
                touchPos2.x = Mathf.Clamp(touchPos2.x, touchPos1.x - touchzoneMaxMoveX, touchPos1.x + touchzoneMaxMoveX);
                touchPos2.y = Mathf.Clamp(touchPos2.y, touchPos1.y - touchzoneMaxMoveY, touchPos1.y + touchzoneMaxMoveY);

                position.x = ((touchPos2.x - touchPos1.x) / (touchzoneMaxMoveX * 0.5F)) + positionLeft.x;
                position.y = ((touchPos2.y - touchPos1.y) / (touchzoneMaxMoveY * 0.5F)) + positionLeft.y;
                time1x = time1x + Time.deltaTime;
                if (time1x > timeX) {
                    time1x = time1x;
                }
                time1y = time1y + Time.deltaTime;
                if (time1y > timeY) {
                    time1y = time1y;
                }
                flagX = 0;
                flagY = 0;
                float deviation = 0;
                // When the finger moves back toward the origin while still on its side, even by
                // one pixel, the origin jumps to the finger. Example: origin 0, finger at 100 then
                // 90: this frame reads 90 divided by half the limit, and at 90 on the next frame
                // it reads just positionLeft.
                if (touchPosOld.x > touchPos2.x + deviation && touchPos2.x >= touchPos1.x) {
                    flagX = 1;
                }
                if (touchPosOld.x < touchPos2.x - deviation && touchPos2.x <= touchPos1.x) {
                    flagX = 1;
                }
                if (touchPosOld.y > touchPos2.y + deviation && touchPos2.y >= touchPos1.y) {
                    flagY = 1;
                }
                if (touchPosOld.y < touchPos2.y - deviation && touchPos2.y <= touchPos1.y) {
                    flagY = 1;
                }
                if (timeX > 0 && flagX == 1) {
                    touchPos1.x = touchPos2.x;
                    touchPosOld.x = touchPos2.x;
                }
                if (timeY > 0 && flagY == 1) {
                    touchPos1.y = touchPos2.y;
                    touchPosOld.y = touchPos2.y;
                }
                touchPosOld.x = touchPos2.x;
                touchPosOld.y = touchPos2.y;
                tmprect = gui.pixelInset;
                if (position.x > 1) {
                    position.x = 1;
                }
                if (position.x < -1) {
                    position.x = -1;
                }
                if (position.y > 1) {
                    position.y = 1;
                }
                if (position.y < -1) {
                    position.y = -1;
                }
                // The knob is drawn from the clamped position before the dead zone, so it shows
                // the raw drag.
                tmprect.x = this.guiCenter.x + position.x * stickMoveX + guiInset.x;
                tmprect.y = this.guiCenter.y + position.y * stickMoveY + guiInset.y;
                gui.pixelInset = tmprect;
                myTouch = 1;
            }
        }
        if (position.x > 1) {
            position.x = 1;
        }
        if (position.x < -1) {
            position.x = -1;
        }
        if (position.y > 1) {
            position.y = 1;
        }
        if (position.y < -1) {
            position.y = -1;
        }
        float absJoyPos1 = Mathf.Abs(position.x);
        float absJoyPos2 = Mathf.Abs(position.y);
        // Inside the dead zone the axis is 0. With normalize the rest of the range is stretched
        // back to 0 to 1, so with deadZone 0.2 an input of 0.6 gives (0.6 - 0.2) / 0.8 = 0.5.
        if (absJoyPos1 < deadZone.x) {
            position.x = 0;
        }
        else if (normalize) {
            position.x = Mathf.Sign(position.x) * (absJoyPos1 - deadZone.x) / (1 - deadZone.x);
        }
        if (absJoyPos2 < deadZone.y) {
            position.y = 0;
        }
        else if (normalize) {
            position.y = Mathf.Sign(position.y) * (absJoyPos2 - deadZone.y) / (1 - deadZone.y);
        }
        // Locks are applied after the dead zone, so a locked axis always sends 0.
        if (this.lockX) {
            position.x = 0;
        }
        if (this.lockY) {
            position.y = 0;
        }

        // In demo the stick writes both channels whatever the control source is, then stops.
        if (ctl.demoMode > Const.DEMO_OFF && ctl != null) {
            ctl.setAxis(xChannel, position.x);
            ctl.setAxis(yChannel, position.y);
            return;
        }
        
        // The game's Tilt control source leaves the other channels to the tilt.
        tiltModeOn = Context.getContext() != null && Context.getContext().getGX().getControlSource() == 2f;
        // Channels the stick does not write here keep the value last stored in Controller's shared
        // ch array.
        if (this.tiltModeOn == false) {
            ctl.setAxis(xChannel, position.x);
            ctl.setAxis(yChannel, position.y);
        }

        //tilt mode; sticks only drive rudder and throttle
        if (this.tiltModeOn == true) {
            if (xChannel == Const.CH_RUD)
                ctl.setAxis(xChannel, position.x);
            if (yChannel == Const.CH_THR)
                ctl.setAxis(yChannel, position.y);
        }
    }
    public bool tiltModeOn = false;
    private float one1 = 0;
}

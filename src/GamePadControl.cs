/*
 * Each fixed step copies the model's controller sticks into two sets of fields. The Direct set
 * flips the sign of both X axes, and the Net set keeps the raw axis values. It also copies the
 * throttle hold and idle-up state from the model. Nothing is read until both the model and its
 * controller exist.
 */
using UnityEngine;



//コントローラからの入力値の受け取りと処理
public class GamePadControl {
    public ModelControl mctx;   //モデルの情報
    private Controller ctl;

    //操作量
    private float aelStickDirect_; //入った操作量
    public float aelStickDirect {get {return aelStickDirect_;} set{aelStickDirect_ = value;}}
    private float elevStickDirect_;
    public float elevStickDirect {get {return elevStickDirect_;} set{elevStickDirect_ = value;}}
    private float trotStickDirect_;
    public float trotStickDirect {get {return trotStickDirect_;} set{trotStickDirect_ = value;}}
    private float rudStickDirect_;
    public float rudStickDirect {get {return rudStickDirect_;} set{rudStickDirect_ = value;}}

    private float holdOnRow_;
    public float holdOnRow {get {return holdOnRow_;} set{holdOnRow_ = value;}}
    private float holdOffRow_;
    public float holdOffRow {get {return holdOffRow_;} set{holdOffRow_ = value;}}
    private float idleOnRow_;
    public float idleOnRow {get {return idleOnRow_;} set{idleOnRow_ = value;}}
    private float idleOffRow_;
    public float idleOffRow {get {return idleOffRow_;} set{idleOffRow_ = value;}}

    private float aelStickNet_; //コントローラの入力
    public float aelStickNet {get {return aelStickNet_;} set{aelStickNet_ = value;}}
    private float elevStickNet_;
    public float elevStickNet {get {return elevStickNet_;} set{elevStickNet_ = value;}}
    private float trotStickNet_;
    public float trotStickNet {get {return trotStickNet_;} set{trotStickNet_ = value;}}
    private float rudStickNet_;
    public float rudStickNet {get {return rudStickNet_;} set{rudStickNet_ = value;}}

    private float throttleHold_;    //スロットルホールド
    public float throttleHold {get {return throttleHold_;} set{throttleHold_ = value;}}
    private float flightMode_; //飛行モード
    public float flightMode {get {return flightMode_;} set{flightMode_ = value;}}

    //データ受け渡し処理
    public void FixedUpdate(float fdt) {
        // Without a model or controller the step returns early, so every field keeps its value
        // from the last full step, or zero before the first one.
        if (mctx == null) return;
        // The controller is fetched from the model on every step rather than stored once, so a
        // controller given to the model later is picked up on the next call.
        ctl = mctx.ctl; //コントローラーの初期化
        if (ctl == null) return;

        //操作量
        aelStickDirect_ = -ctl.getAxis(ControllerAxis.LX);
        // Only LX and RX are negated in this set, so an LX reading of 0.5 gives aelStickDirect
        // -0.5, while LY and RY pass through unchanged.
        elevStickDirect_ =  ctl.getAxis(ControllerAxis.LY);
        trotStickDirect_ =  ctl.getAxis(ControllerAxis.RY);
        rudStickDirect_ = -ctl.getAxis(ControllerAxis.RX);

        // The same four axes are read again with no sign change, so the two sets differ only on
        // the X axes.
        aelStickNet_ = ctl.getAxis(ControllerAxis.LX);
        elevStickNet_ = ctl.getAxis(ControllerAxis.LY);
        trotStickNet_ = ctl.getAxis(ControllerAxis.RY);
        rudStickNet_ = ctl.getAxis(ControllerAxis.RX);

        // Both values are copied as they stand each step; flightMode takes the model's idleUp
        // value.
        throttleHold_ = mctx.throttleHold;
        flightMode_ = mctx.idleUp;
    }
}

 
/*
 * Computes a tail rotor correction in two modes, each returning a value between -1 and 1. Heading
 * hold compares accumulated rotation with a target built up from the stick. Rate mode subtracts
 * the change in rotation since the last call from the stick. Both modes share curPos, targetPos
 * and gain, and reset clears only the two positions.
 */
using UnityEngine;



//ヘリのジャイロ制御プログラム
public class Gyro {
    private float    PI = Mathf.PI;
    private float gain = 2f; //ゲインの扱い
    /// <summary>
    /// Two full turns per second, 4π, which scales the stick into target rotation per step.
    /// </summary>
    private float maxRotRate = 2.0f*2.0f*Mathf.PI ; //秒間の回転量
    private float curPos;
    private float targetPos;
    private float dir;
    private float t1;
    private float t2;
    /// <summary>
    /// -999 marks that no earlier rotation has been recorded yet.
    /// </summary>
    private float oldRot = -999.0f;

    //コンストラクタ
    public Gyro() {
    }

    //リセット
    public void reset() {
        curPos = targetPos = 0f;
    }

    //-------------------------------
    //ゲイン設定
    //-------------------------------
    public void setGain(float g) {
        this.gain = g;
    }

    //-------------------------------
    //ゲイン取得
    //-------------------------------
    public float getGain() {
        return this.gain;
    }


    //-------------------------------
    //Gyro最大回転量変更
    //-------------------------------
    private void setMaxRotRate(float r) {
        maxRotRate = r;
    }
    //-------------------------------
    //Gyro最大回転量取得
    //-------------------------------
    private float getMaxRotRate() {
        return maxRotRate;
    }
    //-------------------------------
    //HH用ジャイロ計算
    //  stickPos 操作入力 -1~1
    //  curRot   回転率   陸側正
    //  dt       経過時間
    //  return         -1~1
    //-------------------------------
    public float getHHPosition(float stickPos ,float curRot , float dt) {

        //スティック位置とドリフトの位置のずれ量を計測
        curPos += curRot;
        targetPos += stickPos * maxRotRate * dt ;

        // Magnitude and sign are kept apart so the single upper clamp below limits both
        // directions.
        if (curPos < targetPos) {
            t1 = targetPos - curPos;
            dir = 1f;
        } else {
            t1 = curPos - targetPos;
            dir = -1f;
        }

        t1 /= (2f*PI) ; //回転量に正規化することで入力値と同等の扱いが可能 ただし回転率が高すぎると不具合が生じる
        // With gain 2 and a gap of π, normalizing gives 0.5, and this line then gives 0.5*2*0.1 =
        // 0.1.
        t1 = t1*gain*0.1f;
        if (t1 > 1.0f) t1 = 1.0f;
        t1 *= dir;

        return t1;
    }

    //-------------------------------
    //Rate用ジャイロ計算
    //-------------------------------
    public float getRatePosition(float stickPos ,float curRot , float dt) {
        float holdRot = 0f;
        // On the first call oldRot takes the current value, so holdRot is 0 and only the stick
        // term counts.
        if (oldRot == -999.0f) oldRot = curRot;
        holdRot = curRot - oldRot;
        oldRot = curRot;

        //スティック位置とドリフトの位置のずれ量を計測
        curPos += curRot;
        targetPos += stickPos * maxRotRate * dt ;
        // holdRot/dt is the change in curRot per second, divided by 50 and then subtracted. With
        // stick 1, no change and gain 2, the result is 1*2*0.04 = 0.08.
        t1 = 1.0f*stickPos - (holdRot/dt)/50f ; //回転量に正規化することで入力値と同等の扱いが可能 ただし回転率が高すぎると不具合が生じる
        t1 = t1*gain*0.04f;
        if (t1 >  1.0f) t1 =  1.0f;
        if (t1 < -1.0f) t1 = -1.0f;

        return t1;
    }
}

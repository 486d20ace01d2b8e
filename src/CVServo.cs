/*
 * Simulates a servo whose position follows a stick value in [-1, 1] at a limited rate, with a
 * direct type that follows the stick at once. Each getPosition call advances the stored position
 * by one time step and returns it.
 */
using UnityEngine;
using System;

public class CVServo {
   
    private float deadBand;
    float servoSpeed=0.2f;
    const int NORMAL_3POLE   =1;
    const int NORMAL_5POLE   =2;
    const int NORMAL_CORELESS=3;
    const int DIGITAL_5POLE  =4;
    const int DIGITAL_CORELESS=5;
    const int DIRECT_ULTRAFAST=6;
    private int servoType; //1-general 3 pole,2-general 5 pole,3-general coreless,4- digital 5 pole,5 -digital coreless,6-direct
    private float servoStartValue;

    private float curSpeed;
    private float curPos;
    private float tCurrent;
    private float tDist;
    private float tAcc;

    public CVServo(){
        setServoType(NORMAL_CORELESS);
        setServoSpeed(0.17f);
    }

    public void setServoSpeed(float t){
        servoSpeed=t;
    }
    public void setPosition(float t){
	curPos=t;
    }
    public float getServoType(){
        return servoType;
    }
    public void setServoType(int type){
        servoType=type;
    }        
    /// <summary>
    /// Each call moves at most dt/servoSpeed, so servoSpeed is seconds per unit of travel: 0.17
    /// sweeps from -1 to 1 in 0.34 s.
    /// </summary>
    public float getPosition(float stickPos,float dt){
        if(servoType==DIRECT_ULTRAFAST){
            curPos=stickPos;
            if(curPos>1)curPos=1.0f;
            if(curPos<-1)curPos=-1f;
            return curPos;
        }
        
        // A zero dt leaves the position as it is and keeps the divisions below from dividing by
        // zero.
        if(dt==0)return curPos;
        
        float sign=1.0f;
        if(curPos>stickPos)sign=-1.0f;
        
        // fast down
        if(Math.Abs(curPos-stickPos)<dt/servoSpeed)sign*=Math.Abs(curPos-stickPos)*servoSpeed/dt;
        // Near the target the step shrinks to the exact gap. With servoSpeed 0.17 and dt 0.02 the
        // full step is about 0.118, so a gap of 0.05 scales sign to 0.425 and lands on the target.
        curPos+=sign*dt/servoSpeed;
        
        if(curPos>1.0f)curPos=1.0f;
        if(curPos<-1.0f)curPos=-1f;
        

        return curPos;
    }
    
    public void reset(){
        curSpeed=0;
        curPos=0;
    }
}

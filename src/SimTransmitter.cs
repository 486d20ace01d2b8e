using UnityEngine;

/// <summary>
/// The pilot's transmitter as a part: it turns the Controller's sticks into the channels that a
/// receiver reads. 1 to 4 are the sticks (aileron, elevator, throttle, rudder), 6 the collective
/// pitch (the throttle stick), 12 and 13 the elevator and throttle sticks for the climb-rate
/// autopilot, 56 is 1 while throttle hold is on (the throttle is then closed) and 78 is 1 while
/// idle-up is on.
/// </summary>
public class SimTransmitter : SimPart
{
    public SimTransmitter(string t, string n) : base(t, n) {}

    public override float getNumberOfChannels()
    {
        return 6;
    }

    public override float getControlData(float channel)
    {
        Controller ctl = mctx.ctl;
        if (channel == 56) return mctx.throttleHold == 1 ? 1 : 0;
        if (channel == 78) return mctx.idleUp == 1 ? 1 : 0;
        if (ctl == null) return channel == Const.CH_THR || channel == 6 || channel == 13 ? -1 : 0;
        // Throttle hold cuts the motor; the collective stays on the stick.
        if (channel == Const.CH_THR && mctx.throttleHold == 1) return -1;
        if (channel >= 1 && channel <= 4) return ctl.getAxis((int)channel);
        if (channel == 6 || channel == 13) return ctl.getAxis(Const.CH_THR);
        if (channel == 12) return ctl.getAxis(Const.CH_EL);
        return 0;
    }
}

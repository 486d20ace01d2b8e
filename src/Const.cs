/// <summary>
/// Receiver channels of the sticks, the boat stick modes and the demo switch.
/// </summary>
public class Const
{
    public const int CH_AL = 1;     // aileron
    public const int CH_EL = 2;     // elevator
    public const int CH_THR = 3;    // throttle
    public const int CH_RUD = 4;    // rudder
    public const int CTLMODE_BOAT_5 = 5;    // boat and car: throttle on the right stick
    public const int CTLMODE_BOAT_6 = 6;    // boat and car: throttle on the left stick
    public const int DEMO_OFF = 0;
}

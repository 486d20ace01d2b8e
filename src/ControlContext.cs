/// <summary>
/// The Controller channels that steer (rudder) and drive (throttle pedal) ground models and boats.
/// </summary>
public class ControlContext
{
    public const int C_STEER = Const.CH_RUD;
    public const int C_PEDAL = Const.CH_THR;
}

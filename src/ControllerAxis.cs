/// <summary>
/// The stick axes that GamePadControl reads, as Controller.getAxis channels: LX aileron, LY
/// elevator, RY throttle, RX rudder.
/// </summary>
public class ControllerAxis
{
    public const int LX = 1;
    public const int LY = 2;
    public const int RY = 3;
    public const int RX = 4;
}

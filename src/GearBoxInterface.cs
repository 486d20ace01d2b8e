/// <summary>
/// A motor's gearbox as the propellers and rotors that it drives see it: the throttle position,
/// the rpm of a driveshaft under the load that the driven part puts on it, and the reaction torque.
/// </summary>
public interface GearBoxInterface
{
    float getThrotPos();
    float getDrifeshaftRPM(float shaftIdNumber, float rMI, float appliedTorque, float fdt);
    float getTorque(float shaftIdNumber);
}

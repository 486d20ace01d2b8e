/// <summary>
/// A part of a model that gives control data to the parts that it drives, by channel; the parts
/// find their source by its name and type.
/// </summary>
public interface ControlDataInterface
{
    string name { get; }
    string type { get; }
    float getNumberOfChannels();
    float getControlData(float channel);
}

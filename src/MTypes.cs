/// <summary>
/// Model kinds of a GameItem (mType), the same values as ModelControl.M_*.
/// </summary>
public enum MTypes
{
    Type_Heli = 1,
    Type_Plane = 2,
    Type_Car = 4,
    Type_Test = 5
}

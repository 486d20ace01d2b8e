using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Base class for parts of a Model that have a transform that is controlled
// by other controls. Wings, Propellers, Flaps, etc.

public class PhysicsPart : MonoBehaviour, ControlDataInterface
{
	private string name_ = "";
	private string type_ = "";
	private float   transformType_;
	private ParamsRecord pr_;
	private ModelControl mctx_;
	private float debug_;

    public ModelControl mctx { get {return mctx_;} set{mctx_ = value;} }

    public float debug { get {return debug_;} set{debug_ = value;} }

	/// <summary>
	/// This hides Component.name, so it returns the stored field, not the GameObject's name.
	/// </summary>
	public string name { get {return name_;} set{name_ = value;} }
	public string type {get {return type_;} set{type_ = value;} }
	public float  transformType { get {return transformType_;} set{transformType_ = value;} }
	public ParamsRecord pr { get {return pr_;} set{pr_ = value;} }

	/// <summary>
	/// Reports zero channels and zero data for any channel, so a PhysicsPart never drives other
	/// parts; controls drive its transform instead.
	/// </summary>
	public float getNumberOfChannels() { return 0; }
	public float getControlData(float channel) { return 0; }
}

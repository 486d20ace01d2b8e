/*
 * Base class for simulated parts. It holds a part's name and type, its parameter record, model
 * context, debug level and the part that drives it. Start reads the input name, input type and
 * debug level, which findControllingPart then matches against the candidate parts. The update,
 * close and control-data methods are empty or zero defaults for subclasses to override.
 */
using System;

using UnityEngine;

public class SimPart : ControlDataInterface
{
    /* read them from config file start */
    private string name_ = "", type_ = "", inputName_ = "", inputType_ = "";
    /// <summary>
    /// Selects the vehicle-kind coefficient a subclass applies to its output.
    /// </summary>
    public float transformType;
    /* read them from config file end */

    private ParamsRecord pr_;
    private ModelControl mctx_;
    private float debug_ = 0f;
    private SimPart controllingPart_ = null;

    public SimPart()
    {
        name_ = "generic_name";
        type_ = "generic_type";
    }

    public SimPart(string t, string n)
    {
        name_ = n;
        type_ = t;
    }

    public string name
    {
        get { return name_; }
        set { name_ = value; }
    }
    public string type
    {
        get { return type_; }
        set { type_ = value; }
    }
    public ParamsRecord pr
    {
        get { return pr_; }
        set { pr_ = value; }
    }
    public ModelControl mctx
    {
        get { return mctx_; }
        set { mctx_ = value; }
    }

    public float debug
    {
        get { return debug_; }
        set { debug_ = value; }
    }
    public string inputName
    {
        get { return inputName_; }
        set { inputName_ = value; }
    }
    public string inputType
    {
        get { return inputType_; }
        set { inputType_ = value; }
    }
    public SimPart controllingPart
    {
        get { return controllingPart_; }
        set { controllingPart_ = value; }
    }

    /// <summary>
    /// Links the first part whose name and type both equal this part's inputName and inputType. A
    /// null array, or no match, leaves any earlier link unchanged.
    /// </summary>
    public virtual void findControllingPart(ControlDataInterface[] parts)
    {
        if (debug == 1f)
            Debug.Log("SimPart: findControllingPart:  name=" + name + " inputName,Type=" + inputName_ + " " + inputType_);

        if (parts == null)
            return;
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].name == inputName_ && parts[i].type == inputType_)
            {
                // The matched part must be a SimPart, or the cast throws InvalidCastException.
                controllingPart_ = (SimPart)parts[i];
                if (debug == 1f)
                    Debug.Log("SimPart: findControllingPart: FOUND! name=" + name + " " + type + " cpart name,type=" + parts[i].name+" "+parts[i].type );
                break;
            }
            else
            {
                if (debug == 1f)
                    Debug.Log("conrtrolling Part looked for for " + name + " in " + parts[i].name + " " + parts[i].type);
            }
        }
    }

    public virtual void Awake()
    {

    }

    /// <summary>
    /// pr must be set before this runs. Each read passes the current value along with its key.
    /// </summary>
    public virtual void Start()
    {
        inputName_ = pr.getParamVal(inputName_, "inputName");
        inputType_ = pr.getParamVal(inputType_, "inputType");
        debug = pr.getParamNum(debug, "debug");
    }

    public virtual void Update(float dt)
    {
    }

    public virtual void FixedUpdate(float fdt)
    {
    }

    public virtual void Close()
    {
    }

    /// <summary>
    /// Parts that supply no control data report zero channels.
    /// </summary>
    public virtual float getNumberOfChannels()
    {
        return 0f;
    }

    /// <summary>
    /// Any channel reads as 0 unless a subclass overrides this.
    /// </summary>
    public virtual float getControlData(float channel)
    {
        return 0f;
    }
}

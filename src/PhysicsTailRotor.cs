/*
 * Sets a tail rotor's blade pitch from a control source. Init reads the pitch channel, name and
 * type parameters, and findControllingPart then links the rotor to the part matching them. Each
 * FixedUpdate reads that channel into pitchControl and maps it linearly onto the inherited pitch
 * range.
 */
using UnityEngine;

public class PhysicsTailRotor : PhysicsProp
{
    internal float inputPitchChanel = 1.0f; 
    internal string inputPitchName ="none";
    internal string inputPitchType ="none";

    //INPUT VARIABLES -----------------------------------------------------------:
    internal  ControlDataInterface controllingPartPitch;

    //internal output: 
    internal float pitchControl;

    public PhysicsTailRotor()
    {
        type = "tailrotor";
        name = "noname";
    }

    public PhysicsTailRotor(string t, string n)
        : base(t, n)
    {
        type = t;
        name = n;
    }

    void Start()
    {
        base.Start();
    }

    public override void Init()
    {
        base.Init();
        inputPitchChanel = pr.getParamNum(inputPitchChanel, "inputPitchChanel");
        inputPitchName = pr.getParamVal(inputPitchName, "inputPitchName");
        inputPitchType = pr.getParamVal(inputPitchType, "inputPitchType");
        if (debug == 1) Debug.Log("PhysicsTailRotor: Init " + name);
    }
    public override void findControllingPart(ControlDataInterface[] parts)
    {
        base.findControllingPart(parts);
        if (debug == 1) Debug.Log("PhysicsTailRotor: findControllingPart: " + name +  " looks for " + inputPitchName + " " + inputPitchType );
        // A null list leaves any earlier controllingPartPitch in place.
        if (parts == null) return; 
        for (int i = 0; i < parts.Length; i++)
        {
            // Both name and type must match exactly, and the break keeps the first match.
            if (parts[i].name == inputPitchName && parts[i].type == inputPitchType)
            {
                controllingPartPitch = parts[i];
                if (debug == 1) Debug.Log("tail rotor control found: tr name=" + name
                    + " inputPitchName=" + inputPitchName
                    + " inputPitchType=" + inputPitchType);
                break;
            }
        }
    }

    public void FixedUpdate()
    {
        base.FixedUpdate();
        // With no controller, pitchControl keeps its last value, which starts at 0 and so gives
        // mid pitch.
        if (controllingPartPitch != null)
        {
            pitchControl = controllingPartPitch.getControlData(inputPitchChanel);
            if (debug == 2) Debug.Log("tail rotor name=" + name + " pitchControl=" + pitchControl);
        }

        // Maps -1..1 onto 0..1 without clamping. For example, with a min of -10 and a max of 20,
        // an input of 0 gives r = 0.5 and a pitch of 5.
        float r = (pitchControl + 1.0f) / 2.0f;
        propPitchDegree = propPitchDegreeMin + (propPitchDegreeMax - propPitchDegreeMin) * r;

        if (debug == 2) Debug.Log("tail rotor name=" + name + " propPitchDegree="+ propPitchDegree
            + " inputPitchName=" + inputPitchName
            + " inputPitchType=" + inputPitchType);

    }
}

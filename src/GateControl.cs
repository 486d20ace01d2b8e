/*
 * Detects the player model passing through the gate of one tile and moves that tile's two gate
 * objects. Each frame, while the world's current tile has this object's name, the model's position
 * is converted into tile space and reduced to one signed coordinate. The order in which the model
 * enters the bands (0,1) and (-1,0) is recorded. Leaving beyond ±1 after visiting both bands
 * latches a crossing, which getGateState reports until clearGateState. The open and close methods
 * find the LGate and RGate children on first use, then lower them or restore their saved
 * positions.
 */
using UnityEngine;

public class GateControl : MonoBehaviour {

    private GameObject lGate;
    private GameObject rGate;
    private Vector3 rGatePos;
    private Vector3 lGatePos;
    /// <summary>
    /// A value of 0 means the band is not visited yet, 1 that it was visited first, 2 that it was
    /// visited second.
    /// </summary>
    private float flagPos;
    private float flagNeg;
    private Context ctx;
    /// <summary>
    /// Set to 1 by a completed crossing; only clearGateState resets it.
    /// </summary>
    private float triggerCount;

	// Use this for initialization
	void Start () {
        triggerCount = 0;
        flagPos = 0;
        flagNeg = 0;
	}

	// Update is called once per frame
	void Update () {
        ctx = Context.getContext();
        if (ctx == null) return;
        WorldControl wc = ctx.getGX().wc;
        if (wc.curentTile == null) return;
        TileObject tobj = wc.curentTile;
        // Only the gate on the current tile tracks the model, and the names must match exactly.
        if (wc.curentTile.tile.name.CompareTo(this.gameObject.name) != 0) return;
        Vector3 mpos = ctx.mobj.transform.position;
        Vector3 lpos = tobj.tile.transform.worldToLocalMatrix.MultiplyPoint(mpos);
        float posOrient = 0;
        // Reads local z when the entry axis has x equal to 1, otherwise local x. Zeroing the other
        // component does not affect posOrient.
        if(tobj.getEntryAxis().x == 1)
        {
            lpos.x = 0;
            posOrient = lpos.z;
        }
        else
        {
            lpos.z = 0;
            posOrient = lpos.x;
        }
        // Example: a reading of 0.5 then -0.4 gives flagPos 1 and flagNeg 2; at -1.2 both are set,
        // so the crossing latches. Exactly 0 or ±1 changes nothing.
        if(posOrient > 0 && posOrient < 1f)
        {
            if(flagPos == 0)
            {
                if(flagNeg == 0) flagPos = 1;
                else flagPos = 2;
            }
        }
        if(posOrient < 0 && posOrient > -1f)
        {
            if(flagNeg == 0)
            {
                if(flagPos == 0) flagNeg = 1;
                else flagNeg = 2;
            }
        }
        if(posOrient > 1f || posOrient < -1f)
        {
            // A model that leaves past ±1 after touching only one band is not counted, and that
            // band's flag stays set.
            if(flagPos * flagNeg > 0)
            {
                if(triggerCount == 0) triggerCount = 1;
            }
        }
	}

    /// <summary>
    /// Returns 1 if the positive band was entered first, 2 if the negative one was, and 0 until a
    /// crossing latches.
    /// </summary>
    public float getGateState()
    {
        if (triggerCount == 1) return flagPos;
        return 0;
    }

    public void clearGateState()
    {
        triggerCount = 0;
        flagPos = 0;
        flagNeg = 0;
    }
    /// <summary>
    /// Looks up any missing child by path on every call until it is found, and records its world
    /// position at that moment as its closed position.
    /// </summary>
    void getGates()
    {
        Transform v;
        if (lGate == null)
        {
            v = this.transform.Find("TileObjects/LGate");
            if (v != null)
            {
                if (Context.debugFlag) Debug.Log("found lgate");
                lGate = v.gameObject;
                lGatePos = lGate.transform.position;
            }
            else Debug.Log("not found");
        }


        if (rGate == null)
        {
            v = this.transform.Find("TileObjects/RGate");
            if (v != null)
            {
                if (Context.debugFlag) Debug.Log("found rgate");
                rGate = v.gameObject;
                rGatePos = rGate.transform.position;
            }
        }
    }

    public void rotRGate(float rotRDeg)
    {
        getGates();
        if (rGate == null) return;
        if (rotRDeg == 0) return;
        // The angle is scaled by Time.deltaTime, so calling this once per frame turns the gate
        // about its local x axis at rotRDeg degrees per second.
        rGate.transform.Rotate(rotRDeg * Time.deltaTime, 0, 0);
    }

    public void openRGate()
    {
        getGates();
        if (rGate == null) return;
        if(Context.debugFlag) Debug.Log("----- Open RGate ------------");
        // Saves the world position before moving, so closeRGate can restore it; an open gate keeps
        // the saved one.
        if (rGate.transform.localPosition.y != -4.0f) rGatePos = rGate.transform.position;

        Vector3 pos1 = rGate.transform.localPosition;
        // Open means a local height of -4; x and z stay as they are.
        pos1.y = -4.0f;

        rGate.transform.localPosition = pos1;
    }

    public void closeRGate()
    {
        getGates();
        if (rGate == null) return;
        // Restores the world position saved when the gate was opened, or the one recorded by
        // getGates if it never was.
        rGate.transform.position = rGatePos;
    }
    public void openLGate()
    {
        getGates();
        if (lGate == null) return;
        if (lGate.transform.localPosition.y != -4.0f) lGatePos = lGate.transform.position;
        Vector3 pos1 = lGate.transform.localPosition;
        pos1.y = -4.0f;
        lGate.transform.localPosition = pos1;
    }

    public void closeLGate()
    {
        getGates();
        if (lGate == null) return;
        lGate.transform.position = lGatePos;
    }
}

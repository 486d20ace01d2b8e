/*
 * Each frame, enables this object's Water component while the context's active water id equals
 * myWaterId, and disables it otherwise.
 */
using UnityEngine;
using UnityStandardAssets.Water;

public class EnableWaterScript : MonoBehaviour
{

    private Water wt;
    private bool state=false;
    private Context ctx;
    public int myWaterId=0;
    
    void Start()
    {
        wt = gameObject.GetComponent<Water>();
        ctx = Context.getContext();
        // state mirrors wt.enabled, so Update writes the component and logs only when the active
        // id moves onto or away from this object's id.
        state = wt.enabled;
    }

    void Update()
    {

        if (ctx.getActiveWaterId() == myWaterId)
        {
            if (!state)
            {
                wt.enabled = true; state = true;
                if(Context.debugFlag) Debug.Log("Water id " + myWaterId +" enabled");
            }

        }
        else
        {
            if (state)
            {
                wt.enabled = false; state = false;
                if(Context.debugFlag) Debug.Log("Water id " + myWaterId +" disabled");
            }
        }
    }
}

using UnityEngine;

// Attach this script to an object that has a GUIText component to display the frames/second.

public class ShowFPS : MonoBehaviour {

	public float updateInterval = 0.5f;
	public string t1 = "st321";


	float accum = 0; // FPS accumulated over the interval
	int frames = 0; // Frames drawn over the interval
	float timeleft; // Left time for current interval
	
	void Start()
	{
		// Without a GUIText the component disables itself, so Update never runs.
		if( !GetComponent<GUIText>())
		{
            if (Context.debugFlag)
            {
                Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            }
            enabled = false;
			return;
		}
		timeleft = updateInterval;
	}
	
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Sums per-frame rates scaled by timeScale, so 60 frames/s at timeScale 0.5 reads as 30.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0f )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string format = System.String.Format("{0:F2} FPS",fps);
			GetComponent<GUIText>().text = format;

			if(fps < 10)
				GetComponent<GUIText>().material.color = Color.red;
			else 
			if(fps < 30)
				GetComponent<GUIText>().material.color = Color.yellow;
			else
				GetComponent<GUIText>().material.color = Color.white;

            // All three reset together so the next average covers only the new interval.
            timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}

/*
 * Forwards messages to Unity's debug log only while log1On equals 1.
 */
namespace com.evnero.util
{
	using UnityEngine;

	public class CVLog
	{
	   public static float log1On = 0;

	   public static void log(string s) {
		  if (log1On == 1.0f) {
			 Debug.Log(s);
		  }
	   }

	}

}

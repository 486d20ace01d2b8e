// Stand-in for NativeShare, the engine plug-in that hands a text or file to the phone's share
// sheet. There is no share sheet here: it logs what it was handed.
public static class NativeShare
{
	public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
	{
		UnityEngine.Debug.Log("NativeShare.Share: " + subject + ": " + body + (string.IsNullOrEmpty(filePath) ? "" : " file=" + filePath));
	}
}

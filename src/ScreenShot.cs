/*
 * Renders the attached camera into an offscreen texture of resWidth by resHeight and saves it as a
 * timestamped PNG in a screenshots folder beside the data folder. SnapPicture or the L key sets a
 * request flag, and the next LateUpdate does the capture and clears it.
 */
using UnityEngine;

public class ScreenShot : MonoBehaviour
{
    private bool takeHiResShot = false;

    public static string ScreenShotName(int width, int height)
    {
        // The timestamp is to the second, so two shots of one size in the same second get the same
        // name.
        return Application.dataPath + "/../" + string.Format("screenshots/screen_{0}x{1}_{2}.png",
                             width, height,
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    public void SnapPicture()
    {
        takeHiResShot = true;
    }

    void LateUpdate()
    {
        // Using |= keeps a request already made by SnapPicture.
        takeHiResShot |= Input.GetKeyDown("l");
        if (takeHiResShot)
        {
            RenderTexture rt = new RenderTexture(this.resWidth, this.resHeight, 24);
            this.GetComponent<Camera>().targetTexture = rt;
            Texture2D screenShot = new Texture2D(this.resWidth, this.resHeight, TextureFormat.RGB24, false);
            this.GetComponent<Camera>().Render();
            // ReadPixels copies from the active render texture, so rt must be active first.
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, this.resWidth, this.resHeight), 0, 0);
            this.GetComponent<Camera>().targetTexture = null;
            RenderTexture.active = null; // added to avoid errors
            Destroy(rt);
            byte[] bytes = screenShot.EncodeToPNG();
            string filename = ScreenShotName(this.resWidth, this.resHeight);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
            FileUtils.WriteAllBytes("", "", filename, bytes);
            if ( Context.debugFlag ) Debug.Log(string.Format("Took screenshot to: {0}", filename));
            this.takeHiResShot = false;
        }
    }

    /// <summary>
    /// Capture size in pixels, independent of the screen size.
    /// </summary>
    public int resWidth = 2550;
    public int resHeight = 3300;
}

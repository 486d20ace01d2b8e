// Stand-in for Unity's Standard Assets, third-party engine assets: the water (a reflecting water
// renderer, here a plain component that draws nothing) and the namespaces that the game imports
// but doesn't call.
namespace UnityStandardAssets.Water
{
	public class Water : UnityEngine.MonoBehaviour { }
}

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class Declared { }
}

namespace UnityStandardAssets.ImageEffects
{
	public static class Declared { }
}

namespace UnityStandardAssets.Utility
{
	public static class Declared { }
}

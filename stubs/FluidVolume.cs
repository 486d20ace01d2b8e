// Stand-in for FluidVolume, the water volume of a third-party buoyancy engine asset.
public class FluidVolume : UnityEngine.MonoBehaviour { }

// Stand-in for TOD_Sky, the sky dome of the Time of Day engine asset: a renderer, here a plain
// component that draws nothing.
public class TOD_Sky : UnityEngine.MonoBehaviour { }

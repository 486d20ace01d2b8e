// Stand-in for the ad service's manager (ctx.addMan): it shows no ad, ever. Its state never
// reaches ADD_STATE3 (an ad on screen) and no banner is shown.
public class AddManager
{
	public int ADD_STATE3 = 3;
	public int addState = 0;
	public int loadCount = 0;
	public float addFreq = 0;
	public float bannerShown = 0;

	public void Update(float dt, int level, bool levelStart) { }
}

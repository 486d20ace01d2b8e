using UnityEngine;

/// <summary>
/// A balloon of the balloon game. It counts itself in with the level menu when it starts, and when
/// the model touches it, it reports the pop and is gone. The messages go up from the Controller's
/// object, where the level menu is.
/// </summary>
public class Baloon : MonoBehaviour
{
	public int id;
	private Context ctx;

	void Start()
	{
		ctx = Context.getContext();
		ctx.ctl.SendMessageUpwards("addBaloon", id);
	}

	void FixedUpdate()
	{
		if(ctx.modelObject == null){
			return;
		}
		Collider mc = ctx.modelObject.GetComponent<Collider>();
		if(mc != null && mc.bounds.Intersects(GetComponent<Collider>().bounds)){
			ctx.ctl.SendMessageUpwards("popBaloon", id);
			Destroy(gameObject);
		}
	}
}

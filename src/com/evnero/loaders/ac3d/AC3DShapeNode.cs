namespace com.evnero.loaders.ac3d
{
	using System.Collections;

/**
   * The surfaces of one AC3DObject that share a material and a texture (see AC3DShapeNodeKey).
   * AC3DModel turns each shape node into one submesh.
   */
	public class AC3DShapeNode
	{
	   private ArrayList _surfaces = new ArrayList();

	   public AC3DShapeNode()
	   {
	   }

	   /*End of constructors*/

	   /**
		* Adds a surface. The surface itself is stored, not a copy, so later changes to it (such
		* as the renumbering done by AC3DModel.organizeUV) show here too.
		*/
	   public virtual void addSurface(AC3DSurface surface)
	   {
		  _surfaces.Add(surface);
	   }

	   /**
		* The node's surfaces (AC3DSurface), in the order they were added.
		*/
	   public virtual ArrayList surfaces
	   {
		   get
		   {
			  return _surfaces;
		   }
	   }
	}

}

namespace com.evnero.loaders.ac3d
{
/**
   * Scratch record used by AC3DModel.organizeUV: one distinct (vertex, texture coordinate)
   * corner of an object's surfaces. It is a class, not a struct, because organizeUV renumbers
   * vertInd in place while the record is stored in a Hashtable.
   */
	public class UVCorner
	{
	   /** Index of the surface the corner was first seen on. */
	   public int surfInd;
	   /** The corner's vertex index; first the AC3D vertex index, then the new mesh vertex index. */
	   public int vertInd;
	   /** Position of the corner within its surface (0, 1 or 2). */
	   public int svInd;
	   /** Texture coordinate u of the corner. */
	   public float tX;
	   /** Texture coordinate v of the corner. */
	   public float tY;
	}

}

namespace com.evnero.loaders.ac3d
{
/**
   * One SURF record of an AC3D object: the corners of a polygon or line, given as indices into
   * the owning object's vertex list, with one texture coordinate pair per corner.
   */
	public class AC3DSurface
	{
	   /** Surface types held in the low four bits of the SURF flags. */
	   private const int TYPE_POLYGON = 0;
	   private const int TYPE_CLOSED_LINE = 1;
	   private const int TYPE_LINE = 2;

	   private int type_Renamed;
	   private bool doubleSided_Renamed;
	   private bool illuminated_Renamed;
	   private int material_Renamed;
	   private int[] surfVerts_Renamed;
	   private float[][] textCoords_Renamed;

	   /**
		* Creates a surface.
		*
		* @param flags The surface type, the low four bits of the SURF flags: 0 polygon,
		*              1 closed line, 2 line
		* @param doubleSided Bit 5 of the SURF flags
		* @param illuminated Bit 4 of the SURF flags (smooth shaded in AC3D)
		* @param material The index of the material, or -1 when the surface has no "mat" line
		* @param surfVerts One vertex index per corner, into the owning object's vertices
		* @param textCoords One (u, v) pair per corner, in the same order as surfVerts
		*/
	   public AC3DSurface(int flags, bool doubleSided, bool illuminated, int material, int[] surfVerts, float[][] textCoords)
	   {
		  this.type_Renamed = flags;
		  this.doubleSided_Renamed = doubleSided;
		  this.illuminated_Renamed = illuminated;
		  this.material_Renamed = material;
		  this.surfVerts_Renamed = surfVerts;
		  this.textCoords_Renamed = textCoords;
	   }

	   /*End of constructors*/

	   /**
		* True for the two line types (closed line and line), which have no area.
		*/
	   public virtual bool line
	   {
		   get
		   {
			  return type_Renamed == TYPE_CLOSED_LINE || type_Renamed == TYPE_LINE;
		   }
	   }

	   /**
		* The number of corners, that is the length of surfVerts.
		*/
	   public virtual int vertexReferenceCount
	   {
		   get
		   {
			  return surfVerts_Renamed == null ? 0 : surfVerts_Renamed.Length;
		   }
	   }

	   /**
		* A new surface with the same flags and material and its own copies of the vertex index
		* and texture coordinate arrays, so changing one surface never changes the other.
		*/
	   public virtual AC3DSurface copy
	   {
		   get
		   {
			  int[] vertsCopy = null;
			  if (surfVerts_Renamed != null)
			  {
				 vertsCopy = (int[]) surfVerts_Renamed.Clone();
			  }
			  float[][] coordsCopy = null;
			  if (textCoords_Renamed != null)
			  {
				 coordsCopy = new float[textCoords_Renamed.Length][];
				 for (int i = 0; i < textCoords_Renamed.Length; i++)
				 {
					coordsCopy[i] = textCoords_Renamed[i] == null ? null : (float[]) textCoords_Renamed[i].Clone();
				 }
			  }
			  return new AC3DSurface(type_Renamed, doubleSided_Renamed, illuminated_Renamed, material_Renamed, vertsCopy, coordsCopy);
		   }
	   }

	   /**
		* The vertex index of each corner. The array is returned, not copied: callers renumber
		* the corners in place.
		*/
	   public virtual int[] surfVerts
	   {
		   get
		   {
			  return surfVerts_Renamed;
		   }
		   set
		   {
			  this.surfVerts_Renamed = value;
		   }
	   }

	   /**
		* The (u, v) pair of each corner, textCoords[corner][0] = u and [1] = v. The arrays are
		* returned, not copied.
		*/
	   public virtual float[][] textCoords
	   {
		   get
		   {
			  return textCoords_Renamed;
		   }
		   set
		   {
			  this.textCoords_Renamed = value;
		   }
	   }

	   /**
		* The index of the surface's material in the file's MATERIAL list, or -1 for none.
		*/
	   public virtual int material
	   {
		   get
		   {
			  return material_Renamed;
		   }
	   }
	}

}

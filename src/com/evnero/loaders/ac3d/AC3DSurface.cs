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

	   private int _type;
	   private bool _doubleSided;
	   private bool _illuminated;
	   private int _material;
	   private int[] _surfVerts;
	   private float[][] _textCoords;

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
		  this._type = flags;
		  this._doubleSided = doubleSided;
		  this._illuminated = illuminated;
		  this._material = material;
		  this._surfVerts = surfVerts;
		  this._textCoords = textCoords;
	   }

	   /*End of constructors*/

	   /**
		* True for the two line types (closed line and line), which have no area.
		*/
	   public virtual bool line
	   {
		   get
		   {
			  return _type == TYPE_CLOSED_LINE || _type == TYPE_LINE;
		   }
	   }

	   /**
		* The number of corners, that is the length of surfVerts.
		*/
	   public virtual int vertexReferenceCount
	   {
		   get
		   {
			  return _surfVerts == null ? 0 : _surfVerts.Length;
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
			  if (_surfVerts != null)
			  {
				 vertsCopy = (int[]) _surfVerts.Clone();
			  }
			  float[][] coordsCopy = null;
			  if (_textCoords != null)
			  {
				 coordsCopy = new float[_textCoords.Length][];
				 for (int i = 0; i < _textCoords.Length; i++)
				 {
					coordsCopy[i] = _textCoords[i] == null ? null : (float[]) _textCoords[i].Clone();
				 }
			  }
			  return new AC3DSurface(_type, _doubleSided, _illuminated, _material, vertsCopy, coordsCopy);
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
			  return _surfVerts;
		   }
		   set
		   {
			  this._surfVerts = value;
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
			  return _textCoords;
		   }
		   set
		   {
			  this._textCoords = value;
		   }
	   }

	   /**
		* The index of the surface's material in the file's MATERIAL list, or -1 for none.
		*/
	   public virtual int material
	   {
		   get
		   {
			  return _material;
		   }
	   }
	}

}

namespace com.evnero.loaders.ac3d
{
/**
   * This class is just a marker for a valid AC3D file, and has no real function
   */
	public class AC3DHeader
	{
	   private string _filetype;
	   private int _version;

	   /// <summary>
	   /// Holds the four-character file type and the version parsed from the header line.
	   /// </summary>
	   public AC3DHeader(string filetype, int version)
	   {
		  _filetype = filetype;
		  _version = version;
	   }

	   public virtual string filetype
	   {
		   get
		   {
			  return _filetype;
		   }
	   }

	   public virtual int version
	   {
		   get
		   {
			  return _version;
		   }
	   }
	}

}

namespace com.evnero.loaders.ac3d
{
/**
   * This class is just a marker for a valid AC3D file, and has no real function
   */
	public class AC3DHeader
	{
	   private string filetype_Renamed;
	   private int version_Renamed;

	   /// <summary>
	   /// Holds the four-character file type and the version parsed from the header line.
	   /// </summary>
	   public AC3DHeader(string filetype, int version)
	   {
		  filetype_Renamed = filetype;
		  version_Renamed = version;
	   }

	   public virtual string filetype
	   {
		   get
		   {
			  return filetype_Renamed;
		   }
	   }

	   public virtual int version
	   {
		   get
		   {
			  return version_Renamed;
		   }
	   }
	}

}

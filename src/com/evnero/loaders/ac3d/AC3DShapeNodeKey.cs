namespace com.evnero.loaders.ac3d
{
/**
   * Identifies one shape node of an AC3DObject: the surfaces that are drawn with the same
   * material and the same texture, and so can share one submesh. Two keys are equal when both
   * the material index and the texture name are equal, which is what AC3DModel uses to pick the
   * submesh's material (the material of the first surface, cached under texture + material).
   */
	public class AC3DShapeNodeKey
	{
	   private int material_Renamed;
	   private string textureName_Renamed;

	   /**
		* @param material The material index shared by the node's surfaces, -1 for none
		* @param textureName The owning object's texture file name, or null for no texture
		*/
	   public AC3DShapeNodeKey(int material, string textureName)
	   {
		  this.material_Renamed = material;
		  this.textureName_Renamed = textureName;
	   }

	   /*End of constructors*/

	   public override bool Equals(object obj)
	   {
		  AC3DShapeNodeKey other = obj as AC3DShapeNodeKey;
		  if (other == null)
		  {
			 return false;
		  }
		  return material_Renamed == other.material_Renamed
			 && string.Equals(textureName_Renamed, other.textureName_Renamed, System.StringComparison.Ordinal);
	   }

	   public override int GetHashCode()
	   {
		  int hash = material_Renamed;
		  if (textureName_Renamed != null)
		  {
			 hash = hash * 31 + System.StringComparer.Ordinal.GetHashCode(textureName_Renamed);
		  }
		  return hash;
	   }

	   public override string ToString()
	   {
		  return "mat=" + material_Renamed + " texture=" + (textureName_Renamed == null ? "none" : textureName_Renamed);
	   }
	}

}

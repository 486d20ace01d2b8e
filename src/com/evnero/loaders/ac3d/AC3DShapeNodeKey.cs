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
	   private int _material;
	   private string _textureName;

	   /**
		* @param material The material index shared by the node's surfaces, -1 for none
		* @param textureName The owning object's texture file name, or null for no texture
		*/
	   public AC3DShapeNodeKey(int material, string textureName)
	   {
		  this._material = material;
		  this._textureName = textureName;
	   }

	   /*End of constructors*/

	   public override bool Equals(object obj)
	   {
		  AC3DShapeNodeKey other = obj as AC3DShapeNodeKey;
		  if (other == null)
		  {
			 return false;
		  }
		  return _material == other._material
			 && string.Equals(_textureName, other._textureName, System.StringComparison.Ordinal);
	   }

	   public override int GetHashCode()
	   {
		  int hash = _material;
		  if (_textureName != null)
		  {
			 hash = hash * 31 + System.StringComparer.Ordinal.GetHashCode(_textureName);
		  }
		  return hash;
	   }

	   public override string ToString()
	   {
		  return "mat=" + _material + " texture=" + (_textureName == null ? "none" : _textureName);
	   }
	}

}

namespace com.evnero.loaders.ac3d
{
	using Color = UnityEngine.Color;


	/**
   * The full AC3D material definition. Surfaces can reference a single material.
   */
	public class AC3DMaterial
	{
	   private int _index;
	   private string name;
	   private UnityEngine.Color _colour, amb, emis, spec;
	   private float _shininess, _translucency;

	   public AC3DMaterial(int index, string name, Color colour, Color ambient, Color emissive, Color specular, float shininess, float translucency)
	   {
		  this._index = index;
		  this.name = name;

	//Used to set the translucency of the object here (alpha is the opacity):
		  this._colour = new UnityEngine.Color(colour.r, colour.g, colour.b, 1 - translucency);

		  this.amb = new UnityEngine.Color(ambient.r, ambient.g, ambient.b);
		  this.emis = new UnityEngine.Color(emissive.r, emissive.g, emissive.b);
		  this.spec = new UnityEngine.Color(specular.r, specular.g, specular.b);
		  this._shininess = shininess;
		  this._translucency = translucency;
	   }

	   /*End of constructors*/
	   /**
		* Returns this material's index.  The index equals the 0-based line
		* number in which the material was listed in the AC3D file.
		*/
	   public virtual int index
	   {
		   get
		   {
			  return _index;
		   }
	   }

	   public virtual UnityEngine.Color colour
	   {
		   get
		   {
			  return _colour;
		   }
		   set
		   {
			  this._colour = value;
		   }
	   }


	   public virtual Color ambience
	   {
		   get
		   {
			  return amb;
		   }
	   }

	   public virtual UnityEngine.Color emissive
	   {
		   get
		   {
			  return emis;
		   }
	   }

	   public virtual UnityEngine.Color specular
	   {
		   get
		   {
			  return spec;
		   }
	   }

	   public virtual float shininess
	   {
		   get
		   {
			  return _shininess;
		   }
	   }

	   public virtual float translucency
	   {
		   get
		   {
			  return _translucency;
		   }
	   }
	}

}

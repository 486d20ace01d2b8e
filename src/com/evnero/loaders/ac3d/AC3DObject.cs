namespace com.evnero.loaders.ac3d
{
	using System.Collections;
	using System.Collections.Specialized;
	using LoadFailedException = com.evnero.loaders.LoadFailedException;
	using com.evnero.util;

	using File = System.IO.File;
	using Vector2 = UnityEngine.Vector2;
	using Vector3 = UnityEngine.Vector3;

/**
   * One OBJECT block of an AC3D file (world, poly, group or light) with its surfaces and its
   * child objects. The loader fills it; adjustVertices and organizeSurfaces then prepare it for
   * AC3DModel, which reads adjustedVertices and shapeNodes and writes the mesh arrays vertices,
   * uv and triangles back here.
   */
	public class AC3DObject
	{
	   private int _type;
	   private string _name;
	   private string _textureName;
	   private string _texturePath;
	   // As passed by the loader: row-major (rot[0..2] is the first row), relative to the parent.
	   private float[] rot;
	   private float[] loc;
	   // The raw vertices of the file (already scaled), numvert rows of x, y, z.
	   private float[][] verts;
	   private float texRepX, texRepY, texOffX, texOffY;
	   private float crease;
	   // True when the loader had already negated loc[2] and rot[6..8] for the left-handed
	   // conversion; AC3DModel.convertLeftHanded is read when the object is created, which is
	   // right after the loader did that.
	   private bool mirrored;
	   private bool textureTransformApplied = false;

	   private AC3DObject _parent;
	   private ArrayList _surfaces = new ArrayList();
	   private ArrayList _kids = new ArrayList();
	   private IDictionary _shapeNodes = new OrderedDictionary();

	   private Vector3[] _adjustedVertices;
	   private Vector3[] _vertices;
	   private Vector2[] _uv;
	   private int[] _triangles;

	   /**
		* Creates an object from the values of its OBJECT block.
		*
		* @param type 0 world, 1 poly, 2 group, 200 light
		* @param name The object's name, or null when the block has no name line
		* @param textureName The texture file name without quotes, or null for no texture
		* @param texturePath The folder of the model file; textures are read from
		*                    texturePath + "/" + textureName
		* @param rot The 3x3 rotation, row-major, relative to the parent
		* @param loc The location, relative to the parent
		* @param vertices numvert rows of x, y, z
		* @param textureRepeatX The texrep x value, 1 when absent
		* @param textureRepeatY The texrep y value, 1 when absent
		* @param textureOffsetX The texoff x value, 0 when absent
		* @param textureOffsetY The texoff y value, 0 when absent
		* @param crease The crease angle in degrees (stored only)
		*/
	   public AC3DObject(int type, string name, string textureName, string texturePath, float[] rot, float[] loc, float[][] vertices, float textureRepeatX, float textureRepeatY, float textureOffsetX, float textureOffsetY, float crease)
	   {
		  this._type = type;
		  this._name = name;
		  this._textureName = textureName;
		  this._texturePath = texturePath;
		  this.rot = rot == null ? new float[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f } : (float[]) rot.Clone();
		  this.loc = loc == null ? new float[3] : (float[]) loc.Clone();
		  this.verts = vertices == null ? new float[0][] : vertices;
		  this.texRepX = textureRepeatX;
		  this.texRepY = textureRepeatY;
		  this.texOffX = textureOffsetX;
		  this.texOffY = textureOffsetY;
		  this.crease = crease;
		  this.mirrored = AC3DModel.convertLeftHanded;
	   }

	   /*End of constructors*/

	   /**
		* 0 world, 1 poly, 2 group, 200 light.
		*/
	   public virtual int type
	   {
		   get
		   {
			  return _type;
		   }
	   }

	   public virtual string name
	   {
		   get
		   {
			  return _name;
		   }
	   }

	   /**
		* The texture file name, or null when the object has no texture line.
		*/
	   public virtual string textureName
	   {
		   get
		   {
			  return _textureName;
		   }
	   }

	   /**
		* The folder the texture is read from, without a trailing separator.
		*/
	   public virtual string texturePath
	   {
		   get
		   {
			  return _texturePath;
		   }
	   }

	   /**
		* The object this one is a kid of, or null for the world object.
		*/
	   public virtual AC3DObject parent
	   {
		   get
		   {
			  return _parent;
		   }
		   set
		   {
			  this._parent = value;
		   }
	   }

	   /**
		* The child objects (AC3DObject) in file order; never null.
		*/
	   public virtual ArrayList kids
	   {
		   get
		   {
			  return _kids;
		   }
	   }

	   /**
		* The surfaces (AC3DSurface) in file order; never null.
		*/
	   public virtual ArrayList surfaces
	   {
		   get
		   {
			  return _surfaces;
		   }
	   }

	   /**
		* The surfaces grouped by material and texture, filled by organizeSurfaces: keys are
		* AC3DShapeNodeKey, values AC3DShapeNode, in the order each group was first met. Never
		* null; empty before organizeSurfaces and for objects without surfaces.
		*/
	   public virtual IDictionary shapeNodes
	   {
		   get
		   {
			  return _shapeNodes;
		   }
	   }

	   /**
		* The vertices in model space, indexed like the file's vertex list; filled by
		* adjustVertices, null before.
		*/
	   public virtual Vector3[] adjustedVertices
	   {
		   get
		   {
			  return _adjustedVertices;
		   }
	   }

	   /**
		* Mesh vertices, written by AC3DModel.organizeUV.
		*/
	   public virtual Vector3[] vertices
	   {
		   get
		   {
			  return _vertices;
		   }
		   set
		   {
			  this._vertices = value;
		   }
	   }

	   /**
		* Mesh texture coordinates, one per mesh vertex, written by AC3DModel.organizeUV.
		*/
	   public virtual Vector2[] uv
	   {
		   get
		   {
			  return _uv;
		   }
		   set
		   {
			  this._uv = value;
		   }
	   }

	   /**
		* Mesh triangle indices, three per surface, written by AC3DModel.organizeUV.
		*/
	   public virtual int[] triangles
	   {
		   get
		   {
			  return _triangles;
		   }
		   set
		   {
			  this._triangles = value;
		   }
	   }

	   public virtual void addSurface(AC3DSurface surface)
	   {
		  _surfaces.Add(surface);
	   }

	   /**
		* Adds a child object and makes this object its parent.
		*/
	   public virtual void addObject(AC3DObject child)
	   {
		  child.parent = this;
		  _kids.Add(child);
	   }

	   /**
		* Computes adjustedVertices for this object and all its descendants, and applies each
		* object's texture repeat and offset to its surfaces' texture coordinates.
		*
		* A vertex is placed in model space by the object's own rotation and location and then
		* by those of each ancestor (each rot/loc is relative to the parent), so
		* p = R_parent * (R * v + loc) + loc_parent, and so on up to the world object. AC3DModel
		* puts every object's GameObject at the origin, so the vertices must carry the whole
		* transform. When the loader converted to left-handed coordinates, the transform is
		* composed with the un-negated rot/loc and z is negated once at the end, which mirrors
		* the model along Z to match the winding the loader already reversed.
		*
		* The texture coordinates become u * texrepX + texoffX and v * texrepY + texoffY; this is
		* done only once per object, however often this method is called.
		*/
	   public virtual void adjustVertices()
	   {
		  float[] parentRot = new float[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
		  float[] parentLoc = new float[3];
		  if (_parent != null)
		  {
			 _parent.getModelTransform(parentRot, parentLoc);
		  }
		  adjustVertices(parentRot, parentLoc);
	   }

	   private void adjustVertices(float[] parentRot, float[] parentLoc)
	   {
		  float[] r = new float[9];
		  float[] t = new float[3];
		  compose(parentRot, parentLoc, r, t);

		  _adjustedVertices = new Vector3[verts.Length];
		  for (int i = 0; i < verts.Length; i++)
		  {
			 float[] v = verts[i];
			 float x = r[0] * v[0] + r[1] * v[1] + r[2] * v[2] + t[0];
			 float y = r[3] * v[0] + r[4] * v[1] + r[5] * v[2] + t[1];
			 float z = r[6] * v[0] + r[7] * v[1] + r[8] * v[2] + t[2];
			 if (mirrored)
			 {
				z = -z;
			 }
			 _adjustedVertices[i] = new Vector3(x, y, z);
		  }

		  applyTextureTransform();

		  foreach (AC3DObject kid in _kids)
		  {
			 kid.adjustVertices(r, t);
		  }
	   }

	   /**
		* Fills r and t with the transform from this object's coordinates to model space, in
		* the file's (unmirrored) coordinates.
		*/
	   private void getModelTransform(float[] r, float[] t)
	   {
		  float[] parentRot = new float[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
		  float[] parentLoc = new float[3];
		  if (_parent != null)
		  {
			 _parent.getModelTransform(parentRot, parentLoc);
		  }
		  compose(parentRot, parentLoc, r, t);
	   }

	   /**
		* r = parentRot * R, t = parentRot * loc + parentLoc, with R and loc this object's
		* rotation and location as written in the file (the left-handed negation undone).
		*/
	   private void compose(float[] parentRot, float[] parentLoc, float[] r, float[] t)
	   {
		  float[] ownRot = (float[]) rot.Clone();
		  float[] ownLoc = (float[]) loc.Clone();
		  if (mirrored)
		  {
			 ownRot[6] = -ownRot[6];
			 ownRot[7] = -ownRot[7];
			 ownRot[8] = -ownRot[8];
			 ownLoc[2] = -ownLoc[2];
		  }
		  for (int i = 0; i < 3; i++)
		  {
			 for (int j = 0; j < 3; j++)
			 {
				r[i * 3 + j] = parentRot[i * 3] * ownRot[j] + parentRot[i * 3 + 1] * ownRot[3 + j] + parentRot[i * 3 + 2] * ownRot[6 + j];
			 }
			 t[i] = parentRot[i * 3] * ownLoc[0] + parentRot[i * 3 + 1] * ownLoc[1] + parentRot[i * 3 + 2] * ownLoc[2] + parentLoc[i];
		  }
	   }

	   private void applyTextureTransform()
	   {
		  if (textureTransformApplied)
		  {
			 return;
		  }
		  textureTransformApplied = true;
		  if (texRepX == 1f && texRepY == 1f && texOffX == 0f && texOffY == 0f)
		  {
			 return;
		  }
		  foreach (AC3DSurface surface in _surfaces)
		  {
			 float[][] tc = surface.textCoords;
			 if (tc == null)
			 {
				continue;
			 }
			 for (int i = 0; i < tc.Length; i++)
			 {
				tc[i][0] = tc[i][0] * texRepX + texOffX;
				tc[i][1] = tc[i][1] * texRepY + texOffY;
			 }
		  }
	   }

	   /**
		* Groups the surfaces of this object and of all its descendants into shape nodes, one
		* per distinct material index (the texture is per object, so it is the same for all of
		* an object's surfaces). AC3DModel makes one submesh per shape node and gives it the
		* material of the node's first surface. The nodes hold the same AC3DSurface instances as
		* surfaces, so the renumbering done later by AC3DModel.organizeUV applies to both.
		* Calling it again rebuilds the nodes from scratch.
		*/
	   public virtual void organizeSurfaces()
	   {
		  _shapeNodes = new OrderedDictionary();
		  foreach (AC3DSurface surface in _surfaces)
		  {
			 AC3DShapeNodeKey key = new AC3DShapeNodeKey(surface.material, _textureName);
			 AC3DShapeNode node = (AC3DShapeNode) _shapeNodes[key];
			 if (node == null)
			 {
				node = new AC3DShapeNode();
				_shapeNodes.Add(key, node);
			 }
			 node.addSurface(surface);
		  }

		  foreach (AC3DObject kid in _kids)
		  {
			 kid.organizeSurfaces();
		  }
	   }

	   /**
		* Checks that the texture file of this object and of every descendant exists, at the path
		* AC3DModel will read it from (texturePath + "/" + textureName). AC3DModel loads and caches
		* the images itself, so nothing is kept here; the point is to report missing textures at
		* load time. All objects are checked, then one LoadFailedException lists every missing
		* file.
		*/
	   public virtual void preloadTextures()
	   {
		  ArrayList missing = new ArrayList();
		  collectMissingTextures(missing);
		  if (missing.Count > 0)
		  {
			 string list = "";
			 foreach (string file in missing)
			 {
				list += (list.Length > 0 ? ", " : "") + file;
			 }
			 throw new LoadFailedException("AC3DObject:preloadTextures: texture file not found: " + list);
		  }
	   }

	   private void collectMissingTextures(ArrayList missing)
	   {
		  if (_textureName != null)
		  {
			 string file = _texturePath + "/" + _textureName;
			 if (!File.Exists(file))
			 {
				if (!missing.Contains(file))
				{
				   missing.Add(file);
				}
			 }
			 else
			 {
				CVLog.log("AC3DObject:preloadTextures: found " + file);
			 }
		  }
		  foreach (AC3DObject kid in _kids)
		  {
			 kid.collectMissingTextures(missing);
		  }
	   }
	}

}

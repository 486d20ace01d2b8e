/*
 * Parses an AC3D text model file into an AC3DModel. load takes the texture directory and model
 * name from the path, reads the header through loadHeader, then scans the remaining lines.
 * MATERIAL lines become materials numbered in file order. An OBJECT line starts a recursive
 * loadObject that consumes that object's lines, its surfaces through loadSurface, and all of its
 * kids, leaving the reader just past the whole tree. The static scale and
 * AC3DModel.convertLeftHanded change coordinates while they are parsed, so both must be set before
 * load. Any exception inside load is logged and makes it return null.
 */
namespace com.evnero.loaders.ac3d
{
	using UnityEngine;

/**
   * This class reads reads AC3D 3D Model files an loads them into the modelling package.
   * Usually AC3D exports to the more simple AC3D format, which contains just models, and no
   * scene, lighting or animation information.
   */
	using System;
	using System.Collections;
	using LoadFailedException = com.evnero.loaders.LoadFailedException;
	using com.evnero.util;

	using CultureInfo = System.Globalization.CultureInfo;
	using File = System.IO.File;
	using StreamReader = System.IO.StreamReader;
	using TextReader = System.IO.TextReader;
	using StreamWriter = System.IO.StreamWriter;

	using MonoBehaviour = UnityEngine.MonoBehaviour;
	using Random = UnityEngine.Random;


	public class AC3DLoader
	{

	  public static bool assetFlag = false;
	  public static string startPath = "Assets";
	   private static float _scale = 1f;

	   /// <summary>
	   /// Static, so it is shared by every loader instance. Vertex and loc values are multiplied by
	   /// it as they are read, so a scale of 0.01 turns a loc of 100 into 1.
	   /// </summary>
	   public static float scale
	   {
		   get
		   {
				return _scale;
		   }
		   set
		   {
				_scale = value;
		   }
	   }
	   /// <summary>
	   /// Set by load and read directly by loadHeader. loadObject and loadSurface use the reader
	   /// passed to them, which load takes from this field.
	   /// </summary>
	   private StreamReader reader;

	   private AC3DModel model;
	   /// <summary>
	   /// Keeps its previous value when the path ends in a separator, because neither naming branch
	   /// in load runs then.
	   /// </summary>
	   private string modelName = "model";
	   /// <summary>
	   /// Directory part of the model path. Set by load, it goes to the AC3DModel and to every
	   /// AC3DObject built afterwards, including objects built by direct calls to loadObject.
	   /// </summary>
	   private string texturePath;
	   /// <summary>
	   /// When true, load asks the world object to preload its textures. A failure there is logged
	   /// and the model is still returned.
	   /// </summary>
	   public bool preloadTextures = true;

	   /** Creates a new instance of AC3DLoader */
	   public AC3DLoader()
	   {
	   }

	   /**
		* The method that actually reads the model file.
		*/
	   public AC3DModel load(string modelFilename)
	   {
		  // Every exception from opening or parsing, FileFormatException included, lands in the
		  // catch below, which returns null.
		  try
		  {
			 CVLog.log("AC3D Loader version 1.0.0  4/30/2012");
			 // Either separator counts, and the later one wins: for "Assets\\models/car.ac" the
			 // backslash is at 6 and the slash at 13, so 13 is used.
			 int indexBS = modelFilename.LastIndexOf("\\");
			 int indexFS = modelFilename.LastIndexOf("/");
			 texturePath = "";
			 if (indexFS > indexBS)
			 {
				indexBS = indexFS;
			 }
			 if (indexBS >= 0)
			 {
				// With the example path, texturePath becomes "Assets\\models" and the name becomes
				// "car.ac".
				texturePath = modelFilename.Substring(0, indexBS);
            if (modelFilename.Length > indexBS + 1) {
               modelName = modelFilename.Substring(indexBS + 1);
               // Drops the last three characters, so "car.ac" becomes "car". A file part shorter
               // than three characters makes Substring throw, and load then returns null.
               modelName = modelName.Substring(0, modelName.Length - 3);
            }
			 }
			 else
			 {
				// With no separator, texturePath stays empty, and Math.Max turns a name shorter
				// than three characters into an empty string instead of throwing.
				modelName = modelFilename.Substring(0, Math.Max(0, modelFilename.Length - 3));
			 }
          CVLog.log("Load file=" + modelFilename + " texturePath=" + texturePath + " modelName=" + modelName);
			 string line = "";
			 // A missing or unreadable file throws here, so load returns null.
			 reader = new System.IO.StreamReader(modelFilename);
			 // Gives each material its position among the MATERIAL lines, starting at 0, as its
			 // index.
			 int materialIndex = 0;
		  // The model is created before the header is read, so an empty file still yields a model,
		  // just without a header or world object.
		  model = new AC3DModel(texturePath);
			 model.modelName = modelName;
			 AC3DHeader header = loadHeader();
			 // Null only when the file has no lines at all.
			 if (header == null)
			 {
			   reader.Close();
			   return model;
			 }
			 model.header = header;
			 int nextLineNumber = 0;
			 // The loop ends only when ReadLine reports end of file.
			 while (line != null)
			 {
				// The header line was already consumed by loadHeader, so this loop starts at the
				// second line.
				line = reader.ReadLine();
				if (line != null)
				{
				   nextLineNumber++;
				   StringTokenizer tokens = new StringTokenizer(line, " ");

				   // Only the first word selects the record type. Lines starting with any other
				   // word are skipped.
				   System.String word1 = tokens.nextToken();
				   if (word1.Equals("MATERIAL"))
				   {
					  model.addMaterial(loadMaterial(line, materialIndex++));
				   }
				   else if (word1.Equals("OBJECT"))
				   {
					  // Consumes the object and all of its descendants, so the next ReadLine here
					  // starts after the whole tree.
					  AC3DObject loadedObject = loadObject(line, reader);

	                  // Type 0 is a world object. Any other top-level object is logged and
	                  // discarded. A second world object replaces the first.
	                  if (loadedObject.type != 0)
	                  {
	                      CVLog.log("AC3DLoader:load: Object before world object, object name=" + loadedObject.name);
	                  }
	                  else
					  {
						 loadedObject.parent = null;
						 // These steps run on the root only, and only after the complete tree,
						 // kids included, has been read.
						 loadedObject.adjustVertices();
						 loadedObject.organizeSurfaces();
						 try {
						    if (preloadTextures) {
						       loadedObject.preloadTextures();
						    }
                  } catch (Exception e) {
                     CVLog.log("AC3DLoader:load:preloadTextures exception=" + e);
                  }
                  model.worldObject = loadedObject;
					  }
				   }
				}
				else
				{
				   CVLog.log("AC3DLoader: load: model loaded: " + modelFilename);
				}
			 }

			 // Normal end: ReadLine returned null and the file is closed.
			 reader.Close();
			 return model;
		  }
		  catch (System.Exception e1)
		  {
			 CVLog.log("AC3DLoader:load:Exception " + e1);
			 CVLog.log("" + e1);
			 CVLog.log(e1.StackTrace);
			 // Releases the file on failure. A null result tells the caller the load failed, while
			 // an empty file returns a model.
			 if (reader != null)
			 {
			   reader.Close();
			 }
			 return null;
		  }
	   }

	   /**
		* Loads the AC3D header, which is always the first line of any AC3D file.
		*/
	   private AC3DHeader loadHeader()
	   {
		  // The header must be the first line of the file.
		  System.String line = reader.ReadLine();
		  if (line == null)
		  {
			  return null;
		  }
		  // The first four characters are the file type and the rest is a hexadecimal version, so
		  // "AC3Db" gives "AC3D" and version 11. A line shorter than four characters throws here.
		  string fileType = line.Substring(0, 4);
		  string version = line.Substring(4);
		  int version_number = 1;

		  try
		  {
			 // Text that is not hexadecimal is ignored, and the version stays 1.
			 version_number = System.Convert.ToInt32(version, 16);
		  }
		  catch (System.Exception)
		  {
		  }

		  // Checked after the version is parsed. The exception propagates to load, which returns
		  // null.
		  if (!line.Substring(0, 4).Equals("AC3D"))
		  {
			System.Console.WriteLine("AC3DLoader:load: File is not an AC3D file");
			System.Console.WriteLine("AC3DLoader:load: Header read: " + line);
			throw new FileFormatException("AC3DLoader:load: File is not an AC3D file");
		  }

		  System.Console.WriteLine("Found AC3D file of format version " + version_number);

		  return new AC3DHeader(fileType, version_number);
	   }

	   /// <summary>
	   /// Values are read by position, and the keywords between them are skipped without being
	   /// checked. For MATERIAL "red" rgb 1 0 0 amb 0.2 0.2 0.2 emis 0 0 0 spec 0.5 0.5 0.5 shi 10
	   /// trans 0, this gives the name red, colour (1,0,0), shininess 10 and translucency 0.
	   /// </summary>
	   public virtual AC3DMaterial loadMaterial(string data, int materialIndex)
	   {
		  string name;
		  Color col, amb, emis, spec;
		  float shi, trans;

		  //Get all tags
		  StringTokenizer tokens = null;
		  // A quoted name may contain spaces. The name is the text between the first quote and the
		  // next one, only the text after the last quote is tokenised, and its first token, the
		  // rgb keyword, is skipped.
		  if (data.IndexOf("\"") >= 0)
		  {
			 name = data.Substring(data.IndexOf("\"") + 1);
			 name = name.Substring(0, name.IndexOf("\""));
			 data = data.Substring(data.LastIndexOf("\"") + 1);
			 tokens = new StringTokenizer(data, " ");
			 tokens.nextToken();
		  }
		  else
		  {
			 // Unquoted form: skip MATERIAL, take the name, then skip rgb.
			 tokens = new StringTokenizer(data, " ");
			 tokens.nextToken();
			 name = tokens.nextToken();
			 tokens.nextToken();
		  }

		  //get RGB
		  float R = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  // Numbers use the invariant culture, so a dot is always the decimal separator whatever
		  // the system locale.
		  float G = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  float B = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  col = new Color(R, G, B);

		  //ignore amb token
		  tokens.nextToken();

		  R = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  G = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  B = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  amb = new Color(R, G, B);

		  //ignore emis token
		  tokens.nextToken();

		  R = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  G = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  B = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  emis = new Color(R, G, B);

		  //ignore spec token
		  tokens.nextToken();

		  R = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  G = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  B = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  spec = new Color(R, G, B);

		  //ignore shi token
		  tokens.nextToken();

		  shi = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);

		  //ignore trans token
		  tokens.nextToken();

		  trans = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);

		  // The index comes from the caller's counter, not from the file.
		  return new AC3DMaterial(materialIndex, name, col, amb, emis, spec, shi, trans);
	   }

	   /// <summary>
	   /// Reads the OBJECT line itself; this is the entry point for each child in the kids
	   /// recursion.
	   /// </summary>
	   public virtual AC3DObject loadObject(StreamReader reader)
	   {
		  string line = reader.ReadLine();
		  return loadObject(line, reader);
	   }

	   /// <summary>
	   /// Parses from the OBJECT line through the object's kids line, then recursively each child.
	   /// Defaults when tags are absent: identity rotation, location at the origin, no vertices,
	   /// texture repeat 1, texture offset 0 and crease 45.
	   /// </summary>
	   public virtual AC3DObject loadObject(string line, StreamReader reader)
	   {
		  int type;
		  string name = null, texture = null;
		  float[] rot = new float[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
		  float[] loc = new float[3];
		  float[][] vertices = new float[0][];
		  float repX = 1, repY = 1;
		  float textOffsetX = 0, textOffsetY = 0;
		  float crease = 45;
		  ArrayList surfaces = new ArrayList();
		  StringTokenizer tokens = new StringTokenizer(line, " ");
		  tokens.nextToken();
		  string tag = tokens.nextToken();

		  // Type codes: world 0, poly 1, group 2, light 200. Any other tag throws
		  // FileFormatException and aborts the whole load.
		  if (tag.Equals("world"))
		  {
			 type = 0;
			 name = "world";
		  }
		  else if (tag.Equals("poly"))
		  {
			 type = 1;
		  }
		  else if (tag.Equals("group"))
		  {
			 type = 2;
          }
		  else if (tag.Equals("light"))
		  {
			  type = 200;
		  }
		  else
		  {
			 throw new FileFormatException("Object type \"" + tag + "\" is not valid");
		  }

		  string token;
		  // Reads one tag line per pass. The kids line ends the object's block, so every object
		  // must have one.
		  do
		  {
			 tag = reader.ReadLine();
			 tokens = new StringTokenizer(tag);
			 token = tokens.nextToken();

			 if (token.Equals("name"))
			 {
				// A quoted name such as name "my box" keeps its spaces.
				if (tag.IndexOf("\"") >= 0)
				{
				   name = tag.Substring(tag.IndexOf("\"") + 1);
				   name = name.Substring(0, name.IndexOf("\""));
				   tag = tag.Substring(tag.LastIndexOf("\"") + 1);
				   tokens = new StringTokenizer(tag, " ");
				}
				else
				{
				   name = tokens.nextToken();
				}
				if (name == null)
				{
				   name = "temp-name";
				}
			 }
			 else if (token.Equals("data"))
			 {
				//read the definition of data
				line = reader.ReadLine();
			 }
			 else if (token.Equals("texture"))
			 {
				//read in the file name of the texture
				texture = tokens.nextToken();
				// Strips the surrounding quotes, so "wood.png" in quotes becomes wood.png.
				texture = texture.Substring(1);
				texture = texture.Substring(0, texture.Length - 1);
			 }
			 else if (token.Equals("texoff"))
			 {
				//read texture offsets
				textOffsetX = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
				textOffsetY = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
			 }
			 else if (token.Equals("texrep"))
			 {
				//read texture repeat
				repX = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
				repY = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
			 }
			 else if (token.Equals("rot"))
			 {
				//read rotation
				for (int i = 0; i < 9; i++)
				{
				   rot[i] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
				}
			 }
			 else if (token.Equals("loc"))
			 {
				//read location of origin
				for (int i = 0; i < 3; i++)
				{
				   // The location is scaled like the vertices, so offsets stay consistent with the
				   // geometry.
				   loc[i] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture) * AC3DLoader.scale;
				}
			 }
			 else if (token.Equals("crease"))
			 {
				crease = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
			 }
			 else if (token.Equals("url"))
			 {
				System.Console.WriteLine("AC3DLoader:load: url tag unsuported");
			 }
			 else if (token.Equals("numvert"))
			 {
				// numvert N is followed by N lines of x y z, each coordinate multiplied by scale.
				int numVertices = System.Convert.ToInt32(tokens.nextToken());

				vertices = RectangularArrays.ReturnRectangularFloatArray(numVertices, 3);
				for (int i = 0; i < numVertices; i++)
				{
				   line = reader.ReadLine();
				   tokens = new StringTokenizer(line, " ");
				   vertices[i][0] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture) * AC3DLoader.scale;
				   vertices[i][1] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture) * AC3DLoader.scale;
				   vertices[i][2] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture) * AC3DLoader.scale;
				}
			 }
			 else if (token.Equals("numsurf"))
			 {
				// Each pass reads one surface. Decrementing both numSurfaces and i for a dropped
				// surface cancels out in the loop count: with 3 surfaces and the first dropped,
				// the limit becomes 2 and i goes back to 0, so exactly 3 surfaces are still read.
				int numSurfaces = System.Convert.ToInt32(tokens.nextToken());
				for (int i = 0; i < numSurfaces; i++)
				{
				   AC3DSurface surface = loadSurface(reader);
	               // Surfaces whose line property is true are read but not kept.
	               if (surface.line)
	               {
	                  numSurfaces--;
	                  i--;
	               }
	               else
	               {
	                  if (surface.vertexReferenceCount == 3)
	                  {
	                     surfaces.Add(surface);
	                  }
	                  else if (surface.vertexReferenceCount == 4)
	                  {
	                     //perform a trivial triangulation
		                     AC3DSurface surface1 = surface.copy;
		                     // Splits the quad along the diagonal from corner 0 to corner 2.
		                     // Vertices [4,5,6,7] become triangles [4,5,6] and [4,6,7], and
		                     // texture coordinates follow the same corners.
		                     int[] firstVerts = new int[3];
		                     float[][] firstCoords = RectangularArrays.ReturnRectangularFloatArray(3, 2);
		                     firstVerts[0] = surface.surfVerts[0];
		                     firstVerts[1] = surface.surfVerts[1];
		                     firstVerts[2] = surface.surfVerts[2];
		                     firstCoords[0][0] = surface.textCoords[0][0];
		                     firstCoords[0][1] = surface.textCoords[0][1];
		                     firstCoords[1][0] = surface.textCoords[1][0];
		                     firstCoords[1][1] = surface.textCoords[1][1];
		                     firstCoords[2][0] = surface.textCoords[2][0];
		                     firstCoords[2][1] = surface.textCoords[2][1];
		                     surface1.surfVerts = firstVerts;
		                     surface1.textCoords = firstCoords;

		                     int[] secondVerts = new int[3];
		                     float[][] secondCoords = RectangularArrays.ReturnRectangularFloatArray(3, 2);
		                     secondVerts[0] = surface.surfVerts[0];
		                     secondVerts[1] = surface.surfVerts[2];
		                     secondVerts[2] = surface.surfVerts[3];
		                     secondCoords[0][0] = surface.textCoords[0][0];
		                     secondCoords[0][1] = surface.textCoords[0][1];
		                     secondCoords[1][0] = surface.textCoords[2][0];
		                     secondCoords[1][1] = surface.textCoords[2][1];
		                     secondCoords[2][0] = surface.textCoords[3][0];
		                     secondCoords[2][1] = surface.textCoords[3][1];
		                     // The original surface object is reused as the second triangle, while
		                     // the copy holds the first.
		                     surface.surfVerts = secondVerts;
		                     surface.textCoords = secondCoords;

		                     surfaces.Add(surface1);
		                     surfaces.Add(surface);
	                  }
	                  else
	                  {
	                     // Polygons with any vertex count other than 3 or 4 are dropped.
	                     numSurfaces--;
	                     i--;
	                  }
	               }
				}
			 }
		  } while (!token.Equals("kids"));

	      // Mirrors the object into a left-handed system by negating the z of the location and the
	      // last three rotation values.
	      if (AC3DModel.convertLeftHanded)
	      {
	         loc[2] = - loc[2];
	         rot[6] = - rot[6];
	         rot[7] = - rot[7];
	         rot[8] = - rot[8];
	      }
		  // texturePath comes from the most recent call to load.
		  AC3DObject returnVal = new AC3DObject(type, name, texture, texturePath, rot, loc, vertices, repX, repY, textOffsetX, textOffsetY, crease);
		  IEnumerator iter = surfaces.GetEnumerator();
		  while (iter.MoveNext())
		  {
	          // Swapping the first two references reverses the winding of each triangle, [4,5,6]
	          // becoming [5,4,6], with the texture coordinates swapped to match, so faces keep
	          // their facing after the z mirror.
	          if (AC3DModel.convertLeftHanded)
	          {
				AC3DSurface surf = (AC3DSurface)iter.Current;
	            int aa = surf.surfVerts[0];
	            surf.surfVerts[0] =  surf.surfVerts[1];
	            surf.surfVerts[1] = aa;

	            float ss0 = surf.textCoords[0][0];
	            float ss1 = surf.textCoords[0][1];

	            surf.textCoords[0][0] = surf.textCoords[1][0];
	            surf.textCoords[0][1] = surf.textCoords[1][1];

	            surf.textCoords[1][0] = ss0;
	            surf.textCoords[1][1] = ss1;
	          }
	          returnVal.addSurface((AC3DSurface) iter.Current);
		  }

		  if (type == 0)
		  {
			 name = "world";
			 returnVal.parent = null;
		  }

		  if (token.Equals("kids"))
		  {
			 // kids N is followed by N complete child objects, each starting with its own OBJECT
			 // line. They are attached in file order, and nesting depth uses the call stack.
			 int numChildren = System.Convert.ToInt32(tokens.nextToken());
			 for (int i = 0; i < numChildren; i++)
			 {
				AC3DObject child = loadObject(reader);
				returnVal.addObject(child);
			 }
		  }
		  else
		  {
			throw new FileFormatException("\"" + token.ToString() + "\" found where only a 'kids' should be");
		  }

		  return returnVal;
	   }

	   /// <summary>
	   /// Expects a SURF line with hexadecimal flags, an optional mat line, a refs count, then one
	   /// line per reference holding a vertex index and a u v texture coordinate.
	   /// </summary>
	   public virtual AC3DSurface loadSurface(StreamReader reader)
	   {
		  int material = -1;
		  int flags, vertexCount;
		  bool illuminated;
		  bool doubleSided;
		  int[] surfVert;
		  float[][] textC;

		  StringTokenizer tokens = new StringTokenizer(reader.ReadLine(), " ");
		  tokens.nextToken();

		  // Substring(2) drops the 0x prefix. The low four bits are the surface type, bit 4 sets
		  // illuminated and bit 5 sets doubleSided, so 0x30 gives type 0 with both set.
		  int surfFlags = System.Convert.ToInt32(tokens.nextToken().Substring(2), 16);
		  flags = surfFlags & 15;
		  illuminated = ((surfFlags >> 4) & 1) == 1;
		  doubleSided = ((surfFlags >> 5) & 1) == 1;

		  tokens = new StringTokenizer(reader.ReadLine(), " ");
		  // Without a mat line, the line just read is already the refs line and its keyword was
		  // consumed by this check, so the count is the next token and material stays -1.
		  if (tokens.nextToken().Equals("mat"))
		  {
			 material = System.Convert.ToInt32(tokens.nextToken());
			 tokens = new StringTokenizer(reader.ReadLine(), " ");
			 tokens.nextToken();
		  }

		  vertexCount = System.Convert.ToInt32(tokens.nextToken());
		  surfVert = new int[vertexCount];
		  textC = RectangularArrays.ReturnRectangularFloatArray(vertexCount, 2);

		  for (int i = 0; i < vertexCount; i++)
		  {
			 tokens = new StringTokenizer(reader.ReadLine(), " ");
			 int vertNum = System.Convert.ToInt32(tokens.nextToken());
			 surfVert[i] = vertNum;
			 textC[i][0] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
			 textC[i][1] = System.Convert.ToSingle(tokens.nextToken(), CultureInfo.InvariantCulture);
		  }

		  return new AC3DSurface(flags, doubleSided, illuminated, material, surfVert, textC);
	   }
	}

}

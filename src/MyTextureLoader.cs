using System.IO;
using UnityEngine;

/// <summary>
/// Loads an image file (PNG or JPEG) into a texture for the materials of MyObjLoader. A normal map
/// keeps its alpha channel.
/// </summary>
public class MyTextureLoader
{
	public static Texture2D LoadTexture(string fileName, bool normalMap)
	{
		Texture2D tex = new Texture2D(2, 2, normalMap ? TextureFormat.RGBA32 : TextureFormat.RGB24, true);
		tex.LoadImage(File.ReadAllBytes(fileName));
		tex.name = Path.GetFileNameWithoutExtension(fileName);
		return tex;
	}
}

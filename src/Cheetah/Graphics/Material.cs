using System;
using System.IO;

namespace Cheetah.Graphics
{
	public struct Color4f
	{
		public float r, g, b, a;

		public Color4f(float r, float g, float b) : this(r, g, b, 1)
		{
		}

		public Color4f(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class Material : IResource
	{
		public Color4f diffuse;
		public Color4f ambient;
		public Color4f specular;
		public Texture diffusemap;
		public Texture EmissiveMap;
		public Texture EnvironmentMap;
		public Shader Shader;
		public bool NoLighting;
		public bool twosided;

		public static Material CreateSimpleMaterial(Texture t)
		{
			Material m = new Material();
			m.diffuse = new Color4f(1, 1, 1);
			m.diffusemap = t;
			return m;
		}
	}

	/// <summary>
	/// Loads ".material" text files whose first line must be MATERIALTEXT, then "key: value"
	/// lines. Texture and shader paths are from the file system's root.
	/// </summary>
	public class MaterialLoader : IResourceLoader
	{
		public IResource Load(FileSystemNode n)
		{
			StreamReader sr = new StreamReader(n.getStream());
			if(sr.ReadLine().Trim() != "MATERIALTEXT")
				return null;

			Material m = new Material();
			ResourceManager rm = Root.Instance.ResourceManager;
			string l;
			while((l = sr.ReadLine()) != null)
			{
				l = l.Trim();
				if(l.Length == 0 || l.StartsWith("#"))
					continue;
				string[] args = l.Split(new char[] { ':' }, 2);
				string value = args.Length > 1 ? args[1].Trim() : "";
				switch(args[0].Trim())
				{
				case "diffuse":
					m.diffuse = ParseColor(value);
					break;
				case "ambient":
					m.ambient = ParseColor(value);
					break;
				case "specular":
					m.specular = ParseColor(value);
					break;
				case "diffusemap":
					m.diffusemap = rm.LoadTexture(value);
					break;
				case "emissivemap":
					m.EmissiveMap = rm.LoadTexture(value);
					break;
				case "environmentmap":
					m.EnvironmentMap = rm.LoadTexture(value);
					break;
				case "shader":
					m.Shader = rm.LoadShader(value);
					break;
				case "nolighting":
					m.NoLighting = bool.Parse(value);
					break;
				case "twosided":
					m.twosided = bool.Parse(value);
					break;
				}
			}
			return m;
		}

		/// <summary>
		/// "r g b" or "r g b a"; alpha is 1 when left out.
		/// </summary>
		static Color4f ParseColor(string text)
		{
			string[] c = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			return new Color4f(float.Parse(c[0]), float.Parse(c[1]), float.Parse(c[2]), c.Length > 3 ? float.Parse(c[3]) : 1);
		}

		public Type LoadType
		{
			get
			{
				return typeof(Material);
			}
		}

		public bool CanLoad(FileSystemNode n)
		{
			return n.info != null && n.info.Extension.ToLower() == ".material";
		}
	}

	/// <summary>
	/// Takes any file: the renderer decodes the image. Without a user interface there is no
	/// renderer, so a plain Texture is given, as ShaderLoader gives a DummyShader.
	/// </summary>
	public class TextureLoader : IResourceLoader
	{
		public IResource Load(FileSystemNode n)
		{
			if(Root.Instance.UserInterface == null)
				return new Texture();
			return Root.Instance.UserInterface.Renderer.CreateTexture(n.getStream());
		}

		public Type LoadType
		{
			get
			{
				return typeof(Texture);
			}
		}

		public bool CanLoad(FileSystemNode n)
		{
			return n.info != null;
		}
	}
}

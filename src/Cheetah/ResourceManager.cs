using System;
using System.Collections.Generic;
using Cheetah.Graphics;

namespace Cheetah
{
	public class ResourceManager
	{
		List<IResourceLoader> loaders = new List<IResourceLoader>();
		Dictionary<FileSystemNode, IResource> loaded = new Dictionary<FileSystemNode, IResource>();

		public ResourceManager()
		{
			loaders.Add(new FontLoader());
			loaders.Add(new Freespace2MeshLoader());
			loaders.Add(new MeshFontLoader());
			loaders.Add(new MeshLoader());
			loaders.Add(new ShaderLoader());
			loaders.Add(new MaterialLoader());
			loaders.Add(new SubMeshLoader());
			// Last, since it takes any file.
			loaders.Add(new TextureLoader());
		}

		/// <summary>
		/// What was loaded from the node before, if it is of that type; else the first loader of
		/// that type that can load the node. A result that is not null is kept.
		/// </summary>
		public IResource Load(FileSystemNode n, Type t)
		{
			IResource r;
			if(loaded.TryGetValue(n, out r) && t.IsInstanceOfType(r))
				return r;
			foreach(IResourceLoader l in loaders)
			{
				if(t.IsAssignableFrom(l.LoadType) && l.CanLoad(n))
				{
					r = l.Load(n);
					if(r != null)
						loaded[n] = r;
					return r;
				}
			}
			throw new Exception("no loader for " + n.GetFullPath() + " as " + t);
		}

		public IResource Load(string path, Type t)
		{
			return Load(Root.Instance.FileSystem.Get(path), t);
		}

		/// <summary>
		/// The node a resource was loaded from, or null.
		/// </summary>
		public FileSystemNode Find(IResource r)
		{
			foreach(KeyValuePair<FileSystemNode, IResource> kv in loaded)
			{
				if(kv.Value == r)
					return kv.Key;
			}
			return null;
		}

		public Texture LoadTexture(string path)
		{
			return (Texture)Load(path, typeof(Texture));
		}

		public Shader LoadShader(string path)
		{
			return (Shader)Load(path, typeof(Shader));
		}

		public Mesh LoadMesh(FileSystemNode n)
		{
			return (Mesh)Load(n, typeof(Mesh));
		}
	}
}

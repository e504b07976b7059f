using System;
using System.Collections;
using System.IO;

namespace Cheetah
{
	/// <summary>
	/// A file or folder of the data directory; its entries are its children by name.
	/// </summary>
	public class FileSystemNode : Hashtable
	{
		/// <summary>
		/// The file's info; null for a folder.
		/// </summary>
		public FileInfo info;
		public FileSystemNode parent;
		internal string name;

		public Stream getStream()
		{
			return new MemoryStream(File.ReadAllBytes(info.FullName));
		}

		/// <summary>
		/// The path from the root, such as "models/ship/ship.mesh".
		/// </summary>
		public string GetFullPath()
		{
			if(parent == null)
				return "";
			string p = parent.GetFullPath();
			return p.Length == 0 ? name : p + "/" + name;
		}
	}

	public class FileSystem : FileSystemNode
	{
		public FileSystem(string directory)
		{
			Read(this, new DirectoryInfo(directory));
		}

		static void Read(FileSystemNode node, DirectoryInfo dir)
		{
			foreach(FileInfo f in dir.GetFiles())
			{
				FileSystemNode child = new FileSystemNode();
				child.info = f;
				child.parent = node;
				child.name = f.Name;
				node[f.Name] = child;
			}
			foreach(DirectoryInfo d in dir.GetDirectories())
			{
				FileSystemNode child = new FileSystemNode();
				child.parent = node;
				child.name = d.Name;
				node[d.Name] = child;
				Read(child, d);
			}
		}

		public FileSystemNode Get(string path)
		{
			return Get(this, path);
		}

		/// <summary>
		/// Walks the '/'-separated names from a node; a missing name throws.
		/// </summary>
		public FileSystemNode Get(FileSystemNode from, string path)
		{
			foreach(string name in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				from = (FileSystemNode)from[name];
				if(from == null)
					throw new FileNotFoundException("not found: " + path);
			}
			return from;
		}
	}
}

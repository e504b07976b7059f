/*
 * Parses submesh files, text or binary, into a flat list of eight floats for each vertex
 * (position, texture coordinates and normal) plus an index list, then builds a SubMesh from them.
 * Every vertex position is passed to the bounding box. A vertex buffer is made only when
 * Root.Instance has a user interface; without one, Vertices stays null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;

namespace Cheetah.Graphics
{
	public class VertexFormat
	{
		public enum ElementName
		{
			Position,
			Texture0,
			Normal
		}

		public struct Element
		{
			public ElementName Name;
			public int Count;

			public Element(ElementName name, int count)
			{
				Name = name;
				Count = count;
			}
		}

		public Element[] Elements;

		public VertexFormat(Element[] elements)
		{
			Elements = elements;
		}

		/// <summary>
		/// Bytes a vertex: every element is of floats.
		/// </summary>
		public int Size
		{
			get
			{
				// Each element counts four bytes per float. VF_P3T2 gives 4·3 + 4·2 = 20 bytes,
				// and the submesh layout, which adds three normal floats, gives 32.
				int size = 0;
				foreach(Element e in Elements)
					size += 4 * e.Count;
				return size;
			}
		}

		public static VertexFormat VF_P3T2 = new VertexFormat(new Element[] { new Element(ElementName.Position, 3), new Element(ElementName.Texture0, 2) });
	}

	/// <summary>
	/// Vertex data on the renderer's side; the renderer makes it.
	/// </summary>
	public class VertexBuffer
	{
		public VertexFormat Format;
	}

	public class IndexBuffer
	{
		public int[] buffer;
	}

	public struct VertexP3T2
	{
		public Vector3 position;
		public Vector2 texture0;
	}

	public class SubMesh : IResource
	{
		public Material Material;
		public VertexBuffer Vertices;
		public VertexBuffer Normals;
		public IndexBuffer Indices;
		public int VertexCount;
		public BoundingBox BBox;
	}

	public class Mesh : IResource, IDrawable
	{
		public List<SubMesh> SubMeshes = new List<SubMesh>();
		public BoundingBox BBox;
	}

	/// <summary>
	/// Loads ".submesh" text files (first line SUBMESHTEXT, then "v px py pz u v nx ny nz" and
	/// 0-based "f i j k" lines) and their binary ".bin" form: the vertex count, eight floats a
	/// vertex, the index count and the indices.
	/// </summary>
	public class SubMeshLoader : IResourceLoader
	{
		public IResource Load(FileSystemNode n)
		{
			List<float> verts = new List<float>();
			List<int> indices = new List<int>();
			Stream s = n.getStream();
			if(n.info.Extension.ToLower() == ".bin")
			{
				BinaryReader br = new BinaryReader(s);
				// The file stores a vertex count, not a float count, so 3 vertices read as 24
				// floats.
				int count = br.ReadInt32() * 8;
				for(int i = 0; i < count; i++)
					verts.Add(br.ReadSingle());
				count = br.ReadInt32();
				for(int i = 0; i < count; i++)
					indices.Add(br.ReadInt32());
			}
			else
			{
				StreamReader sr = new StreamReader(s);
				// A wrong first line gives null, which ResourceManager.Load returns without
				// caching it.
				if(sr.ReadLine().Trim() != "SUBMESHTEXT")
					return null;
				string l;
				while((l = sr.ReadLine()) != null)
				{
					string[] args = l.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if(args.Length == 0)
						continue;
					if(args[0] == "v")
					{
						// A v line needs eight numbers after its tag; fewer throws, and any extra
						// ones are ignored.
						for(int i = 1; i <= 8; i++)
							verts.Add(float.Parse(args[i]));
					}
					else if(args[0] == "f")
					{
						// Indices are kept as written and are not checked against the vertex
						// count.
						for(int i = 1; i <= 3; i++)
							indices.Add(int.Parse(args[i]));
					}
				}
			}

			SubMesh sm = new SubMesh();
			sm.VertexCount = verts.Count / 8;
			sm.Indices = new IndexBuffer();
			sm.Indices.buffer = indices.ToArray();
			for(int i = 0; i < verts.Count; i += 8)
				sm.BBox.Add(new Vector3(verts[i], verts[i + 1], verts[i + 2]));
			if(Root.Instance.UserInterface != null)
			{
				float[] data = verts.ToArray();
				// The size is in bytes, so 24 floats give 96.
				sm.Vertices = Root.Instance.UserInterface.Renderer.CreateStaticVertexBuffer(data, data.Length * 4);
				// The format is set after the buffer is created, to match the eight-float, 32-byte
				// vertex.
				sm.Vertices.Format = new VertexFormat(new VertexFormat.Element[] { new VertexFormat.Element(VertexFormat.ElementName.Position, 3), new VertexFormat.Element(VertexFormat.ElementName.Texture0, 2), new VertexFormat.Element(VertexFormat.ElementName.Normal, 3) });
			}
			return sm;
		}

		public Type LoadType
		{
			get
			{
				return typeof(SubMesh);
			}
		}

		public bool CanLoad(FileSystemNode n)
		{
			return n.info != null && (n.info.Extension.ToLower() == ".submesh" || n.info.Extension.ToLower() == ".bin");
		}
	}
}

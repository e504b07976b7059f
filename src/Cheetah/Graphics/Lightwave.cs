using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cheetah.Graphics.Lightwave
{
	/// <summary>
	/// Reads a LightWave LWO2 object: tags, points, UV map, polygons with their surface tags,
	/// image clips and the colour image of each surface. All values are big-endian.
	/// </summary>
	public class LWO
	{
		public class Surface
		{
			internal string Name;
			/// <summary>
			/// The path of the surface's colour image clip, or null.
			/// </summary>
			public string DiffuseTexture;
		}

		public class Part
		{
			public int Surface;
			public float[] Points;
			public float[] TextureUV;
			public List<int> Triangles = new List<int>();
		}

		public List<Surface> Surfaces = new List<Surface>();
		List<string> tags = new List<string>();
		float[] points = new float[0];
		float[] uv = new float[0];
		List<int[]> polygons = new List<int[]>();
		Dictionary<int, int> polygonTags = new Dictionary<int, int>();
		Dictionary<uint, string> clips = new Dictionary<uint, string>();
		Dictionary<Surface, uint> surfaceClips = new Dictionary<Surface, uint>();

		BinaryReader r;

		public LWO(Stream s)
		{
			r = new BinaryReader(s);
			if(ReadID4() != "FORM")
				throw new Exception("not an IFF file.");
			long end = ReadU4() + 8;
			if(ReadID4() != "LWO2")
				throw new Exception("not an LWO2 object.");
			while(r.BaseStream.Position < end)
			{
				string id = ReadID4();
				long size = ReadU4();
				long next = r.BaseStream.Position + size + (size & 1);
				ReadChunk(id, r.BaseStream.Position + size);
				r.BaseStream.Seek(next, SeekOrigin.Begin);
			}
			foreach(KeyValuePair<Surface, uint> sc in surfaceClips)
			{
				string path;
				if(clips.TryGetValue(sc.Value, out path))
					sc.Key.DiffuseTexture = path;
			}
		}

		void ReadChunk(string id, long end)
		{
			switch(id)
			{
			case "TAGS":
				while(r.BaseStream.Position < end)
					tags.Add(ReadS0());
				break;
			case "PNTS":
				points = new float[(end - r.BaseStream.Position) / 4];
				for(int i = 0; i < points.Length; i++)
					points[i] = ReadF4();
				uv = new float[points.Length / 3 * 2];
				break;
			case "VMAP":
				if(ReadID4() != "TXUV")
					break;
				int dimension = ReadU2();
				ReadS0();
				while(r.BaseStream.Position < end)
				{
					int point = ReadVX();
					float[] values = new float[dimension];
					for(int i = 0; i < dimension; i++)
						values[i] = ReadF4();
					uv[point * 2] = values[0];
					uv[point * 2 + 1] = values[1];
				}
				break;
			case "POLS":
				if(ReadID4() != "FACE")
					break;
				while(r.BaseStream.Position < end)
				{
					int[] polygon = new int[ReadU2() & 0x3FF];
					for(int i = 0; i < polygon.Length; i++)
						polygon[i] = ReadVX();
					polygons.Add(polygon);
				}
				break;
			case "PTAG":
				if(ReadID4() != "SURF")
					break;
				while(r.BaseStream.Position < end)
				{
					int polygon = ReadVX();
					polygonTags[polygon] = ReadU2();
				}
				break;
			case "CLIP":
				uint index = ReadU4();
				ReadSubChunks(end, delegate(string sub, long subend)
				{
					if(sub == "STIL")
						clips[index] = ReadS0();
				});
				break;
			case "SURF":
				Surface surface = new Surface();
				surface.Name = ReadS0();
				ReadS0();
				Surfaces.Add(surface);
				ReadSubChunks(end, delegate(string sub, long subend)
				{
					if(sub == "BLOK")
						ReadBlock(surface, subend);
				});
				break;
			}
		}

		/// <summary>
		/// A texture block: its header sub-chunk comes first; an image map on the colour channel
		/// names its clip in IMAG.
		/// </summary>
		void ReadBlock(Surface surface, long end)
		{
			bool colourImage = false;
			ReadSubChunks(end, delegate(string sub, long subend)
			{
				if(sub == "IMAP")
				{
					ReadS0();
					ReadSubChunks(subend, delegate(string headersub, long headerend)
					{
						if(headersub == "CHAN")
							colourImage = ReadID4() == "COLR";
					});
				}
				else if(sub == "IMAG" && colourImage)
				{
					surfaceClips[surface] = (uint)ReadVX();
				}
			});
		}

		/// <summary>
		/// Sub-chunks have a U2 size and are padded to even.
		/// </summary>
		void ReadSubChunks(long end, Action<string, long> read)
		{
			while(r.BaseStream.Position + 6 <= end)
			{
				string id = ReadID4();
				int size = ReadU2();
				long next = r.BaseStream.Position + size + (size & 1);
				read(id, r.BaseStream.Position + size);
				r.BaseStream.Seek(next, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// One part a surface that has polygons, each polygon fanned into triangles.
		/// </summary>
		public List<Part> GetParts()
		{
			List<Part> parts = new List<Part>();
			for(int s = 0; s < Surfaces.Count; s++)
			{
				Part p = new Part();
				p.Surface = s;
				p.Points = points;
				p.TextureUV = uv;
				foreach(KeyValuePair<int, int> pt in polygonTags)
				{
					if(tags[pt.Value] != Surfaces[s].Name)
						continue;
					int[] polygon = polygons[pt.Key];
					for(int i = 1; i + 1 < polygon.Length; i++)
					{
						p.Triangles.Add(polygon[0]);
						p.Triangles.Add(polygon[i]);
						p.Triangles.Add(polygon[i + 1]);
					}
				}
				if(p.Triangles.Count > 0)
					parts.Add(p);
			}
			return parts;
		}

		string ReadID4()
		{
			return Encoding.ASCII.GetString(r.ReadBytes(4));
		}

		int ReadU2()
		{
			return BinaryPrimitives.ReadUInt16BigEndian(r.ReadBytes(2));
		}

		uint ReadU4()
		{
			return BinaryPrimitives.ReadUInt32BigEndian(r.ReadBytes(4));
		}

		float ReadF4()
		{
			return BinaryPrimitives.ReadSingleBigEndian(r.ReadBytes(4));
		}

		/// <summary>
		/// A U2 index, or a U4 less 0xFF000000 when the first byte is 0xFF.
		/// </summary>
		int ReadVX()
		{
			int first = r.ReadByte();
			r.BaseStream.Seek(-1, SeekOrigin.Current);
			if(first != 0xFF)
				return ReadU2();
			return (int)(ReadU4() & 0x00FFFFFF);
		}

		/// <summary>
		/// A zero-terminated string, padded to an even length.
		/// </summary>
		string ReadS0()
		{
			StringBuilder sb = new StringBuilder();
			byte b;
			while((b = r.ReadByte()) != 0)
				sb.Append((char)b);
			if((sb.Length & 1) == 0)
				r.ReadByte();
			return sb.ToString();
		}
	}
}

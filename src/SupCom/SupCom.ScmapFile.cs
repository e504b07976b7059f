/*
 * Loads a map file by reading every section strictly in file order. It keeps only the preview
 * image, the heightmap and its scale, the texture layers, the first of a list of blobs and the
 * texture map data. Everything else is read and dropped so the reader stays aligned with later
 * sections. Sizes and counts come from the file itself, and EnsureAvailable checks several of them
 * against the remaining length before arrays or byte blocks are allocated. Load(Stream) disposes
 * its reader, which also closes the stream.
 */
using System.IO;
using System.Text;

namespace SupCom
{
	public class ScmapFile
	{
		public short[,] Heightmap;
		public float HeightScale;
		public byte[] TexturemapData;
		public byte[] PreviewImage;

		public struct Layer
		{
			public string PathTexture;
			public string PathNormalmap;
			public float ScaleTexture;
			public float ScaleNormalmap;
		}
		public Layer[] Layers;
		public byte[] NormalmapData;
		
		public ScmapFile (Stream file)
		{
			Load(file);
		}

		public void Load (Stream file)
		{
			using (BinaryReader br = new BinaryReader(file, Encoding.ASCII))
			{
				Load(br);
			}
		}
		
		private string ReadFourCC (BinaryReader br)
		{
			return Encoding.ASCII.GetString(br.ReadBytes(4));
		}

		/// <summary>
		/// Throws when count is negative or, on seekable streams, when count times elementSize
		/// exceeds the bytes left; non-seekable streams get only the negative check. The parameters
		/// are long so callers can pass products of int values without int overflow.
		/// </summary>
		private static void EnsureAvailable (BinaryReader br, long count, long elementSize)
		{
			Stream s = br.BaseStream;
			if (count < 0 || (s.CanSeek && count * elementSize > s.Length - s.Position))
				throw new EndOfStreamException();
		}

		private static byte[] ReadBlock (BinaryReader br, int count)
		{
			// A negative size becomes an EndOfStreamException here instead of reaching ReadBytes.
			EnsureAvailable(br, count, 1);
			return br.ReadBytes(count);
		}
		
		public void Load (BinaryReader br)
		{
			//header
			string fourcc = ReadFourCC(br);
			int version = br.ReadInt32();
			int mapsize = br.ReadInt32(); //unused !
			int unk00 = br.ReadInt32(); //unused?
			float previewsize = br.ReadSingle(); //assume rest unused too
			float unk01 = br.ReadSingle(); //unused?
			int unkMips = br.ReadInt32(); //num mip levels maybe?
			short unk6 = br.ReadInt16();
			// The preview image is a length-prefixed block: a 32-bit size followed by that many
			// bytes.
			int previewSize = br.ReadInt32();
			PreviewImage = ReadBlock(br, previewSize);

			//heightmap
			int crap0 = br.ReadInt32();
			int zheight = br.ReadInt32();
			int xwidth = br.ReadInt32();
			HeightScale = br.ReadSingle();
			// The grid has one more sample than each dimension, rows along z and columns along x;
			// for 256 by 256 that is 257 × 257 = 66049 shorts, 132098 bytes.
			EnsureAvailable(br, ((long)zheight + 1) * ((long)xwidth + 1), 2);
			this.Heightmap = new short[zheight + 1, xwidth + 1];
			for (int i = 0; i < zheight + 1; i++)
			{
				for (int j = 0; j < xwidth + 1; j++)
				{
					this.Heightmap[i, j] = br.ReadInt16();
				}
			}

			ReadString(br);
			ReadString(br);
			ReadString(br);
			ReadString(br);
			
			// These fixed-width values are read only to move the reader forward; their count and
			// order must match the file exactly, or every later field shifts.
			br.ReadSingle();
			Vector3.Read(br);     Vector3.Read(br);     Vector3.Read(br);     Vector3.Read(br);
			Vector4.Read(br);
			br.ReadSingle();
			Vector3.Read(br);
			br.ReadSingle(); br.ReadSingle(); br.ReadBoolean();
			
			br.ReadSingle(); br.ReadSingle(); br.ReadSingle();

			// Water settings come before the wave generator count, and each generator record has a
			// variable length because it starts with two strings.
			this.LoadWaterShaderProperties(br);
			int numWaveGen = br.ReadInt32();
			for (int i = 0; i < numWaveGen; i++)
			{
				LoadWaveGenerator(br);
			}
				
			ReadString(br);
			int numLayers = br.ReadInt32();
			// Ten bytes per layer is a lower bound: two string terminators plus two floats.
			EnsureAvailable(br, numLayers, 10);
			Layers = new Layer[numLayers];
			for (int i = 0; i < numLayers; i++)
			{
				Layers[i] = LoadLayer(br);
			}

			int unk0 = br.ReadInt32();
			int unk1 = br.ReadInt32();
			int numDecals = br.ReadInt32();
			for (int i = 0; i < numDecals; i++)
			{
				LoadDecal(br);
			}
			int numDecalGroups = br.ReadInt32();
			for (int i = 0; i < numDecalGroups; i++)
			{
				LoadDecalGroup(br);
			}
			int unk2 = br.ReadInt32();
			int unk3 = br.ReadInt32();

			// Each blob is size-prefixed; only the first is kept as NormalmapData, and the others
			// are read past.
			int numTMData = br.ReadInt32();
			for (int i = 0; i < numTMData; i++)
			{
				int numBytes = br.ReadInt32();
				if (i == 0) //first thing seems to be normalmap
					NormalmapData = ReadBlock(br, numBytes);
				else
					ReadBlock(br, numBytes);
			}
		
			int unk4 = br.ReadInt32();
			int textureMapSize = br.ReadInt32();
			TexturemapData = ReadBlock(br, textureMapSize);

			int unk5 = br.ReadInt32();
			int unk5size = br.ReadInt32();
			unk0 = ReadBlock(br, unk5size).Length;
			// The next three blocks are sized from the heightmap dimensions rather than from a
			// prefix; with integer halving, a 256 by 256 map gives 128 × 128 = 16384 bytes each.
			unk5size = (zheight / 2) * (xwidth / 2);
			unk1 = ReadBlock(br, unk5size).Length;
			unk2 = ReadBlock(br, unk5size).Length;
			unk3 = ReadBlock(br, unk5size).Length;

			// Then comes one block of zheight × xwidth bytes, 65536 for a 256 by 256 map.
			unk4 = ReadBlock(br, zheight * xwidth).Length;

			// A short is present only when the heightmap section's first value is 52 or less, so
			// that value decides the layout of what follows.
			if (crap0 <= 52)
			{
				short unk = br.ReadInt16();
			}

			int nprops = br.ReadInt32();
			for (int i = 0; i < nprops; i++)
			{
				LoadProp(br);
			}
		}

		/// <summary>
		/// A prop is a path string followed by five Vector3s, 60 bytes after the string.
		/// </summary>
		private void LoadProp (BinaryReader br)
		{
			string path = ReadString(br);
			Vector3 loc1 = Vector3.Read(br);
			Vector3 loc2 = Vector3.Read(br);
			Vector3 loc3 = Vector3.Read(br);
			Vector3 loc4 = Vector3.Read(br);
			Vector3 loc5 = Vector3.Read(br);
		}
		
		private void LoadDecalGroup (BinaryReader br)
		{
			int groupType = br.ReadInt32();
			string groupName = ReadString(br);
			int numGroupEntries = br.ReadInt32();
			EnsureAvailable(br, numGroupEntries, 4);
			int[] groupEntries = new int[numGroupEntries];
			for (int i = 0; i < numGroupEntries; i++)
			{
				groupEntries[i] = br.ReadInt32();
			}
		}

		private void LoadDecal (BinaryReader br)
		{
			int decalType = br.ReadInt32();
			int dpoints = br.ReadInt32();
			int textureCount = br.ReadInt32();
			// Texture paths here are length-prefixed and read with ReadString(br, length) rather
			// than up to a null terminator.
			for (int i = 0; i < textureCount; i++)
			{
				int strLen = br.ReadInt32();
				string texturePath = ReadString(br, strLen);
			}

			//transform:
			Vector3 lTranslation = Vector3.Read(br);
			// The transform and the LOD and flag fields after the texture paths take a fixed 48
			// bytes: three Vector3s plus three 4-byte values.
			Vector3 lRotation = Vector3.Read(br);
			Vector3 lScale = Vector3.Read(br);

			float cutOffLOD = br.ReadSingle();
			float nearCutOffLOD = br.ReadSingle();
			int flags = br.ReadInt32();
		}

		private Layer LoadLayer (BinaryReader br)
		{
			Layer l;
			l.PathTexture = ReadString(br);
			l.PathNormalmap = ReadString(br);
			l.ScaleTexture = br.ReadSingle();
			l.ScaleNormalmap = br.ReadSingle();
			return l;
		}

		/// <summary>
		/// After two strings, reads two Vector3s and eleven floats, 68 bytes in total.
		/// </summary>
		private void LoadWaveGenerator (BinaryReader br)
		{
			ReadString(br);
			ReadString(br);

			Vector3 v30 = Vector3.Read(br); //0, 1, 0
			float f0 = br.ReadSingle();//1 or 2
			Vector3 v31 = Vector3.Read(br);//0.01, 0.15, 0
			float f1 = br.ReadSingle();//0.01
			float f2 = br.ReadSingle();//0.1
			float f3 = br.ReadSingle();//25
			float f4 = br.ReadSingle(); //3.25
			float f5 = br.ReadSingle(); //-300
			float f6 = br.ReadSingle(); //360
			float f7 = br.ReadSingle(); //240
			float f8 = br.ReadSingle(); //270
			float f9 = br.ReadSingle(); //1.25;
			float f10 = br.ReadSingle(); //0.9
		}

		/// <summary>
		/// Reads twenty floats, two strings, four floats, and then exactly four wave-texture
		/// records, each made of two floats and a string.
		/// </summary>
		private void LoadWaterShaderProperties (BinaryReader br)
		{
			float[] waterStuff = new float[20];
			for (int i = 0; i < waterStuff.Length; i++)
			{
				waterStuff[i] = br.ReadSingle();
			}

			string shaderpath = ReadString(br);
						
			string cubemappath = ReadString(br);

			float[] waveNumStuff = new float[4];
			for (int i = 0; i < waveNumStuff.Length; i++)
			{
				waveNumStuff[i] = br.ReadSingle();
			}

			//load 4  water wave textures
			for (int i = 0; i < 4; i++)
			{
				LoadWaveTexture(br);
			}
		}

		private void LoadWaveTexture (BinaryReader br)
		{
			float unk0 = br.ReadSingle();
			float unk1 = br.ReadSingle();

			string texturepath = ReadString(br);
		}

		/// <summary>
		/// Builds the string one character at a time until a null; if the stream ends first,
		/// ReadChar throws EndOfStreamException.
		/// </summary>
		private string ReadString (BinaryReader br)
		{
			char ch;
			string path = "";
			while ((ch = br.ReadChar()) != '\0')
			{
				path += ch;
			}
			return path;
		}
		
		/// <summary>
		/// Reads exactly length characters with no terminator; a length of zero or less gives an
		/// empty string.
		/// </summary>
		private string ReadString (BinaryReader br, int length)
		{
			string str = "";
			for (int i = 0; i < length; i++)
			{
				str += br.ReadChar();
			}
			return str;
		}
	}
}

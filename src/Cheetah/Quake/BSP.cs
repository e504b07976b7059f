using System;
using System.IO;
using OpenTK;
using OpenTK.Graphics;

namespace Cheetah.Quake
{
	public class BSPHeader {
		public string ID = ""; // File ID (i.e. "IBSP").
		public int Version;
	}

	// Map directory: Offset and length of directory entries.

	public class BSPLump {
		public int Offset; // Offset in MAP
		public int Length; // Length of item in bytes.
	}

	public class Vector3i
	{
		public int X;
		public int Y;
		public int Z;

		public Vector3i() {}

		public Vector3i(int X, int Y, int Z)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
		}
	}

	// BSP Polygon stored faces. Triangles, billboards, patches.

	public class BSPFace
	{
		/// <summary>
		/// 26 four-byte fields on disk: eight ints, four map ints, twelve floats for position, two
		/// map vectors and normal, then two size ints, which gives 104 bytes.
		/// </summary>
		public static readonly int SizeInBytes = 4 * 26;

		public int TextureID = -1; //(-1 = No texture).
		public int Effect;
		public int Type;
		public int StartVertexIndex = -1;
		public int NumVertices;
		public int MeshVertexIndex = -1;
		public int NumMeshVertices;
		public int LightmapID = -1;
		public int[] MapCorner = new int[2];
		public int[] MapSize = new int[2];
		public Vector3 MapPosition = new Vector3();
		/// <summary>
		/// The array starts with two null slots; the constructor fills both before use.
		/// </summary>
		public Vector3[] MapVectors = new Vector3[2];
		public Vector3 Normal = new Vector3();
		public int[] Size = new int[2];

		public BSPFace()
		{
			MapVectors[0] = new Vector3();
			MapVectors[1] = new Vector3();
		}
	}

	public class BSPTexture
	{
		/// <summary>
		/// The name occupies the record bytes ahead of the two trailing ints, so Name is read from
		/// a fixed-width field.
		/// </summary>
		public static readonly int SizeInBytes = 72;
		public string Name = "";
		public int Flags;
		public int Contents;
	}

	public class BSPLightmap
	{
		/// <summary>
		/// One 128x128 lightmap with three bytes per texel, so every record is 49152 bytes;
		/// ImageBytes is allocated at exactly that size.
		/// </summary>
		public static readonly int SizeInBytes = 128 * 128 * 3;
		public byte[] ImageBytes = new byte[SizeInBytes];
	}

	public class BSPNode
	{
		/// <summary>
		/// Three ints plus two integer boxes of three ints each, nine four-byte values in all,
		/// which gives 36 bytes.
		/// </summary>
		public static readonly int SizeInBytes = 36;
		public int Plane;
		public int Front;
		public int Back;
		public Vector3i Min = new Vector3i();
		public Vector3i Max = new Vector3i();
	}

	public class BSPLeaf
	{
		/// <summary>
		/// Twelve four-byte values: cluster, area, two three-int boxes and four face/brush index
		/// fields, which gives 48 bytes.
		/// </summary>
		public static readonly int SizeInBytes = 48;
		public int Cluster;
		public int Area;
		public Vector3i Min = new Vector3i();
		public Vector3i Max = new Vector3i();
		public int LeafFace;
		public int NumLeafFaces;
		public int LeafBrush;
		public int NumLeafBrushes;
	}

	public class BSPPlane
	{
		/// <summary>
		/// Three normal floats plus the distance float, which gives 16 bytes.
		/// </summary>
		public static readonly int SizeInBytes = 16;
		public Vector3 Normal = new Vector3();
		public float Distance;
	}

	public class BSPModel
	{
		/// <summary>
		/// Six bound floats plus four ints, which gives 40 bytes.
		/// </summary>
		public static readonly int SizeInBytes = 40;
		public float[] Mins = new float[3];
		public float[] Maxes = new float[3];
		public int FirstFace;
		public int NumFaces;
		public int FirstBrush;
		public int NumBrushes;
	}

	public class BSPBrush
	{
		public static readonly int SizeInBytes = 12;
		public int FirstSide;
		public int NumSides;
		public int TextureIndex;
	}

	public class BSPBrushSide
	{
		public static readonly int SizeInBytes = 8;
		public int Plane;
		public int Texture;
	}

	public class BSPShader
	{
		public static readonly int SizeInBytes = 72;
		public string Name = "";
		public int BrushIndex;
		public int ContentFlags;
	}

	public class BSPVisData
	{
		public int NumClusters;
		public int BytesPerCluster;
		/// <summary>
		/// Holds NumClusters * BytesPerCluster bytes, one row of BytesPerCluster bytes for each
		/// cluster.
		/// </summary>
		public byte[] BitSets;
	}

	public class Trigger {
		public string Name = "";
		public int ModelIndex = -1;

		public Trigger() {}

		public Trigger(string Name, int ModelIndex) {
			this.Name = Name;
			this.ModelIndex = ModelIndex;
		}
	}

	/// <summary>
	/// Information about hit
	/// </summary>
	public class CollisionInformation {
		/// <summary>
		/// traces completely embedded in a solid
		/// </summary>
		public bool AllSolid;
		
		/// <summary>
		/// distance from plane used to hit
		/// </summary>
		public float PlaneDistance;
		
		/// <summary>
		/// percentage of hit (1.0 = no hit, 0.0 = full hit)
		/// </summary>
		public float Fraction = 1f;
		
		/// <summary>
		/// The final collision point
		/// </summary>
		public Vector3 EndPoint = new Vector3();
		
		/// <summary>
		/// surface normal at impact
		/// </summary>
		public Vector3 Normal = new Vector3();
		
		/// <summary>
		/// traces start in a solid/empty
		/// </summary>
		public bool StartsOut = true;
	}
}

/*
 * Fixed-layout record readers for a mesh file and for small float vectors, each taking its fields
 * in declaration order from a BinaryReader. Bone records work differently: they jump to an
 * absolute name offset, read a null-terminated name, then seek back so the following fields are
 * read from where they left off. Callers must position the reader at the start of each record.
 */
using System.IO;

namespace SupCom
{
	public struct ScmBoneData
	{
		public float[,] mRestPoseInverse;
		public Vector3 mPosition;
		public Vector4 mRotation;
		public uint mNameOffset;
		public string BoneName;
		public uint mParentBoneIndex;
		public uint RESERVED_0;
		public uint RESERVED_1;

		public bool HasParent
		{
			// A parent index of 0xFFFFFFFF marks a bone with no parent.
			get { return mParentBoneIndex != 0xFFFFFFFF; }
		}

		public static ScmBoneData Read (BinaryReader br)
		{
			ScmBoneData d = new ScmBoneData();
			// Sixteen floats are read in row-major order, with i selecting the row and j the
			// column.
			d.mRestPoseInverse = new float[4,4];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					d.mRestPoseInverse[i,j] = br.ReadSingle();
				}
			}
			d.mPosition = Vector3.Read(br);
			d.mRotation = Vector4.Read(br);
			d.mNameOffset = br.ReadUInt32();
			// Saving the position is what lets the three uint fields after the name offset be read
			// once the detour to the name is done.
			long prevPos = br.BaseStream.Position;
			br.BaseStream.Seek(d.mNameOffset, SeekOrigin.Begin);
			d.BoneName = "";
			char next;
			// ReadChar decodes with the reader's encoding, so the name ends at the first decoded
			// null character.
			while ((next = br.ReadChar()) != '\0')
			{
				d.BoneName += next;
			}
			br.BaseStream.Seek(prevPos, SeekOrigin.Begin);
			d.mParentBoneIndex = br.ReadUInt32();
			d.RESERVED_0 = br.ReadUInt32();
			d.RESERVED_1 = br.ReadUInt32();
			return d;
		}
	}

	public struct Vector2
	{
		public float X, Y;

		public static Vector2 Read (BinaryReader br)
		{
			Vector2 v2;
			v2.X = br.ReadSingle();
			v2.Y = br.ReadSingle();
			return v2;
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public static Vector3 Read (BinaryReader br)
		{
			Vector3 v3;
			v3.X = br.ReadSingle();
			v3.Y = br.ReadSingle();
			v3.Z = br.ReadSingle();
			return v3;
		}
	}

	public struct Vector4
	{
		public float X, Y, Z, W;

		public static Vector4 Read (BinaryReader br)
		{
			Vector4 v4;
			v4.X = br.ReadSingle();
			v4.Y = br.ReadSingle();
			v4.Z = br.ReadSingle();
			v4.W = br.ReadSingle();
			return v4;
		}
	}

    public struct ScmVertData
	{
		public Vector3 mPosition;
		public Vector3 mNormal;
		public Vector3 mTangent;
		public Vector3 mBinormal;
		public Vector2 mUV0;
		public Vector2 mUV1;
		public byte mBoneIndex0;
		public byte mBoneIndex1;
		public byte mBoneIndex2;
		public byte mBoneIndex3;

		/// <summary>
		/// Each vertex is four Vector3s (48 bytes), two Vector2s (16 bytes) and four bone-index
		/// bytes, 68 bytes in total.
		/// </summary>
		public static ScmVertData Read (BinaryReader br)
		{
			ScmVertData vd;
			vd.mPosition = Vector3.Read(br);
			vd.mNormal = Vector3.Read(br);
			vd.mTangent = Vector3.Read(br);
			vd.mBinormal = Vector3.Read(br);
			vd.mUV0 = Vector2.Read(br);
			vd.mUV1 = Vector2.Read(br);
			vd.mBoneIndex0 = br.ReadByte();
			vd.mBoneIndex1 = br.ReadByte();
			vd.mBoneIndex2 = br.ReadByte();
			vd.mBoneIndex3 = br.ReadByte();
			return vd;
		}
	}

    public struct ScmTriangleData 
	{
		public ushort Index0;
		public ushort Index1;
		public ushort Index2;

		/// <summary>
		/// Three 16-bit indices, so a triangle can address at most 65536 vertices.
		/// </summary>
		public static ScmTriangleData Read (BinaryReader br)
		{
			ScmTriangleData td;
			td.Index0 = br.ReadUInt16();
			td.Index1 = br.ReadUInt16();
			td.Index2 = br.ReadUInt16();
			return td;
		}
	}
}

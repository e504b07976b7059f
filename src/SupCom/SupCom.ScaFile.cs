/*
 * Parses a binary animation file, reading the header first because its offsets and counts drive
 * every later section. Each section reader seeks to its own absolute offset and then compares the
 * needed size with the bytes left before allocating, so a corrupt count throws
 * EndOfStreamException instead of creating a huge array. Load(Stream) disposes its BinaryReader,
 * which also closes the stream.
 */
using System.IO;
using System.Text;

namespace SupCom
{
	public partial class ScaFile
	{
		public SScaFileHeader Header;
		public string[] BoneNames;
		public uint[] BoneLinks;
		public SScaFileAnimData AnimData;

		public ScaFile (Stream file)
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

		public void Load (BinaryReader br)
		{
			Header = SScaFileHeader.Read(br);
			BoneNames = ReadBoneNames(br);
			ReadBoneLinks(br);
			ReadAnimData(br);
		}

		private string[] ReadBoneNames (BinaryReader br)
		{
			// Bone names are a packed run of null-terminated single-byte strings, and each byte is
			// cast straight to a char.
			br.BaseStream.Seek(Header.mBoneNamesOffset, SeekOrigin.Begin);
			// Each name takes at least its terminator byte.
			if (Header.mNumBones > br.BaseStream.Length - br.BaseStream.Position)
				throw new EndOfStreamException();
			string[] names = new string[Header.mNumBones];
			for (int i = 0; i < names.Length; i++)
			{
				StringBuilder name = new StringBuilder();
				byte b;
				while ((b = br.ReadByte()) != 0)
				{
					name.Append((char)b);
				}
				names[i] = name.ToString();
			}
			return names;
		}

		private void ReadBoneLinks (BinaryReader br)
		{
			br.BaseStream.Seek(Header.mBoneLinksOffset, SeekOrigin.Begin);
			// The cast to long keeps the count times four from overflowing uint arithmetic; for
			// example, 1000 bones need 4000 bytes past the offset.
			if ((long)Header.mNumBones * 4 > br.BaseStream.Length - br.BaseStream.Position)
				throw new EndOfStreamException();
			BoneLinks = new uint[Header.mNumBones];
		    for (int i = 0; i < BoneLinks.Length; i++)
			{
				BoneLinks[i] = br.ReadUInt32();
			}
		}

		private void ReadAnimData (BinaryReader br)
		{
			br.BaseStream.Seek(Header.mFirstFrameOffset, SeekOrigin.Begin);
			// Eight bytes per frame, for time and flags, is only a lower bound, since each frame
			// also carries a pose for every bone.
			if ((long)Header.mNumFrames * 8 > br.BaseStream.Length - br.BaseStream.Position)
				throw new EndOfStreamException();
			AnimData = SScaFileAnimData.Read(br, (int) Header.mNumBones, (int) Header.mNumFrames);
		}
	}
}

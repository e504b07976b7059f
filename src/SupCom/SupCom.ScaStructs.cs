/*
 * Plain structs that mirror the animation file's on-disk records, each with a static Read that
 * takes its fields in declaration order from a little-endian BinaryReader. The reads nest:
 * animation data reads its deltas and then numframes keyframes, and each keyframe reads its time,
 * its flags and then numbones bone poses. The caller must supply both counts from the header and
 * position the reader first.
 */
using System.IO;

namespace SupCom
{
	public struct SScaFileHeader
	{
		public uint mMagic;
		public uint mVersion;
		public uint mNumFrames;
		public uint mDuration;
		public uint mNumBones;
		public uint mBoneNamesOffset;
		public uint mBoneLinksOffset;
		public uint mFirstFrameOffset;
		public uint mFrameSize;

		/// <summary>
		/// Reads nine consecutive uint fields, 36 bytes, from the current position, and checks none
		/// of them.
		/// </summary>
		public static SScaFileHeader Read (BinaryReader br)
		{
			SScaFileHeader h;
			h.mMagic = br.ReadUInt32();
			h.mVersion = br.ReadUInt32();
			h.mNumFrames = br.ReadUInt32();
			h.mDuration = br.ReadUInt32();
			h.mNumBones = br.ReadUInt32();
			h.mBoneNamesOffset = br.ReadUInt32();
			h.mBoneLinksOffset = br.ReadUInt32();
			h.mFirstFrameOffset = br.ReadUInt32();
			h.mFrameSize = br.ReadUInt32();
			return h;
		}
	}

	public struct SScaFileBoneKeyframe
	{
		public Vector3 mPosition;
		public Vector4 mRotation;

		/// <summary>
		/// Each bone pose is 28 bytes: three position floats followed by four rotation floats.
		/// </summary>
		public static SScaFileBoneKeyframe Read (BinaryReader br)
		{
			SScaFileBoneKeyframe kf;
			kf.mPosition = Vector3.Read(br);
			kf.mRotation = Vector4.Read(br);
			return kf;
		}
	}

	public struct SScaFileKeyframe
	{
		public float mTime;
		public uint mFlags;
		public SScaFileBoneKeyframe[] mBones;

		/// <summary>
		/// A keyframe takes 8 + 28 × numbones bytes; with 10 bones that is 288 bytes.
		/// </summary>
		public static SScaFileKeyframe Read (BinaryReader br, int numbones)
		{
			SScaFileKeyframe kf;
			kf.mTime = br.ReadSingle();
			kf.mFlags = br.ReadUInt32();
			kf.mBones = new SScaFileBoneKeyframe[numbones];
			for (int i = 0; i < numbones; i++)
			{
				kf.mBones[i] = SScaFileBoneKeyframe.Read(br);
			}
			return kf;
		}
	}

	public struct SScaFileAnimData
	{
		public Vector3 mPositionDelta;
		public Vector4 mOrientDelta;
		public SScaFileKeyframe[] mFrames;

		/// <summary>
		/// The 28-byte delta pair comes before the frames, so the first frame starts 28 bytes past
		/// the reader's position.
		/// </summary>
		public static SScaFileAnimData Read (BinaryReader br, int numbones, int numframes)
		{
			SScaFileAnimData d;
			d.mPositionDelta = Vector3.Read(br);
			d.mOrientDelta = Vector4.Read(br);
			d.mFrames = new SScaFileKeyframe[numframes];
			for (int i = 0; i < numframes; i++)
			{
				d.mFrames[i] = SScaFileKeyframe.Read(br, numbones);
			}
			return d;
		}
	}
}

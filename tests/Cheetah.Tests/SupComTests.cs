/*
 * Writes small binary streams in SupCom animation, model and map layouts, then checks that the
 * readers put each field in place and that a count or length past the stream's end ends in
 * EndOfStreamException.
 */
using System;
using System.IO;
using System.Text;
using SupCom;
using Xunit;

namespace Cheetah.Tests
{
	public class SupComTests
	{
		/// <summary>
		/// Builds an animation whose nine-value header carries the bones argument as its fifth
		/// value, followed by two bone names, their parent links and two frames.
		/// </summary>
		static MemoryStream Sca(uint bones)
		{
			return new MemoryStream(TestRoot.Bytes(w =>
			{
				foreach(uint v in new uint[] { 0x4D494E41, 5, 2, 3, bones, 36, 48, 56, 64 })
					w.Write(v);
				w.Write(Encoding.ASCII.GetBytes("root\0arm\0\0\0\0"));
				w.Write(0xFFFFFFFF);
				w.Write(0u);
				// Seven floats 0 to 6 come before the frames; the test expects the last one as
				// mOrientDelta.W.
				for(int i = 0; i < 7; i++)
					w.Write((float)i);
				for(int f = 0; f < 2; f++)
				{
					w.Write(f * 0.5f);
					w.Write(0u);
					// Each frame has two bones of seven floats valued f*100+i+0.5, so in frame 1
					// bone 1's position X is i=7, giving 107.5, and its rotation W is i=13, giving
					// 113.5.
					for(int i = 0; i < 14; i++)
						w.Write(f * 100 + i + 0.5f);
				}
			}));
		}

		[Fact]
		public void ScaAnimationsReadHeaderBonesAndFrames()
		{
			ScaFile sca = new ScaFile(Sca(2));
			Assert.Equal(2u, sca.Header.mNumFrames);
			Assert.Equal(new string[] { "root", "arm" }, sca.BoneNames);
			Assert.Equal(new uint[] { 0xFFFFFFFF, 0 }, sca.BoneLinks);
			Assert.Equal(6, sca.AnimData.mOrientDelta.W);
			Assert.Equal(0.5f, sca.AnimData.mFrames[1].mTime);
			Assert.Equal(107.5f, sca.AnimData.mFrames[1].mBones[1].mPosition.X);
			Assert.Equal(113.5f, sca.AnimData.mFrames[1].mBones[1].mRotation.W);
			Assert.Throws<EndOfStreamException>(() => new ScaFile(Sca(1000)));
		}

		[Fact]
		public void ScmRecordsReadBonesVerticesAndTriangles()
		{
			BinaryReader br = new BinaryReader(new MemoryStream(TestRoot.Bytes(w =>
			{
				for(int i = 0; i < 23; i++)
					w.Write((float)i);
				// 182 is the byte offset of the trailing "bone\0": 92 bytes of floats, 16 of these
				// four uints, 68 of the vertex and 6 of the triangle.
				w.Write(182u);
				w.Write(0xFFFFFFFF);
				w.Write(7u);
				w.Write(8u);
				for(int i = 0; i < 16; i++)
					w.Write(i + 0.5f);
				w.Write(new byte[] { 1, 2, 3, 4 });
				w.Write((ushort)1);
				w.Write((ushort)2);
				w.Write((ushort)65535);
				w.Write(Encoding.ASCII.GetBytes("bone\0"));
			})), Encoding.ASCII);
			ScmBoneData bone = ScmBoneData.Read(br);
			Assert.Equal("bone", bone.BoneName);
			Assert.Equal(4, bone.mRestPoseInverse[1, 0]);
			Assert.Equal(22, bone.mRotation.W);
			Assert.False(bone.HasParent);
			Assert.Equal(7u, bone.RESERVED_0);
			ScmVertData v = ScmVertData.Read(br);
			Assert.Equal(15.5f, v.mUV1.Y);
			Assert.Equal(4, v.mBoneIndex3);
			Assert.Equal(65535, ScmTriangleData.Read(br).Index2);
			Assert.True(new ScmBoneData { mParentBoneIndex = 0 }.HasParent);
		}

		static MemoryStream Scmap(int previewSize)
		{
			return new MemoryStream(TestRoot.Bytes(w =>
			{
				w.Write(Encoding.ASCII.GetBytes("Map\u001a"));
				w.Write(new byte[26]);
				w.Write(previewSize);
				w.Write(new byte[] { 1, 2, 3 });
				w.Write(52);
				w.Write(2);
				w.Write(4);
				w.Write(0.5f);
				// The 15 heights fill a 3 by 5 grid, the 2 and 4 above each plus one, so
				// Heightmap[1,2] is element 1*5+2, which holds 7.
				for(short i = 0; i < 15; i++)
					w.Write(i);
				w.Write(new byte[248]);
				w.Write(1);
				w.Write(Encoding.ASCII.GetBytes("a.dds\0n.dds\0"));
				w.Write(4f);
				w.Write(8f);
				w.Write(new byte[24]);
				w.Write(2);
				w.Write(2);
				w.Write(new byte[] { 7, 8 });
				w.Write(1);
				w.Write((byte)9);
				w.Write(0);
				w.Write(3);
				w.Write(new byte[] { 4, 5, 6 });
				w.Write(new byte[8 + 3 * 2 + 8 + 2]);
				w.Write(0);
			}));
		}

		[Fact]
		public void ScmapMapsReadTheirSections()
		{
			ScmapFile map = new ScmapFile(Scmap(3));
			Assert.Equal(new byte[] { 1, 2, 3 }, map.PreviewImage);
			Assert.Equal(3, map.Heightmap.GetLength(0));
			Assert.Equal(7, map.Heightmap[1, 2]);
			Assert.Equal(0.5f, map.HeightScale);
			Assert.Equal("n.dds", map.Layers[0].PathNormalmap);
			Assert.Equal(8f, map.Layers[0].ScaleNormalmap);
			Assert.Equal(new byte[] { 7, 8 }, map.NormalmapData);
			Assert.Equal(new byte[] { 4, 5, 6 }, map.TexturemapData);
			Assert.Throws<EndOfStreamException>(() => new ScmapFile(Scmap(-1)));
		}
	}
}

/*
 * Loads fonts, glyph sets, meshes of several formats and shaders from files that TestRoot.Make
 * writes, then checks what the loaders passed to the host renderer: vertex floats, indices,
 * materials, bounding boxes and shader sources. Binary inputs are built in memory and stored
 * beside the text files: a submesh with BinaryWriter, a LightWave file with Lwo.Sample and a
 * Freespace 2 model with Pof. Roots made without devices show how the loaders behave when there is
 * no renderer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cheetah.Graphics;
using Cheetah.Host;
using OpenTK;
using Xunit;

namespace Cheetah.Tests
{
	public class GraphicsTests
	{
		[Fact]
		public void FontsLoadTheirTextureSizeAndWidth()
		{
			Root root = TestRoot.Make(true,
				"fonts/f.font", "FONTTEXT\n# a font\nsize: 12\nwidth: 8.5\ntexture: fonts/f.png\n",
				"fonts/f.png", "image",
				"fonts/bad.font", "TEXT\nsize: 12\n");
			Font f = (Font)root.ResourceManager.Load("fonts/f.font", typeof(Font));
			Assert.Same(root.ResourceManager.LoadTexture("fonts/f.png"), f.Texture);
			// The image file holds only text, yet the host renderer still hands back a texture
			// with an id.
			Assert.NotNull(f.Texture.Id);
			Assert.Equal(12, f.size);
			Assert.Equal(8.5f, f.Width);
			Assert.Null(root.ResourceManager.Load("fonts/bad.font", typeof(Font)));
		}

		[Fact]
		public void MeshFontsFindGlyphsByCodeCharacterOrLowerCase()
		{
			Root root = TestRoot.Make(false, "g/65.mesh", "MESHTEXT\n", "g/b.mesh", "MESHTEXT\n", "g/_c.mesh", "MESHTEXT\n");
			MeshFont f = (MeshFont)root.ResourceManager.Load("g", typeof(MeshFont));
			Assert.Equal(256, f.Meshes.Length);
			// 65.mesh names a character code and fills 'A' alone, while b.mesh and _c.mesh fill
			// 'b' and 'C', each shared with its other case.
			Assert.NotNull(f.Meshes['A']);
			Assert.Null(f.Meshes['a']);
			Assert.NotNull(f.Meshes['b']);
			Assert.Same(f.Meshes['b'], f.Meshes['B']);
			Assert.NotNull(f.Meshes['C']);
			Assert.Same(f.Meshes['C'], f.Meshes['c']);
			Assert.Null(f.Meshes['D']);
		}

		static byte[] SubMeshBin()
		{
			return TestRoot.Bytes(w =>
			{
				w.Write(2);
				foreach(float v in new float[] { 0, 5, 0, 0, 0, 0, 1, 0, 2, 5, 0, 1, 1, 0, 1, 0 })
					w.Write(v);
				w.Write(3);
				w.Write(0);
				w.Write(1);
				w.Write(1);
			});
		}

		[Fact]
		public void MeshTextMeshesGatherSubMeshesAndMaterials()
		{
			Root root = TestRoot.Make(true,
				"ship/ship.mesh", "MESHTEXT\n# hull first\nmaterial: hull.material\nsubmesh: hull.submesh\nmaterial: glass.material\nsubmesh: glass.submesh\n",
				"ship/hull.material", "MATERIALTEXT\n\n# red\ndiffuse: 1 0.5 0\nambient: 0.1 0.2 0.3 0.5\ndiffusemap: ship/hull.png\nemissivemap: ship/hull.png\nshader: ship/s.shader\nnolighting: true\ntwosided: true\n",
				"ship/hull.png", "image",
				"ship/s.shader", "SHADERTEXT\nvertexshader:\nvoid main() {}\n",
				"ship/hull.submesh", "SUBMESHTEXT\nv 0 0 0 0 0 0 0 1\nv 1 2 3 1 0 0 0 1\n\nv -1 0 0 0 1 0 0 1\nf 0 1 2\n",
				"ship/glass.material", "MATERIALTEXT\nspecular: 1 1 1\n",
				"ship/glass.submesh", "SUBMESHTEXT\n",
				"ship/glass.submesh.bin", SubMeshBin(),
				"ship/bad.mesh", "MESH\n");
			Mesh m = (Mesh)root.ResourceManager.Load("ship/ship.mesh", typeof(Mesh));
			Assert.Equal(2, m.SubMeshes.Count);
			SubMesh hull = m.SubMeshes[0];
			Material mat = hull.Material;
			// Three diffuse components get alpha 1, while the four given for ambient keep their
			// own alpha.
			Assert.Equal(new Color4f(1, 0.5f, 0, 1), mat.diffuse);
			Assert.Equal(new Color4f(0.1f, 0.2f, 0.3f, 0.5f), mat.ambient);
			Assert.Equal("ship/hull.png", root.ResourceManager.Find(mat.diffusemap).GetFullPath());
			Assert.Same(mat.diffusemap, mat.EmissiveMap);
			Assert.IsType<HostShader>(mat.Shader);
			Assert.True(mat.NoLighting && mat.twosided);
			Assert.Equal(3, hull.VertexCount);
			Assert.Equal(new int[] { 0, 1, 2 }, hull.Indices.buffer);
			// Three vertices of eight floats give 24 floats, matching the 32-byte, eight-float
			// vertex format.
			Assert.Equal(24, TestRoot.Floats(hull.Vertices).Length);
			Assert.Equal(32, hull.Vertices.Format.Size);

			SubMesh glass = m.SubMeshes[1];
			Assert.Equal(new Color4f(1, 1, 1, 1), glass.Material.specular);
			Assert.Equal(2, glass.VertexCount);
			Assert.Equal(new int[] { 0, 1, 1 }, glass.Indices.buffer);
			// The box spans both submeshes: Min's -1 and Max's z of 3 come from hull vertices, and
			// Max's x of 2 and y of 5 come only from the glass data.
			Assert.Equal(new Vector3(-1, 0, 0), m.BBox.Min);
			Assert.Equal(new Vector3(2, 5, 3), m.BBox.Max);
			Assert.Null(root.ResourceManager.Load("ship/bad.mesh", typeof(Mesh)));
		}

		/// <summary>
		/// Takes the eight floats of vertex i; the expectations below read them as position, two
		/// texture coordinates and normal.
		/// </summary>
		static float[] Vertex(SubMesh sm, int i)
		{
			return TestRoot.Floats(sm.Vertices).Skip(i * 8).Take(8).ToArray();
		}

		[Fact]
		public void ObjMeshesAreMergedTurnedScaledAndGetTheirMaterials()
		{
			Root root = TestRoot.Make(true,
				"m/quad.obj", "# a quad\nmtllib ./quad.mtl\nscale 2\no quad\ng\nv 0 0 0\nv 1 0 0\nv 1 1 \\\n 0\nv 0 1 0\nusemtl red\nf 1 2 3\nf 1 3 4\n",
				"m/quad.mtl", "newmtl red\nKd 1 0 0\nillum 0\n");
			Mesh m = (Mesh)root.ResourceManager.Load("m/quad.obj", typeof(Mesh));
			SubMesh sm = Assert.Single(m.SubMeshes);
			Assert.Equal(new Color4f(1, 0, 0, 1), sm.Material.diffuse);
			Assert.True(sm.Material.NoLighting);
			Assert.Equal(4, sm.VertexCount);
			// Indices are one-based in the file and each face's order is reversed: f 1 2 3 becomes
			// 2,1,0 and f 1 3 4 becomes 3,2,0.
			Assert.Equal(new int[] { 2, 1, 0, 3, 2, 0 }, sm.Indices.buffer);
			// The third vertex, v 1 1 0 written across a backslash line break, is scaled by 2 to
			// (2,2,0) and has its y and z swapped to (2,0,2); the face normal along z likewise
			// ends up as (0,1,0).
			Assert.Equal(new float[] { 2, 0, 2, 0, 0, 0, 1, 0 }, Vertex(sm, 2));
			Assert.Equal(new Vector3(2, 0, 2), m.BBox.Max);
		}

		[Fact]
		public void ObjNormalsAreSmoothedWithinTheirGroup()
		{
			string obj = "v 0 0 0\nv 1 0 0\nv 0 1 0\nv 0 0 1\nvt 0.5 0.25\nvn 0 0 1\ns {0}\nf 1 2 3\nf 1 4 2\ns off\nf 1/1/1 2/1/1 4/1/1\n";
			Root root = TestRoot.Make(true, "smooth.obj", obj.Replace("{0}", "1"), "flat.obj", obj.Replace("{0}", "off"));
			SubMesh smooth = ((Mesh)root.ResourceManager.Load("smooth.obj", typeof(Mesh))).SubMeshes[0];
			SubMesh flat = ((Mesh)root.ResourceManager.Load("flat.obj", typeof(Mesh))).SubMeshes[0];
			// With smoothing on, the first two faces share vertices 1 and 2, giving 4 vertices,
			// plus 3 for the face with explicit texture and normal indices, 7 in all; with
			// smoothing off each face has its own 3, giving 9.
			Assert.Equal(7, smooth.VertexCount);
			Assert.Equal(9, flat.VertexCount);
			float h = (float)Math.Sqrt(0.5);
			// Vertex 1 lies on both smoothed faces, whose normals are z and y in the file; their
			// normalised average, with y and z swapped like positions, is (0, h, h).
			Assert.Equal(new float[] { 0, 0, 0, 0, 0, 0, h, h }, Vertex(smooth, 0), new FloatComparer());
			Assert.Equal(new float[] { 0, 1, 0 }, Vertex(smooth, 2).Skip(5));
			Assert.Equal(new float[] { 0, 0, 0, 0, 0, 0, 1, 0 }, Vertex(flat, 0));
			// The explicit vt 0.5 0.25 comes back with its second coordinate negated, and vn 0 0 1
			// comes back as (0,1,0).
			Assert.Equal(new float[] { 0, 0, 0, 0.5f, -0.25f, 0, 1, 0 }, Vertex(flat, 6));
		}

		class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
		{
			public bool Equals(float a, float b)
			{
				return Math.Abs(a - b) < 1e-5f;
			}

			public int GetHashCode(float f)
			{
				return 0;
			}
		}

		[Fact]
		public void ObjErrorsThrow()
		{
			Root root = TestRoot.Make(false,
				"line.obj", "v 0 0 0\nv 1 0 0\nl 1 2\n",
				"mixed.obj", "v 0 0 0\nvt 0 0\nf 1/1 1 1\n",
				"nomat.obj", "v 0 0 0\nusemtl none\nf 1 1 1\n");
			// Each file holds one thing the OBJ loader rejects: a line element, a face mixing v/vt
			// references with bare ones, and a material used without any material library.
			foreach(string path in new string[] { "line.obj", "mixed.obj", "nomat.obj" })
				Assert.ThrowsAny<Exception>(() => root.ResourceManager.Load(path, typeof(Mesh)));
		}
	
		[Fact]
		public void LightWaveMeshesGetOneSubMeshASurface()
		{
			Root root = TestRoot.Make(true, "obj/thing.lwo", Lwo.Sample(), "red.png", "r", "blue.png", "b",
				"emissivemap.shader", TestRoot.Shipped("emissivemap.shader"));
			Mesh m = (Mesh)root.ResourceManager.Load("obj/thing.lwo", typeof(Mesh));
			Assert.Equal(2, m.SubMeshes.Count);
			SubMesh red = m.SubMeshes[0], blue = m.SubMeshes[1];
			// The triangle's first index, written in the four-byte form, still reads as point 1.
			Assert.Equal(new int[] { 1, 2, 3 }, red.Indices.buffer);
			Assert.Equal(new int[] { 0, 1, 2, 0, 2, 3 }, blue.Indices.buffer);
			Assert.Equal("red.png", root.ResourceManager.Find(red.Material.diffusemap).GetFullPath());
			Assert.Equal("blue.png", root.ResourceManager.Find(blue.Material.EmissiveMap).GetFullPath());
			VertexP3T2[] verts = (VertexP3T2[])((HostVertexBuffer)blue.Vertices).Data;
			Assert.Equal(4, blue.VertexCount);
			Assert.Equal(new Vector3(1, 1, 0), verts[2].position);
			// Texture coordinates are flipped vertically: point 3's (0.25, 0.75) gives 1 - 0.75 =
			// 0.25, and point 1's (0, 0) gives (0, 1).
			Assert.Equal(new Vector2(0.25f, 0.25f), verts[3].texture0);
			Assert.Equal(new Vector2(0, 1), verts[1].texture0);
			Assert.True(red.Material.NoLighting);
			Assert.Equal(0, red.Material.Shader.GetUniformLocation("EmissiveMap"));

			Root server = TestRoot.Make(false, "thing.lwo", Lwo.Sample(), "red.png", "r", "blue.png", "b", "emissivemap.shader", "");
			Mesh bare = (Mesh)server.ResourceManager.Load("thing.lwo", typeof(Mesh));
			Assert.Equal(4, bare.SubMeshes[1].VertexCount);
			// Without a renderer the vertex count is still known, but no vertex buffer is made.
			Assert.Null(bare.SubMeshes[1].Vertices);
		}

		/// <summary>
		/// Builds a model whose chunks each follow a four-letter id and a length; the two files
		/// differ only in the magic written first.
		/// </summary>
		static byte[] Pof(string magic)
		{
			return TestRoot.Bytes(w =>
			{
				w.Write(Encoding.ASCII.GetBytes(magic));
				w.Write(2117);
				w.Write(Encoding.ASCII.GetBytes("TXTR"));
				w.Write(4);
				w.Write(0);
				byte[] bsp = TestRoot.Bytes(b =>
				{
					b.Write(1);
					b.Write(45);
					b.Write(1);
					b.Write(1);
					b.Write(21);
					b.Write((byte)1);
					b.Write(new byte[24]);
					b.Write(0);
					b.Write(8);
				});
				byte[] obj2 = TestRoot.Bytes(b =>
				{
					b.Write(new byte[60]);
					b.Write(4);
					b.Write(Encoding.ASCII.GetBytes("tex\0"));
					b.Write(1);
					b.Write((byte)0);
					b.Write(new byte[12]);
					b.Write(bsp.Length);
					b.Write(bsp);
				});
				w.Write(Encoding.ASCII.GetBytes("OBJ2"));
				w.Write(obj2.Length);
				w.Write(obj2);
				w.Write(Encoding.ASCII.GetBytes("GPNT"));
				w.Write(0);
			});
		}

		[Fact]
		public void Freespace2ModelsAreWalkedToTheEnd()
		{
			Root root = TestRoot.Make(false, "a.pof", Pof("PSPO"), "b.pof", Pof("XXXX"));
			// With the expected magic the file is walked to its end without error, though Load
			// returns null.
			Assert.Null(root.ResourceManager.Load("a.pof", typeof(Mesh)));
			Exception e = Assert.ThrowsAny<Exception>(() => root.ResourceManager.Load("b.pof", typeof(Mesh)));
			Assert.Equal("wrong id.", e.Message);
		}

		[Fact]
		public void ShadersReachTheRenderer()
		{
			Root root = TestRoot.Make(true,
				"s/full.shader", "SHADERTEXT\n# stages\ngeometry input: triangles\ngeometry output: linestrip\nvertexshader: full.vert\nfragmentshader:\nuniform float Age;\n\tvoid main() {}\ngeometryshader:\nvoid main() {}\n",
				"s/full.vert", "void main() { gl_Position = vec4(0.0); }",
				"s/nogeom.shader", "SHADERTEXT\ngeometry input: points\ngeometryshader:\nvoid main() {}\n",
				"s/strip.shader", "SHADERTEXT\ngeometry output: trianglestrip\n",
				"shaders/glsl/test.shader", TestRoot.Shipped("shaders/glsl/test.shader"));
			HostShader s = (HostShader)root.ResourceManager.LoadShader("s/full.shader");
			Assert.Equal("void main() { gl_Position = vec4(0.0); }", s.Vertex);
			// Inline stage text is kept line by line, each line ended with \r\n and its
			// indentation intact, up to the next stage header.
			Assert.Equal("uniform float Age;\r\n\tvoid main() {}\r\n", s.Fragment);
			Assert.Equal("void main() {}\r\n", s.Geometry);
			Assert.Equal(PrimitiveType.TRIANGLES, s.GeometryInput);
			Assert.Equal(PrimitiveType.LINESTRIP, s.GeometryOutput);
			Assert.Equal(0, s.GetUniformLocation("Age"));
			Assert.Equal(PrimitiveType.TRIANGLESTRIP, ((HostShader)root.ResourceManager.LoadShader("s/strip.shader")).GeometryOutput);
			// nogeom.shader, with a geometry stage and an input but no output, fails to load.
			Assert.ThrowsAny<Exception>(() => root.ResourceManager.LoadShader("s/nogeom.shader"));
			Assert.Contains("gl_Position", ((HostShader)ShaderLib.Instance.Test).Vertex);

			root.UserInterface = null;
			Assert.IsType<DummyShader>(new ShaderLoader().LoadShader(root.FileSystem.Get("s/nogeom.shader")));
		}
	}
}

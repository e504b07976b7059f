// Stand-in for the game's renderer, which draws with the graphics card. It draws nothing: it keeps
// what it is handed, so that the library's loaders and nodes can run without a window.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Cheetah.Graphics;

namespace Cheetah.Host
{
	public class HostVertexBuffer : VertexBuffer
	{
		public object Data;
		public int Size;
	}

	public class HostShader : Shader
	{
		public string Vertex, Fragment, Geometry;
		public PrimitiveType GeometryInput, GeometryOutput;

		/// <summary>
		/// The location of a uniform is its position among the uniform declarations of the sources.
		/// </summary>
		public override int GetUniformLocation(string name)
		{
			List<string> uniforms = new List<string>();
			foreach(Match m in Regex.Matches(Vertex + "\n" + Fragment + "\n" + Geometry, @"\buniform\s+\w+\s+(\w+)"))
				uniforms.Add(m.Groups[1].Value);
			return uniforms.IndexOf(name);
		}
	}

	public class HostRenderer : IRenderer
	{
		/// <summary>
		/// The last values set, by location.
		/// </summary>
		public Dictionary<int, float[]> Uniforms = new Dictionary<int, float[]>();

		public void SetUniform(int location, float[] values)
		{
			Uniforms[location] = values;
		}

		public VertexBuffer CreateStaticVertexBuffer(object data, int size)
		{
			HostVertexBuffer vb = new HostVertexBuffer();
			vb.Data = data;
			vb.Size = size;
			return vb;
		}

		public Shader CreateShader(string vertex, string fragment, string geometry, PrimitiveType geometryInput, PrimitiveType geometryOutput)
		{
			HostShader s = new HostShader();
			s.Vertex = vertex;
			s.Fragment = fragment;
			s.Geometry = geometry;
			s.GeometryInput = geometryInput;
			s.GeometryOutput = geometryOutput;
			return s;
		}

		public Texture CreateTexture(Stream image)
		{
			return new Texture(new TextureId());
		}
	}
}

namespace Cheetah.Graphics
{
	public enum PrimitiveType
	{
		LINES,
		POINTS,
		TRIANGLES,
		LINESTRIP,
		TRIANGLESTRIP
	}

	public abstract class Shader : IResource
	{
		/// <summary>
		/// -1 when the shader has no uniform of that name.
		/// </summary>
		public abstract int GetUniformLocation(string name);
	}

	/// <summary>
	/// What the loader gives without a renderer: it has no uniforms.
	/// </summary>
	public class DummyShader : Shader
	{
		public override int GetUniformLocation(string name)
		{
			return -1;
		}
	}
}

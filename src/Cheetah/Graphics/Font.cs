namespace Cheetah.Graphics
{
	public class Font : IResource
	{
		public Texture Texture;
		public float size;
		public float Width;

		public Font(Texture t)
		{
			Texture = t;
		}
	}

	/// <summary>
	/// A font of 256 glyph meshes, one a character code; missing glyphs are null.
	/// </summary>
	public class MeshFont : Font
	{
		public Mesh[] Meshes;

		public MeshFont(Mesh[] meshes) : base(null)
		{
			Meshes = meshes;
		}
	}
}

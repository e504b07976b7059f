using System.IO;
using Cheetah.Graphics;
using OpenTK;

namespace Cheetah
{
	public interface ITickable
	{
		void Tick(float dtime);
	}

	public interface IResource
	{
	}

	public interface IDrawable
	{
	}

	public interface ISerializable
	{
		void Serialize(SerializationContext context);
		void DeSerialize(DeSerializationContext context);
	}

	public interface IControl
	{
		float GetPosition(int axis);
		bool GetButtonState(int n);
	}

	public interface IKeyboard
	{
		bool isKeyPressed(int key);
	}

	/// <summary>
	/// The sound device: plays a sound at a position and hands back its channel.
	/// </summary>
	public interface IAudio
	{
		Channel Play(Sound s, Vector3 position, bool loop);
	}

	public class Sound : IResource
	{
	}

	public class Channel
	{
	}

	public interface IRenderer
	{
		void SetUniform(int location, float[] values);
		VertexBuffer CreateStaticVertexBuffer(object data, int size);
		Shader CreateShader(string vertex, string fragment, string geometry, PrimitiveType geometryInput, PrimitiveType geometryOutput);
		Texture CreateTexture(Stream image);
	}

	/// <summary>
	/// The game's devices. Root.UserInterface stays null without a window or sound.
	/// </summary>
	public class UserInterface
	{
		public IRenderer Renderer;
		public IAudio Audio;
		public IKeyboard Keyboard;
		public IControl Mouse;
	}

	public class TextureId
	{
	}

	public class CollisionInfo
	{
	}

	public class ParticleSystem : IDrawable
	{
	}

	public interface IResourceLoader
	{
		IResource Load(FileSystemNode n);
		System.Type LoadType { get; }
		bool CanLoad(FileSystemNode n);
	}
}

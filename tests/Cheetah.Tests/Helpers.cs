using System;
using System.IO;
using System.Text;
using Cheetah;
using Cheetah.Host;
using Xunit;

// The tests share Root.Instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cheetah.Tests
{
	static class TestRoot
	{
		/// <summary>
		/// Writes the files, pairs of a path and its text or bytes, into a new folder and makes a
		/// Root over it; with devices, its UserInterface holds the stand-ins of stubs/Host.
		/// </summary>
		public static Root Make(bool devices, params object[] files)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "roots", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			for(int i = 0; i < files.Length; i += 2)
			{
				string path = Path.Combine(dir, (string)files[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				byte[] data = files[i + 1] as byte[] ?? Encoding.ASCII.GetBytes((string)files[i + 1]);
				File.WriteAllBytes(path, data);
			}
			Root root = new Root(dir);
			if(devices)
			{
				root.UserInterface = new UserInterface();
				root.UserInterface.Renderer = new HostRenderer();
				root.UserInterface.Audio = new HostAudio();
				root.UserInterface.Keyboard = new HostKeyboard();
				root.UserInterface.Mouse = new HostMouse();
			}
			return root;
		}

		/// <summary>
		/// A file shipped in the repository's data folder.
		/// </summary>
		public static string Shipped(string path)
		{
			return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", path));
		}

		public static byte[] Bytes(Action<BinaryWriter> write)
		{
			MemoryStream ms = new MemoryStream();
			write(new BinaryWriter(ms));
			return ms.ToArray();
		}

		/// <summary>
		/// The floats of a vertex buffer that the renderer stand-in kept.
		/// </summary>
		public static float[] Floats(object vertexBuffer)
		{
			object data = ((HostVertexBuffer)vertexBuffer).Data;
			if(data is float[])
				return (float[])data;
			byte[] bytes = (byte[])data;
			float[] f = new float[bytes.Length / 4];
			Buffer.BlockCopy(bytes, 0, f, 0, bytes.Length);
			return f;
		}
	}
}

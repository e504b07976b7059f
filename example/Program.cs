// Loads a model from data/ onto a node, moves it and writes it as a game sends it over the network.
// Run from the repository root: dotnet run --project example
using System;
using System.IO;
using Cheetah;
using Cheetah.Graphics;
using Cheetah.Host;
using OpenTK;

class Program
{
	static void Main()
	{
		Root root = new Root("data");
		root.UserInterface = new UserInterface();
		root.UserInterface.Renderer = new HostRenderer();
		root.UserInterface.Audio = new HostAudio();
		root.UserInterface.Keyboard = new HostKeyboard();
		root.UserInterface.Mouse = new HostMouse();

		Shader shader = ShaderLib.Instance.Test;
		Mesh mesh = (Mesh)root.ResourceManager.Load("models/tetrahedron.obj", typeof(Mesh));

		Node node = new Node();
		node.Draw.Add(mesh);
		node.Speed = new Vector3(1, 0, 2);
		root.Scene.Add(node);
		for(int i = 0; i < 10; i++)
			root.Scene.Tick(0.1f);

		MemoryStream ms = new MemoryStream();
		node.Serialize(new SerializationContext(ms, new Factory()));

		Console.WriteLine("vertices: " + mesh.SubMeshes[0].VertexCount);
		Console.WriteLine("position: " + node.Position);
		Console.WriteLine("bytes written: " + ms.Length);
	}
}

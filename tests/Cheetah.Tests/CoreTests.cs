/*
 * Checks the engine's core classes one fact at a time: animation, smoothing, bounding boxes,
 * datagrams, the UDP query server, input controls, node motion, serialization, sound, render
 * uniforms and resource lookup. Most facts build a Root with TestRoot.Make, whose host devices
 * record what they are handed, and then read those records back. Nodes and controls reach the
 * devices through the most recently made Root rather than through an argument, so the facts run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Cheetah.Graphics;
using Cheetah.Host;
using OpenTK;
using Xunit;

namespace Cheetah.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Compares by the length of the difference, within 1e-4, because turning and smoothing
		/// leave rounding that exact equality would reject.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).Length < 1e-4f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void AnimationBlendsAndClampsFrames()
		{
			Animation a = new Animation();
			Animation.Channel c = new Animation.Channel();
			c.Frames.Add(new Animation.KeyFrame(0, new float[] { 0, 10 }));
			c.Frames.Add(new Animation.KeyFrame(2, new float[] { 4, 20 }));
			a.Channels["x"] = c;
			// Time 0.5 is a quarter of the way from the frame at 0 to the frame at 2, so each
			// value covers a quarter of its gap: 0 + 4/4 = 1 and 10 + 10/4 = 12.5.
			Assert.Equal(new float[] { 1, 12.5f }, a.GetValues("x", 0.5f));
			// Times before the first frame or after the last hold that end frame's values instead
			// of extrapolating.
			Assert.Equal(new float[] { 0, 10 }, a.GetValues("x", -1));
			Assert.Equal(new float[] { 4, 20 }, a.GetValues("x", 3));
			Assert.Throws<KeyNotFoundException>(() => a.GetValues("y", 1));
		}

		[Fact]
		public void SmoothingSnapsFirstThenCoversAShareOfTheGap()
		{
			SmoothVector3 v = new SmoothVector3();
			v.Original = new Vector3(10, 0, 0);
			v.Tick(0.01f);
			Assert.Equal(new Vector3(10, 0, 0), v.Smoothed);
			v.Original = new Vector3(20, 0, 0);
			v.Tick(0.05f);
			// A 0.05 step covers a quarter of the gap of 10, giving 12.5.
			Near(new Vector3(12.5f, 0, 0), v.Smoothed);
			v.Tick(0.1f, 0.2f);
			// With 0.2 as the second argument, a 0.1 step covers half of the remaining 7.5: 12.5 +
			// 3.75 = 16.25.
			Near(new Vector3(16.25f, 0, 0), v.Smoothed);

			SmoothQuaternion q = new SmoothQuaternion(Quaternion.Identity);
			q.Original = Quaternion.FromAxisAngle(Vector3.UnitY, 1);
			q.Tick(0.01f);
			Near(Vector3.Transform(Vector3.UnitZ, q.Original), Vector3.Transform(Vector3.UnitZ, q.Smoothed));
			q.Original = Quaternion.FromAxisAngle(Vector3.UnitY, 2);
			q.Tick(0.1f, 0.2f);
			Near(Vector3.Transform(Vector3.UnitZ, Quaternion.FromAxisAngle(Vector3.UnitY, 1.5f)), Vector3.Transform(Vector3.UnitZ, q.Smoothed));
		}

		[Fact]
		public void BoundingBoxHoldsItsPointsAndSkipsInvalidBoxes()
		{
			BoundingBox b = new BoundingBox();
			b.Add(new Vector3(1, 1, 1));
			b.Add(new Vector3(-1, 0, 3));
			b.Add(new Vector3(3, 4, 0));
			Assert.Equal(new Vector3(-1, 0, 0), b.Min);
			Assert.Equal(new Vector3(3, 4, 3), b.Max);
			Assert.Equal(new Vector3(4, 4, 3), b.Size);
			Assert.Equal(new Vector3(1, 2, 1.5f), b.Center);
			// Radius √34 is the distance from the origin to the corner (3,4,3), since 9 + 16 + 9 =
			// 34; it is not half the box diagonal, which would be √10.25.
			Assert.Equal((float)Math.Sqrt(34), b.Radius, 4);
			// A box with no points added is passed over, so Min is not pulled toward whatever such
			// a box holds.
			b.Combine(new BoundingBox());
			Assert.Equal(new Vector3(-1, 0, 0), b.Min);
			// A box built from two corners widens Min.Y to -2 and Max.X to 5, and every other
			// component keeps the larger extent.
			b.Combine(new BoundingBox(new Vector3(0, -2, 0), new Vector3(5, 0, 0)));
			Assert.Equal(new Vector3(-1, -2, 0), b.Min);
			Assert.Equal(new Vector3(5, 4, 3), b.Max);
		}

		[Fact]
		public void DatagramStreamReadsOnlyItsPartOfTheBuffer()
		{
			byte[] buffer = { 0, 1, 2, 3, 4, 5, 6, 7 };
			Stream s = new Datagram(buffer, 3, 4, null).GetStream();
			byte[] read = new byte[8];
			// Offset 3 and length 4 expose only bytes 3 to 6, so a read of 8 returns 4 and leaves
			// the rest of the array zero.
			Assert.Equal(4, s.Read(read, 0, 8));
			Assert.Equal(new byte[] { 3, 4, 5, 6, 0, 0, 0, 0 }, read);
		}

		/// <summary>
		/// Gives two answers per query, the first byte and the length, so the fact can see that
		/// each is sent as its own datagram, in order.
		/// </summary>
		class Echo : IQuery
		{
			public byte[][] Answer(byte[] data, int length)
			{
				return new byte[][] { new byte[] { data[0] }, new byte[] { (byte)length } };
			}
		}

		class Silent : IQuery
		{
			public byte[][] Answer(byte[] data, int length)
			{
				return null;
			}
		}

		[Fact]
		public void QueryServerSendsEachAnswerBack()
		{
			Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			int port = ((IPEndPoint)probe.LocalEndPoint).Port;
			probe.Close();
			using(QueryServer server = new QueryServer(port, new IQuery[] { new Silent(), new Echo() }))
			using(UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				client.Client.ReceiveTimeout = 2000;
				client.Send(new byte[] { 42, 1, 2 }, 3, new IPEndPoint(IPAddress.Loopback, port));
				// The loop drives the server with Tick every 10 ms until a reply is waiting,
				// giving up after 200 rounds, about 2 seconds.
				for(int i = 0; i < 200 && client.Available == 0; i++)
				{
					server.Tick(0);
					System.Threading.Thread.Sleep(10);
				}
				IPEndPoint from = null;
				// The three-byte query gives Echo's 42 and then 3, its length; Silent, listed
				// first, adds nothing.
				Assert.Equal(new byte[] { 42 }, client.Receive(ref from));
				Assert.Equal(new byte[] { 3 }, client.Receive(ref from));
				System.Threading.Thread.Sleep(50);
				Assert.Equal(0, client.Available);
			}
		}

		[Fact]
		public void KeyboardAxesFollowTheirKeys()
		{
			HostKeyboard kb = new HostKeyboard();
			KeyboardControl c = new KeyboardControl(kb);
			Assert.Equal(0, c.GetPosition(0));
			kb.Down.Add('d');
			Assert.Equal(1, c.GetPosition(0));
			kb.Down.Add('a');
			Assert.Equal(0, c.GetPosition(0));
			kb.Down.Remove('d');
			Assert.Equal(-1, c.GetPosition(0));
			kb.Down.Add('w');
			Assert.Equal(1, c.GetPosition(1));
		}

		[Fact]
		public void StandardControlSetsTheNodeSpeeds()
		{
			Root root = TestRoot.Make(true);
			HostKeyboard kb = (HostKeyboard)root.UserInterface.Keyboard;
			kb.Down.UnionWith(new int[] { 's', 'k', 'j', 'a' });
			Node n = new Node();
			new StandardControl(n).Tick(0.1f);
			Assert.Equal(new Vector3(0, 0, -100), n.localspeed);
			Assert.Equal(new Vector3(1, -1, 1), n.rotationspeed);
		}

		[Fact]
		public void ControlInfoScalesMouseAndKeysAndNeedsAUserInterface()
		{
			Root root = TestRoot.Make(true);
			HostMouse mouse = (HostMouse)root.UserInterface.Mouse;
			mouse.Axes[1] = 0.5f;
			// Mouse axis 1 at 0.5, scaled by 2, gives 1, and the true flag negates it to -1.
			Assert.Equal(-1f, new ControlInfo(ControlID.Mouse, 1, 2, true, 0.1f).GetAxisPosition());
			Assert.Equal(0f, new ControlInfo(ControlID.Mouse, 1, 2, false, 0.6f).GetAxisPosition());
			((HostKeyboard)root.UserInterface.Keyboard).Down.Add('n');
			Assert.Equal(-3f, new ControlInfo(ControlID.Keyboard, 'p', 'n', 3, false).GetAxisPosition());
			root.UserInterface = null;
			Assert.Equal(0f, new ControlInfo(ControlID.Keyboard, 'p', 'n', 3, false).GetAxisPosition());
		}

		[Fact]
		public void NodesMoveTurnAndCarryTheirChildren()
		{
			Root root = TestRoot.Make(false);
			Node parent = new Node();
			parent.Speed = new Vector3(1, 0, 0);
			parent.localspeed = new Vector3(0, 0, 2);
			parent.rotationspeed = new Vector3(0, MathHelper.PiOver2, 0);
			Node child = new Node();
			child.Position = new Vector3(0, 0, 1);
			child.Attach = parent;
			root.Scene.Add(parent);
			root.Scene.Add(child);
			root.Scene.Tick(1);
			// Speed adds (1,0,0), and localspeed adds 2 along world Z, the direction the node
			// faced when the step began, giving (1,0,2).
			Near(new Vector3(1, 0, 2), parent.Position);
			Near(Vector3.UnitX, parent.Direction);
			// The child's local (0,0,1) is turned with the parent to (1,0,0) and added to the
			// parent's (1,0,2).
			Near(new Vector3(2, 0, 2), child.AbsolutePosition);
			Near(Vector3.UnitX, child.Matrix.Row2.Xyz);

			Node looker = new Node();
			looker.Position = new Vector3(1, 1, 1);
			looker.LookAt(1, 1, -4);
			Near(-Vector3.UnitZ, looker.Direction);
			looker.LookAt(4, 5, 1);
			// The offset to (4,5,1) is (3,4,0), of length 5, so the direction is (0.6,0.8,0).
			Near(new Vector3(0.6f, 0.8f, 0), looker.Direction);

			parent.Kill = true;
			// Reading AbsolutePosition is what passes the parent's Kill on to the child; the
			// discard keeps that read as a statement.
			_ = child.AbsolutePosition;
			Assert.True(child.Kill);
			root.Scene.Tick(0.1f);
			Assert.Null(root.Scene.ServerListGet(child.ServerIndex));
			Assert.Null(root.Scene.ServerListGet(-1));
		}

		[Fact]
		public void NodeStateCrossesTheNetwork()
		{
			Root root = TestRoot.Make(false, "m/tri.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
			Mesh mesh = (Mesh)root.ResourceManager.Load("m/tri.obj", typeof(Mesh));
			Node parent = new Node();
			root.Scene.Add(new Node());
			root.Scene.Add(parent);
			Node n = new Node();
			n.Position = new Vector3(1, 2, 3);
			n.Speed = new Vector3(0.5f, 0.128f, -1.25f);
			n.Orientation = Quaternion.FromAxisAngle(Vector3.UnitX, 0.5f);
			n.age = 7;
			n.Attach = parent;
			n.Draw.Add(mesh);
			n.Draw.Add("not a resource");
			MemoryStream ms = new MemoryStream();
			n.Serialize(new SerializationContext(ms, new Factory()));

			ms.Position = 0;
			Node copy = new Node(new DeSerializationContext(ms, new Factory()));
			Assert.Equal(n.Position, copy.Position);
			// Speed is not kept exactly: 0.128 comes back as about 0.12, while 0.5 and -1.25 come
			// back intact.
			Near(new Vector3(0.5f, 0.12f, -1.25f), copy.Speed);
			Assert.Equal(n.Orientation, copy.Orientation);
			Assert.Equal(7, copy.age);
			Assert.Same(parent, copy.Attach);
			Assert.Single(copy.Draw);
			Assert.Same(mesh, copy.Draw[0]);

			ms.Position = 0;
			DeSerializationContext keep = new DeSerializationContext(ms, new Factory());
			// With ServerNoOverride the existing Position and age are kept, while Attach is still
			// taken from the stream.
			keep.Flags = EntityFlags.ServerNoOverride;
			Node old = new Node();
			old.Position = new Vector3(9, 9, 9);
			old.DeSerialize(keep);
			Assert.Equal(new Vector3(9, 9, 9), old.Position);
			Assert.Equal(0, old.age);
			Assert.Same(parent, old.Attach);

			n.Draw.Clear();
			ms = new MemoryStream();
			n.Serialize(new SerializationContext(ms, new Factory()));
			ms.Position = 0;
			copy.DeSerialize(new DeSerializationContext(ms, new Factory()));
			Assert.Empty(copy.Draw);
		}

		[Fact]
		public void FactoryIdsRoundTripAndUnknownOnesThrow()
		{
			Factory f = new Factory();
			Assert.Equal(typeof(Mesh), new Factory().GetType(f.GetClassId(typeof(Mesh))));
			Assert.NotEqual(f.GetClassId(typeof(Mesh)), f.GetClassId(typeof(Node)));
			Assert.ThrowsAny<Exception>(() => f.GetClassId(typeof(string)));
			Assert.ThrowsAny<Exception>(() => f.GetType((short)-1));
		}

		[Fact]
		public void NodePlaysSoundAtItsPosition()
		{
			Root root = TestRoot.Make(true);
			Node n = new Node();
			n.Position = new Vector3(1, 2, 3);
			Sound s = new Sound();
			Channel ch = n.PlaySound(s, true);
			HostAudio.Played played = ((HostAudio)root.UserInterface.Audio).Sounds[0];
			Assert.Same(s, played.Sound);
			Assert.Equal(new Vector3(1, 2, 3), played.Position);
			Assert.True(played.Loop);
			Assert.Same(ch, played.Channel);
			Assert.Same(ch, root.Scene.Sounds[n]);

			TestRoot.Make(false);
			// Making a Root without devices replaces the one the node plays through, so PlaySound
			// returns null.
			Assert.Null(n.PlaySound(s, false));
		}

		[Fact]
		public void RenderParametersSetTheAgeUniform()
		{
			Root root = TestRoot.Make(true,
				"age.shader", "SHADERTEXT\nvertexshader:\nuniform float Time;\nuniform float Age;\nfragmentshader:\nvoid main() {}\n",
				"plain.shader", "SHADERTEXT\nvertexshader:\nuniform float Time;\n");
			HostRenderer r = (HostRenderer)root.UserInterface.Renderer;
			Node n = new Node();
			n.age = 2.5f;
			n.SetRenderParameters(r, null, root.ResourceManager.LoadShader("plain.shader"));
			n.SetRenderParameters(r, null, null);
			// plain.shader declares no Age, so its location is -1, and a null shader gives nothing
			// either; neither call writes a uniform.
			Assert.Empty(r.Uniforms);
			n.SetRenderParameters(r, null, root.ResourceManager.LoadShader("age.shader"));
			// Age is the second uniform declared in age.shader, after Time, so the host shader
			// puts it at location 1; the value is the node's age.
			Assert.Equal(new float[] { 2.5f }, r.Uniforms[1]);
		}

		[Fact]
		public void ResourcesAreKeptAndFoundByPath()
		{
			Root root = TestRoot.Make(false, "tex/a.png", "image", "b.font", "no header");
			Texture t = root.ResourceManager.LoadTexture("tex/a.png");
			// Loading by the file-system entry, even with the broad IResource type, returns the
			// same texture object as loading by path.
			Assert.Same(t, root.ResourceManager.Load(root.FileSystem.Get(root.FileSystem.Get("tex"), "a.png"), typeof(IResource)));
			Assert.Equal("tex/a.png", root.ResourceManager.Find(t).GetFullPath());
			Assert.Null(root.ResourceManager.Find(new Texture()));
			Assert.Throws<FileNotFoundException>(() => root.ResourceManager.Load("tex/b.png", typeof(Texture)));
			Assert.ThrowsAny<Exception>(() => root.ResourceManager.Load("tex/a.png", typeof(Font)));
			Assert.Null(root.ResourceManager.Load("b.font", typeof(Font)));
			Assert.IsType<Texture>(root.ResourceManager.Load("b.font", typeof(Texture)));
		}
	}
}

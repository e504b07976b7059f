/*
 * A binary writer and reader for network data, each carrying the Factory that numbers resource
 * classes.
 */
using System.IO;
using OpenTK;

namespace Cheetah
{
	public class SerializationContext : BinaryWriter
	{
		public Factory Factory;
		/// <summary>
		/// Seconds the data takes to arrive; positions are sent ahead by that much.
		/// </summary>
		public float Latency;

		public SerializationContext(Stream s, Factory f) : base(s)
		{
			Factory = f;
		}

		/// <summary>
		/// Writes the four floats in the order X, Y, Z, W.
		/// </summary>
		public void Write(Quaternion q)
		{
			Write(q.X);
			Write(q.Y);
			Write(q.Z);
			Write(q.W);
		}
	}

	public class DeSerializationContext : BinaryReader
	{
		public Factory Factory;
		public float Latency;
		public EntityFlags Flags;

		public DeSerializationContext(Stream s, Factory f) : base(s)
		{
			Factory = f;
		}

		public Vector3 ReadVector3()
		{
			return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Quaternion ReadQuaternion()
		{
			// Reads them back in that same order through OpenTK's x, y, z, w constructor.
			return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}
	}
}

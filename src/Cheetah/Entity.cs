using System;

namespace Cheetah
{
	[Flags]
	public enum EntityFlags
	{
		None = 0,
		ServerNoOverride = 1
	}

	public class Entity : ISerializable, ITickable
	{
		public bool Kill;
		/// <summary>
		/// -1 until a scene takes the entity.
		/// </summary>
		public int ServerIndex = -1;
		/// <summary>
		/// Entities built from network data are set false by their maker.
		/// </summary>
		public bool IsLocal = true;

		public virtual void Tick(float dtime)
		{
		}

		/// <summary>
		/// The base has nothing of its own to send.
		/// </summary>
		public virtual void Serialize(SerializationContext context)
		{
		}

		public virtual void DeSerialize(DeSerializationContext context)
		{
		}

		public virtual void OnAdd(Scene s)
		{
		}

		public virtual void OnKill()
		{
		}
	}
}

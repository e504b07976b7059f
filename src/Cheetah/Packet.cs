/*
 * Base for serializable packets whose serialize and deserialize hooks do nothing unless
 * overridden.
 */
namespace Cheetah
{
	public abstract class Packet : ISerializable
	{
		public virtual void DeSerialize (DeSerializationContext context)
		{}
		
		public virtual void Serialize (SerializationContext context)
		{}
	}
}

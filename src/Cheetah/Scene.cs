/*
 * Holds entities in the order they were added and numbers them from 0. Numbers are not reused
 * after removal. Tick steps physics, then each entity, then removes entities marked Kill.
 */
using System.Collections.Generic;
using Cheetah.Physics;

namespace Cheetah
{
	public class Scene : ITickable
	{
		public IPhysicsWorld Physics = Cheetah.Physics.Physics.Create();
		public Dictionary<Node, Channel> Sounds = new Dictionary<Node, Channel>();
		List<Entity> entities = new List<Entity>();
		int nextIndex;

		public void Add(Entity e)
		{
			e.ServerIndex = nextIndex++;
			entities.Add(e);
			e.OnAdd(this);
		}

		/// <summary>
		/// Null for -1 or an index that no entity of this scene holds.
		/// </summary>
		public Entity ServerListGet(int index)
		{
			return entities.Find(e => e.ServerIndex == index);
		}

		public void Tick(float dtime)
		{
			Physics.Tick(dtime);
			// Iterating a copy lets an entity add others during its Tick; those are first ticked
			// on the next call.
			foreach(Entity e in entities.ToArray())
				e.Tick(dtime);
			foreach(Entity e in entities.FindAll(e => e.Kill))
			{
				entities.Remove(e);
				e.OnKill();
			}
		}
	}
}

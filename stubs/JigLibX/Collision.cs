// Stand-in for the JigLibX physics library, which no package registry serves: a collision skin of
// one box, centred on its body and aligned with the world axes.
using System;
using JigLibX.Physics;
using OpenTK;

namespace JigLibX.Collision
{
	/// <summary>
	/// Asked before two skins collide; false lets them pass through each other.
	/// </summary>
	public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);

	public class CollisionSkin
	{
		public Body Owner;
		public CollisionCallbackFn callbackFn;
		/// <summary>
		/// The side lengths of the box.
		/// </summary>
		public Vector3 BoxSize;

		public CollisionSkin(Body owner, Vector3 boxSize)
		{
			Owner = owner;
			BoxSize = boxSize;
		}

		internal bool Overlaps(CollisionSkin other)
		{
			Vector3 d = Owner.Position - other.Owner.Position;
			Vector3 reach = (BoxSize + other.BoxSize) * 0.5f;
			return Math.Abs(d.X) < reach.X && Math.Abs(d.Y) < reach.Y && Math.Abs(d.Z) < reach.Z;
		}

		internal bool Allows(CollisionSkin other)
		{
			return callbackFn == null || callbackFn(this, other);
		}
	}
}

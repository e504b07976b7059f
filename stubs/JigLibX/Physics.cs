// Stand-in for the JigLibX physics library, which no package registry serves. It holds only the
// members that Cheetah calls: bodies that move by their velocity and stop when their boxes meet.
using System.Collections.Generic;
using JigLibX.Collision;
using OpenTK;

namespace JigLibX.Physics
{
	public class Body
	{
		public Vector3 Position;
		public Vector3 Velocity;
		public Vector3 AngularVelocity;
		public float Mass;
		public Matrix4 BodyInertia;
		public bool Immovable;
		public object ExternalData;
		public CollisionSkin CollisionSkin;

		Matrix4 orientation = Matrix4.Identity;

		public Matrix4 Orientation
		{
			get { return orientation; }
		}

		public void SetOrientation(Matrix4 m)
		{
			orientation = m;
		}
	}

	public class PhysicsSystem
	{
		List<Body> bodies = new List<Body>();

		public void AddBody(Body b)
		{
			bodies.Add(b);
		}

		public void RemoveBody(Body b)
		{
			bodies.Remove(b);
		}

		/// <summary>
		/// Moves and turns the bodies that are not immovable, then stops both bodies of each pair
		/// whose boxes overlap, unless either skin's callback says they do not collide.
		/// </summary>
		public void Integrate(float dt)
		{
			foreach(Body b in bodies)
			{
				if(b.Immovable)
					continue;
				b.Position += b.Velocity * dt;
				float angle = b.AngularVelocity.Length * dt;
				if(angle > 0)
					b.SetOrientation(b.Orientation * Matrix4.CreateFromAxisAngle(b.AngularVelocity.Normalized(), angle));
			}
			for(int i = 0; i < bodies.Count; i++)
			{
				for(int j = i + 1; j < bodies.Count; j++)
				{
					CollisionSkin s0 = bodies[i].CollisionSkin;
					CollisionSkin s1 = bodies[j].CollisionSkin;
					if(s0.Overlaps(s1) && s0.Allows(s1) && s1.Allows(s0))
					{
						bodies[i].Velocity = Vector3.Zero;
						bodies[j].Velocity = Vector3.Zero;
					}
				}
			}
		}
	}
}

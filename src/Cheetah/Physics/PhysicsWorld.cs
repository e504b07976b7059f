/*
 * Wraps a JigLibX PhysicsSystem. Boxes made through CreateObjectBox are added to it, DeleteObject
 * removes their bodies, and Tick advances it by integrating over the elapsed time. DeleteObject
 * casts to JigLibObject, so it takes only objects this world made.
 */
using JigLibX.Collision;
using JigLibX.Physics;
using OpenTK;

namespace Cheetah.Physics
{
	public interface IPhysicsObject
	{
		float Mass { get; set; }
		Node Owner { get; set; }
		Vector3 Position { get; set; }
		Vector3 Speed { get; set; }
		Vector3 AngularVelocity { get; set; }
		Quaternion Orientation { get; set; }
		bool Movable { get; set; }
	}

	public interface IPhysicsWorld : ITickable
	{
		IPhysicsObject CreateObjectBox(float mass, float sizeX, float sizeY, float sizeZ);
		void DeleteObject(IPhysicsObject o);
	}

	public class JigLibWorld : IPhysicsWorld
	{
		PhysicsSystem system = new PhysicsSystem();

		/// <summary>
		/// A body whose skin is a box of those side lengths.
		/// </summary>
		public IPhysicsObject CreateObjectBox(float mass, float sizeX, float sizeY, float sizeZ)
		{
			Body body = new Body();
			body.CollisionSkin = new CollisionSkin(body, new Vector3(sizeX, sizeY, sizeZ));
			// The mass is set after the skin exists, since the inertia is read from its box size.
			SetMass(mass, body.CollisionSkin, body);
			system.AddBody(body);
			return new JigLibObject(body);
		}

		public void DeleteObject(IPhysicsObject o)
		{
			system.RemoveBody(((JigLibObject)o).body);
		}

		public void Tick(float dtime)
		{
			system.Integrate(dtime);
		}

		/// <summary>
		/// The mass, and the inertia of the skin's box, as JigLibCar.SetCarMass works it out.
		/// </summary>
		public static void SetMass(float mass, CollisionSkin skin, Body body)
		{
			body.Mass = mass;
			Vector3 diag = skin.BoxSize;
			// These are the solid-box inertia terms, m(b²+c²)/12. For mass 12 and a 1×2×3 box, M11
			// = 13, M22 = 10 and M33 = 5.
			float xs = diag.X * diag.X;
			float ys = diag.Y * diag.Y;
			float zs = diag.Z * diag.Z;
			Matrix4 m = Matrix4.Identity;
			m.M11 = (1f / 12f) * mass * (ys + zs);
			m.M22 = (1f / 12f) * mass * (xs + zs);
			m.M33 = (1f / 12f) * mass * (xs + ys);
			body.BodyInertia = m;
		}
	}
}

/*
 * Checks that scene ticks move physics bodies by their speed, halt a body next to one it can
 * collide with, let a body that refuses collisions pass through, and free the path once a killed
 * body's physics is gone.
 */
using Cheetah.Physics;
using OpenTK;
using Xunit;

namespace Cheetah.Tests
{
	public class PhysicsTests
	{
		class Ghost : PhysicsNode
		{
			public override bool CanCollide(Node other)
			{
				return false;
			}
		}

		/// <summary>
		/// Adds a body of type T at (x, y) moving along +x at the given speed to the root's scene.
		/// </summary>
		static T Body<T>(Root root, float x, float y, float speed) where T : PhysicsNode, new()
		{
			T n = new T();
			n.Position = new Vector3(x, y, 0);
			n.Speed = new Vector3(speed, 0, 0);
			root.Scene.Add(n);
			return n;
		}

		[Fact]
		public void PhysicsNodesMoveAndStopAgainstOthersThatCollide()
		{
			Root root = TestRoot.Make(false);
			PhysicsNode mover = Body<PhysicsNode>(root, 0, 0, 1);
			PhysicsNode wall = Body<PhysicsNode>(root, 5, 0, 0);
			Ghost ghost = Body<Ghost>(root, 0, 10, 1);
			Body<PhysicsNode>(root, 5, 10, 0);
			Assert.Equal(1, mover.Physics.Mass);
			Assert.Same(mover, mover.Physics.Owner);

			for(int i = 0; i < 6; i++)
				root.Scene.Tick(1);
			Assert.Equal(new Vector3(4, 0, 0), mover.Position);
			Assert.Equal(Vector3.Zero, mover.Speed);
			Assert.Equal(new Vector3(6, 10, 0), ghost.Position);

			wall.Kill = true;
			root.Scene.Tick(1);
			Assert.Null(wall.Physics);
			mover.Speed = new Vector3(1, 0, 0);
			root.Scene.Tick(1);
			root.Scene.Tick(1);
			Assert.Equal(new Vector3(6, 0, 0), mover.Position);
		}
	}
}

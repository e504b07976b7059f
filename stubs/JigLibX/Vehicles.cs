// Stand-in for the JigLibX physics library, which no package registry serves: a car is only a
// chassis body with a box; it has no wheel simulation.
using JigLibX.Collision;
using JigLibX.Physics;
using OpenTK;

namespace JigLibX.Vehicles
{
	public class Wheel
	{
		public float SteerAngle;
	}

	public class Chassis
	{
		public Body Body = new Body();
		public CollisionSkin Skin;

		public Chassis()
		{
			Skin = new CollisionSkin(Body, new Vector3(2, 1, 4));
			Body.CollisionSkin = Skin;
		}

		public void GetDims(out Vector3 min, out Vector3 max)
		{
			max = Skin.BoxSize * 0.5f;
			min = -max;
		}
	}

	public class Car
	{
		public Chassis Chassis = new Chassis();

		public Car(bool fwDrive, bool rwDrive, float maxSteerAngle, float steerRate, float wheelSideFriction, float wheelFwdFriction, float wheelTravel, float wheelRadius, float wheelZOffset, float wheelRestingFrac, float wheelDampingFrac, int wheelNumRays, float driveTorque, float gravity)
		{
		}

		/// <summary>
		/// The stand-in has no wheels to set up.
		/// </summary>
		public void SetupDefaultWheels()
		{
		}
	}
}

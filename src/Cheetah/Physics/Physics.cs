/*
 * Connects the engine to the JigLibX physics library. Create hands out a JigLibWorld. JigLibObject
 * wraps one JigLibX Body and converts its properties to OpenTK types. It stores itself in the
 * body's ExternalData so that the collision callback can get from two colliding skins back to the
 * wrappers and their owning Nodes, either of which can refuse the contact through CanCollide.
 * JigLibCar builds a JigLibX vehicle, adopts its chassis body in place of the body given to the
 * base constructor, and gives it a mass and box inertia before setting up the wheels.
 */
using System;
using System.Diagnostics;
using OpenTK;
using Cheetah.Graphics;
using JigLibX.Collision;
using JigLibX.Physics;
using Mesh = Cheetah.Graphics.Mesh;

namespace Cheetah.Physics
{
	/// <summary>
	/// Physics class. This class defines the entry point you have to interact with in order to control the Jiglib.
	/// </summary>
    public static class Physics
    {
		public delegate void OneCollisionDelegate(IPhysicsObject o1, IPhysicsObject o2);
		public delegate void TwoCollisionDelegate(IPhysicsObject o1);
    
        /// <summary>
        /// Creates a physics world to use. 
        /// </summary>
        /// <returns></returns>
		public static IPhysicsWorld Create()
		{
			return new JigLibWorld();
		}
    }
	
	public class JigLibObject : IPhysicsObject
	{
		internal JigLibX.Physics.Body body;

        /// <summary>
        /// Constructs a jiglib physics object around a body.
        /// </summary>
        /// <param name="b">The body of this object.</param>
		public JigLibObject(Body b)
		{
			// A null body is accepted so that a subclass can supply one later; in that case no
			// callback or ExternalData is registered here.
			body = b;

			if (body == null)
				return;

			body.CollisionSkin.callbackFn += new CollisionCallbackFn(this.CollisionSkin_callbackFn);
			
			// Back-reference that the collision callback reads to find this wrapper from a skin's
			// owner body.
			body.ExternalData = this;
		}
		
		
        
        protected bool CollisionSkin_callbackFn(CollisionSkin skin0, CollisionSkin skin1)
        {
            // Skins without an owner body are always let through.
            if (skin0.Owner == null || skin1.Owner == null)
                return true;
            JigLibObject o1 = (JigLibObject)skin0.Owner.ExternalData;
            JigLibObject o2 = (JigLibObject)skin1.Owner.ExternalData;
            if (o1 != null && o2 != null)
            {
                Node n1 = o1.Owner as Node;
                Node n2 = o2.Owner as Node;
                if (n1 != null && n2 != null)
                {
                    // If either node refuses the other, the callback returns false for this pair;
                    // pairs whose wrappers have no Node owners return true.
                    if (n1.CanCollide(n2) == false || n2.CanCollide(n1) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
		public float Mass
		{
			get { return body.Mass; } 
			set
            {
            	// Passes the mass to JigLibWorld.SetMass together with the skin and the body,
            	// rather than setting it on the body alone.
            	JigLibWorld.SetMass(value, body.CollisionSkin, body); 
            }
		}
        Node owner;
        public Node Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }
		
		public Vector3 Position
		{
			get { return body.Position; } 
			set { body.Position = value; }
		}
		
		public Vector3 Speed
		{
			get { return body.Velocity; }
			set { body.Velocity = value; }
		}
		
		public Vector3 AngularVelocity
        {
            get { return body.AngularVelocity; } 
			set { body.AngularVelocity = value; }
        }
		
		public Quaternion Orientation
		{
            // The body holds its orientation as a Matrix4, so both accessors convert between that
            // matrix and a quaternion.
            get { return QuaternionExtensions.FromMatrix4(body.Orientation); }
			set { 
                Matrix4 m = Matrix4.Rotate(value);
				body.SetOrientation(m); }
		}
		
		public bool Movable
		{
			get{ return !body.Immovable; }
			set { body.Immovable = !value; }
		}
	}

    class JigLibCar : JigLibObject
    {
        JigLibX.Vehicles.Car car;
        CollisionSkin collision;

        public JigLibCar(bool FWDrive, bool RWDrive, float maxSteerAngle, 
         float steerRate, float wheelSideFriction, float wheelFwdFriction, 
          float wheelTravel, float wheelRadius, float wheelZOffset, 
           float wheelRestingFrac, float wheelDampingFrac, int wheelNumRays,
            float driveTorque, float gravity) : base(null)
        {
            car = new JigLibX.Vehicles.Car(FWDrive, RWDrive, maxSteerAngle,
                steerRate, wheelSideFriction, wheelFwdFriction,
                wheelTravel, wheelRadius, wheelZOffset,
                wheelRestingFrac, wheelDampingFrac, wheelNumRays,
                driveTorque, gravity);

            // Replaces the null body from the base constructor with the car's chassis body, then
            // registers the same callback and back-reference that the base constructor would have
            // registered.
            body = car.Chassis.Body;
            collision = car.Chassis.Skin;
            collision.callbackFn += new CollisionCallbackFn(this.CollisionSkin_callbackFn);
            body.ExternalData = this;
            // Fixed mass of 100 with matching inertia, set up by SetCarMass.
            SetCarMass(100f);
        }

        public JigLibX.Vehicles.Car Car
        {
            get
            {
                return car;
            }
        }

        private void DrawWheel(JigLibX.Vehicles.Wheel wh, bool rotated)
        {
            Debug.Assert(wh != null);
            Single steerAngle = wh.SteerAngle;
        }

        void SetCarMass(float mass)
        {
            body.Mass = mass;

            Vector3 minDims, maxDims;
            car.Chassis.GetDims(out minDims, out maxDims);
            // Inertia of a solid box with the chassis dimensions, m/12 times the sum of the other
            // two sides squared; e.g. 4 by 2 by 2 with mass 100 gives ix = 100/12·8 ≈ 66.7 and iy
            // = iz = 100/12·20 ≈ 166.7.
            Vector3 diag = maxDims - minDims;

            float xs = (diag.X) * (diag.X);
            float ys = (diag.Y) * (diag.Y);
            float zs = (diag.Z) * (diag.Z);

            float ix = (1f / 12f) * mass * (ys + zs);
            float iy = (1f / 12f) * mass * (xs + zs);
            float iz = (1f / 12f) * mass * (xs + ys);

            Matrix4 m = Matrix4.Identity;
            m.M11 = ix;
            m.M22 = iy;
            m.M33 = iz;
            car.Chassis.Body.BodyInertia = m;

            // The wheels are set up only after the chassis mass and inertia are in place.
            car.SetupDefaultWheels();


        }
    }
}

/*
 * Extends Node so that, once added to a scene, its transform is driven by an object from the
 * scene's physics world. Position, Speed, Orientation and RotationSpeed read from that object
 * while it exists and fall back to the Node fields otherwise, and their setters keep both in step.
 * OnAdd creates the object from the node's current state, Tick copies the simulated state back
 * into the smoothing fields each frame, and OnKill deletes the object. The matrices ignore the
 * parent link; instead Tick overwrites the node's position and orientation with the parent's.
 */
using OpenTK;
using Cheetah.Graphics;
using Cheetah.Physics;

namespace Cheetah.Physics
{
    public class PhysicsNode : Node
    {
        public IPhysicsObject Physics;

        public PhysicsNode()
        {
        }

        public PhysicsNode(DeSerializationContext context)
            : this()
        {
            DeSerialize(context);
        }

        /// <summary>
        /// Default shape is a box from the scene's physics world, seeded from the Node fields;
        /// subclasses override this for other shapes.
        /// </summary>
        protected virtual IPhysicsObject CreatePhysicsObject(Scene s)
        {
            IPhysicsObject o = s.Physics.CreateObjectBox(1.0f, 2f, 2f, 2f);
            o.Position = base.Position;
            o.Speed = base.Speed;

            o.Orientation = base.Orientation;
            return o;
        }

        public override Matrix4 SmoothMatrix
        {
            get
            {
                // Unlike Node, this ignores Attach; a parent is followed through Tick, which
                // copies the parent's position into the physics object.
                Matrix4 mm = Matrix4Extensions.FromQuaternion(orientation.Smoothed);
                mm.Row3.X = position.Smoothed.X;
                mm.Row3.Y = position.Smoothed.Y;
                mm.Row3.Z = position.Smoothed.Z;
                return mm;
            }
        }

        public override Matrix4 Matrix
        {
            get
            {
                Matrix4 mm = Matrix4Extensions.FromQuaternion(Orientation);
                Vector3 mp = Position;
                mm.Row3.X = mp.X;
                mm.Row3.Y = mp.Y;
                mm.Row3.Z = mp.Z;
                return mm;
            }
        }

        public override void OnAdd(Scene s)
        {
            base.OnAdd(s);
            // Only one physics object is created per node, and none for a node that is already
            // killed.
            if(Physics == null && Kill == false)
            {
                Physics = CreatePhysicsObject(s);
                Physics.Owner = this;
            }
        }
        public override void OnRemove(Scene s)
        {
            base.OnRemove(s);
        }

        public override void OnKill()
        {
            base.OnKill();
            // Takes the scene from Root rather than from a parameter, then clears Physics so that
            // the properties fall back to the Node fields.
            Scene s = Root.Instance.Scene;
            if(Physics != null)
            {
                s.Physics.DeleteObject(Physics);
                Physics = null;
            }
        }

        public override void Tick(float dtime)
        {
            // Pulls the simulated state into Original; unlike Node.Tick, no speed or rotation rate
            // is integrated here.
            position.Original = Position;
            orientation.Original = Orientation;

            // Position smoothing is ticked with dtime only, while orientation also gets
            // SmoothTime.
            orientation.Tick(dtime, SmoothTime);
            position.Tick(dtime);
            age += dtime;

            if (orientation.Original.W < -1f)
                orientation.Original.W = -1f;

            // Writes the clamped orientation back into the physics object.
            Orientation = orientation.Original;
			
            if(Attach != null)
            {
                // A parent sets this node's position and orientation outright, replacing the
                // simulated values, and the link is dropped once the parent is killed.
                Position = Attach.AbsolutePosition;
                Orientation = Attach.Orientation;
     			if(Attach.Kill)
				{
					Attach = null;
				}
            }

            if (Draw != null)
                foreach (object o in Draw)
                {
                    if (o is ITickable)
                        ((ITickable)o).Tick(dtime);
                }

        }
        public override void DeSerialize(DeSerializationContext context)
        {
            base.DeSerialize(context);
            // For remote nodes base DeSerialize may have set only Original, so this pushes it into
            // the physics object and clears the angular velocity of both the body and the field.
            if(IsLocal == false)
            {
                Position = position.Original;
                Orientation = orientation.Original;
                RotationSpeed = Vector3.Zero;
            }
        }
        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
        }

        public Vector3 RotationSpeed
        {
            get
            {
                if(Physics == null)
                {
                    return rotationspeed;
                }
                else
                {
                    return Physics.AngularVelocity;
                }
            }
            set
            {
                // The field is kept in step even while a physics object exists, so it still holds
                // the last value if the object is later removed.
                if(Physics == null)
                {
                    rotationspeed = value;
                }else{
                    Physics.AngularVelocity = value;
                    rotationspeed = value;
                }
            }
        }
        public override Vector3 Position
        {
            get
            {
                if(Physics == null)
                {
                    return base.Position;
                }else{
                    return Physics.Position;
                }
            }
            set
            {
                // Either branch updates Original, so the smoothing sees the new position.
                if(Physics == null)
                {
                    base.Position = value;
                    position.Original = value;
                }else{
                    Physics.Position = value;
                    position.Original = value;
                }
            }
        }
        public override Vector3 Speed
        {
            get
            {
                if(Physics == null)
                {
                    return base.Speed;
                }else{
                    return Physics.Speed;
                }
            }
            set
            {
                // Original is always updated, and the physics speed as well when an object exists.
                speed.Original = value;
                if(Physics != null)
                    Physics.Speed = value;
            }
        }
        public override Quaternion Orientation
        {
            get
            {
                if(Physics == null)
                {
                    return base.Orientation;
                }else{
                    return Physics.Orientation;
                }
            }
            set
            {
                if(Physics == null)
                {
                    orientation.Original = value;
                }else{
                    Physics.Orientation = value;
                    orientation.Original = value;
                }
            }
        }
        
    }
}

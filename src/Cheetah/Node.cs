/*
 * Represents a positioned, oriented object in a scene that can hang under another Node through
 * Attach, in which case its local transform is composed with the parent's. Position, speed and
 * orientation are held in smoothing wrappers. Tick advances the smoothing, integrates world speed,
 * local speed and the per-axis rotation rate, ages the node and ticks any tickable entries of
 * Draw. Serialize writes state in a fixed order that DeSerialize reads back, extrapolating
 * position by the context latency on both ends. When SyncRefs is set, both sides also exchange the
 * resource references held in Draw.
 */
using System;
using System.Collections;
using Cheetah.Graphics;
using Cheetah.Physics;
using OpenTK;

namespace Cheetah
{
    /**
	 * Node, as in a scene-graph node.
	 * All positions and others are relational to their 'parent' node.
	 * 
	 * Attributes which are passed regarding to the node are drawn with it, this allows
	 * us to for example attach drawables to a certain node with the code:
	 * <code>
	 * Node n = new Node();
	 * n.Draw.Add(MyLight);
	 * n.Draw.Add(MyGameObject);
	 * </code>
	 */
    public class Node : Entity, IResource, IDisposable
    {
        /// <summary>
        /// The speed this node moves with.
        /// </summary>
        public virtual Vector3 Speed
        {
            // The getter hands out the smoothing wrapper, while the setter changes only its
            // Original value and leaves Smoothed for the wrapper's own Tick.
            get{ return speed; } 
            set
            { 
                speed.Original = value;
            }
        }
        [Editable]
        public virtual Vector3 Position
        {
            get { return position; }
            set {
                position.Original = value; }
        }
        public virtual Vector3 SmoothPosition
        {
            // Local nodes use the wrapper as it is; other nodes use its Smoothed value, which
            // DeSerialize and Tick keep apart from Original.
            get { return IsLocal ? position : position.Smoothed; }
        }
        public virtual Vector3 SmoothSpeed
        {
            get { return IsLocal ? speed : speed.Smoothed; }
        }

        /// <summary>
        /// Time smoothing to use, to smooth out network lag and enhance
        /// visual appearance of online games.
        /// </summary>
        protected virtual float SmoothTime
        {
            // Passed to every smoothing Tick; subclasses override it to change the smoothing time.
            get { return 0.15f; }
        }

        protected SmoothVector3 position;
        protected SmoothVector3 speed;
        /// <summary>
        /// Per-axis rotation rate; Tick multiplies it by dtime to get the angle turned about X, Y
        /// and Z in that step.
        /// </summary>
        public Vector3 rotationspeed;
        /// <summary>
        /// Velocity in the node's own frame; Tick rotates it by the current orientation before
        /// adding it to the position.
        /// </summary>
        public Vector3 localspeed;
        protected SmoothQuaternion orientation = new SmoothQuaternion(Quaternion.Identity);
        [Editable]
        public virtual Quaternion Orientation
        {
            get { return orientation; }
            set { 
                orientation.Original = value;
            }
        }
		
		/// <summary>
		/// Accumulated dtime from Tick; sent to shaders as the Age uniform and used by DeSerialize
		/// to choose between snapping and smoothing.
		/// </summary>
		public float age;
        /// <summary>
        /// Parent node: Matrix and SmoothMatrix compose this node's transform with the parent's,
        /// and Tick drops the link once the parent is killed.
        /// </summary>
        public Node Attach;
        public int Transparent;
        public int CurrentNumberOfLights;
		
		/// <summary>
		/// All drawables, sounds and other non-generic 3d objects to draw when this node is being rendered.
		/// </summary>
		public ArrayList Draw = new ArrayList();
		
		/// <summary>
		/// Synchronize shared references for this Node. This should be turned off if you create a
		/// hierachy where you manually DeSerialize the references in order to create new instances.
		/// </summary>
		public bool SyncRefs = true;
		
		/// <summary>
		/// Node does not show on the screen. Think of this node only as an attach point, and let the attached
		/// 'Draw' elements show.
		/// </summary>
		public bool Visible = true;

        public float RenderRadius = -1f;

        /// <summary>
        /// World up vector that LookAt uses to build its basis.
        /// </summary>
        public static Vector3 Up = Vector3.UnitY;

        public Node()
        {
        }

        public Node(DeSerializationContext context)
        {
            DeSerialize(context);
        }

        public void Dispose()
        {
        }
        public virtual void OnRemove(Scene s)
        {

        }
        public virtual CollisionInfo GetCollisionInfo()
        {
            return null;
        }

        public virtual bool CanCollide(Node other)
        {
            return true;
        }

        public virtual void OnCollide(Node other)
        {

        }


        public virtual void SetRenderParameters(IRenderer r, IDrawable draw, Shader shade)
        {
            if(shade != null)
            {
				// Looks up the Age uniform; a negative location means the shader has no such
				// uniform, so nothing is set.
				int ageuniform = shade.GetUniformLocation("Age");
				if(ageuniform >= 0) {    
					r.SetUniform(ageuniform, new float[] { age });
				}
            }
        }
        public Channel PlaySound(Sound s, bool loop)
        {
            // Without a user interface there is no Audio to play through, so null is returned and
            // nothing is recorded in the scene.
            if (Root.Instance.UserInterface == null)
                return null;
            Channel ch = Root.Instance.UserInterface.Audio.Play(s, AbsolutePosition, loop);
            // Stores the channel in the scene's Sounds with this node as key.
            Root.Instance.Scene.Sounds[this] = ch;
            return ch;
        }
        /// <summary>
        /// Ticking.
        /// </summary>
        /// <param name="dtime"></param>
        public override void Tick(float dtime)
        {
            // Rotation taken before this step's rotation is applied, so localspeed moves the node
            // along its pre-rotation axes.
            Matrix4 my = Matrix4.Rotate(orientation);

            position.Tick(dtime, SmoothTime);
            speed.Tick(dtime, SmoothTime);
            // Integration acts on Original; e.g. speed (2,0,0) with dtime 0.5 moves Original by
            // (1,0,0), and localspeed adds its rotated share the same way.
            position.Original += speed.Original * dtime;
            position.Original += Vector3.TransformVector(localspeed, my) * dtime;
			
			orientation.Tick(dtime, SmoothTime);
			
            // Each axis turns by its rate times dtime; the three turns are composed as rx*ry*rz
            // and premultiplied onto the current orientation.
            Quaternion rx = QuaternionExtensions.FromAxisAngle(1f, 0f, 0f, rotationspeed.X * dtime);
            Quaternion ry = QuaternionExtensions.FromAxisAngle(0f, 1f, 0f, rotationspeed.Y * dtime);
            Quaternion rz = QuaternionExtensions.FromAxisAngle(0f, 0f, 1f, rotationspeed.Z * dtime);
            Quaternion r = rx * ry * rz;
            
			orientation.Original = r * orientation.Original;

            // Only the lower bound of W is clamped; the other components stay as computed.
            if (orientation.Original.W < -1f)
                orientation.Original.W = -1f;
			
			age += dtime;
			
			
			// Once the parent is killed the link is dropped, and from then on the local position
			// is treated as the world position.
			if(Attach != null) {
				if(Attach.Kill)
				{
					Attach = null;
				}
			}

            // Only Draw entries that implement ITickable advance; all other entries are left
            // alone.
            if (Draw != null)
            foreach (object o in Draw)
            {
                if (o is ITickable)
                    ((ITickable)o).Tick(dtime);
            }

        }
        /// <summary>
        /// The direction this node is looking at.
        /// </summary>
        public Vector3 Direction
        {
            get
            {
                // Local Z axis rotated by Orientation, giving the forward direction in the same
                // frame as Orientation.
                return Vector3.Transform(Vector3.UnitZ, Orientation);
            }
        }
        /// <summary>
        /// The direction to the left of this node.
        /// </summary>
        public Vector3 Left
        {
            get
            {
                return Vector3.Transform(Vector3.UnitX, Orientation);
            }
        }
        public void LookAt(float x, float y, float z)
        {
            LookAt(new Vector3(x, y, z));
        }



        public Vector3 AbsolutePosition
        {
            get
            {
                // Translation part of the full Matrix chain, so it includes every ancestor reached
                // through Attach.
                return Matrix.ExtractTranslation();
            }
        }

        public Vector3 SmoothAbsolutePosition
        {
            get
            {
                return SmoothMatrix.ExtractTranslation();
            }
        }

        public virtual Matrix4 SmoothMatrix
        {
            get
            {
                // Same construction as Matrix but from the Smoothed orientation and position;
                // unlike Matrix it does not pass a killed parent's state on to this node.
                if(Attach == null)
                {
                    Matrix4 mm = Matrix4Extensions.FromQuaternion(orientation.Smoothed);
                    // Translation goes in Row3, the row-vector layout of OpenTK matrices, so
                    // multiplying by the parent's matrix on the right applies the parent transform
                    // after this node's own.
                    mm.Row3.X = position.Smoothed.X;
                    mm.Row3.Y = position.Smoothed.Y;
                    mm.Row3.Z = position.Smoothed.Z;
                    return mm;
                }
                Matrix4 m = Matrix4Extensions.FromQuaternion(orientation.Smoothed);
                m.Row3.X = position.Smoothed.X;
                m.Row3.Y = position.Smoothed.Y;
                m.Row3.Z = position.Smoothed.Z;
                return m * Attach.SmoothMatrix;
            }
        }

        public virtual Matrix4 Matrix
        {
            get
            {
                if(Attach == null)
                {
                    Matrix4 mm = Matrix4Extensions.FromQuaternion(Orientation);
                    Vector3 mp = Position;
                    mm.Row3.X = mp.X;
                    mm.Row3.Y = mp.Y;
                    mm.Row3.Z = mp.Z;
                    return mm;
                }
                // Reading the matrix marks this node killed when its parent is killed, so a child
                // dies with its parent.
                if (Attach.Kill)
                    Kill = true;

                Matrix4 m = Matrix4Extensions.FromQuaternion(Orientation);
                Vector3 p = Position;
                m.Row3.X = p.X;
                m.Row3.Y = p.Y;
                m.Row3.Z = p.Z;
                // Recurses up the Attach chain; e.g. a child at (1,0,0) under an unrotated parent
                // at (5,0,0) gets translation (6,0,0).
                return m * Attach.Matrix;
            }
        }


        /// <summary>
        /// Point this node to a certain position.
        /// </summary>
        /// <param name="pos">The position to point towards.</param>
        public void LookAt(Vector3 pos)
        {
            // A target equal to the current position gives no direction to face, so the
            // orientation is kept.
            if (pos == position)
                return;

            // A DivideByZeroException from any step leaves the orientation unchanged.
            try
            {
                // Builds a basis with forward v toward the target and left from Up cross v, then
                // recomputes up as v cross left so that all three are perpendicular.
                Vector3 v = pos - position;
                v.Normalize();
                Vector3 up = new Vector3(Up);
                Vector3 left = Vector3.Cross(up, v);
                // When v is parallel to Up the cross product is zero and is left unnormalized.
                if (left != Vector3.Zero)
                    left.Normalize();
                up = Vector3.Cross(v, left);
                Matrix4 m = Matrix4Extensions.FromBasis(left, up, v);
                Orientation = QuaternionExtensions.FromMatrix4(m);
            }
            catch (DivideByZeroException)
            {
            }
        }
		
		/**
		 * Method to override to deserialize all Graphics-elements. This method is
		 * invoked if syncRefs is in effect.
		 */
		public virtual void DeSerializeRefs(DeSerializationContext context)
		{
			// The count byte matches SerializeRefs; each entry is a class id and a file path,
			// loaded through the resource manager as that class.
			byte draws = context.ReadByte();
			// Replaces the whole list, so any entry the sender did not write, such as a
			// non-resource drawable, does not survive.
			Draw = new ArrayList(draws);
			for(byte i = 0; i < draws; ++i) {
				short clsid = context.ReadInt16();
				string path = context.ReadString();
				IResource res = Root.Instance.ResourceManager.Load(
					Root.Instance.FileSystem.Get(path), context.Factory.GetType(clsid));
				Draw.Add(res);
			}
		}

		/**
		 * Method to override to serialize all graphics elements.
		 */
		public virtual void SerializeRefs(SerializationContext context)
		{
			if(Draw != null) {
				// Counts only IResource entries, because only those can be written as a class id
				// plus a path.
				byte draws = 0;
				foreach(object o in Draw) 
				{
					if(o is IResource) {
						draws += 1;
					}
				}
				context.Write(draws);

				foreach(object o in Draw) {
					if(o is IResource) {
						IResource res = o as IResource;
						context.Write(context.Factory.GetClassId(res.GetType()));
						// Path under which the resource manager knows the resource; the reader
						// loads it again from this path.
						context.Write(Root.Instance.ResourceManager.Find(res).GetFullPath());
					}
				}
			}else{
				// A null list is written as zero entries, so the reader still finds its count
				// byte.
				context.Write((byte)0);
			}
		}

        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
			// Extrapolates by the context latency; e.g. Position (10,0,0), Speed (4,0,0) and
			// Latency 0.5 send (12,0,0).
			Vector3 pos = Position + Speed * context.Latency;
			context.Write(pos.X);
            context.Write(pos.Y);
            context.Write(pos.Z);
            // Speed is sent in hundredths as a short; e.g. 12.345 becomes 1234 and is read back as
            // 12.34, and only values within about ±327.67 fit.
            context.Write((short)(Speed.X * 100.0f));
            context.Write((short)(Speed.Y * 100.0f));
            context.Write((short)(Speed.Z * 100.0f));
            context.Write(Orientation);
            context.Write(age);
			// -1 marks no parent; otherwise this is the parent's server index, which the reader
			// resolves through the scene's server list.
			int ind = (Attach != null) ? Attach.ServerIndex : -1;
            context.Write(ind);
			// Both sides must agree on SyncRefs, since DeSerialize reads the reference block only
			// when its own flag is set.
			if(SyncRefs)
			{
				SerializeRefs(context);
			}
		}
		
		public override void DeSerialize(DeSerializationContext context)
		{
			base.DeSerialize(context);
            Vector3 pos = context.ReadVector3();
            // Undoes the hundredths encoding used by Serialize.
            Vector3 speed = new Vector3((context.ReadInt16()) / 100.0f,
                (context.ReadInt16()) / 100.0f,
                (context.ReadInt16()) / 100.0f);
            // Extrapolated again by the receiver's latency, on top of the sender's own
            // extrapolation.
            pos += speed * context.Latency;
            Quaternion orient = context.ReadQuaternion();
			float age = context.ReadSingle();

            // With ServerNoOverride set, every value is still read to keep the stream in step, but
            // none of them is applied.
            if((context.Flags & EntityFlags.ServerNoOverride) == 0) {
                // this.age is still the node's previous age here: a non-authoritative node older
                // than 0.5 moves only Original and leaves Smoothed to its Tick, while a young node
                // or the authoritative side snaps both.
                if (Root.Instance.IsAuthoritive == false && this.age > 0.5f)
                {
                    position.Original = pos;
                }
                else
                {
                    Position = position.Smoothed = pos;
                }
                this.Speed = speed;
                {
                    if (Root.Instance.IsAuthoritive == false && this.age > 0.5f)
                    {
                        orientation.Original = orient;
                    }
                    else
                    {
                        Orientation = orientation.Smoothed = orient;
                    }
                }
				this.age = age;
			}
            // Read whatever the override flag says, and the parent link is replaced by the entry
            // the scene's server list returns for this index.
            int record = context.ReadInt32();
            Attach = (Node)Root.Instance.Scene.ServerListGet(record);
            if(SyncRefs)
            {
                DeSerializeRefs(context);
            }
        }
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Returns false only for ParticleSystem entries.
        /// </summary>
        public virtual bool DrawLocal(IDrawable d)
        {
            if (d is ParticleSystem)
                return false;
            return true;
        }

        public float Distance(Node other)
        {
            // Straight-line distance between the world positions of the two nodes.
            return (AbsolutePosition - other.AbsolutePosition).Length;
        }
    }
}

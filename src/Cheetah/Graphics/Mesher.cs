using System.Collections;
using System.Collections.Generic;
using OpenTK;

namespace Cheetah.Graphics
{
	public struct ObjVertex
	{
		public Vector3 Position;
		public Vector2 Texture0;
		public Vector3 Normal;

		public ObjVertex(float px, float py, float pz, float tx, float ty, float nx, float ny, float nz)
		{
			Position = new Vector3(px, py, pz);
			Texture0 = new Vector2(tx, ty);
			Normal = new Vector3(nx, ny, nz);
		}
	}

	public struct ObjFace
	{
		public ObjVertex Vertex1;
		public ObjVertex Vertex2;
		public ObjVertex Vertex3;
		public int SmoothingGroup;
	}

	/// <summary>
	/// Turns OBJ faces into a vertex list without repeats and three indices a face.
	/// </summary>
	public class Mesher
	{
		public ArrayList Vertices = new ArrayList();
		public ArrayList Index = new ArrayList();
		/// <summary>
		/// Stays null: the normals are part of the vertices.
		/// </summary>
		public Vector3[] Normals;
		List<ObjFace> faces = new List<ObjFace>();

		public void FillFace(ObjFace f)
		{
			faces.Add(f);
		}

		/// <summary>
		/// A corner without a normal gets the normalised sum of the normals of the faces in its
		/// smoothing group that share its position; group -1 or 0 ("s off") uses its own face.
		/// Then equal vertices are merged.
		/// </summary>
		public void Consolidate()
		{
			// The summed face normals of each smoothing group at each position, made once.
			Dictionary<(int, Vector3), Vector3> sums = new Dictionary<(int, Vector3), Vector3>();
			foreach(ObjFace f in faces)
			{
				if(f.SmoothingGroup == -1 || f.SmoothingGroup == 0)
					continue;
				Vector3 n = FaceNormal(f);
				foreach(Vector3 p in new HashSet<Vector3> { f.Vertex1.Position, f.Vertex2.Position, f.Vertex3.Position })
				{
					Vector3 sum;
					sums.TryGetValue((f.SmoothingGroup, p), out sum);
					sums[(f.SmoothingGroup, p)] = sum + n;
				}
			}
			Dictionary<ObjVertex, int> known = new Dictionary<ObjVertex, int>();
			foreach(ObjFace f in faces)
			{
				foreach(ObjVertex corner in new ObjVertex[] { f.Vertex1, f.Vertex2, f.Vertex3 })
				{
					ObjVertex v = corner;
					if(v.Normal == Vector3.Zero)
					{
						if(f.SmoothingGroup == -1 || f.SmoothingGroup == 0)
							v.Normal = FaceNormal(f).Normalized();
						else
							v.Normal = sums[(f.SmoothingGroup, v.Position)].Normalized();
					}
					int index;
					if(!known.TryGetValue(v, out index))
					{
						index = Vertices.Count;
						known[v] = index;
						Vertices.Add(v);
					}
					Index.Add(index);
				}
			}
		}

		/// <summary>
		/// Points to the side that LoadObj's reversed triangles face.
		/// </summary>
		static Vector3 FaceNormal(ObjFace f)
		{
			return Vector3.Cross(f.Vertex3.Position - f.Vertex1.Position, f.Vertex2.Position - f.Vertex1.Position);
		}
	}
}

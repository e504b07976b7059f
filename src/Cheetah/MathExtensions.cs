using OpenTK;

namespace Cheetah
{
	public static class QuaternionExtensions
	{
		public static Quaternion FromAxisAngle(float x, float y, float z, float radians)
		{
			return Quaternion.FromAxisAngle(new Vector3(x, y, z), radians);
		}

		public static Quaternion FromMatrix4(Matrix4 m)
		{
			return m.ExtractRotation();
		}
	}

	public static class Matrix4Extensions
	{
		public static Matrix4 FromQuaternion(Quaternion q)
		{
			return Matrix4.CreateFromQuaternion(q);
		}

		/// <summary>
		/// The rows are the local X, Y and Z axes, since OpenTK multiplies row vectors.
		/// </summary>
		public static Matrix4 FromBasis(Vector3 left, Vector3 up, Vector3 direction)
		{
			return new Matrix4(new Vector4(left, 0), new Vector4(up, 0), new Vector4(direction, 0), Vector4.UnitW);
		}
	}
}

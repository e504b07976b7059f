/*
 * Axis-aligned box that grows to enclose added points or boxes; Valid marks whether it holds any
 * point yet, so a default box starts empty and takes the first added point as both corners.
 */
using System;
using OpenTK;

namespace Cheetah.Graphics {
	
	public struct BoundingBox
	{
		public bool Valid;
		public Vector3 Min;
		public Vector3 Max;
		
		public BoundingBox(Vector3 min, Vector3 max)
		{
			Min = min;
			Max = max;
			Valid = true;
		}
		
		public void Add(Vector3 v)
		{
			if(Valid){
				Min.X=Math.Min(v.X,Min.X);
				Min.Y=Math.Min(v.Y,Min.Y);
				Min.Z=Math.Min(v.Z,Min.Z);
				Max.X=Math.Max(v.X,Max.X);
				Max.Y=Math.Max(v.Y,Max.Y);
				Max.Z=Math.Max(v.Z,Max.Z);
			}
			else{
				Min=Max=v;
				Valid=true;
			}
		}
		
		public void Combine(BoundingBox bbox2)
		{
			if(bbox2.Valid){
				Add(bbox2.Min);
				Add(bbox2.Max);
			}
		}
		
		public Vector3 Size
		{
			get {
				return Max-Min;
			}
		}
		
		public Vector3 Center
		{
			get{
				return (Min+Max)*0.5f;
			}
		}
		
		public float Radius
		{
			get
			{
				// Takes the larger absolute extent on each axis, so the length is the radius of an
				// origin-centred sphere that encloses the box: Min (-1,-2,0) and Max (3,1,0) give
				// (3,2,0), about 3.61.
				Vector3 v = new Vector3(Math.Max(Math.Abs(Min.X), Math.Abs(Max.X)), Math.Max(Math.Abs(Min.Y), Math.Abs(Max.Y)), Math.Max(Math.Abs(Min.Z), Math.Abs(Max.Z)));
				return v.Length;
			}
		}
	}
}

/*
 * Holds angles for OpenGL rotations plus a roll and an UpVector value. Negation, scaling, addition
 * and subtraction all work componentwise and carry UpVector along.
 */
using Tao.OpenGl;
using Tao.Sdl;	  



namespace Talnetec.Glue.Math3d
{
	public class Rotation
	{	
		public double UpVector;
		public double X;
		public double Y;
		public double Z;
		public double Roll;

		public Rotation(){
		}

		public Rotation(double roll, double upVector, double x, double y, double z )
		{
			this.UpVector = upVector;
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.Roll = roll;
		}
		
		/// <summary>
		/// Angles are in degrees. X, Y and Z turn about the x, y and z axes in that order, then
		/// Roll adds a further turn about z. UpVector plays no part here.
		/// </summary>
		public void glLoad(){
			Gl.glRotated(X,1,0,0);
			Gl.glRotated(Y,0,1,0);
			Gl.glRotated(Z,0,0,1);
			Gl.glRotated(Roll,0,0,1);
		}
		
		public static Rotation operator -(Rotation v)
		{
			return new Rotation (-v.Roll,-v.UpVector,-v.X, -v.Y, -v.Z);
		}
		

		public static Rotation operator *(Rotation v, double scale)
		{
			return new Rotation (v.Roll*scale, v.UpVector*scale,v.X*scale, v.Y*scale, v.Z*scale);
		}
		
		public static Rotation operator *(double scale, Rotation v)
		{
			return new Rotation (v.Roll*scale,v.UpVector*scale, v.X*scale, v.Y*scale, v.Z*scale);
		}
		
		public static Rotation operator -(Rotation v1, Rotation v2)
		{
			return new Rotation (v1.Roll-v2.Roll,v1.UpVector-v2.UpVector,v1.X-v2.X, v1.Y-v2.Y, v1.Z-v2.Z);
		}
		
		public static Rotation operator +(Rotation v1, Rotation v2)
		{
			return new Rotation (v1.Roll+v2.Roll,v1.UpVector+v2.UpVector,v1.X+v2.X, v1.Y+v2.Y, v1.Z+v2.Z);
		}
		
		public override string ToString ()
		{
			// Only X, Y and Z are printed.
			return "x:" + X + "y:" + Y + "z:" + Z + "\n";
		}




	}
}

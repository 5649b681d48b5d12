/*
 * Holds a rotation quaternion and converts it for OpenGL use: to a 3x3 rotation block, to Euler
 * angles, or directly into the current matrix through glRotated. LoadEuler builds the quaternion
 * from three angles by multiplying per-axis quaternions.
 */
using System;

using Tao.OpenGl;
using Tao.Sdl;	  



namespace Talnetec.Glue.Math3d
{
	public class Quaternion
	{		
		public double X;
		public double Y;
		public double Z;
		public double W;
		
		public Quaternion ()
		{

		}
		public void Normalize(){
			double mag = Math.Sqrt(X*X+Y*Y+Z*Z+W*W);
            if (mag != 0.0f)
            {
				X /= mag;
				Y /= mag;
				Z /= mag;
				W /= mag;
            }		
		}
		
		public Quaternion (double x, double y, double z, double w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}
		
		/// <summary>
		/// This is the Hamilton product, so order matters and q1*q2 generally differs from q2*q1.
		/// </summary>
		public static Quaternion operator *(Quaternion q1, Quaternion q2)
		{
			Quaternion r = new Quaternion();
		    r.W = q1.W*q2.W - q1.X*q2.X - q1.Y*q2.Y - q1.Z*q2.Z;
		    r.X = q1.W*q2.X + q1.X*q2.W + q1.Y*q2.Z - q1.Z*q2.Y;
		    r.Y = q1.W*q2.Y + q1.Y*q2.W + q1.Z*q2.X - q1.X*q2.Z;
		    r.Z = q1.W*q2.Z + q1.Z*q2.W + q1.X*q2.Y - q1.Y*q2.X	;
		    return r;
		}
		
		/// <summary>
		/// Only the nine rotation entries are written here, and the formulas assume a unit
		/// quaternion.
		/// </summary>
		public Matrix ToMatrix(){
			Matrix m = new Matrix();
			m[0,0] = 1.0f - 2.0f * Y * Y - 2.0f * Z * Z;
		    m[1,0] = 2.0f *  X * Y - 2.0f * W * Z;
		    m[2,0] = 2.0f *  X * Z + 2.0f * W * Y;
		
		    m[0,1] = 2.0f *  X * Y + 2.0f * W * Z;
		    m[1,1] = 1.0f - 2.0f * X * X - 2.0f * Z * Z;
		    m[2,1] = 2.0f *  Y * Z - 2.0f * W * X;
			
		    m[0,2] = 2.0f *  X * Z - 2.0f * W * Y;
		    m[1,2] = 2.0f *  Y * Z + 2.0f * W * X;
		    m[2,2] = 1.0f - 2.0f * X * X - 2.0f * Y * Y;
			
		    return m;
		}
		
		

		/** Returns the euler angles */ 

		public Vertex Euler
		{
			get {
				Vertex r = new Vertex();
				
				// Atan2 keeps the quadrant, so angles run -pi..pi; Asin needs its argument within
				// -1..1.
				r.X = Math.Atan2(2*(W*Z-X*Y), W*W+X*X-Y*Y-Z*Z);
		    	r.Y = Math.Asin(2*(W*Y+X*Z));
		    	r.Z = Math.Atan2(2*(W*X-Y*Z), W*W-X*X-Y*Y+Z*Z);
				
				return r;
			}
			set
			{
				throw new Exception("Not implemented");
			}			
		}

		/** Sets the euler rotation by loading another quaternion representing this rotation in euler **/
		public void LoadEuler(double a, double b, double c)
		{
		    double YawOver2 = Math.Cos(a * 0.5f);
		    double PitchOver2 = Math.Cos(b * 0.5f);
		    double RollOver2 = Math.Cos(c * 0.5f);
		    double SinYawOver2 = Math.Sin(a * 0.5f);
		    double SinPitchOver2 = Math.Sin(b * 0.5f);
		    double SinRollOver2 = Math.Sin(c * 0.5f);
			
			// Each factor turns by one angle in radians about a single axis: a about X, b about Y
			// and c about Z. For a = pi with the other angles 0, the result is about (1, 0, 0, 0).
			Quaternion q1 = new Quaternion(SinYawOver2, 0, 0, YawOver2);
			Quaternion q2 = new Quaternion(0, SinPitchOver2, 0, PitchOver2);
			Quaternion q3 = new Quaternion(0, 0, SinRollOver2, RollOver2);
			
			Quaternion qT = q1*q2*q3;
			X = qT.X;
			Y = qT.Y;
			Z = qT.Z;
			W = qT.W;
		}
		
		/** Multiplies the current opengl matrix by a quaternion */
		public void glMul(){
			// Normalizing first brings W into the -1..1 range that Acos accepts.
			Normalize();
			
			double vMag = X*X+Y*Y+Z*Z;
			
			// With no vector part there is no rotation axis, so nothing is applied.
			if( vMag == 0.0f ) {
				return;
			}
			// The rotation angle is 2*acos(W) radians, converted to degrees for glRotated, so W 0
			// gives 180. glRotated normalizes its axis, so dividing by the squared length only
			// scales the axis.
			double angle =  Math.Acos(W) * 2.0f * 360.0f / (Math.PI*2);
			Gl.glRotated( angle,
				  X / vMag,
				  Y / vMag,
				  Z / vMag);
		}

	}
}

using System;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// A point or direction in 3d.
	/// </summary>
	[Serializable]
	public class Vertex
	{
		public double X;
		public double Y;
		public double Z;

		public Vertex ()
		{
		}

		public Vertex (double x, double y, double z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public override string ToString ()
		{
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}

using System;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One texture vertex of a texture channel.
	/// </summary>
	[Serializable]
	public class TextureCoordinate
	{
		public double u;
		public double v;
	}
}

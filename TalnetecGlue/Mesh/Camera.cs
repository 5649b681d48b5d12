using System;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// A target camera: its lens, its position and, in Path, its position, look-at and roll keys.
	/// </summary>
	[Serializable]
	public class Camera
	{
		public double ClipNear;
		public double ClipFar;
		public double Fov;
		public Vertex Position;
		public Keyframer Path = new Keyframer();
	}
}

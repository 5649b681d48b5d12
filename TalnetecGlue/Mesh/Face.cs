using System;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// A triangle: three corners and the material it is drawn with.
	/// </summary>
	[Serializable]
	public class Face
	{
		public Material Material;
		VertexIndex[] corners = new VertexIndex[3];

		public VertexIndex this[int i] {
			get {
				return corners[i];
			}
			set {
				corners[i] = value;
			}
		}
	}
}

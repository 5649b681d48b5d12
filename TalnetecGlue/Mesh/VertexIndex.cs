using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One corner of a face: the index of its vertex and, per texture channel, the index of its
	/// texture vertex.
	/// </summary>
	[Serializable]
	public class VertexIndex
	{
		public int Vertex;
		public List<int> UV = new List<int>();
	}
}

using System;
using System.Collections.Generic;

namespace Talnetec.Glue
{
	
	/// <summary>
	/// Process-wide registry of loaded scenes by name.
	/// </summary>
	public static class MeshManager
	{
		
		static Dictionary<string, Talnetec.Glue.Mesh.Object> meshes = new Dictionary<string, Talnetec.Glue.Mesh.Object>();

		
		public static Talnetec.Glue.Mesh.Object Get(string name) {
			// An unknown name gives null, so the caller loads the scene itself.
			if (! meshes.ContainsKey(name)) {
				return null;
			}
			return meshes[name] ;
		}
		
		public static void Add(string name, Talnetec.Glue.Mesh.Object mesh) {
			// Adding an existing name replaces its scene.
			meshes[name] = mesh;
		}
	}
}

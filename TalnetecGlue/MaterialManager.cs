/*
 * Keeps one process-wide table from names to materials. Set adds or replaces an entry, and Get
 * throws for an absent name, so Contains is the way to test first.
 */
using System;
using System.Collections.Generic;

namespace Talnetec.Glue
{
	
	public static class MaterialManager
	{
		
		static Dictionary<string, Material> materials = new Dictionary<string, Material>();

		
		public static bool Contains(string name) {
			return materials.ContainsKey(name) ;
		}
		
		public static Material Get(string name) {
			if (! materials.ContainsKey(name)) {
				throw new Exception("material does no exist with name : " + name);
			}
			return materials[name] ;
		}
		
		public static void Set(string name, Material material) {
			materials[name] = material;
		}
	}
}

/*
 * Static name-to-Shader registry; Add throws on a duplicate name, and Get throws when the name is
 * absent.
 */
using System;
using System.Collections.Generic;

using Tao.OpenGl;
using Tao.Sdl;

namespace Talnetec.Glue
{
	
	public static class ShaderManager
	{
		static Dictionary<string,Shader> shaders = new Dictionary<string, Shader>();
		
		public static bool Contains(string name){
			return shaders.ContainsKey(name);
		}

		public static void Add(Shader shader){
			if(!Contains(shader.Name)) shaders.Add(shader.Name,shader);
			else throw new Exception("shader already exists : " + shader.Name);
		}
		
		
		public static Shader Get(string name){			
			if(!shaders.ContainsKey(name)) throw new Exception("texture with name '" + name + "' does not exist");
			return shaders[name];
		}
	}
	
}

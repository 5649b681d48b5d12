/*
 * Static registry of textures by name, with a parallel list for bulk teardown. The factory methods
 * create a texture, name it and add it. A duplicate name is logged and the texture is not stored.
 */
using System;
using System.Collections.Generic;

using Tao.OpenGl;
using Tao.Sdl;

namespace Talnetec.Glue
{
	public static class TextureManager
	{
		static Dictionary<string,Texture> Textures = new Dictionary<string, Texture>();
		static List<Texture> textures = new List<Texture>();
		public static int count = 0;

		public static bool Contains(string name){
			return Textures.ContainsKey(name);
		}

		/// <summary>
		/// Unlike ShaderManager.Add, a duplicate name only logs.
		/// </summary>
		public static void Add(Texture texture){
			if(!Contains(texture.Name)) { Textures.Add(texture.Name,texture); textures.Add(texture); }
			else Console.WriteLine("texture already exists : " + texture.Name);
		}
		
		/// <summary>
		/// An existing name returns early, so a different filename is not loaded.
		/// </summary>
		public static Texture LoadTexture(string name,string filename){
			
			if(Textures.ContainsKey(name)) return Get(name);
			
			Texture t = new Texture(filename);
			t.Name = name;
			Add(t);
			
			return t;

		}
		
		public static Texture Get(string name){			
			if(!Textures.ContainsKey(name)) throw new Exception("texture with name '" + name + "' does not exist");
			return Textures[name];
		}

		/// <summary>
		/// count rises even when Add rejects the name.
		/// </summary>
		public static Texture GetTexture(string name,int w,int h){			
			
			Texture texture = new Texture(w, h);
			count++;
        	texture.Name   = name;
			Add(texture);
			
			return texture;
			
		}
		
		public static Texture GetNewTexture(string name){			
			
			Texture texture = new Texture();
			count++;
        	texture.Name   = name;
			Add(texture);
			
			
			
			return texture;
			
		}
		
		public static void RemoveTexture(Texture t){
			throw new Exception("not implemented");
		}
		
		public static void DestroyAllTextures(){			
			// Add puts every texture in both the list and the dictionary, so both are emptied.
			foreach(Texture t in textures){
				t.Destroy();
			}
			textures = new List<Texture>();			
			Textures.Clear();
		}

		
	}
	
}

using System;
using System.Runtime.Serialization;
using Tao.OpenGl;
namespace Talnetec.Glue
{
	[Serializable]
	public class Material : ISerializable {
		public string Name;
		/// <summary>
		/// Textures are not stored by the formatter; GetObjectData writes their file names and the
		/// serialization constructor reloads them.
		/// </summary>
		[NonSerialized] public Texture Diffuse;
		[NonSerialized] public Texture Lightmap;
		// Bound with the textures; null draws without a shader.
		[NonSerialized] Shader shader;

		
		
		//serialization constructor
		protected Material (SerializationInfo info, StreamingContext context)
		{
			Name = info.GetString("Name");
			string d = info.GetString("Diffuse");
			// Each file name is used as both arguments to LoadTexture; a missing texture stays null.
			if (d != null) Diffuse = TextureManager.LoadTexture(d, d);

			string l = info.GetString("Lightmap");				
			if (l != null) Lightmap = TextureManager.LoadTexture(l, l);
		}
		//this method gets called during serialization
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			// A texture that is not set is written as null.
			info.AddValue("Diffuse", Diffuse == null ? null : Diffuse.Filename);
			info.AddValue("Lightmap", Lightmap == null ? null : Lightmap.Filename);
		}
		
		public Material(string name) 
			: this(){
			this.Name = name;
		}
		
		public Material() {
			
		}
		
		public void Bind() {
			// Diffuse goes to texture unit 0 and the lightmap to unit 1; a null texture leaves
			// that unit as it was.
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0);
			if (Diffuse != null) {
				Diffuse.Bind();
			}
			Gl.glActiveTextureARB(Gl.GL_TEXTURE1);
			if (Lightmap != null) {
				Lightmap.Bind();
			}
			if (shader != null) {
				shader.Bind();
			}
		}
		
		public void UnBind() {
			if (shader != null) {
				shader.UnBind();
			}
		}
		
		public void SetShader(Shader shader) {
			this.shader = shader;
		}
	}
}

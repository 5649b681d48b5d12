/*
 * Draws a full-screen quad that mixes two textures through a shader program built in Init, which
 * must run before Draw. Each Draw feeds the timer into the opacity expression, sends the chosen
 * blend-mode index, binds the first texture to unit 0 and the second to unit 1, then draws.
 */
using System;
using Talnetec.Glue;

namespace Talnetec.Effects {
	// blends two textures together
	public class Blend : Effect {

		/// <summary>
		/// Each frame the timer is stored as this expression's variable 0, and the evaluated result
		/// becomes the shader's opacity uniform.
		/// </summary>
		public Parameter opacity = new Parameter( "blendje (0..1)", typeof(Parser), new Parser("0.1") );

		public Parameter texture1 = new Parameter( "texture1", typeof( Texture ) );
		public Parameter texture2 = new Parameter( "texture2", typeof( Texture ) );
		public Parameter type = new Parameter( "", typeof(string), "Normal" );

		public Parameter timer = new Parameter( "", typeof(double), 0.0 );

		/// <summary>
		/// A mode's position in this array is the integer sent as the blendmode uniform, so
		/// reordering it changes which blend the shader applies; for example "Multiply" is sent as
		/// 7.
		/// </summary>
		string[] types = new string[]
		{
			"Normal", "Average", "Dissolve", "Behind", "Clear", "Darken", "Lighten", "Multiply", "Screen",
			"ColorBurn", "ColorDodge", "Overlay", "SoftLight", "HardLight", "Add", "Substract", "Difference",
			"InverseDifference", "Exclusion"
		};

		Shader shader;

		Texture t1;
		Texture t2;

		public Blend() {
		}
		~Blend() {
		}

		public override void Init() {
			shader = new Shader( "blender" );
			shader.SetVertex( "data/pixelshaders/blend.vertex" );
			shader.SetFragment( "data/pixelshaders/blend.fragment" );

			shader.Build();

		}

		public override object Draw() {

			// A parameter holding a non-Texture value makes these casts throw, and a null texture
			// fails later at the Id access.
			t1 = (Texture)texture1.Value;
			t2 = (Texture)texture2.Value;

			Parser op = (Parser)opacity.Value;

			op.SetVar( 0, (double)timer.Value );

			Tao.OpenGl.Gl.glDisable( Tao.OpenGl.Gl.GL_DEPTH_TEST );

			Tao.OpenGl.Gl.glPushMatrix();
			Tao.OpenGl.Gl.glLoadIdentity();

			// opacity of the blend
			shader.Bind();
			shader.SetUniform( "opacity", (float)op.Calculate() );

			// The counter starts at -1 and is incremented before each comparison, so the first
			// name maps to 0. Matching is exact and case-sensitive.
			int typeInt = -1;
			bool typeFound = false;
			foreach( string typename in this.types ) {
				typeInt++;

				if ( (string)type.Value == typename ) {
					shader.SetUniform( "blendmode", typeInt );
					typeFound = true;
				}
			}
			if ( !typeFound )
				throw new Exception( "ranzige turk! je kan niet [" + type + "] doen als type" );

			// the base texture
			shader.SetUniform( "baseTex", 0 );
			// Unit 0 here and unit 1 below match the baseTex and blendTex sampler values.
			Tao.OpenGl.Gl.glActiveTextureARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB );
			Tao.OpenGl.Gl.glBindTexture( Tao.OpenGl.Gl.GL_TEXTURE_2D, t1.Id );
			Tao.OpenGl.Gl.glEnable( Tao.OpenGl.Gl.GL_TEXTURE_2D );

			// the blended texture
			shader.SetUniform( "blendTex", 1 );
			Tao.OpenGl.Gl.glActiveTextureARB( Tao.OpenGl.Gl.GL_TEXTURE1_ARB );
			Tao.OpenGl.Gl.glBindTexture( Tao.OpenGl.Gl.GL_TEXTURE_2D, t2.Id );
			Tao.OpenGl.Gl.glEnable( Tao.OpenGl.Gl.GL_TEXTURE_2D );

			// switch to 2D rendering
			Tao.OpenGl.Gl.glMatrixMode( Tao.OpenGl.Gl.GL_MODELVIEW );
			Tao.OpenGl.Gl.glLoadIdentity();

			// draw a quad
			Tao.OpenGl.Gl.glBegin( Tao.OpenGl.Gl.GL_QUADS );
			// With identity matrices these corners span clip space, covering the viewport. Only
			// unit 0 gets coordinates, with v=1 at the bottom edge.
			Tao.OpenGl.Gl.glMultiTexCoord2dARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 0, 1 ); Tao.OpenGl.Gl.glVertex2d( -1, -1 );
			Tao.OpenGl.Gl.glMultiTexCoord2dARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 1, 1 ); Tao.OpenGl.Gl.glVertex2d( 1, -1 );
			Tao.OpenGl.Gl.glMultiTexCoord2dARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 1, 0 ); Tao.OpenGl.Gl.glVertex2d( 1, 1 );
			Tao.OpenGl.Gl.glMultiTexCoord2dARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB, 0, 0 ); Tao.OpenGl.Gl.glVertex2d( -1, 1 );
			Tao.OpenGl.Gl.glEnd();

			Tao.OpenGl.Gl.glPopMatrix();

			shader.UnBind();

			return 0;
		}
	}
}

using System;
namespace Talnetec.Effects {
	public class Kaleido : Glue.Effect {
		public Glue.Parameter texture = new Glue.Parameter("texture object", typeof(Glue.Texture));
		public Glue.Parameter timer = new Glue.Parameter("", typeof(double),0.0);
		public Glue.Parameter Facetten = new Glue.Parameter("# of facettten (use whole even number!!)", typeof(int));
		public Glue.Parameter Rotation = new Glue.Parameter("rotation of kal ding ", typeof(Glue.Parser), new Glue.Parser("t"));
		public Glue.Parameter alpha = new Glue.Parameter("", typeof(Glue.Parser), new Glue.Parser("1"));
		public Glue.Parameter Zoom = new Glue.Parameter("zoomie zoomie", typeof(Glue.Parser), new Glue.Parser("1"));
		public Kaleido() {}
		~Kaleido() {}
		public override object Draw() {
			Talnetec.Glue.Texture tex = ((Talnetec.Glue.Texture)texture.Value);
			((Glue.Parser)Rotation.Value).SetVar(0,(double)timer.Value);
			((Glue.Parser)alpha.Value).SetVar(0, (double)timer.Value);
			Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
			Tao.OpenGl.Gl.glPushMatrix();
			Tao.OpenGl.Gl.glOrtho(1, -1, 1, -1, 100, -100);
            Tao.OpenGl.Gl.glLoadIdentity();
			tex.Bind();
			Tao.OpenGl.Gl.glActiveTextureARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB );
			Tao.OpenGl.Gl.glEnable( Tao.OpenGl.Gl.GL_TEXTURE_2D );
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
			Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
			double rot=((Glue.Parser)Rotation.Value).Calculate();
			Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLES);
			// A null alpha falls back to a fixed opacity of 0.9.
			if (alpha.Value != null){
				double helpalpha = ((Glue.Parser)alpha.Value).Calculate();
				Tao.OpenGl.Gl.glColor4d(1.0,1.0,1.0,helpalpha);
			} else {
				Tao.OpenGl.Gl.glColor4d(1.0, 1.0, 1.0, 0.9 );
			}
			// Each facet spans 2*PI/Facetten radians; with 0 facets the angle is infinite and the
			// loop draws nothing.
			double angle = 2*Math.PI /( (int) Facetten.Value); 
			double direction = 1;
			// With 6 facets, angle is about 1.047; the loop stops half a step short of 2*PI, so
			// floating accumulation that leaves i just under 2*PI draws no extra triangle.
			for (double i=0; i < 2*Math.PI - angle/2; i+=angle){
				// The centre vertex samples the texture at the unit-circle point at angle rot, so
				// changing Rotation moves the sampled region.
				double helpx=Math.Cos(rot);
				double helpy=Math.Sin(rot);
				Tao.OpenGl.Gl.glTexCoord2d(helpx,helpy);
				Tao.OpenGl.Gl.glVertex2d(0,0);
				// Outer corners add unit vectors at rot minus and plus angle*direction to that
				// centre point; flipping direction swaps them, mirroring each facet against its
				// neighbour, so an odd count leaves the first and last facets side by side
				// unmirrored.
				Tao.OpenGl.Gl.glTexCoord2d(Math.Cos(-angle*direction+rot)+helpx,Math.Sin(-angle*direction+rot)+helpy);
				// Radius 1.5 puts the outer vertices beyond the -1 to 1 clip range under the
				// identity matrix.
				Tao.OpenGl.Gl.glVertex2d(Math.Cos(i)*1.5,Math.Sin(i)*1.5);
				Tao.OpenGl.Gl.glTexCoord2d(Math.Cos(angle*direction+rot)+helpx,Math.Sin(angle*direction+rot)+helpy);
				Tao.OpenGl.Gl.glVertex2d(Math.Cos(i+angle)*1.5,Math.Sin(i+angle)*1.5);
				direction = (direction == 1) ? -1 : 1;
			}
			Tao.OpenGl.Gl.glEnd();
			Tao.OpenGl.Gl.glPopMatrix();
			// Texturing on unit 0 is switched off so later drawing is not textured by this state.
			Tao.OpenGl.Gl.glActiveTextureARB( Tao.OpenGl.Gl.GL_TEXTURE0_ARB );
			Tao.OpenGl.Gl.glDisable( Tao.OpenGl.Gl.GL_TEXTURE_2D );
			return 0;
		}
	}
}

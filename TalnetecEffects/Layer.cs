/*
 * Draws one textured quad per Draw call, with every geometric, texture and alpha setting read from
 * an expression evaluated at the current timer value. Draw first passes the timer to each
 * expression, then builds a transform and picks a blend mode. It then binds the Material or the
 * texture parameter and emits the quad before restoring the matrix.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Layer: Effect
	{
		/// <summary>
		/// Width and height scale a quad that spans -1 to 1, so a value of 1 gives a shape two
		/// units wide.
		/// </summary>
		public Parameter	width	=new Parameter("",typeof(Parser),new Parser("1"));
		public Parameter	height	=new Parameter("",typeof(Parser),new Parser("1"));
		public Parameter	x		=new Parameter("",typeof(Parser),new Parser("0"));
        public Parameter	y		=new Parameter("",typeof(Parser),new Parser("0"));
        public Parameter	u		=new Parameter("",typeof(Parser),new Parser("0"));
        public Parameter	v		=new Parameter("",typeof(Parser),new Parser("0"));
		public Parameter	rotate	=new Parameter("",typeof(Parser),new Parser("0"));
		public Parameter	uScale	=new Parameter("",typeof(Parser),new Parser("1"));
		public Parameter	vScale	=new Parameter("",typeof(Parser),new Parser("1"));
		/// <summary>
		/// Must be "add", "mul" or "blend"; Draw throws on any other value.
		/// </summary>
		public Parameter	type	=new Parameter("",typeof(string),"blend");
		public Parameter	alpha	=new Parameter("",typeof(Parser),new Parser("0.9"));
		public Parameter    texture =new Parameter("texture object",typeof(Texture));
		/// <summary>
		/// Each Draw passes this value to every expression as variable 0 before any of them is
		/// calculated.
		/// </summary>
		public Parameter    timer   =new Parameter("",typeof(double),0.0);
		
		public Layer()
		{
		}
        ~Layer()
        {
        }
		public override object Draw        ()
		{
			((Parser)width.Value).SetVar	(0,(double)timer.Value);
			((Parser)height.Value).SetVar(0,(double)timer.Value);
			((Parser)x.Value).SetVar		(0,(double)timer.Value);
			((Parser)y.Value).SetVar		(0,(double)timer.Value);
			((Parser)u.Value).SetVar		(0,(double)timer.Value);
			((Parser)v.Value).SetVar		(0,(double)timer.Value);
			((Parser)uScale.Value).SetVar(0,(double)timer.Value);
			((Parser)vScale.Value).SetVar(0,(double)timer.Value);
			((Parser)alpha.Value).SetVar	(0,(double)timer.Value);
			((Parser)rotate.Value).SetVar(0,(double)timer.Value);

            
			Gl.glDisable		 ( Gl.GL_DEPTH_TEST	 );
			// The identity replaces the current matrix, so the quad ignores earlier transforms;
			// the pop restores them. Vertices are scaled, then translated, then rotated, so a
			// nonzero rotation swings the offset quad around the origin.
			Gl.glPushMatrix		 (                           );
			Gl.glLoadIdentity		(                           );
			Gl.glRotated		 ( ((Parser)rotate.Value).Calculate(),0,0,1	 );
			Gl.glTranslated		 ( ((Parser)x.Value).Calculate(),((Parser)y.Value).Calculate(),0		 );
			Gl.glScaled			 ( ((Parser)width.Value).Calculate(),((Parser)height.Value).Calculate(),1     );
			Gl.glEnable			 ( Gl.GL_BLEND);
			switch (((string)type.Value))
			{
				case "add"		:Gl.glBlendFunc	 (Gl.GL_SRC_ALPHA	,Gl.GL_ONE);break;
				// Multiplies the scene by the texture colour; source alpha has no effect in this
				// mode.
				case "mul"		:Gl.glBlendFunc	 (Gl.GL_ZERO		,Gl.GL_SRC_COLOR);break;
				case "blend"	:Gl.glBlendFunc	 (Gl.GL_SRC_ALPHA	,Gl.GL_ONE_MINUS_SRC_ALPHA);break;
				default:throw new Exception("niet "+type.Value+" ondersteund!");
			}
			// When alpha holds no value, the quad falls back to 0.9 opacity.
			if (alpha.Value !=null)
			{
				 Gl.glColor4d		 ( 1,1,1,((Parser)alpha.Value).Calculate()	 );
			}
			else 
				Gl.glColor4d		 ( 1,1,1,0.9	 );
				
			double lu=((Parser)u.Value).Calculate();
			double lv=((Parser)v.Value).Calculate();
			double lu2=((Parser)uScale.Value).Calculate();
			double lv2=((Parser)vScale.Value).Calculate();
			
			if (Material!=null)
            {
                Material.Bind();
            }
            else
            {
                // Without a Material, the texture parameter must hold a Texture to bind.
                Texture      lTexure  =(Texture)texture.Value;
                lTexure.Bind();
            }
			
			Gl.glEnable				 (Gl.GL_TEXTURE_2D	 );
			
			Gl.glBegin				 (Gl.GL_QUADS	 );
			// u and v offset the texture and the scales set its span, so u 0.25 with uScale 2 maps
			// the quad's width from 0.25 to 2.25.
			Gl.glTexCoord2d			 (lu,lv );
			Gl.glVertex2d			 ( -1,1	 );
			Gl.glTexCoord2d			 (lu2+lu,lv );
			Gl.glVertex2d			 ( 1,1	 );
			Gl.glTexCoord2d			 (lu2+lu,lv2+lv );
			Gl.glVertex2d			 ( 1,-1	 );
			Gl.glTexCoord2d			 (lu,lv2+lv );
			Gl.glVertex2d			 ( -1,-1	 );
			Gl.glEnd				 (	 );
			
			Gl.glPopMatrix			 (	 );
			if (Material!=null)	Material.UnBind();
			return 0;
		}
	}
}

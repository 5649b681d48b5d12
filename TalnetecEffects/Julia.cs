/*
 * Draws a full-screen shader effect whose four inputs are expressions animated by a timer. Each
 * frame, Draw writes the timer into variable 0 of each expression, evaluates them, and passes the
 * results as float uniforms to a shader drawn over a single quad. Init must run before Draw, since
 * it builds the shader. Depth testing and the matrix are saved around the draw and restored
 * afterwards.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    public class Julia : Effect
    {
        Shader shader;

        /// <summary>
        /// Default expressions are the constants 0, 0, 1 and 128.
        /// </summary>
        public Parameter x = new Parameter("", typeof(Parser), new Parser("0"));
        public Parameter y = new Parameter("", typeof(Parser), new Parser("0"));
        public Parameter z = new Parameter("", typeof(Parser), new Parser("1"));
        public Parameter iter = new Parameter("", typeof(Parser), new Parser("128"));
		public Parameter timer = new Parameter("", typeof(double), 0.0);

        public Julia()
        {

        }

        ~Julia()
        {

        }

        public override void Init()
        {
            shader = new Shader("julia");
            shader.SetVertex("data/pixelshaders/julia.vertex");
            shader.SetFragment("data/pixelshaders/julia.fragment");
			shader.Build();
        }

        public override object Draw()
        {
			((Parser)x.Value).SetVar(0, (double)timer.Value);
			double x_ = ((Parser)x.Value).Calculate();
			((Parser)y.Value).SetVar(0, (double)timer.Value);
			double y_ = ((Parser)y.Value).Calculate();
			((Parser)z.Value).SetVar(0, (double)timer.Value);
			double z_ = ((Parser)z.Value).Calculate();
			((Parser)iter.Value).SetVar(0, (double)timer.Value);
			double iter_ = ((Parser)iter.Value).Calculate();
			
            // With depth testing off, the quad draws over everything already on screen; it is
            // turned back on at the end.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            shader.Bind();
            shader.SetUniform("xofs", (float)x_);
            shader.SetUniform("yofs", (float)y_);
            shader.SetUniform("zofs", (float)z_);
            shader.SetUniform("iter", (float)iter_);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			// The quad spans -1 to 1 on both axes with V flipped, so texture coordinate (0,0)
			// lands at the top-left corner.
			Gl.glBegin(Gl.GL_QUADS);
				Gl.glTexCoord2d(0,1); Gl.glVertex2d(-1, -1);
				Gl.glTexCoord2d(1,1); Gl.glVertex2d( 1, -1);
				Gl.glTexCoord2d(1,0); Gl.glVertex2d( 1,  1);
				Gl.glTexCoord2d(0,0); Gl.glVertex2d(-1,  1);
			Gl.glEnd();
			
			Gl.glPopMatrix();
            shader.UnBind();
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            return 0;
        }
    }
}

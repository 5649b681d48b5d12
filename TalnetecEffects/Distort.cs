/*
 * Renders a full-screen quad through a GLSL shader that shifts each lookup into one texture by
 * colour values read from a second texture, and averages several such samples taken around a
 * circle. Init must run before Draw, because Draw binds the shader that Init builds. Each Draw
 * evaluates the three expressions with the timer as variable 0, passes the results to the shader
 * as uniforms, binds the distortion map to unit 1 and the source texture to unit 0, then draws the
 * quad.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    public class Distort : Effect
    {
        /// <summary>
        /// The result is cast to int in Draw, so a value of 7.9 gives 7 samples.
        /// </summary>
        public Parameter passes = new Parameter("# of passes", typeof(Parser), new Parser("7"));
        public Parameter radius = new Parameter("blur radius", typeof(Parser), new Parser("0.5"));
        public Parameter distort = new Parameter("distort radius", typeof(Parser), new Parser("0.5"));
        public Parameter textureMap = new Parameter("texture object", typeof(Texture));
        public Parameter distortMap = new Parameter("map used for distortion", typeof(Texture));
        /// <summary>
        /// The value is written as variable 0 into all three expressions before each Draw, so they
        /// can animate over time.
        /// </summary>
        public Parameter timer = new Parameter("", typeof(double), 0d);

        Shader shader;
        /// <summary>
        /// For each angle, stepping by 2*3.14/blurPasses, it reads Texture1 at an offset of
        /// blurRadius along that angle. It then moves the Texture0 lookup by distortRadius*(0.5 -
        /// rg), and divides the sum by blurPasses.
        /// </summary>
        string fragmentShaderString =
            @"uniform sampler2D Texture0;
			uniform sampler2D Texture1;

			varying vec2 texCoord;
			uniform float blurRadius;
			uniform float distortRadius;
			uniform int blurPasses;


			void main(void)
			{
				vec4 c = vec4(0.0);
				for (float i = 0.0; i < 2.0*3.14; i += 2.0*3.14/float(blurPasses)) {
					c += texture2D( Texture0, 
							texCoord + 
							distortRadius*(0.5-vec2(texture2D( Texture1,   texCoord + 
										blurRadius*vec2(sin(i),cos(i))
										)))
							)   ;
				}
				gl_FragColor = c/float(blurPasses);
			}";

        //vertex shader string
        string vertexShaderString =
             @"varying vec2  texCoord;

			void main(void)
			{
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				// Texture coordinate for screen aligned (in correct range):
				texCoord = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );

			}";

        public Distort()
        {
        }

        ~Distort()
        {
        }

        public override void Init()
        {
            shader = new Glue.Shader("blender");
            shader.SetVertexByString(vertexShaderString);
            shader.SetFragmentByString(fragmentShaderString);
            shader.Build();

        }

        public override object Draw()
        {
            Glue.Texture map0 = (Glue.Texture)textureMap.Value;
            Glue.Texture map1 = (Glue.Texture)distortMap.Value;
            
            ((Parser)passes.Value).SetVar(0, (double)timer.Value);
            ((Parser)radius.Value).SetVar(0, (double)timer.Value);
            ((Parser)distort.Value).SetVar(0, (double)timer.Value);
            int blurPasses = (int)((Parser)passes.Value).Calculate();
            double blurRadius =  ((Parser)radius.Value).Calculate();
            double distortRadius = ((Parser)distort.Value).Calculate();

            shader.Bind();

            shader.SetUniform("blurPasses", blurPasses);
            shader.SetUniform("blurRadius", (float)blurRadius);
            shader.SetUniform("distortRadius", (float)distortRadius);

            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glEnable(Gl.GL_TEXTURE_2D);

            // Unit 1 is set up before unit 0, so unit 0 is the active unit when the quad is drawn.
            shader.SetUniform("Texture1", 1);
            Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, map1.Id);

            shader.SetUniform("Texture0", 0);
            Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, map0.Id);

            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // The vertex shader takes sign(gl_Vertex.xy) as the position and derives texCoord from
            // it. The matrix calls and the glTexCoord2d values do not change what appears on
            // screen.
            Gl.glBegin(Gl.GL_QUADS);

            Gl.glTexCoord2d(0, 1);
            Gl.glVertex2d(-1, -1);

            Gl.glTexCoord2d(1, 1);
            Gl.glVertex2d(1, -1);

            Gl.glTexCoord2d(1, 0);
            Gl.glVertex2d(1, 1);

            Gl.glTexCoord2d(0, 0);
            Gl.glVertex2d(-1, 1);

            Gl.glEnd();

            Gl.glPopMatrix();

            shader.UnBind();
            return 0;
        }
    }


}

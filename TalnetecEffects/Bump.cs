/*
 * Draws one textured quad each frame, blending a base texture and a normal texture through a
 * shader built from vertex and fragment files. Init builds the shader once. Draw then passes the
 * timer to three expressions and uses their results to shift the texture coordinates of the two
 * textures, so the image moves over time. Init must run before Draw.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class Bump : Effect
    {
        /// <summary>
        /// Created and built only in Init. Draw binds it, so calling Draw first would fail on a
        /// null shader.
        /// </summary>
        private Shader shader;
        private Texture t1;
        private Texture t2;

        /// <summary>
        /// Recomputed on every Draw: lXofs and lYofs shift the normal texture, and yofs shifts the
        /// base texture vertically.
        /// </summary>
        private double lXofs;
        private double lYofs;
        private double yofs;

        /// <summary>
        /// Each expression defaults to "0", which gives no offset until it is set.
        /// </summary>
        public Parameter x = new Parameter("",typeof(Parser), new Parser("0"));
        public Parameter y = new Parameter("",typeof(Parser), new Parser("0"));
        public Parameter par_yofs = new Parameter("", typeof(Parser), new Parser("0"));
        public Parameter textureNormal = new Parameter("normal texture", typeof(Texture));
        public Parameter textureEnvironment = new Parameter("environment texture", typeof(Texture));
        public Parameter texture = new Parameter("texture", typeof(Texture));
        /// <summary>
        /// Passed to every expression as variable 0 before it is evaluated.
        /// </summary>
        public Parameter timer = new Parameter("",typeof(double), (double)0);
        public Bump(){}
        ~Bump() { }

        public override void Init()
        {
          shader = new Shader("blender");
          shader.SetVertex("data/pixelshaders/bump.vertex");
          shader.SetFragment("data/pixelshaders/bump.fragment");
          shader.Build();
        }

        public override object Draw()
        {
          t1 = (Texture)texture.Value;
          t2 = (Texture)textureNormal.Value;
          ((Parser)x.Value).SetVar(0, (double)timer.Value);
          ((Parser)y.Value).SetVar(0, (double)timer.Value);
          ((Parser)par_yofs.Value).SetVar(0, (double)timer.Value);

          // These run after the SetVar calls, so they see this frame's timer value.
          lXofs = ((Parser)x.Value).Calculate();
          lYofs = ((Parser)y.Value).Calculate();
          yofs = ((Parser)par_yofs.Value).Calculate();
          // Depth testing stays off while the quad is drawn and is turned back on at the end,
          // whatever its state was before.
          Gl.glDisable(Gl.GL_DEPTH_TEST);
          Gl.glPushMatrix();
          Gl.glLoadIdentity();
          Gl.glTranslated(((Parser)x.Value).Calculate(), ((Parser)y.Value).Calculate(),0);
          Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
          Gl.glBindTexture(Gl.GL_TEXTURE_2D,t1.Id);
          shader.Bind();
          shader.SetUniform("Texture0", 0);
          Gl.glActiveTextureARB(Gl.GL_TEXTURE0);    
          Gl.glBindTexture(Gl.GL_TEXTURE_2D, t1.Id);
          Gl.glEnable(Gl.GL_TEXTURE_2D);
          
          shader.SetUniform("Texture1", 1);
          Gl.glActiveTextureARB(Gl.GL_TEXTURE1);    
          Gl.glBindTexture(Gl.GL_TEXTURE_2D, t2.Id);
          Gl.glEnable(Gl.GL_TEXTURE_2D);

          //back quad
          Gl.glMatrixMode(Gl.GL_MODELVIEW);
          Gl.glLoadIdentity();
          Gl.glBegin(Gl.GL_QUADS);
          //bottom left
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 0, yofs+1); 
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1, lXofs, lYofs + 1);
            Gl.glVertex2d(-1, -1);  // Bottom Left
          //bottom right
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 1, yofs + 1);
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1, lXofs+1, lYofs+1);
            Gl.glVertex2d(1, -1);  // Bottom Right
          //top right
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 1, yofs);  
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1, lXofs+1, lYofs);
            Gl.glVertex2d(1, 1);  // Top Right
          //top left
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 0, yofs);  
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1, lXofs, lYofs);
            Gl.glVertex2d(-1, 1);  // Top Left
          Gl.glEnd();
          Gl.glPopMatrix();
          shader.UnBind();
          Gl.glEnable(Gl.GL_DEPTH_TEST);

          // Always returns 0.
          return 0;
        }
    }
}

/*
 * Draws a texture as a blur by stacking screen-filling quads, each shifted along a circle of
 * radius r and added with additive blending at alpha 1/steps, so the copies sum to about full
 * brightness. Both parser expressions get the timer as variable 0 before they are evaluated.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    public class LayerBlur: Effect
    {
        public Parameter radius = new Parameter
            ("size of the blur", typeof(Parser), new Parser("s(t*0.0002)*0.03"));
        public Parameter steps = new Parameter
            ("# of steps to use for blur", typeof(Parser), new Parser("34"));
        public Parameter texture = new Parameter
            ("the texture to draw", typeof(Texture));
        public Parameter timer = new Parameter("", typeof(double), 0.0);

        public LayerBlur()
        {
        }

        public override object Draw()
        {
            Texture t = (Texture)texture.Value
                ;
            ((Parser)radius.Value).SetVar(0, (double)timer.Value);
            ((Parser)steps.Value).SetVar(0, (double)timer.Value);
            Gl.glPushMatrix();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            // Maps the unit square to the viewport; the push/pop pair keeps this projection change
            // local to the effect.
            Gl.glOrtho(0, 1, 0, 1, 100, -100);

            t.Bind();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            double alpha = 1.0 / ((Parser)steps.Value).Calculate();
            double r = ((Parser)radius.Value).Calculate();
            Gl.glColor4d(1, 1, 1, alpha);
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            Gl.glBegin(Gl.GL_QUADS);
            // Steps by alpha, so 34 steps gives i = 0, 1/34, 2/34 and on, about one copy per angle
            // around the circle.
            for (double i = 0; i < 1; i += alpha)
            {
                // The 0.001·timer term slowly rotates the ring of offsets over time.
                double x = Math.Sin(i * Math.PI * 2 + 0.001 * (double)timer.Value) *
                    r;
                double y = Math.Cos(i * Math.PI * 2 + 0.001 * (double)timer.Value) *
                    r;
                // Growing the quad by |r| on each side keeps every shifted copy covering the whole
                // unit square.
                double m = Math.Abs(r);
                Gl.glTexCoord2d(0, 0);
                Gl.glVertex2d(-m + x, -m + y);
                Gl.glTexCoord2d(1, 0);
                Gl.glVertex2d(1 + m + x, -m + y);
                Gl.glTexCoord2d(1, 1);
                Gl.glVertex2d(1 + m + x, 1 + m + y);
                Gl.glTexCoord2d(0, 1);
                Gl.glVertex2d(-m + x, 1 + m + y);
            }
            Gl.glEnd();
            Gl.glPopMatrix();

            return 0;
        }
    }
}

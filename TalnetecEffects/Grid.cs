/*
 * Renders a textured, alpha-blended mesh whose per-vertex texture coordinates and opacity come
 * from three expression parsers. Each Draw call feeds the timer value and each grid point's
 * position into the parsers and stores the results in three flat arrays. It then draws the grid as
 * quad strips from those arrays. The texture and the parsers must be assigned through the public
 * parameters before Draw runs.
 */
using System;
using Talnetec.Glue;
using Tao.OpenGl;


namespace Talnetec.Effects
{
    public class Grid : Effect
    {
        public string Name = "Grid";
        public Parameter u = new Parameter("texture u coordinate", typeof(Parser));
        public Parameter v = new Parameter("texture v coordinate", typeof(Parser));
        public Parameter alpha = new Parameter("alpha", typeof(Parser));
        public Parameter texture = new Parameter("texture object", typeof(Texture));
        public Parameter timer = new Parameter("tijd dingetje", typeof(double), 0.0);

        float[] coord_u;
        float[] coord_v;
        float[] coord_alpha;

        int width;
        int height;

        double counter;

        public void Deinitialize()
        {
        }

        public Grid()
        {
            // The 24 by 16 sample points give 384 entries per array, stored row by row as row *
            // width + column, so row 1, column 0 is index 24.
            width = 24;
            height = 16;

            coord_u = new float[width * height];
            coord_v = new float[width * height];
            coord_alpha = new float[width * height];
        }

        public void Initialize()
        {
        }

        ~Grid()
        {
        }

        public override Object Draw()
        {
            Texture texturearg = (Texture)texture.Value;
            // Variable 0 of each parser receives the timer value, which lets the expressions
            // change over time.
            counter = (double)timer.Value;
            ((Parser)u.Value).SetVar(0, counter);
            ((Parser)v.Value).SetVar(0, counter);
            ((Parser)alpha.Value).SetVar(0, counter);
            counter += 0.1f;
                
            //Begin OpenGl Settings
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // One unit equals one grid step, so vertices use grid indices directly: x runs from 0
            // to 23 left to right, and y runs from 0 at the top to 15 at the bottom.
            Gl.glOrtho(0.0, this.width - 1, this.height - 1, 0.0f, -10.0f, 10.0f);
            texturearg.Bind();
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            int q = 0;
            int h = 0;

            // Variable 2 gets the row fraction and variable 1 the column fraction. Both stay below
            // 1 because they divide by the count; for example, column 12 gives 0.5 and column 23
            // gives 23/24.
            for (q = 0; q < this.height; q++)
            {
                ((Parser)u.Value).SetVar(2, (double)q / this.height);
                ((Parser)v.Value).SetVar(2, (double)q / this.height);
                ((Parser)alpha.Value).SetVar(2, (double)q / this.height);
                for (h = 0; h < this.width; h++)
                {
                    ((Parser)u.Value).SetVar(1, (double)h / this.width);
                    ((Parser)v.Value).SetVar(1, (double)h / this.width);
                    ((Parser)alpha.Value).SetVar(1, (double)h / this.width);

                    this.coord_u[q * this.width + h] = (float)(((Parser)u.Value).Calculate());
                    this.coord_v[q * this.width + h] = (float)(((Parser)v.Value).Calculate());
                    this.coord_alpha[q * this.width + h] = (float)(((Parser)alpha.Value).Calculate());
                }
            }
            


            // Each strip joins row q to row q+1, so 15 strips cover the 16 rows.
            for (q = 0; q < height - 1; q++)
            {
                Gl.glBegin(Gl.GL_QUAD_STRIP);

                for (h = 0; h < width; h++)
                {
                    Gl.glColor4d(1.0f, 1.0f, 1.0f, coord_alpha[q * width + h]);
                    Gl.glTexCoord2f(coord_u[q * width + h], coord_v[q * width + h]);
                    Gl.glVertex2d(h, q);
                    Gl.glColor4d(1.0f, 1.0f, 1.0f, coord_alpha[(q + 1) * width + h]);
                    Gl.glTexCoord2f(coord_u[(q + 1) * width + h], coord_v[(q + 1) * width + h]);
                    Gl.glVertex2d(h, q + 1.0);
                }
                Gl.glEnd();
            }

            // Only the modelview matrix is restored. Blending, texturing and the disabled depth
            // test stay in effect after Draw.
            Gl.glPopMatrix();
            return null;
        }
    }
}

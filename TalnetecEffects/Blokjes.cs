/*
 * Draws a texture cut into a grid of quads, where each block's spacing, rotation and offset come
 * from expressions evaluated for that block. Draw puts the timer into slot 0 of every Parser, then
 * sets slot 1 to the block's x and slot 2 to its y before evaluating. Both the projection and
 * modelview matrices are pushed and later popped in reverse order.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
    public class Blokjes: Effect
    {
		public Parameter width = new Parameter(@"# of horizontal blocks", typeof(Parser));
		public Parameter height = new Parameter(@"# of vertical blocks", typeof(Parser));
		public Parameter center_x = new Parameter(@"x ofs per block", typeof(Parser));
		public Parameter center_y = new Parameter(@"y ofs per block", typeof(Parser));
		public Parameter angle = new Parameter(@"angle of the blocks", typeof(Parser));
		public Parameter spacing = new Parameter(@"spacing between thte blocks", typeof(Parser));
		public Parameter texture = new Parameter(@"texture object",typeof(Texture));
		public Parameter timer = new Parameter(@"the timer", typeof(double), 0.0);

		public Blokjes() {}

		~Blokjes() { }

		public override Object Draw()
		{
			Texture tex = (Texture)texture.Value;
			((Parser)width.Value).SetVar(0, (double)timer.Value);
			((Parser)height.Value).SetVar(0, (double)timer.Value);
			((Parser)angle.Value).SetVar(0, (double)timer.Value);
			((Parser)spacing.Value).SetVar(0, (double)timer.Value);
			((Parser)center_x.Value).SetVar(0, (double)timer.Value);
			((Parser)center_y.Value).SetVar(0, (double)timer.Value);

			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			double width2 = ((Parser)width.Value).Calculate();
			double height2 = ((Parser)height.Value).Calculate();
			double spacing2 = ((Parser)spacing.Value).Calculate();
			// One block's size in texture units; for example, a width of 4 gives 0.25.
			double tinyw = 1.0 / width2;
			double tinyh = 1.0 / height2;

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// The bottom edge is +0.5 and the top is -0.5+tinyh, so the y axis is flipped; the
			// right and top edges are trimmed by one block.
			Gl.glOrtho(-0.5, +0.5-tinyw, +0.5, -0.5+tinyh, 100.0, -100.0);

			tex.Bind();

			Gl.glDisable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glColor4f(1f, 1f, 1f, 1f);
			// Rows go from y=1 downward, so a height of 4 gives y = 1, 0.75, 0.5, 0.25.
			for (double y = 1.0; y > 0.0; y -= tinyh)
			{
				((Parser)angle.Value).SetVar(2, y);
				((Parser)spacing.Value).SetVar(2, y);
				((Parser)center_x.Value).SetVar(2,y);
				((Parser)center_y.Value).SetVar(2,y);
				for (double x = 0.0; x < 1.0; x += tinyw)
				{
					((Parser)angle.Value).SetVar(1, x);
					((Parser)spacing.Value).SetVar(1, x);
					((Parser)center_x.Value).SetVar(1, x);
					((Parser)center_y.Value).SetVar(1, x);
					// Spacing is evaluated again per block because it can depend on x and y, which
					// replaces the value from before the loop.
					spacing2 = ((Parser)spacing.Value).Calculate();
					Gl.glPushMatrix();
					Gl.glTranslated((x - 0.5) * spacing2, (y - 0.5) * spacing2, 0.0);
					// An angle of 0 gives 180 degrees and 0.25 gives 270 degrees.
					Gl.glRotated(180.0 + 360.0 * ((Parser)angle.Value).Calculate(), 0, 0, 1);
					// Centre values are in block units, so 0.5 cancels the half-block shift and
					// moves the quad by zero.
					Gl.glTranslated(-tinyw/2.0 + ((Parser)center_x.Value).Calculate() * tinyw, -tinyh/2.0 + ((Parser)center_y.Value).Calculate() * tinyh, 0.0);
					Gl.glBegin(Gl.GL_QUADS);
					Gl.glTexCoord2d(x, y); Gl.glVertex2d(tinyw, tinyh);
					Gl.glTexCoord2d(x + tinyw, y); Gl.glVertex2d(0.0, tinyh);
					Gl.glTexCoord2d(x + tinyw, y + tinyh); Gl.glVertex2d(0.0, 0.0);
					Gl.glTexCoord2d(x, y + tinyh); Gl.glVertex2d(tinyw, 0.0);
					Gl.glEnd();
					Gl.glPopMatrix();
				}
			}
			// This pops the modelview matrix first, then switches mode to pop the projection
			// matrix.
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			return 0;
		}

    }
}

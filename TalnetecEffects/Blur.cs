/*
 * Blends each texel of a texture toward its left and upper neighbours by weights from two
 * time-driven formulas, working on a reused buffer read from the graphics card and uploaded back.
 */
using System;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects {
	public class Blur : Effect {
		/// <summary>
		/// Grows to fit larger textures; never shrinks.
		/// </summary>
		private uint[] data;

		public Parameter	lengthX	= new Parameter("", typeof(Parser), new Parser("1")),
							lengthY = new Parameter("", typeof(Parser), new Parser("1")),
							texture = new Parameter("texture object", typeof(Texture)),
							timer	= new Parameter("", typeof(Double), (double)0);

		public Blur(): base() {
			data = new uint[0x40000];
		}
		~Blur() {
		}

		public override object Draw() {
			Texture texture = (Texture)this.texture.Value;
			((Parser)lengthX.Value).SetVar(0, (Double)timer.Value);
			((Parser)lengthY.Value).SetVar(0, (Double)timer.Value);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);

			int width = 0, height = 0;

			Gl.glGetTexLevelParameteriv(Gl.GL_TEXTURE_2D, 0, Gl.GL_TEXTURE_WIDTH, out width);
			Gl.glGetTexLevelParameteriv(Gl.GL_TEXTURE_2D, 0, Gl.GL_TEXTURE_HEIGHT, out height);
			if (width > 0 && height > 0 && data.Length < width * height)
				data = new uint[width * height];
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_INT_8_8_8_8, data);

			// Weights are out of 256: weight 128, neighbour 200, pixel 100 gives 100 + (100*128 >>
			// 8) = 150.
			short blurDistX = Convert.ToInt16(((Parser)lengthX.Value).Calculate());
			int blurDistY = Convert.ToInt32(((Parser)lengthY.Value).Calculate());
			int p = width - 1;
			for (Int32 y = 1; y < height; y++) {
				p++;
				// Working in place, each pixel meets neighbours already blended, so the smear
				// carries along.
				for (Int32 x = 1; x < width; x++) {
					p++;

					// Each mask keeps two alternate bytes with 8 spare bits apiece, so one
					// multiply blends two channels.
					uint tr = data[p - 1] & 0xFF00FF;
					uint mr = data[p] & 0xFF00FF;
					uint br = data[p - width] & 0xFF00FF;

					uint tg = (data[p - 1] & 0xFF00FF00) >> 8;
					uint mg = (data[p] & 0xFF00FF00) >> 8;
					uint bg = (data[p - width] & 0xFF00FF00) >> 8;

					uint xr = (uint)(((tr - mr) * blurDistX >> 8) + mr);
					uint xg = (uint)(((tg - mg) * blurDistX >> 8) + mg);

					// Masking keeps just the two byte lanes.
					xr &= 0xFF00FF;
					xg &= 0xFF00FF;

					uint yr = (uint)(((br - xr) * blurDistY >> 8) + xr);
					uint yg = (uint)(((bg - xg) * blurDistY >> 8) + xg);

					yr &= 0xFF00FF;
					yg &= 0xFF00FF;

					data[p] = (yr | (yg << 8));
				}
			}
			Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, width, height, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_INT_8_8_8_8, data);

			return 0;
		}
	}
}

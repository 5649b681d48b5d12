/*
 * Each test builds a script from texture and effect elements with Demo.Textures and string
 * parameters, draws it once through Demo.Draw or Demo.Load at the current music position, and then
 * reads back frame pixels or a texture image to check the result. Several tests draw the same
 * script twice, putting a different value in a placeholder such as SPACING or MAP each time. Each
 * draw starts from the GL state that Demo.Load resets, so an earlier test's leftover matrices or
 * attributes do not carry over.
 */
using System;
using Talnetec.Glue;
using Talnetec.Main;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// Each effect type of TalnetecEffects, loaded by Script and drawn by EffectManager on the
	/// 640x480 window; pixels are counted from the lower left corner.
	/// </summary>
	public class EffectTests
	{
		/// <summary>
		/// Unlike the images that Demo.Textures names, this normal map is read from data/textures
		/// and not from testdata/.
		/// </summary>
		const string Normal = "<textures><texture name=\"normal\"><filename>data/textures/normal.png</filename></texture></textures>";

		/// <summary>
		/// Each channel may differ by up to 3: an expected 128 accepts anything from 125 to 131.
		/// The bytes are compared as ints, so the difference can be negative before Math.Abs is
		/// applied.
		/// </summary>
		static void AssertColour(int r, int g, int b, byte[] pixel)
		{
			Assert.True(Math.Abs(pixel[0] - r) <= 3 && Math.Abs(pixel[1] - g) <= 3 && Math.Abs(pixel[2] - b) <= 3,
				"expected " + r + "," + g + "," + b + " but was " + string.Join(",", pixel));
		}

		[Fact]
		public void BlendMultiplyGivesTheProductOfTheTwoColours()
		{
			Demo.Draw(Demo.Textures("yellow", "cyan") + "<effects><effect type=\"Blend\">" +
				"<parameter name=\"texture1\" type=\"texture\" value=\"yellow\"/><parameter name=\"texture2\" type=\"texture\" value=\"cyan\"/>" +
				"<parameter name=\"type\" type=\"System.String\" value=\"Multiply\"/><parameter name=\"opacity\" type=\"function\" value=\"1\"/></effect></effects>");
			AssertColour(128, 255, 0, Demo.Pixel(320, 240));
		}

		[Fact]
		public void BlokjesSpacingSpreadsTheBlocks()
		{
			string blokjes = Demo.Textures("yellow") + "<effects><effect type=\"Blokjes\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"width\" type=\"function\" value=\"4\"/><parameter name=\"height\" type=\"function\" value=\"4\"/>" +
				"<parameter name=\"center_x\" type=\"function\" value=\"0\"/><parameter name=\"center_y\" type=\"function\" value=\"0\"/>" +
				"<parameter name=\"angle\" type=\"function\" value=\"0\"/><parameter name=\"spacing\" type=\"function\" value=\"SPACING\"/></effect></effects>";
			// With spacing 1, the pixel near the lower left corner is covered by a yellow block.
			Demo.Draw(blokjes.Replace("SPACING", "1"));
			AssertColour(255, 255, 0, Demo.Pixel(5, 5));
			// With spacing 0.5, that corner pixel turns black while the window centre stays
			// yellow.
			Demo.Draw(blokjes.Replace("SPACING", "0.5"));
			AssertColour(0, 0, 0, Demo.Pixel(5, 5));
			AssertColour(255, 255, 0, Demo.Pixel(320, 240));
		}

		[Fact]
		public void BlurPixelshadedMixesAcrossTheEdge()
		{
			string blur = Demo.Textures("halves") + "<effects><effect type=\"BlurPixelshaded\"><parameter name=\"texture\" type=\"texture\" value=\"halves\"/>" +
				"<parameter name=\"radius\" type=\"function\" value=\"RADIUS\"/></effect></effects>";
			// Pixel 345 lies 25 pixels right of the centre column at 320; with radius 0 it keeps
			// the plain colour of its half.
			Demo.Draw(blur.Replace("RADIUS", "0"));
			AssertColour(0, 128, 0, Demo.Pixel(345, 240));
			// With radius 0.1, both red and green must pass 20 at that pixel, so colour from each
			// side of the edge must reach it.
			Demo.Draw(blur.Replace("RADIUS", "0.1"));
			byte[] p = Demo.Pixel(345, 240);
			Assert.True(p[0] > 20 && p[1] > 20, string.Join(",", p));
		}

		[Fact]
		public void BumpWithAFlatNormalMapShowsTheBase()
		{
			Demo.Draw(Demo.Textures("yellow") + Normal + "<effects><effect type=\"Bump\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"textureNormal\" type=\"texture\" value=\"normal\"/><parameter name=\"textureEnvironment\" type=\"texture\" value=\"yellow\"/></effect></effects>");
			AssertColour(255, 255, 0, Demo.Pixel(320, 240));
		}

		[Fact]
		public void DistortShiftsByItsDistortMap()
		{
			string distort = Demo.Textures("halves", "gray", "black") + "<effects><effect type=\"Distort\"><parameter name=\"textureMap\" type=\"texture\" value=\"halves\"/>" +
				"<parameter name=\"distortMap\" type=\"texture\" value=\"MAP\"/></effect></effects>";
			// The same textureMap is drawn first through a gray map and then through a black one,
			// and pixel 200 is compared between the two draws.
			Demo.Draw(distort.Replace("MAP", "gray"));
			AssertColour(128, 0, 0, Demo.Pixel(200, 240));
			AssertColour(0, 128, 0, Demo.Pixel(440, 240));
			Demo.Draw(distort.Replace("MAP", "black"));
			AssertColour(0, 128, 0, Demo.Pixel(200, 240));
		}

		[Fact]
		public void BlobPixelshadedDrawsItsRedShaderAndOnlyItself()
		{
			Demo.Draw(Demo.Textures("yellow") + "<effects><effect type=\"Blob_pixelshaded\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"amplitude\" type=\"function\" value=\"0.5\"/></effect><effect type=\"Layer\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"width\" type=\"function\" value=\"0.1\"/><parameter name=\"height\" type=\"function\" value=\"0.1\"/>" +
				"<parameter name=\"x\" type=\"function\" value=\"-0.8\"/><parameter name=\"alpha\" type=\"function\" value=\"1\"/></effect></effects>");
			// A Layer is drawn after the blob at x -0.8, so pixel 64 must show the Layer's yellow,
			// the centre the blob's red and the corner stays black.
			AssertColour(255, 25, 25, Demo.Pixel(320, 240));
			AssertColour(0, 0, 0, Demo.Pixel(5, 5));
			AssertColour(255, 255, 0, Demo.Pixel(64, 240));
		}

		[Fact]
		public void BlurWithLengthsZeroLeavesTheTextureAsItWas()
		{
			EffectManager manager = Demo.Load(Demo.Textures("vhalves") + "<effects><effect type=\"Blur\"><parameter name=\"texture\" type=\"texture\" value=\"vhalves\"/>" +
				"<parameter name=\"lengthX\" type=\"function\" value=\"0\"/><parameter name=\"lengthY\" type=\"function\" value=\"0\"/></effect></effects>");
			// Both buffers hold 512 by 512 RGBA bytes, the size glGetTexImage writes for a texture
			// of that size.
			byte[] before = new byte[512 * 512 * 4], after = new byte[512 * 512 * 4];
			TextureManager.Get("vhalves").Bind();
			// The texture is read back before drawing and again after, so the test compares the
			// source texture itself rather than the frame.
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, before);
			manager.Draw(Core.Music.Pos);
			TextureManager.Get("vhalves").Bind();
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, after);
			Assert.Equal(before, after);
		}

		[Fact]
		public void BlobDrawsItsTexturedSphere()
		{
			Demo.Draw(Demo.Textures("yellow") + "<effects><effect type=\"Blob\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"amplitude\" type=\"function\" value=\"0.5\"/></effect></effects>");
			AssertColour(255, 255, 0, Demo.Pixel(320, 240));
			AssertColour(0, 0, 0, Demo.Pixel(5, 5));
		}

		[Fact]
		public void GridMapsTheTextureThroughItsFunctions()
		{
			Demo.Draw(Demo.Textures("halves") + "<effects><effect type=\"Grid\"><parameter name=\"texture\" type=\"texture\" value=\"halves\"/>" +
				"<parameter name=\"u\" type=\"function\" value=\"1-x\"/><parameter name=\"v\" type=\"function\" value=\"y\"/>" +
				"<parameter name=\"alpha\" type=\"function\" value=\"1\"/></effect></effects>");
			AssertColour(0, 128, 0, Demo.Pixel(100, 240));
			AssertColour(128, 0, 0, Demo.Pixel(540, 240));
		}

		[Fact]
		public void JuliaCentreAndCornerDiffer()
		{
			// Julia is given no textures and no parameters.
			Demo.Draw("<effects><effect type=\"Julia\"/></effects>");
			AssertColour(255, 255, 255, Demo.Pixel(320, 240));
			AssertColour(0, 0, 0, Demo.Pixel(5, 5));
		}

		[Fact]
		public void KaleidoMirrorsItsFacets()
		{
			Demo.Draw(Demo.Textures("vhalves") + "<effects><effect type=\"Kaleido\"><parameter name=\"texture\" type=\"texture\" value=\"vhalves\"/>" +
				"<parameter name=\"Facetten\" type=\"System.Int32\" value=\"6\"/><parameter name=\"Rotation\" type=\"function\" value=\"0\"/></effect></effects>");
			// Rows 280 and 200 lie 40 pixels above and below the centre row 240, so equal colours
			// there show a mirror about the horizontal middle.
			Assert.Equal(Demo.Pixel(470, 280), Demo.Pixel(470, 200));
			Assert.NotEqual(Demo.Pixel(470, 280), Demo.Pixel(320, 420));
			double[] modelview = new double[16];
			// Demo.Load leaves the model-view matrix at identity, so finding identity after the
			// draw shows Kaleido restores the matrix it found.
			Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelview);
			Assert.Equal(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }, modelview);
		}

		[Fact]
		public void LayerShowsItsTextureWhereItsQuadLies()
		{
			Demo.Draw(Demo.Textures("yellow") + "<effects><effect type=\"Layer\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"width\" type=\"function\" value=\"0.5\"/><parameter name=\"height\" type=\"function\" value=\"0.5\"/>" +
				"<parameter name=\"alpha\" type=\"function\" value=\"1\"/></effect></effects>");
			AssertColour(255, 255, 0, Demo.Pixel(320, 240));
			AssertColour(0, 0, 0, Demo.Pixel(100, 240));
		}

		[Fact]
		public void LayerBlurMixesAcrossTheEdge()
		{
			Demo.Draw(Demo.Textures("halves") + "<effects><effect type=\"LayerBlur\"><parameter name=\"texture\" type=\"texture\" value=\"halves\"/>" +
				"<parameter name=\"radius\" type=\"function\" value=\"0.1\"/><parameter name=\"steps\" type=\"function\" value=\"8\"/></effect></effects>");
			byte[] p = Demo.Pixel(345, 240);
			Assert.True(p[0] > 20 && p[1] > 20, string.Join(",", p));
		}
	}
}

/*
 * Loads scripts that combine modules, textures, typed effect parameters, includes, render targets,
 * shaders and materials, then checks what EffectManager and TextureManager hold. Error cases go
 * through Demo.Load and must throw with a given message fragment. Synchronizer is tested on its
 * own: a temporary channel file is loaded, the time is set, and the samples are read back through
 * a Parser.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Talnetec.Glue;
using Talnetec.Main;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// Script, EffectManager, Synchronizer and script materials.
	/// </summary>
	public class ScriptTests
	{
		[Fact]
		public void ScriptLoadsModulesTexturesEffectsAndIncludes()
		{
			Demo.Start();
			string included = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(included, "<script><effects><effect type=\"Layer\" name=\"included\" start=\"2\" stop=\"3\">" +
				"<parameter name=\"texture\" type=\"texture\" value=\"sized\"/></effect></effects></script>");
			XmlDocument document = new XmlDocument();
			document.LoadXml("<script><module><filename>data/effects/TalnetecEffects.dll</filename></module>" + Demo.Textures("yellow") +
				"<textures><texture name=\"sized\"><size width=\"128\" height=\"32\"/></texture></textures>" +
				"<effects><effect type=\"Layer\" name=\"layer\" start=\"1.5\" stop=\"4\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"type\" type=\"System.String\" value=\"add\"/><parameter name=\"x\" type=\"function\" value=\"t*2\"/></effect></effects>" +
				"<include><filename>" + included + "</filename></include></script>");
			// A new Script has an EffectManager of its own, which knows the effects of the module only.
			Script script = new Script();
			// Only the script's child elements are passed, in document order. The include comes
			// last, so its effect lands after the script's own at index 1.
			DecimalComma.Run(() => script.Load(document.SelectNodes("//script/*")));

			Effect layer = script.effectManager.Effects[0];
			Assert.Equal("layer", layer.Name);
			Assert.Equal(TimeSpan.FromSeconds(1.5), layer.Start);
			Assert.Equal(TimeSpan.FromSeconds(4), layer.Stop);
			// A texture-typed parameter holds the very instance TextureManager returns for that
			// name.
			Assert.Same(TextureManager.Get("yellow"), layer.Parameters["texture"].Value);
			Assert.Equal(64, TextureManager.Get("yellow").Width);
			Assert.Equal("add", layer.Parameters["type"].Value);
			// A function-typed parameter becomes a Parser: with variable 0 at 3, t*2 gives 6.
			Parser x = (Parser)layer.Parameters["x"].Value;
			x.SetVar(0, 3);
			Assert.Equal(6, x.Calculate());
			Assert.Equal("included", script.effectManager.Effects[1].Name);
			// A texture given only a size element is created at that width and height.
			Assert.Equal(128, TextureManager.Get("sized").Width);
			Assert.Equal(32, TextureManager.Get("sized").Height);
		}

		[Theory]
		[InlineData("<timeline/>", "unknown element : timeline")]
		[InlineData("<effects><effect type=\"Fire\"/></effects>", "unknown effect: Fire")]
		[InlineData("<effects><effect type=\"Layer\"/></effects>", "some required parameters not definded")]
		[InlineData("<effects><effect type=\"Julia\"><material name=\"m\" shader=\"missing\"/></effect></effects>", "'missing' does not exist")]
		public void ScriptErrorsStopLoading(string script, string message)
		{
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => Demo.Load(script));
			Assert.Contains(message, e.Message);
		}

		[Fact]
		public void TheTimerIsTheFractionOfTheEffectsLifetime()
		{
			EffectManager manager = Demo.Load("<effects><effect type=\"Julia\"/></effects>");
			TimeSpan before = Core.Music.Pos;
			manager.Draw(Core.Music.Pos);
			TimeSpan after = Core.Music.Pos;
			double timer = (double)manager.Effects[0].Parameters["timer"].Value;
			// With no start or stop given, the test expects the timer to be the music position in
			// seconds divided by 1000, read between the positions before and after Draw.
			Assert.InRange(timer, before.TotalSeconds / 1000, after.TotalSeconds / 1000);
		}

		[Fact]
		public void TheRenderTargetPassFillsTheTargetTexture()
		{
			Demo.Draw(Demo.Textures("yellow") + "<textures><texture name=\"target\"><size width=\"64\" height=\"64\"/></texture></textures>" +
				"<effects><effect type=\"Layer\"><rendertarget texture=\"target\"/><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"alpha\" type=\"function\" value=\"1\"/></effect></effects>");
			// Offset 6000 is texel 2000 of the 64 by 64 RGB image, row 31 and column 16, well
			// inside the target, which the layer must have filled with yellow.
			byte[] texels = new byte[64 * 64 * 3];
			TextureManager.Get("target").Bind();
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, texels);
			Assert.Equal(new byte[] { 255, 255, 0 }, new byte[] { texels[6000], texels[6001], texels[6002] });
		}

		[Fact]
		public void SynchronizerChannelsAreReadByI()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(file, "<Synchronizer><Channel id=\"3\" type=\"Sawtooth\"><Key time=\"0\" label=\"a\"/><Key time=\"2.5\" label=\"b\"/></Channel>" +
				"<Channel id=\"4\" type=\"Block\"><Key time=\"0.5\" label=\"c\"/></Channel></Synchronizer>");
			Synchronizer synchronizer = new Synchronizer();
			// The table given to Samples before Load is the same one the parser reads after
			// SetTime.
			synchronizer.Samples = new Hashtable();
			DecimalComma.Run(() => synchronizer.Load(file));
			// At time 1, channel 3 lies between its keys at 0 and 2.5, and channel 4 is past its
			// only key at 0.5; the two readings must combine to 5.
			synchronizer.SetTime(1);
			Parser parser = new Parser("i(3)*10+i(4)");
			parser.SetSample(synchronizer.Samples);
			Assert.Equal(5, parser.Calculate(), 6);
		}

		[Fact]
		public void AMaterialGivesItsEffectItsShader()
		{
			Demo.Draw(Demo.Textures("yellow") + "<shaders><shader name=\"orange\" vertex=\"data/pixelshaders/colour.vertex\" fragment=\"data/pixelshaders/colour.fragment\"/></shaders>" +
				"<effects><effect type=\"Layer\"><material name=\"orange\" shader=\"orange\"/><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/>" +
				"<parameter name=\"width\" type=\"function\" value=\"0.5\"/><parameter name=\"alpha\" type=\"function\" value=\"1\"/></effect></effects>");
			// The shader's colour replaces the yellow texture's in the centre, and with width 0.5
			// the layer leaves x 20 black.
			Assert.Equal(new byte[] { 255, 128, 0 }, Demo.Pixel(320, 240));
			Assert.Equal(new byte[] { 0, 0, 0 }, Demo.Pixel(20, 240));
		}
	}
}

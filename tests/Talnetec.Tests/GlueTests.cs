/*
 * Checks that the engine's lower layers fail loudly or keep their state. It covers a shader that
 * will not compile, effects that load but refuse to draw, a missing image file, an image rescaled
 * on load, and a Material that survives binary serialization. Most tests call Demo.Start first.
 * The effect cases go through Demo.Load and fail only on the first Draw at the current music
 * position. The console test hooks the static GeneralWroteEvent and always unhooks it.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Talnetec.Glue;
using Talnetec.Glue.Logging;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// The error paths under the effects: shaders, textures and the effects' own checks.
	/// </summary>
	public class GlueTests
	{
		[Fact]
		public void AShaderThatDoesNotCompileThrows()
		{
			Demo.Start();
			// The fragment source uses a name it never declares, so compiling fails and
			// SetFragmentByString throws with exactly this message.
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => new Shader("broken").SetFragmentByString("void main()\n{\n\tgl_FragColor = colour;\n}"));
			Assert.Equal("fragment shader compile error", e.Message);
		}

		[Theory]
		[InlineData("<effect type=\"Blend\"><parameter name=\"texture1\" type=\"texture\" value=\"yellow\"/><parameter name=\"texture2\" type=\"texture\" value=\"yellow\"/>" +
			"<parameter name=\"type\" type=\"System.String\" value=\"Burn\"/></effect>", "je kan niet")]
		[InlineData("<effect type=\"Layer\"><parameter name=\"texture\" type=\"texture\" value=\"yellow\"/><parameter name=\"type\" type=\"System.String\" value=\"sub\"/></effect>", "niet sub ondersteund")]
		[InlineData("<effect type=\"MeshXmlEffect\"><parameter name=\"rootDirectory\" type=\"System.String\" value=\"data/scenes/\"/>" +
			"<parameter name=\"filename\" type=\"System.String\" value=\"quad.xml\"/><parameter name=\"camera\" type=\"System.String\" value=\"Camera02\"/></effect>", "Camera02")]
		public void AnEffectRefusesWhatItCannotDraw(string effect, string message)
		{
			// Demo.Load must succeed here. Each case is rejected only when Draw runs, and the
			// exception text must contain that case's message fragment.
			EffectManager manager = Demo.Load("<module><filename>Talnetec.exe</filename></module>" + Demo.Textures("yellow") + "<effects>" + effect + "</effects>");
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => manager.Draw(Core.Music.Pos));
			Assert.Contains(message, e.Message);
		}

		[Fact]
		public void AConsoleHandsWhatItWritesToTheSharedEvent()
		{
			string wrote = null;
			Talnetec.Glue.Logging.Console.WroteEventHandler handler = delegate(object sender, WroteEventArgs e) { wrote = e.Wrote; };
			Talnetec.Glue.Logging.Console.GeneralWroteEvent += handler;
			// The handler is removed in finally because the event is static and would otherwise
			// stay hooked for every later Console in the test run.
			try { new Talnetec.Glue.Logging.Console("test").WriteLine("loading"); }
			finally { Talnetec.Glue.Logging.Console.GeneralWroteEvent -= handler; }
			Assert.Equal("loading", wrote);
		}

		[Fact]
		public void AMaterialKeepsItsNameAndItsTexturesThroughSerialization()
		{
			Demo.Start();
			Material material = new Material("quad");
			material.Diffuse = TextureManager.LoadTexture("testdata/yellow.png", "testdata/yellow.png");
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, material);
			stream.Position = 0;
			Material copy = (Material)new BinaryFormatter().Deserialize(stream);
			Assert.Equal("quad", copy.Name);
			// Assert.Same, not Equal: deserializing is expected to hand back the very Texture
			// instance already loaded, while the never-set Lightmap comes back null.
			Assert.Same(material.Diffuse, copy.Diffuse);
			Assert.Null(copy.Lightmap);
		}

		[Fact]
		public void ATextureFileThatDoesNotExistThrows()
		{
			Demo.Start();
			// The message is the literal prefix followed directly by the path exactly as it was
			// passed.
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => new Texture("testdata/missing.png"));
			Assert.Equal("error loading image :testdata/missing.png", e.Message);
		}

		[Fact]
		public void AnImageIsRescaledToThePowersOfTwoBelowIt()
		{
			Demo.Start();
			Texture texture = new Texture("testdata/npot.png");
			Assert.Equal(64, texture.Width);
			Assert.Equal(64, texture.Height);
		}
	}
}

using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Talnetec.Main;
using Tao.OpenGl;
using Xunit;

// SDL's GL context is current only on the thread that opened the window.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace Talnetec.Tests
{
	/// <summary>
	/// Starts the program's core once, in the test output folder, as KickStart.Main does, then
	/// loads scripts and draws them through it.
	/// </summary>
	static class Demo
	{
		static Demo()
		{
			Core.Init();
			Core.PostInit();
			GlExtensionLoader.LoadAllExtensions();
			Core.Music.Play("testdata/demo.ogg");
			// The mixer would call back on its own thread when the track ends, and that thread
			// keeps the test process from exiting; StartTests sees the demo end with its track.
			Tao.Sdl.SdlMixer.Mix_HookMusicFinished(null);
		}

		public static void Start()
		{
		}

		/// <summary>
		/// Texture elements named after the tests' own images in testdata/.
		/// </summary>
		public static string Textures(params string[] names)
		{
			string r = "<textures>";
			foreach (string name in names)
				r += "<texture name=\"" + name + "\"><filename>testdata/" + name + ".png</filename></texture>";
			return r + "</textures>";
		}

		/// <summary>
		/// Loads the elements of a script into an EffectManager of its own with the modules of
		/// data/effects; effects of "effect" run from 0 to 1000 seconds.
		/// </summary>
		public static EffectManager Load(string script)
		{
			Start();
			Reset();
			EffectManager manager = new EffectManager();
			manager.LoadAllModules("data/effects");
			Script s = new Script();
			s.effectManager = manager;
			XmlDocument document = new XmlDocument();
			document.LoadXml("<script>" + script.Replace("<effect ", "<effect name=\"e\" start=\"0\" stop=\"1000\" ") + "</script>");
			s.Load(document.SelectNodes("//script/*"));
			return manager;
		}

		public static EffectManager Draw(string script)
		{
			EffectManager manager = Load(script);
			manager.Draw(Core.Music.Pos);
			return manager;
		}

		/// <summary>
		/// The red, green and blue of a pixel of the frame, counted from its lower left corner.
		/// </summary>
		public static byte[] Pixel(int x, int y)
		{
			byte[] p = new byte[3];
			Gl.glReadPixels(x, y, 1, 1, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, p);
			return p;
		}

		/// <summary>
		/// The head of the window's SDL surface in SDL 1.2's own layout: flags, format, w, h.
		/// </summary>
		public struct SdlSurface
		{
			public int flags;
			public IntPtr format;
			public int w, h;
		}

		public static SdlSurface Surface()
		{
			return (SdlSurface)Marshal.PtrToStructure(Tao.Sdl.Sdl.SDL_GetVideoSurface(), typeof(SdlSurface));
		}

		/// <summary>
		/// Undoes what a failed draw left behind: pushed attributes and matrices and a bound
		/// program.
		/// </summary>
		static void Reset()
		{
			int depth;
			Gl.glGetIntegerv(Gl.GL_ATTRIB_STACK_DEPTH, out depth);
			for (; depth > 0; depth--)
				Gl.glPopAttrib();
			Gl.glUseProgramObjectARB(0);
			foreach (int mode in new int[] { Gl.GL_PROJECTION, Gl.GL_MODELVIEW })
			{
				Gl.glMatrixMode(mode);
				Gl.glGetIntegerv(mode == Gl.GL_PROJECTION ? Gl.GL_PROJECTION_STACK_DEPTH : Gl.GL_MODELVIEW_STACK_DEPTH, out depth);
				for (; depth > 1; depth--)
					Gl.glPopMatrix();
				Gl.glLoadIdentity();
			}
		}
	}

	/// <summary>
	/// Runs a step under a culture that writes decimals with a comma, as on such a machine.
	/// </summary>
	static class DecimalComma
	{
		public static void Run(Action step)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { step(); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}
	}
}

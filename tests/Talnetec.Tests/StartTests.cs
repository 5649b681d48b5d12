/*
 * Starts Talnetec.exe under mono as a separate process to check how it exits, and loads
 * configuration.xml files into the running Core.Video. Run sets the working folder, points SDL
 * audio at its dummy driver, and drains standard output in the background. Standard error is left
 * for the test to read. The end-of-track test runs from a fresh temporary copy of data with its
 * own track and script. The configuration test restores window size and motion blur in finally so
 * later tests find the usual window.
 */
using System;
using System.Diagnostics;
using System.IO;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// Talnetec.exe started as a user starts it, and the configuration it reads.
	/// </summary>
	public class StartTests
	{
		static Process Run(string folder, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.GetFullPath("Talnetec.exe") + "\" " + arguments);
			info.WorkingDirectory = folder;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["SDL_AUDIODRIVER"] = "dummy";
			Process process = Process.Start(info);
			// Output is read asynchronously into an empty handler so that a full stdout pipe
			// cannot stall the child process.
			process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { };
			process.BeginOutputReadLine();
			return process;
		}

		static void Copy(string from, string to)
		{
			// File.Copy here never overwrites, so the target must be fresh, as the GUID-named
			// folders are.
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string folder in Directory.GetDirectories(from))
				Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
		}

		[Fact]
		public void TheDemoEndsByItselfWhenItsTrackEnds()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Copy("data", Path.Combine(folder, "data"));
			// This copy overwrites the track taken from data with the test one; the script's only
			// effect stops at 1 second.
			File.Copy("testdata/demo.ogg", Path.Combine(folder, "data/demo.ogg"), true);
			File.WriteAllText(Path.Combine(folder, "data/script.xml"), "<script><textures><texture name=\"blank\"><filename>data/textures/blank.png</filename></texture></textures>" +
				"<effects><effect type=\"Layer\" name=\"layer\" start=\"0\" stop=\"1\"><parameter name=\"texture\" type=\"texture\" value=\"blank\"/>" +
				"<parameter name=\"width\" type=\"function\" value=\"i(1)\"/></effect></effects></script>");
			Process process = Run(folder, "");
			// On timeout the process is killed before the assertions, so no demo is left running.
			bool ended = process.WaitForExit(60000);
			if (!ended)
				process.Kill();
			Assert.True(ended, "the demo did not end");
			Assert.Equal(0, process.ExitCode);
		}

		[Fact]
		public void AnUnknownOptionStopsTheDemo()
		{
			Process process = Run(".", "--bogus");
			// Standard error is read to its end before waiting, so a full error pipe cannot keep
			// the process from exiting.
			string error = process.StandardError.ReadToEnd();
			Assert.True(process.WaitForExit(60000));
			Assert.NotEqual(0, process.ExitCode);
			Assert.Contains("unknown command line option :--bogus", error);
		}

		[Fact]
		public void ConfigurationLandsOnTheVideo()
		{
			Demo.Start();
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
			Directory.CreateDirectory(folder);
			File.WriteAllText(folder + "configuration.xml", "<configuration><video><title>tried</title><width>320</width><height>240</height>" +
				"<progresscount>7</progresscount><fullscreen>false</fullscreen><motionblur>true</motionblur>" +
				"<loadingImage filename=\"loading.png\"/><defaultImage filename=\"default.png\"/></video></configuration>");
			Configuration configuration = new Configuration();
			configuration.DataPath = folder;
			try
			{
				// As at start-up: no events waiting, a window whose size is not set yet.
				Core.Video.Display();
				Core.Video.Resize(0, 0);
				configuration.Load("configuration.xml");
				Core.Video.Display();
				Assert.Equal(320, Demo.Surface().w);
				Assert.Equal(240, Demo.Surface().h);
				Assert.Equal("tried", Core.Video.Title);
				Assert.Equal(320, Core.Video.Width);
				Assert.Equal(240, Core.Video.Height);
				Assert.True(Core.Video.MotionBlur);
				Assert.Equal(7, configuration.Progresscount);
				Assert.Equal("loading.png", configuration.LoadingImage);
				Assert.Equal("default.png", configuration.DefaultImage);
			}
			finally
			{
				Core.Video.Resize(640, 480);
				Core.Video.MotionBlur = false;
			}
			// The same Configuration is reused, and an element the video section does not know
			// makes Load throw.
			File.WriteAllText(folder + "configuration.xml", "<configuration><video><depth>32</depth></video></configuration>");
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => configuration.Load("configuration.xml"));
			Assert.Contains("unknown element in video section : depth", e.Message);
		}
	}
}

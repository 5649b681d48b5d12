/*
 * Drives Core.Video with synthetic SDL events, Core.Music with seeks, and the Timer effect
 * directly. Events queued through SdlEvents take effect only on the next Display call. The finally
 * block resets the key handler, Quit and the 640 by 480 size for later tests.
 */
using System;
using System.Collections;
using System.Threading;
using Talnetec.Glue;
using Talnetec.Main;
using Talnetec.Video;
using Tao.Sdl;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// The SDL window's events, the clock's seek and the Timer effect.
	/// </summary>
	public class VideoTests
	{
		[Fact]
		public void DisplayTurnsSdlEventsIntoQuitResizeAndKeys()
		{
			Demo.Start();
			string keys = "";
			KeyBoard.KeyEventHandler handler = delegate(object sender, KeyBoard.KeyEventArgs e) { keys += e.Key; };
			KeyBoard.KeyDown += handler;
			try
			{
				SdlEvents.Key('q');
				Core.Video.Display();
				Assert.Equal("q", keys);
				Assert.False(Core.Video.Quit);

				SdlEvents.Key(Sdl.SDLK_ESCAPE);
				Core.Video.Display();
				Assert.True(Core.Video.Quit);
				// The handler appends each key, so escape shows up as character 27 after the q,
				// and it also sets Quit.
				Assert.Equal("q\u001b", keys);

				Core.Video.Quit = false;
				Sdl.SDL_Event quit = new Sdl.SDL_Event();
				quit.type = Sdl.SDL_QUIT;
				SdlEvents.Push(quit);
				Core.Video.Display();
				Assert.True(Core.Video.Quit);

				SdlEvents.Resize(320, 200);
				Core.Video.Display();
				Assert.Equal(320, Core.Video.Width);
				Assert.Equal(200, Core.Video.Height);
				Assert.Equal(Sdl.SDL_RESIZABLE, Demo.Surface().flags & Sdl.SDL_RESIZABLE);
			}
			finally
			{
				KeyBoard.KeyDown -= handler;
				Core.Video.Quit = false;
				Core.Video.Resize(640, 480);
			}
		}

		[Fact]
		public void SeekMovesTheClockAndStopsAtZero()
		{
			Demo.Start();
			TimeSpan before = Core.Music.Pos;
			Core.Music.Seek(-10);
			// The test expects Seek(-10) to move Pos 10 to 11 seconds past where it was, and a
			// large Seek to bring it back into the first second, never below zero.
			Assert.InRange(Core.Music.Pos - before, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(11));
			Core.Music.Seek(1000);
			Assert.InRange(Core.Music.Pos, TimeSpan.Zero, TimeSpan.FromSeconds(1));
		}

		[Fact]
		public void TimerWritesTheSecondsSinceItWasMade()
		{
			Demo.Start();
			EffectManager manager = new EffectManager();
			manager.LoadAllModules("data/effects");
			Effect timer = manager.CreateEffect("Timer");
			Thread.Sleep(20);
			Hashtable parameters = new Hashtable();
			// Draw is found by reflection through its Hashtable overload. It must return the same
			// table, holding a timer of at least the 20 ms slept.
			object returned = timer.GetType().GetMethod("Draw", new Type[] { typeof(Hashtable) }).Invoke(timer, new object[] { parameters });
			Assert.Same(parameters, returned);
			Assert.InRange((double)parameters["timer"], 0.02, 5);
		}
	}
}

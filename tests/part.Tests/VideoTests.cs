using Tao.OpenGl;
using Tao.Sdl;
using Xunit;

// SDL's GL context is current only on the thread that opened the window.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

/// <summary>
/// The part library's Video window, opened once, and FontBitmapped drawing in it.
/// </summary>
public class VideoTests
{
	static Video video = new Video();

	static void Push(Sdl.SDL_Event e)
	{
		Assert.True(Sdl.SDL_PushEvent(out e) == 0, Sdl.SDL_GetError());
	}

	static Sdl.SDL_Event Key(int sym)
	{
		Sdl.SDL_Event e = new Sdl.SDL_Event();
		e.type = Sdl.SDL_KEYDOWN;
		e.key.type = Sdl.SDL_KEYDOWN;
		e.key.keysym.sym = sym;
		return e;
	}

	[Fact]
	public void KeysReachKeyDownAndEscapeQuits()
	{
		string keys = "";
		video.KeyDown += delegate(object sender, Video.KeyEventArgs e) { keys += e.Key; };
		Push(Key('p'));
		video.Display();
		Assert.Equal("p", keys);
		Assert.False(video.Quit);
		Push(Key(Sdl.SDLK_ESCAPE));
		video.Display();
		Assert.True(video.Quit);
		video.Quit = false;
	}

	[Fact]
	public void AResizeEventSetsWidthAndHeight()
	{
		Sdl.SDL_Event resize = new Sdl.SDL_Event();
		resize.type = Sdl.SDL_VIDEORESIZE;
		resize.resize.type = Sdl.SDL_VIDEORESIZE;
		resize.resize.w = 400;
		resize.resize.h = 300;
		Push(resize);
		video.Display();
		Assert.Equal(400, video.Width);
		Assert.Equal(300, video.Height);
		resize.resize.w = 640;
		resize.resize.h = 480;
		Push(resize);
		video.Display();
	}

	[Fact]
	public void WriteDrawsItsTextWhereItIsAsked()
	{
		new FontBitmapped().Write(10, 25, "AB");
		byte[] frame = new byte[640 * 480];
		Gl.glReadPixels(0, 0, 640, 480, Gl.GL_RED, Gl.GL_UNSIGNED_BYTE, frame);
		int inside = 0, outside = 0;
		for (int y = 0; y < 480; y++)
			for (int x = 0; x < 640; x++)
				if (frame[y * 640 + x] == 255)
				{
					if (x >= 80 && x < 100 && y >= 236 && y < 254)
						inside++;
					else
						outside++;
				}
		Assert.True(inside > 20, inside + " white pixels in the text's place");
		Assert.Equal(0, outside);
	}
}

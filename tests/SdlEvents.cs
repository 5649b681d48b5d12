using Tao.Sdl;
using Xunit;

/// <summary>
/// Puts SDL events on the queue that a window's Display reads; both test projects use it.
/// </summary>
static class SdlEvents
{
	public static void Push(Sdl.SDL_Event e)
	{
		Assert.True(Sdl.SDL_PushEvent(out e) == 0, Sdl.SDL_GetError());
	}

	public static void Key(int sym)
	{
		Sdl.SDL_Event e = new Sdl.SDL_Event();
		e.type = Sdl.SDL_KEYDOWN;
		e.key.type = Sdl.SDL_KEYDOWN;
		e.key.keysym.sym = sym;
		Push(e);
	}

	public static void Resize(int width, int height)
	{
		Sdl.SDL_Event e = new Sdl.SDL_Event();
		e.type = Sdl.SDL_VIDEORESIZE;
		e.resize.type = Sdl.SDL_VIDEORESIZE;
		e.resize.w = width;
		e.resize.h = height;
		Push(e);
	}
}

/*
 * Drives an SDL window with an OpenGL context: the constructor opens it, resize recreates it at
 * the current size, and Display drains queued events each frame before presenting. Resize events
 * feed back through the base Resize, key presses go to KeyBoard listeners, and quit or Escape set
 * Quit for the caller's loop.
 */
using Tao.Sdl;
using Tao.OpenGl;
using System.Runtime.InteropServices;
using System;

namespace Talnetec.Video {
    public class VideoSdl : Video {

      public VideoSdl() {
		Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);  
		
		/* set the display mode */
		Sdl.SDL_SetVideoMode(640, 480, 24, Sdl.SDL_OPENGL | Sdl.SDL_RESIZABLE);
      }

      public override void Init() {
	resize();
      }

      public override void setTitle(string title) {
	Sdl.SDL_WM_SetCaption(title,null);

      }

      static string glVersion;   /* OpenGL version */
      static string vendor;      /* OpenGL format vendor */ 
      static string videoCard;   /* OpenGL renderer */
      public override void resize() {
		// The Width and Height setters each call this, so setting Width to 800 while Height is
		// still 0 returns here until Height is set too.
		if (Width == 0 || Height == 0) return;
		/* set the proper viewport and projection */
		Console.WriteLine("resizing to " + Width + "x" + Height);
		int mode = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF | Sdl.SDL_RESIZABLE; 

		if(FullScreen) mode |= Sdl.SDL_FULLSCREEN;

		// A depth of 0 keeps the display's current bits per pixel.
		Sdl.SDL_SetVideoMode(Width, Height, 0, mode);

		Sdl.SDL_ShowCursor(0);

		glVersion = Gl.glGetString(Gl.GL_VERSION);
        videoCard = Gl.glGetString(Gl.GL_RENDERER);
        vendor = Gl.glGetString(Gl.GL_VENDOR);


		Console.WriteLine("GL_VERSION:"+glVersion);
		Console.WriteLine("GL_RENDERER:"+videoCard);
		Console.WriteLine("GL_VENDOR:"+vendor);


		Gl.glViewport(0,0,Width,Height);
		Gl.glMatrixMode(Gl.GL_PROJECTION);
		// Identity replaces any projection loaded earlier, such as the one from Initialize,
		// leaving the default -1 to 1 view volume.
		Gl.glLoadIdentity();
		Gl.glMatrixMode(Gl.GL_MODELVIEW);
		Gl.glLoadIdentity();
      }


      public override void Display() {
		/* Process incoming events. */
		
	Sdl.SDL_Event sdle;
		
	while(Sdl.SDL_PollEvent(out sdle) != 0) {
		switch(sdle.type) {
			case Sdl.SDL_QUIT:
			Console.WriteLine("user wants to escape");
			Quit = true;
		
			break;
			case Sdl.SDL_VIDEORESIZE:
			{
                Console.WriteLine("user wants to resize");
				Resize(sdle.resize.w, sdle.resize.h);
				
			}

			break;
			case Sdl.SDL_KEYDOWN:

				// Escape sets Quit, but the key is still passed on to the listeners.
				if(sdle.key.keysym.sym == Sdl.SDLK_ESCAPE) Quit = true;
				// Printable SDL key symbols equal their ASCII codes, so 'a' arrives as 97.
				KeyBoard.KeyPressed((char)sdle.key.keysym.sym);
			break;
			case Sdl.SDL_MOUSEMOTION:
			break;
			case Sdl.SDL_MOUSEBUTTONDOWN:
			break;
			case Sdl.SDL_MOUSEBUTTONUP:
			break;
			case Sdl.SDL_KEYUP:
			break;
		}
	}
	Gl.glFlush();
	Sdl.SDL_GL_SwapBuffers();
      }
    }

}

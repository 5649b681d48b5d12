using System;

namespace Talnetec.Video {
    public class Video {

      public bool Quit = false;
      private int width;
      public int height;
      public string title;
      public bool FullScreen;
      public bool MotionBlur;
      public double fps;

      public Video() {
	// Every Video instance subscribes to the static KeyDown event, so the static event holds a
	// reference to each instance created.
	KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(this.KeyDownEventHandler);
      }

      public int Width {
	set {
	  // Assigning the current value again skips resize(), so no mode switch happens when the size
	  // is unchanged.
	  if (width != value) {
	    width = value;
	    resize();
	  }
	}
	get {
	  return width;
	}
      }
      public int Height {
	set {
	  if (height != value) {
	    height = value;
	    resize();
	  }
	}
	get {
	  return height;
	}
      }
      public string Title {
	set {
	  title = value;
	  // Stores the text and then forwards it to setTitle, which does nothing here unless a
	  // subclass overrides it.
	  setTitle(value);
	}
	get {
	  return title;
	}
      }

      public int Counter = 10;

      public virtual void setTitle(string title) {

      }

      public DateTime lastDrawn = DateTime.Now;

      public void Initialize() {
		/* Set the clear color. */
	    Tao.OpenGl.Gl.glClearColor(0, 0, 0, 0);
		
		/* Setup our projection. */
		Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION); 
		Tao.OpenGl.Gl.glLoadIdentity();
		// Maps the unit square to the window, so coordinates from 0 to 1 span the whole viewport
		// on both axes.
		Tao.OpenGl.Gl.glOrtho(0, 1, 0, 1, -1, 1);

		Tao.OpenGl.Gl.glShadeModel(Tao.OpenGl.Gl.GL_SMOOTH);

		/*
		 * Set the depth function to LEQUAL, and enable
		 * depth testing.
		 */
        Tao.OpenGl.Gl.glClearDepth(1.0);
		Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
		// A cleared depth of 1.0 with a less-or-equal test lets fragments at the far plane still
		// pass.
		Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_LEQUAL);

	    Tao.OpenGl.Gl.glHint(Tao.OpenGl.Gl.GL_PERSPECTIVE_CORRECTION_HINT, Tao.OpenGl.Gl.GL_NICEST);
      }
    public void KeyDownEventHandler(Object sender, KeyBoard.KeyEventArgs kea) {

    }
	// child classes should have a display
	public virtual void Display() {
    }
	// child classes should have an init function, this is not the one called when the class is created
	// the Init function is called to init/reset the ogl settings.
	public virtual void Init() {
	}
	
	public virtual void resize() {

	}
	/// <summary>
	/// Writes both fields directly and calls resize() once, unlike the property setters, which
	/// would call it once per changed side.
	/// </summary>
	public void  Resize(int _width, int _height) {
	    width = _width;
	    height = _height;
	    resize();
	}
	
	public override string ToString() {
		return "width\t: " + Width +
		  "\nheight\t: " + Height +
		  "\nfullscreen\t: " + FullScreen +
		  "\nMotionBlur\t: " + MotionBlur +
		  "\ntitle\t: " + Title +
		  "\n";
	}
    }
}

/*
 * Wraps an SDL window with an OpenGL context for 2D drawing with alpha blending, and turns the SDL
 * event queue into .NET events. The constructor starts SDL, opens a 640 by 480 OpenGL window and
 * sets the GL state through Initialize. The caller then draws and calls Display once per frame
 * until Quit becomes true. Display reports one pending GL error, swaps buffers, and drains every
 * queued SDL event into Quit, size changes or the KeyDown, MouseMovement and MouseButton events.
 * Every 50 frames it writes the measured frame rate into the window title, and setting Width or
 * Height to a new value resets the viewport and both matrices through resize.
 */
using System;
using Tao.Sdl;

/// <summary>
/// Video class
/// </summary>
public class Video
{
    /// <summary>
    /// Mouse button event arguments
    /// </summary>
    public class MouseButtonEventArgs
    {
        /// <summary>
        /// Buttons
        /// </summary>
        public int Buttons;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c"></param>
        public MouseButtonEventArgs(int c)
        {
            // Display passes -1 when any button goes down and 1 when one goes up; which button it
            // was is not carried.
            Buttons = c;
        }
    }
    /// <summary>
    /// Mouse motion event arguments
    /// </summary>
    public class MouseMovementEventArgs
    {
        /// <summary>
        /// X position
        /// </summary>
        public double X;
        /// <summary>
        /// Y position
        /// </summary>
        public double Y;
        /// <summary>
        /// Change in x position
        /// </summary>
        public double DX;
        /// <summary>
        /// Change in y position
        /// </summary>
        public double DY;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">X-position</param>
        /// <param name="y">Y-position</param>
        /// <param name="dx">Displacement [x]</param>
        /// <param name="dy">Displacement [y]</param>
        public MouseMovementEventArgs(double x, double y, double dx, double dy)
        {
            // Display passes Y already flipped as Height minus the SDL y, so y = 0 is the bottom
            // edge, while DX and DY keep the sign SDL gives them.
            DX = dx;
            DY = dy;
            X = x;
            Y = y;
        }
        /// <summary>
        /// Stringize Function
        /// </summary>
        /// <returns>String Representation</returns>
        public override string ToString()
        {
            // Gives text such as "(dx = 3,dy = -2,x = 100,y = 50)", with the deltas first.
            return "(dx = " + DX + ",dy = " + DY + ",x = " + X + ",y = " + Y + ")";
        }
    }
    /// <summary>
    /// Key press event arguments
    /// </summary>
    public class KeyEventArgs
    {
        /// <summary>
        /// Key
        /// </summary>
        public char Key;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Key">Key</param>
        public KeyEventArgs(char Key)
        {
            // Display fills this with the SDL key symbol cast to char; for printable ASCII keys
            // the symbol equals the character, so pressing a gives 'a', while other keys such as
            // arrows give values outside that range.
            this.Key = Key;
        }
    }
    /// <summary>
    /// The quit flag
    /// </summary>
    public bool Quit;
    /// <summary>
    /// The KeyEventHandler delegate
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    /// <summary>
    /// The MouseMovementEventHandler delegate
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MouseMovementEventHandler(object sender, MouseMovementEventArgs e);
    /// <summary>
    /// The MouseButtonEventHandler delegate
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    /// <summary>
    /// Event called when mouse buttons are pressed
    /// </summary>
    public event MouseButtonEventHandler MouseButton;
    /// <summary>
    /// Event called when mouse is moved
    /// </summary>
    public event MouseMovementEventHandler MouseMovement;
    /// <summary>
    /// Event called when key is pressed
    /// </summary>
    public event KeyEventHandler KeyDown;
    /// <summary>
    /// Width of the window
    /// </summary>
    private int width;
    /// <summary>
    /// Height of the window
    /// </summary>
    private int height;
    /// <summary>
    /// Should we display in fullscreen mode?
    /// </summary>
    public bool FullScreen = false;
    /// <summary>
    /// Should we use motion blur?
    /// </summary>
    public bool MotionBlur = false;
    /// <summary>
    /// The SDL drawing surface
    /// </summary>
    public IntPtr surface;
    /// <summary>
    /// Width getter/setter
    /// </summary>
    public int Width
    {
        get
        {
            return width;
        }
        set
        {
            // Only a real change calls resize, and resize reads both Width and Height, so setting
            // the same value again leaves the viewport and matrices alone.
            if (width != value)
            {
                width = value;
                resize();
            }
        }
    }
    /// <summary>
    /// Height getter/setter
    /// </summary>
    public int Height
    {
        get
        {
            return height;
        }
        set
        {
            // As with Width, only a change triggers resize; setting Width and then Height runs
            // resize twice, the first time with the old height.
            if (height != value)
            {
                height = value;
                resize();
            }
        }
    }
    /// <summary>
    /// The fps
    /// </summary>
    public double fps;
    /// <summary>
    /// Numebr of frames between each recalculation of fps
    /// </summary>
    public int Counter = 50;
    /// <summary>
    /// The last time
    /// </summary>
    private System.DateTime lastDrawn = DateTime.Now;
    /// <summary>
    /// title
    /// </summary>
    private string title;
    /// <summary>
    /// title getter/setter
    /// </summary>
    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            // SDL is only told about a changed caption; Display overwrites the title every 50
            // frames with the frame rate, so a custom title lasts until the next fps update.
            if (title != value)
            {
                title = value;
                Sdl.SDL_WM_SetCaption(title, null);
            }
        }
    }
    /// <summary>
    /// The MouseMovementEventHandler
    /// </summary>
    /// <param name="sender">Object communitcating with the Video object</param>
    /// <param name="mmea">Mouse movement event arguments</param>
    public void MouseMovementProcEventHandler(object sender, MouseMovementEventArgs mmea)
    {
    }
    /// <summary>
    /// The MouseButtonEventHandler
    /// </summary>
    /// <param name="sender">Object communitcating with the Video object</param>
    /// <param name="mmea">Mouse button event arguments</param>
    public void MouseButtonProcEventHandler(object sender, MouseButtonEventArgs mmea)
    {
    }
    /// <summary>
    /// The KeyEventHandler
    /// </summary>
    /// <param name="sender">Object communitcating with the Video object</param>
    /// <param name="kea">Key event arguments</param>
    public void KeyDownEventHandler(object sender, KeyEventArgs kea)
    {
    }
    /// <summary>
    /// Constructor for the Video object
    /// </summary>
    public Video()
    {
        // The backing fields are set directly, so no resize runs before SDL and the GL context
        // exist.
        Quit = false;
        width = 640;
        height = 480;
        // SDL must be initialised before key repeat and SDL_SetVideoMode are used below.
        Tao.Sdl.Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
        // Key repeat with a 1 ms delay and a 30 ms interval makes a held key produce repeated
        // key-down events, each of which Display forwards to KeyDown.
        Tao.Sdl.Sdl.SDL_EnableKeyRepeat(1, 30);
        // Display raises these three events without a null check, so these empty handlers keep
        // each event non-null even when no caller subscribes.
        KeyDown += new KeyEventHandler(KeyDownEventHandler);
        MouseMovement += new MouseMovementEventHandler(MouseMovementProcEventHandler);
        MouseButton += new MouseButtonEventHandler(MouseButtonProcEventHandler);
        // Bit depth 0 asks SDL for the current display depth, and the window is OpenGL but not
        // flagged resizable; the GL context made here must exist before Initialize issues GL
        // calls.
        surface = Tao.Sdl.Sdl.SDL_SetVideoMode(width, height, 0, Sdl.SDL_OPENGL);
        Initialize();
        // Both fields already hold these values, so these setters do not call resize.
        Width = 640;
        Height = 480;
        Tao.OpenGl.Gl.glLoadIdentity();
        Tao.OpenGl.Gl.glOrtho(0.0, Width, Height, 0, 0.0, 1.0);
    }
    /// <summary>
    /// Destructor for the Video object
    /// </summary>
    ~Video()
    {
        // Runs when the garbage collector finalizes the object, not at a fixed point, and shuts
        // down all of SDL.
        Tao.Sdl.Sdl.SDL_Quit();
    }
    /// <summary>
    /// Initializes the OpenGL state
    /// </summary>
    public void Initialize()
    {
        // Black with zero alpha is the clear colour.
        Tao.OpenGl.Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
        Tao.OpenGl.Gl.glShadeModel(Tao.OpenGl.Gl.GL_SMOOTH);
        Tao.OpenGl.Gl.glCullFace(Tao.OpenGl.Gl.GL_BACK);
        Tao.OpenGl.Gl.glFrontFace(Tao.OpenGl.Gl.GL_CCW);
        // Back faces and counter-clockwise front faces are configured, but culling itself is off,
        // so polygons of either winding are drawn.
        Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_CULL_FACE);
        Tao.OpenGl.Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
        Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT);
        // Both matrices end at identity with MODELVIEW left as the current mode, so later matrix
        // calls apply to the model-view matrix.
        Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
        Tao.OpenGl.Gl.glLoadIdentity();
        Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
        Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
        // With SRC_ALPHA and ONE_MINUS_SRC_ALPHA, each drawn colour is mixed as source times alpha
        // plus destination times one minus alpha; red at alpha 0.25 over blue gives 0.25 red plus
        // 0.75 blue.
        Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
        // alpha channel goodness.
        Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
    }
    /// <summary>
    /// Dispatches events and redraws screen
    /// </summary>
    public void Display()
    {
        Tao.OpenGl.Gl.glFlush();
        // glGetError returns and clears one error flag per call, so one code is printed per frame
        // and any further flags remain for later frames.
        int err = Tao.OpenGl.Gl.glGetError();

        if (err != Tao.OpenGl.Gl.GL_NO_ERROR)
        {
            System.Console.WriteLine("---------------------");
            System.Console.WriteLine("OPENGL STATE ERROR");
            System.Console.WriteLine("error code \t: " + err);
            System.Console.WriteLine("---------------------");
        }
        // The frame is presented before input is read, so events handled below affect the next
        // frame.
        Sdl.SDL_GL_SwapBuffers();
        Sdl.SDL_Event evt;
        // Polls until the queue is empty, so Display never waits for input.
        while (Sdl.SDL_PollEvent(out evt) != 0)
        {
            switch (evt.type)
            {
                case Sdl.SDL_QUIT:
                    System.Console.WriteLine("user wants to escape");
                    Quit = true;
                    break;
                case Sdl.SDL_VIDEORESIZE:
                    System.Console.WriteLine("user wants to resize");
                    // The new mode is set with SDL_RESIZABLE, then Width and Height update the
                    // viewport; going from 640x480 to 800x600, resize runs first at 800x480 and
                    // then at 800x600.
                    Tao.Sdl.Sdl.SDL_SetVideoMode(evt.resize.w, evt.resize.h, 0, Sdl.SDL_OPENGL | Sdl.SDL_RESIZABLE);
                    Width = evt.resize.w;
                    Height = evt.resize.h;
                    break;
                case Sdl.SDL_KEYDOWN:
                    // Escape sets Quit, but KeyDown is still raised for it.
                    if (evt.key.keysym.sym == Sdl.SDLK_ESCAPE)
                    {
                        Quit = true;
                    }
                    KeyDown(this, new KeyEventArgs((char)evt.key.keysym.sym));
                    break;
                // Key-up and joystick events are taken from the queue and dropped.
                case Sdl.SDL_KEYUP:
                    break;
                case Sdl.SDL_MOUSEMOTION:
                    // Mouse y is flipped against the current Height: with Height 480, an SDL y of
                    // 10 becomes 470.
                    MouseMovement(this, new MouseMovementEventArgs(
                        evt.motion.x,
                        Height - evt.motion.y,
                        evt.motion.xrel, 
                        evt.motion.yrel
                    ));
                    break;
                case Sdl.SDL_MOUSEBUTTONDOWN:
                    MouseButton(this, new MouseButtonEventArgs(-1));
                    break;
                case Sdl.SDL_MOUSEBUTTONUP:
                    MouseButton(this, new MouseButtonEventArgs(1));
                    break;
                case Sdl.SDL_JOYAXISMOTION:
                    break;
                case Sdl.SDL_JOYBALLMOTION:
                    break;
                case Sdl.SDL_JOYHATMOTION:
                    break;
                case Sdl.SDL_JOYBUTTONDOWN:
                    break;
                case Sdl.SDL_JOYBUTTONUP:
                    break;
            }
        }
        // Counter counts frames down and must be positive to reach zero; after each update it
        // restarts at 50.
        Counter--;
        if (Counter == 0)
        {
            Counter = 50;
            // The frame rate is 50 frames over the time since the last update: 50 frames in 2000
            // ms gives 25 fps.
            fps = Counter * 1000.0 / ((DateTime.Now - lastDrawn).TotalMilliseconds);
            Title = "fps [" + fps + "]";
            // Resetting the timestamp here starts the next 50-frame window.
            lastDrawn = DateTime.Now;
        }
    }
    /// <summary>
    /// Stringize Video
    /// </summary>
    /// <returns>String Representation</returns>
    public override string ToString()
    {
        // Lists each setting on its own tab-separated line, ending with a newline.
        return "width\t: " + Width + "\nheight\t: " + Height + "\nfullscreen\t: " + FullScreen + "\nMotionBlur\t: " + MotionBlur + "\ntitle\t: " + Title + "\n";
    }
    /// <summary>
    /// Reshapes the Video 
    /// </summary>
    /// <param name="_width">New Width</param>
    /// <param name="_height">New Height</param>
    public void Reshape(int _width, int _height)
    {
        // Only the viewport and matrices change, through resize, while the SDL window keeps its
        // size; each setter triggers its own resize.
        Width = _width;
        Height = _height;
    }
    /// <summary>
    /// Resizes the Video 
    /// </summary>
    private void resize()
    {
        // The viewport covers the whole Width by Height area and both matrices go back to
        // identity, so any projection, such as an orthographic one, must be set again after each
        // size change; MODELVIEW is left current.
        Tao.OpenGl.Gl.glViewport(0, 0, Width, Height);
        Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
        Tao.OpenGl.Gl.glLoadIdentity();
        Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
        Tao.OpenGl.Gl.glLoadIdentity();
    }
}

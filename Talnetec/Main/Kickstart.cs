/*
 * Program entry: builds the core objects, applies command-line options, checks for multitexture
 * support, then loads the script while a loading screen is redrawn on each console write. After
 * the music starts, the loading-screen handler is removed, a key handler for seeking is attached,
 * and the loop updates synchronizer samples, draws effects at the music position and shows frames
 * until Video.Quit is set.
 */
using System;
using System.Globalization;
using System.Threading;

using Talnetec.Glue;
using Talnetec.Main;

using Talnetec.Video;

using Tao.OpenGl;
using Tao.Sdl;

using Talnetec.Glue.Logging;

using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Main
{
	public class KickStart
	{
		public static Texture Background;
		public static Texture Spinner;
		
		public static bool loadingFinished = false;
		public static double Progress;
		/// <summary>
		/// Hooked to console writes during loading, so the screen and progress bar advance once per
		/// logged line. The bar's right edge follows Progress: at 0 it sits at -0.7, at 650 it
		/// reaches 0.7, and at 1300 it is back at -0.7, with Progress rising by 0.1 per call.
		/// </summary>
		public static void DrawLoadingScreen(object sender, WroteEventArgs e)
		{
			Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
			Gl.glPushMatrix();
			Background.Bind();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glBegin(Gl.GL_QUADS);
				Gl.glTexCoord2d(0,1);
				Gl.glVertex2d(-1,-1);
				Gl.glTexCoord2d(1,1);
				Gl.glVertex2d(1,-1);
				Gl.glTexCoord2d(1,0);
				Gl.glVertex2d(1,1);
				Gl.glTexCoord2d(0,0);
				Gl.glVertex2d(-1,1);
			Gl.glEnd();
			
		
			Spinner.Bind();
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glBegin(Gl.GL_QUADS);
			double size = 0.7;
			double maxsize = (1 - (Math.Abs(Progress/1300*2-1)))*2*size-size;
			
			Gl.glColor4d(0.8862745098039215,0.7215686274509804,0.19607843137254902,0.3);
			Gl.glTexCoord2d(0,0);
			Gl.glVertex2d(-size-0.01,-0.49);
			Gl.glTexCoord2d(1,0);
			Gl.glVertex2d(size+0.01,-0.49);
			Gl.glTexCoord2d(1,1);
			Gl.glVertex2d(size+0.01,-0.61);
			Gl.glTexCoord2d(0,1);
			Gl.glVertex2d(-size-0.01,-0.61);
			
	
			Gl.glColor4d(0.8862745098039215,0.7215686274509804,0.19607843137254902,0.7);
			Gl.glTexCoord2d(0,0);
			Gl.glVertex2d(-size,-0.5);
			Gl.glTexCoord2d(1,0);
			Gl.glVertex2d(maxsize,-0.5);
			Gl.glTexCoord2d(1,1);
			Gl.glVertex2d(maxsize,-0.6);
			Gl.glTexCoord2d(0,1);
			Gl.glVertex2d(-size,-0.6);
			
			Gl.glEnd();

			Gl.glPopMatrix();
			
			
			Progress += 0.1;
			Sdl.SDL_GL_SwapBuffers();
			
			Gl.glPopAttrib();
		}
		
		/// <summary>
		/// 'a' and 'z' pass 1 and 10 seconds to Music.Seek, 's' and 'x' pass -1 and -10; other keys
		/// do nothing.
		/// </summary>
		static void seek(object sender, KeyBoard.KeyEventArgs e)
		{
			switch ( e.Key )
			{
				case 'a' :
					Core.Music.Seek(1);
				break;
				
				case 's' :
					Core.Music.Seek(-1);
				break;
				
				case 'z' :
					Core.Music.Seek(10);
				break;
				case 'x' :
					Core.Music.Seek(-10);
				break;
			}
		}
		
		public static void  Main (string [] arguments)
		{		
			// Invariant culture makes the Convert calls in configuration and synchronizer loading
			// read decimal points the same way on every machine.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Core.Init();
			for ( int i = 0; i < arguments.Length; i++)
			{
				switch ( arguments[i] )
				{
					case "-f" :
					case "--fullscreen" :
						// Each option takes the next argument as its value, so an option given
						// last has none and indexing past the array throws. Any value other than
						// "true" turns full screen off.
						Core.Video.FullScreen = (arguments[i+1]=="true");
						i++;
					break;
					case "-d" :
					case "--data" :
						Core.Configuration.DataPath = arguments[i+1];
						i++;
					break;
					default :
						throw new Talnetec.Exception("unknown command line option :"+arguments[i]);
				}
			}
			Core.PostInit();
			

			
			if( !Tao.OpenGl.GlExtensionLoader.IsExtensionSupported("GL_ARB_multitexture") ) 
			{
 				throw new System.Exception("i need multitexture support, buy a voodoo2 or something");
			}
			Tao.OpenGl.GlExtensionLoader.LoadAllExtensions();
			Tao.OpenGl.GlExtensionLoader.LoadExtension(null ,"GL_ARB_multitexture",false );
			


			Background = TextureManager.LoadTexture("loadingScreen", Core.Configuration.LoadingImage);
			Spinner = TextureManager.LoadTexture("loadingScreen", "data/loadingSpinner.png");
			Console.GeneralWroteEvent +=new Console.WroteEventHandler(DrawLoadingScreen);
			
			
			Script script = new Script();
			script.effectManager = Core.EffectManager;
			script.LoadXml("data/script.xml");
			
			

			Core.EffectManager.ResetTimer();



			
			Core.Music.Play("data/demo.ogg");
		
			Console.GeneralWroteEvent -=new Console.WroteEventHandler(DrawLoadingScreen);
		
									
			KeyBoard.KeyDown +=new KeyBoard.KeyEventHandler(seek);
			while ( !Core.Video.Quit )
			{
				Core.Music.UpdateSamples();
				Core.EffectManager.Draw( Core.Music.Pos );
				Core.Video.Display();
				
			}
			Core.Music.Stop();
				
			TextureManager.DestroyAllTextures();
			Sdl.SDL_Quit();
		}
	}
}

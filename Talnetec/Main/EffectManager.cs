/*
 * Loads effect classes from assemblies, creates effects by class name, and draws every effect
 * visible at a given time with OpenGL. Draw first renders effects that have a render target into
 * the framebuffer at that texture's size and copies the result into the texture, then clears and
 * draws the visible effects at window size. Before each effect draws, its timer parameter is set
 * from the music position, and every draw is wrapped in an attribute push and pop followed by an
 * error check.
 */
using System.Collections.Generic;
using Talnetec.Glue;
using Talnetec.Glue.Logging;

using System.IO;
using System.Reflection;
using System;

using Tao.OpenGl;
using Tao.Sdl;

using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Main
{
	public class EffectManager
	{
		Console console;
		
		public List<Effect> Effects;
		
		/// <summary>
		/// Effect classes found by LoadModule, keyed by their short type name; CreateEffect looks
		/// names up here.
		/// </summary>
		private Dictionary<string, Type> effect_types;
		public Dictionary<int, string> GlErrors;

		public EffectManager()
		{
			console = new Console("effectmanager");
			Effects = new List<Effect>();
			effect_types = new Dictionary<string, Type>();
			
			GlErrors = new Dictionary<int, string>();
			GlErrors.Add(Gl.GL_INVALID_ENUM, "GL_INVALID_ENUM" );
	    	GlErrors.Add(Gl.GL_INVALID_VALUE, "GL_INVALID_VALUE" );
	    	GlErrors.Add(Gl.GL_INVALID_OPERATION, "GL_INVALID_OPERATION" );
	    	GlErrors.Add(Gl.GL_STACK_OVERFLOW, "GL_STACK_OVERFLOW" );
	    	GlErrors.Add(Gl.GL_STACK_UNDERFLOW, "GL_STACK_UNDERFLOW" );
	    	GlErrors.Add(Gl.GL_OUT_OF_MEMORY, "GL_OUT_OF_MEMORY" );
	    			
			ResetTimer();
		}
		
		

		
		public void ResetTimer()
		{
		
		}

		/// <summary>
		/// Sets the effect's timer parameter to its progress through its own time span before
		/// drawing: with Start 10 s, Stop 20 s and music at 15 s the timer is 0.5. The numerator is
		/// cast to double first, so equal Start and Stop give an infinite or NaN value rather than
		/// an exception.
		/// </summary>
		object Draw(Effect effect)
		{
			if ( effect == null )
				return null;
			
			effect.Parameters["timer"].Value = (double)(Core.Music.Pos - effect.Start).Ticks / (effect.Stop - effect.Start).Ticks;
			return effect.Draw();
		}

		
		/// <summary>
		/// Copies the framebuffer into the target texture, draws that texture as a full-screen
		/// quad, copies the framebuffer again, then clears and restores the window-sized viewport
		/// that Draw replaced with the texture size.
		/// </summary>
		public void CopyToTexture(Texture target)
		{
			target.Bind();
			Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D,0,Gl.GL_RGB,0,0,target.Width,target.Height,0);
			
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glLoadIdentity();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glBegin(Gl.GL_QUADS);
				Gl.glTexCoord2d(0,0);
				Gl.glVertex2d(-1,1);
				Gl.glTexCoord2d(1,0);
				Gl.glVertex2d(1,1);
				Gl.glTexCoord2d(1,1);
				Gl.glVertex2d(1,-1);
				Gl.glTexCoord2d(0,1);
				Gl.glVertex2d(-1,-1);
			Gl.glEnd();
			
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			
			Gl.glFlush();
			
			Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D,0,Gl.GL_RGB,0,0,target.Width,target.Height,0);
			Gl.glClear( Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glFlush();
			
			Gl.glViewport(0,0,Core.Video.Width, Core.Video.Height);
		}
	    
	    
	    public void CheckOpenGlErrors()
	    {
	    	// glGetError returns one pending error flag per call, so one check reports at most one
	    	// error.
	    	int error = Gl.glGetError();
	    	if ( error != Gl.GL_NO_ERROR )
	    	{
	    		console.WriteLine("---------------------");
	    		console.WriteLine("OPENGL STATE ERROR");
	    		if ( GlErrors.ContainsKey(error) )
	    			console.WriteLine("human readable error\t: "+GlErrors[error]);
		    	console.WriteLine("error code \t: "+error);
	    		console.WriteLine("---------------------");
	    	}
		}
	    
	    public void Draw(TimeSpan time)
		{
    		Core.Video.setTitle( time.ToString() );
    			
			Dictionary<Texture, List<Effect>> effectsPerTarget = new Dictionary<Texture, List<Effect>>();
			
			// Only effects that have a render target and are visible at this time are grouped, one
			// list per target texture.
			foreach ( Effect effect in Effects ) 
			{
				if ( effect.RenderTarget != null )
				{
				
					if ( effect.Visable( time ) )
					{
						if  ( !effectsPerTarget.ContainsKey( effect.RenderTarget ) )
							effectsPerTarget[effect.RenderTarget] = new List<Effect>();

						effectsPerTarget[effect.RenderTarget].Add(effect);
					}
				}
			}
			
			foreach ( Texture texture in effectsPerTarget.Keys )
			{
				Gl.glViewport (0,0,texture.Width,texture.Height);
				Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
				
				foreach ( Effect effect in effectsPerTarget[texture] ) 
				{
					Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
					Draw( effect );
					Gl.glPopAttrib();
					CheckOpenGlErrors();
				}
  				
  				CopyToTexture( texture );
			}
			
			// final effects
			Gl.glViewport (0,0,Core.Video.Width,Core.Video.Height);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			
			// Every visible effect is drawn here, including those already drawn into a render
			// target above.
			foreach ( Effect effect in Effects )
			{
				if ( effect.Visable( time ) )
				{
					Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);

					Draw( effect );

					Gl.glPopAttrib();
					CheckOpenGlErrors();
				}
			}
		}
		
		public Effect CreateEffect(string name)
		{
			console.Write("creating object thingy : "+name );
			
			
			// Unknown names throw here, so this method does not return null.
			// Activator.CreateInstance needs the type to have a public parameterless constructor.
			if ( !effect_types.ContainsKey(name) )
				throw new Exception("unknown effect: "+name);
			
			Type type = effect_types[name];
 			Effect eff = (Effect) Activator.CreateInstance(type);
 			console.Write("Adding effect stuff !!!!!!!!!!!!!!!!!!!!!!! ");
 			console.Write("parameters:");
			foreach ( string parameterName in eff.Parameters.Keys )
			{
				console.Write("\t" + parameterName + eff.Parameters[parameterName]);
			}			

  			return eff;
		}
		
		public void LoadAllModules(string directory)
		{
			DirectoryInfo di = new DirectoryInfo(directory);
			// Only .dll files directly inside the directory are read; a missing directory throws.
			FileInfo[] rgFiles = di.GetFiles("*.dll");
			
			console.WriteLine("reading files from "+ directory);
			
			foreach ( FileInfo fi in rgFiles )
			{
				LoadModule(directory+ Path.DirectorySeparatorChar+ fi.Name);
			}
		}
						
		public void LoadModule(string filename)
		{
			Assembly assembly;
			
			try
			{
				assembly = Assembly.LoadFrom(filename);
			}
			catch (System.Exception notFound)
			{
				console.WriteLine("dll not found : " + filename );
				throw notFound;
			}
			
			console.Write("assembly : "+assembly);
			Type[] types = assembly.GetTypes();
			
			foreach (Type classType in types)
			{
				console.Write("type : "+classType);
				
				if ( classType.IsSubclassOf(typeof(Effect)) )
				{
					console.WriteLine("adding effect: "+classType);
					// IsSubclassOf leaves out Effect itself. Dictionary.Add throws on a repeated
					// short name, so two assemblies with effect classes of the same name, or the
					// same assembly loaded twice, stop loading.
					effect_types.Add(classType.Name, classType);
				}
			}
		}
		
		public override string ToString()
		{
			return "effectmanager";
		}
	}
}

/*
 * Holds one GL 2D texture and its size. Construction generates and binds a texture id. Load uses
 * SDL_image to read a file, maps 24 or 32 bits per pixel to RGB or RGBA, resamples the image down
 * to power-of-two sides with gluScaleImage and uploads it. The logging console is not serialized
 * and is recreated after deserialization.
 */
using System;
using Tao.OpenGl;
using Tao.Sdl;
using Console = Talnetec.Glue.Logging.Console;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Talnetec.Glue
{
	[Serializable()]
	public class Texture : IDeserializationCallback
	{		
		
	
		[NonSerialized]
    	Console console;
    	
		/// <summary>
		/// The head of SDL 1.2's SDL_Surface as SDL lays it out on this machine; Tao's
		/// Sdl.SDL_Surface has the 32-bit layout.
		/// </summary>
		struct SdlSurface {
			public int flags;
			public IntPtr format;
			public int w, h;
			public short pitch;
			public IntPtr pixels;
		}
    	
		public string Name;		
		public string Filename;

		/// <summary>
		/// GL texture name from glGenTextures.
		/// </summary>
		public int Id;
		public int Width;
		public int Height;
		public bool Active;		
    	
    	public void OnDeserialization(object sender){
    		
    		console = new Console("texture");
    		console.WriteLine("deserializing texture");
    	}
    	
        /// <summary>
        /// generateId binds the new id, so the following filter settings apply to it; needs a
        /// current GL context.
        /// </summary>
        public Texture()        
		{
        	console = new Console();        	        	
			generateId();
            
			Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR );
			Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR );

		}
        
        public Texture(string filename) : this(){
        	Load(filename);
        }
        
        /// <summary>
        /// Only records the size; no pixel data is uploaded.
        /// </summary>
        public Texture(int width,int height) : this(){
        	
        	Width  = width;
        	Height  = height;        	
        }
        
        public void Destroy(){
        	console.WriteLine("warning, texture not freed");			
        }
        
        /// <summary>
        /// Only logs; no GL call runs here.
        /// </summary>
        ~Texture()        
		{
        	console.WriteLine("destroying texture! " + Filename);
			Destroy();
		}
		
        public void Bind()
		{
			Gl.glBindTexture( Gl.GL_TEXTURE_2D, Id );
		}

		void generateId(){
			Active = true;
        	Gl.glGenTextures( 1, out Id );        	
        	Bind();
        }
        
        /// <summary>
        /// Returns just the GL id; this method keeps no reference to the Texture.
        /// </summary>
        public static int LoadStatic(string filename){       
        	return new Texture(filename).Id;       	
        }
        
        
        public void LoadSdl(string filename){
        	
        	console.WriteLine("attempting to load " + filename);
        	Filename = filename;

        	IntPtr tempSurface        = SdlImage.IMG_Load( filename );
			
        	if(tempSurface == IntPtr.Zero){				
				console.WriteLine(Sdl.SDL_GetError());        		
        		throw new Exception("error loading image :" + filename);
        	}
        	
			// Reads the surface header through the local SdlSurface layout.
			SdlSurface surf = (SdlSurface)Marshal.PtrToStructure(tempSurface,typeof(SdlSurface));
			console.WriteLine("H = " + surf.h);
			
			int channels = 0;
			Sdl.SDL_PixelFormat pix = (Sdl.SDL_PixelFormat)Marshal.PtrToStructure(surf.format,typeof(Sdl.SDL_PixelFormat));
			// channels holds the GL pixel format, and BitsPerPixel >> 3 is the bytes per texel;
			// any other depth frees the surface and throws.
			switch(pix.BitsPerPixel){
				case 24: channels = Gl.GL_RGB; break;
				case 32: channels = Gl.GL_RGBA; break;
				default:
				Sdl.SDL_FreeSurface(tempSurface);
				throw new Exception("bits per pixel " + pix.BitsPerPixel + " not suppooeruto");
			}	
			
			// A size that is not a power of two only warns; the image is resampled below.
			if(surf.w != MakePow2(surf.w) || surf.h != MakePow2(surf.h)){
				
				string shouldBe = " " + MakePow2(surf.w) + " " + MakePow2(surf.h);
				
				console.Warning("file [" + filename + "] has no dimensions of ^2 (is " +surf.w+"x"+surf.h+") expected " + shouldBe); 
   			}
	        	
	        // Destroy only logs, so the texture from the constructor is deleted here before a new
	        // id is generated.
	        Destroy();
	        Gl.glDeleteTextures(1, ref Id);
        	generateId();
        	Bind();
        	// MakePow2 rounds down, so a 300x200 image becomes 256x128.
        	Width  = MakePow2(surf.w);
        	Height = MakePow2(surf.h);          	
        	console.WriteLine(surf.w + " " + surf.h + " " + channels);
        	
        	// For 256x128 at 24 bits this is 256*128*3 = 98304 bytes.
        	IntPtr texels = Marshal.AllocHGlobal(Width * Height * (pix.BitsPerPixel >> 3)) ;
        	
        	Tao.OpenGl.Glu. gluScaleImage(channels, surf.w, surf.h, Gl.GL_UNSIGNED_BYTE,  surf.pixels, Width, Height,  Gl.GL_UNSIGNED_BYTE, texels);
		    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, channels, Width, Height, 0, channels, Gl.GL_UNSIGNED_BYTE, texels);

    		// Filter settings belong to a texture object, and the constructor's went to the id
    		// deleted above, so they are set again.
    		Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR );
			Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR );
		    
		    // glTexImage2D has copied the pixels, so the buffer can be freed.
		    Marshal.FreeHGlobal(texels);
		
		    Sdl.SDL_FreeSurface(tempSurface);
        }
        
             
        public void Load(string filename){        	
        	LoadSdl(filename);        	
        }
        
        
        /// <summary>
        /// Largest power of two not above n: log2(300) is about 8.23, floored to 8, giving 256.
        /// </summary>
        public static int MakePow2(int n){
			
        	double log = Math.Log(n)/ Math.Log(2.0);
			return (int)Math.Pow(2,Math.Floor(log));
        }

    	public override string ToString()
    	{
    		return string.Format("[Talnetec.Texture name={0}id='{1}' width='{2}' height='{3}']",Name,Id,Width,Height);
    	}
    	
	}
}

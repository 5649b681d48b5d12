/*
 * Wraps one ARB program object built from a vertex and a fragment shader. Each SetVertex or
 * SetFragment variant compiles its source from a file or string and throws after printing the GL
 * info log on failure. Build attaches both compiled shaders, links and throws on link failure.
 * Bind activates the program, and uniforms are then set by name.
 */
using System;
using Tao.OpenGl;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;


namespace Talnetec.Glue
{
	
	
	public class Shader
	{
		public  string Name;
		
		int handle_vert;
		int handle_frag;
		
		/// <summary>
		/// Program handle created in the constructor, so a GL context must be current when a Shader
		/// is built.
		/// </summary>
		int p;
		
		public Shader ()
		{
			
			p = Gl.glCreateProgramObjectARB();
			
			
		}
		
		public Shader(string name) : this()
		{
			Name = name;
		}
		
		/// <summary>
		/// Both shaders must be compiled first. The info log is printed even when linking succeeds.
		/// </summary>
		public void Build(){
			
			Gl.glAttachObjectARB(p,handle_vert);			
			Gl.glAttachObjectARB(p,handle_frag);

			
			Gl.glLinkProgramARB(p);
			
			
			int linked;			
			Gl.glGetObjectParameterivARB( p, Gl.GL_OBJECT_LINK_STATUS_ARB, out linked);
			PrintPixelshaderLog(p);
			if(linked == 0){
				throw new Exception("shader link error");
			}
		}
		
		/// <summary>
		/// glUniform writes to the program in use, so Bind must come first. An unknown name gives
		/// location -1, which GL silently ignores, while GetUniform throws instead.
		/// </summary>
		public void SetUniform(string name,float value){
			int loc = Gl.glGetUniformLocationARB(p,name);			
			Gl.glUniform1fARB(loc,value);			
		}
		
		public void SetUniform(string name,int value){			
			int loc = Gl.glGetUniformLocationARB(p,name);						
			Gl.glUniform1iARB(loc,value);
		}
		
		public int GetUniform(string name){
			int id = Gl.glGetUniformLocationARB(p,name);
			if(id == -1)
				throw new Exception("error getting uniform id : " + name);
			return id;
		}
		
		public void Bind(){
			Gl.glUseProgramObjectARB(p);
		}
		
		public void UnBind(){
			Gl.glUseProgramObjectARB(0);
		}
		
		/// <summary>
		/// Returns one source string per line; the array length is the count handed to
		/// glShaderSourceARB.
		/// </summary>
		private string[] readFile(string filename){
			
			ArrayList arr = new ArrayList();
			TextReader reader = new StreamReader(filename);
			string line;
			while((line = reader.ReadLine()) != null){								
				// Line comments are stripped and each line gets back its '\n' and ends with '\0',
				// so lines are passed as separate strings.
				line = Regex.Replace(line, @"//.*$" ,"");
				line = line + "\n\0";
				arr.Add(line);
			}
			reader.Close();
            return (string[])arr.ToArray(typeof(string));
		}
		
		public void SetVertexByString(string data){
		
			handle_vert = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
			// The source goes to GL as one string, so its line breaks stay and a "//" comment ends
			// at its line.
			string[] prg  = new string[]{data};
        	int compiled;
        	int logLength;
			
			Gl.glShaderSourceARB(handle_vert,prg.Length,prg,null);
			Gl.glCompileShaderARB(handle_vert);
				
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_COMPILE_STATUS_ARB,out compiled);
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB,out logLength);

			if(compiled == 0){
				PrintPixelshaderLog(handle_vert);
				throw new Exception("Vertex shader compile error");
			}
			
		}
		
		/// <summary>
		/// Same steps as SetVertexByString, with the source read through readFile.
		/// </summary>
		public void SetVertex(string filename){
			handle_vert = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
			string[] prg  = readFile(filename);
        	int compiled,logLength;
			
			Gl.glShaderSourceARB(handle_vert,prg.Length,prg,null);			
			Gl.glCompileShaderARB(handle_vert);			
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_COMPILE_STATUS_ARB,out compiled);			
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB,out logLength);

			if(compiled == 0){
				PrintPixelshaderLog(handle_vert);
				throw new Exception("Vertex shader compile error");
			}
		}
		
		/// <summary>
		/// On failure prints the log length, the log and the source before throwing.
		/// </summary>
		public void SetFragmentByString(string data){
			
			handle_frag = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
			string[] prg  = new string[]{data};
				
			int compiled,logLength;
			
			Gl.glShaderSourceARB(handle_frag,prg.Length,prg,null);			
			Gl.glCompileShaderARB(handle_frag);
			
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_COMPILE_STATUS_ARB,out compiled);	
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB,out logLength);
			
			if(compiled == 0){				
				Console.WriteLine("Log Length:" + logLength);
				PrintPixelshaderLog(handle_frag);
				Console.WriteLine("Program:");
				foreach(string l in prg){					
					Console.WriteLine(l);
				}					
				throw new Exception("fragment shader compile error");
			}
		}
		
		/// <summary>
		/// Same as SetFragmentByString, with per-line source from readFile.
		/// </summary>
		public void SetFragment(string filename){
			
			handle_frag = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
			string[] prg  = readFile(filename);				
			int compiled,logLength;
			
			Gl.glShaderSourceARB(handle_frag,prg.Length,prg,null);			
			Gl.glCompileShaderARB(handle_frag);
			
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_COMPILE_STATUS_ARB,out compiled);		
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB,out logLength);
			
			if(compiled == 0){		 
				Console.WriteLine("Log Length:" + logLength);
				PrintPixelshaderLog(handle_frag);
				Console.WriteLine("Program:");
				foreach(string l in prg){					
					Console.WriteLine(l);
				}					
				throw new Exception("fragment shader compile error");
			}
		}
		
		/// <summary>
		/// Serves both shader and program handles; Build uses it for the link log, the Set methods
		/// for compile logs.
		/// </summary>
		public void PrintPixelshaderLog(int handle){
			
			int loglen;
			Gl.glGetObjectParameterivARB(handle,Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB,out loglen);
						
			int charsWritten;			
			// GL writes the log into a buffer of loglen characters.
			System.Text.StringBuilder logP = new System.Text.StringBuilder(loglen);
			
			Gl.glGetInfoLogARB(handle,loglen,out charsWritten,logP);
						
		    string infolog = logP.ToString();
			
			Console.WriteLine("GLSL Infolog [" + infolog + "]" );
			
		
		}
	
	}

}

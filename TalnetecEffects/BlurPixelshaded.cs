/*
 * Draws a chosen texture over the whole viewport through a GLSL blur program whose strength comes
 * from an expression. Init must run first: it reads the vertex and fragment sources from data
 * files, compiles and links them, and stores the program and uniform handles in fields. Each Draw
 * then feeds the timer into the expression, passes the result to the shader as bf, and draws one
 * textured quad. Compile or link failures print the GL info log to the console and throw.
 */
using System;
using System.IO;
using Talnetec.Glue;
using Tao.OpenGl;
using System.Collections;


namespace Talnetec.Effects
{
    public class BlurPixelshaded : Effect
    {
        /// <summary>
        /// Set once by InitPixelShader and read by Draw: p is the linked program, and u_texture0
        /// and u_bf are the locations of uniforms T0 and bf.
        /// </summary>
        private int p, handle1_vert, handle1_frag, u_texture0, u_bf;
        private Texture t;

        /// <summary>
        /// The expression's variable 0 is overwritten with the timer before every evaluation, so
        /// "0.1" gives a constant 0.1 while an expression using that variable animates.
        /// </summary>
        public Parameter radius = new Parameter("radius van de blur (0..1)", typeof(Parser), new Parser("0.1"));
        public Parameter texture = new Parameter("texture", typeof(Texture));


        public Parameter timer = new Parameter("",typeof(double),(double)0);

        public BlurPixelshaded()
        {
        }
        ~BlurPixelshaded()
        {
        }
        /// <summary>
        /// Each line gets back the line break that ReadLine drops, and a NUL so that GL, given
        /// null lengths, reads each array element up to that terminator.
        /// </summary>
        string[] readFile(string filename)
        {
            ArrayList arr = new ArrayList();
            System.IO.TextReader reader = new StreamReader(filename);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line += "\n\0";
                arr.Add(line);
            }
            reader.Close();
            return (string[])arr.ToArray(typeof(string));
        }

        public override void Init()
        {
            InitPixelShader();
        }

        /// <summary>
        /// Always returns 0 once the quad is drawn.
        /// </summary>
        public override Object Draw()
        {
            t = (Texture)texture.Value;
            ((Parser)radius.Value).SetVar(0, (Double)timer.Value);
            Double bf = ((Parser)radius.Value).Calculate();

            // With depth testing off, the quad draws over existing content regardless of depth. It
            // is switched back on at the end, even if it was off before.
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, t.Id);
            Gl.glUseProgramObjectARB(p);

            Gl.glUniform1fARB(u_bf, (float)bf);
            // Points sampler T0 at texture unit 0, the unit bound just below.
            Gl.glUniform1iARB(u_texture0, 0);

            Gl.glActiveTextureARB(Gl.GL_TEXTURE0);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, t.Id);
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // Positions span -1..1 on both axes, covering clip space when the projection is
            // identity. The bottom-left vertex takes v=1 and the top-left takes v=0, so the image
            // is flipped vertically.
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 0.0, 1.0);
            Gl.glVertex2d(-1, -1);

            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 1.0, 1.0);
            Gl.glVertex2d(1, -1);

            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 1.0, 0.0);
            Gl.glVertex2d(1, 1);

            Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0, 0.0, 0.0);
            Gl.glVertex2d(-1, 1);
            Gl.glEnd();
            Gl.glPopMatrix();
            // Program 0 restores fixed-function rendering for later effects.
            Gl.glUseProgramObjectARB(0);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            return 0;
        }


        private void InitPixelShader()
        {
            Tao.OpenGl.GlExtensionLoader.LoadAllExtensions();

            string[] vert_src = readFile("data/pixelshaders/blur.vertex");
            string[] frag_src = readFile("data/pixelshaders/blur.fragment");

            // The fragment shader is compiled and attached before the vertex shader. If either
            // compile fails, the method throws before linking, leaving p without a linked program.
            p = Gl.glCreateProgramObjectARB();

            //fragment shader
            handle1_frag = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
            int src_length;
            int compiled, len;
            src_length = frag_src.Length;
            Gl.glShaderSourceARB(handle1_frag, src_length, frag_src, null);
            Gl.glCompileShaderARB(handle1_frag);
            Gl.glGetObjectParameterivARB(handle1_frag, Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
            Gl.glGetObjectParameterivARB(handle1_frag, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);

            if (compiled == Gl.GL_FALSE)
            {
                this.PrintPixelshaderLog(handle1_frag);
                foreach (string line in frag_src)
                {
                    Console.WriteLine(line);
                }
                throw new Exception("fragment shader compile error");
            }
            Gl.glAttachObjectARB(p, handle1_frag);

            //vertex shader
            handle1_vert = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
            src_length = vert_src.Length;
            Gl.glShaderSourceARB(handle1_vert, src_length, vert_src, null);
            Gl.glCompileShaderARB(handle1_vert);
            Gl.glGetObjectParameterivARB(handle1_vert, Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
            Gl.glGetObjectParameterivARB(handle1_vert, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);

            if (compiled == Gl.GL_FALSE)
            {
                this.PrintPixelshaderLog(handle1_vert);
                foreach (string line in vert_src)
                {
                    Console.WriteLine(line);
                }
                throw new Exception("Vertex shader compile error");
            }
            Gl.glAttachObjectARB(p, handle1_vert);

            //link
            Gl.glLinkProgramARB(p);
            int linked;
            Gl.glGetObjectParameterivARB(p, Gl.GL_OBJECT_LINK_STATUS_ARB, out linked);

            //Display the log (even if linked correctly!)
            this.PrintPixelshaderLog(p);
            // The log is printed first, so warnings appear even when linking succeeds.
            if (linked == Gl.GL_FALSE)
                throw new Exception("shader link error");

            // Each lookup returns -1 if the linked program has no active uniform of that name.
            u_texture0 = Gl.glGetUniformLocationARB(p, "T0");
            u_bf = Gl.glGetUniformLocationARB(p, "bf");
        }

        /// <summary>
        /// GL writes the log into a buffer of the reported length.
        /// </summary>
        private void PrintPixelshaderLog(int handle1)
        {
            int length;
            Gl.glGetObjectParameterivARB(handle1, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out length);
            int retLength;
            System.Text.StringBuilder ptr = new System.Text.StringBuilder(length);
            Gl.glGetInfoLogARB(handle1, length, out retLength, ptr);
            string message = ptr.ToString();
            Console.WriteLine(message);
        }


        /// <summary>
        /// Prints the GLSL version, then throws on the first of the three required ARB extensions
        /// the driver lacks.
        /// </summary>
        private void checkShader()
        {

            Console.WriteLine("shader language version: " + Gl.glGetString(Gl.GL_SHADING_LANGUAGE_VERSION_ARB));

            if (!GlExtensionLoader.IsExtensionSupported("GL_ARB_shading_language_100"))
                throw new Exception("i need GL_ARB_shading_language_100");

            if (!GlExtensionLoader.IsExtensionSupported("GL_ARB_vertex_shader"))
                throw new Exception("i need GL_ARB_vertex_shader");

            if (!GlExtensionLoader.IsExtensionSupported("GL_ARB_fragment_shader"))
                throw new Exception("i need GL_ARB_fragment_shader");

        }



    }
}

/*
 * Builds a sphere mesh by starting from a four-vertex tetrahedron and splitting its triangles
 * three times, then draws it with OpenGL through an ARB shader program built in the constructor.
 * Each Draw call advances a spin counter, feeds the timer into the amplitude Parser, and scales
 * every unit-sphere vertex by a radius that Parser computes from the vertex's x and y. The
 * constructor has to run while a GL context is current, because it loads extensions and creates
 * the shader objects that Draw later links and uses.
 */
using System;
using System.Collections;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects {
	public class Blob_pixelshaded : Effect {
		public Parameter timer = new Parameter("interne tijdseenheid", typeof(double), (double)0);
		public Parameter amplitude = new Parameter("iets met de amplitude", typeof(Parser));
		public Parameter texture = new Parameter("texture object", typeof(Texture));
		/// <summary>
		/// Holds boxed Vertex structs; facelist holds index triples into this list, one triple per
		/// triangle.
		/// </summary>
		private ArrayList vertices;
		private ArrayList facelist;
		private Texture tex3;
		/// <summary>
		/// Spin phase, raised by 0.1 on each Draw call and used to drive the rotations.
		/// </summary>
		private double s;
		private int program;
		
		public struct Vertex {
			public double x,y,z;
			public double u,v;
		}
		/// <summary>
		/// All four seed vertices are divided by their own length so they sit on the unit sphere;
		/// for example (10,0,10) divided by √200 gives length 1. Three subdiv passes take 4
		/// triangles to 16, 64 and then 256. The vertex count also ends at 256, because each pass
		/// appends three new vertices for each triangle.
		/// </summary>
		public Blob_pixelshaded() {
			vertices=new ArrayList();
			facelist=new ArrayList();
			double len =0;
			len=Math.Sqrt(300);
			Vertex tmp;
			tmp.x=10/len;
			tmp.y=-10/len;
			tmp.z=-10/len;
			tmp.u=0;
			tmp.v=0;
			vertices.Add(tmp);
			len=Math.Sqrt(100);
			tmp.x=0f;
			tmp.y=0f;
			tmp.z=10/len;
			tmp.u=1f;
			tmp.v=1f;
			vertices.Add(tmp);
			len=Math.Sqrt(300);
			tmp.x=10/len;
			tmp.y=10/len;
			tmp.z=-10/len;
			tmp.u=0;
			tmp.v=1f;
			vertices.Add(tmp);
			len=Math.Sqrt(200);
			tmp.x=-10/len;
			tmp.y=0f;
			tmp.z=-10/len;
			tmp.u=1f;
			tmp.v=0;
			vertices.Add(tmp);
			facelist.Add(1);
			facelist.Add(0);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(1);
			facelist.Add(3);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(3);
			facelist.Add(1);
			facelist.Add(2);
			facelist.Add(3);
			subdiv();
			subdiv();
			subdiv();
			Tao.OpenGl.GlExtensionLoader.LoadAllExtensions();
			int fshader = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
			int vshader = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
			// The vertex shader sets z to 0 before projecting, which flattens the sphere onto one
			// plane; the fragment shader writes a single constant colour.
			string[] vsource = new string[] {
						"void main()",
						"{",
						"vec4 v = vec4(gl_Vertex);",
						"v.z = 0.0;",
						"gl_Position = gl_ModelViewProjectionMatrix * v;",
						"}"
						};
			string[] fsource = new string[] {
						"","void main()",
						@"{",
						"",
						"",
						"",
						"",
						"",
						@"gl_FragColor = vec4(1.2,0.1,0.1,1.0);",
						@"}"
						};
			
			Gl.glShaderSourceARB( fshader, fsource.Length, fsource,null);
			Gl.glShaderSourceARB( vshader, vsource.Length, vsource,null);
			 Gl.glCompileShaderARB(fshader);
			 Gl.glCompileShaderARB(vshader);
			 program = Gl.glCreateProgramObjectARB();
			 Gl.glAttachObjectARB(program, fshader);
			 Gl.glAttachObjectARB(program, vshader);
		}
		public void Initialize() {
		}

		public void Deinitialize() {
		}
		/// <summary>
		/// Splits each triangle into four by adding the midpoint of each edge and pushing it back
		/// onto the unit sphere. For example, the midpoint of (0,0,1) and (0.577,-0.577,-0.577) is
		/// (0.289,-0.289,0.211), which has length of about 0.46 before it is rescaled to 1.
		/// </summary>
		private void subdiv() {
			ArrayList newlist=new ArrayList();
			// num mirrors vertices.Count, so each index saved just before an Add matches the
			// position that vertex lands at.
			int num=vertices.Count;
			for(int i=0;i<facelist.Count/3;i++) {
				int a,b,c;
				a=(int)facelist[i*3];
				b=(int)facelist[i*3+1];
				c=(int)facelist[i*3+2];
				Vertex ab;
				ab.x=(((Vertex)vertices[a]).x+((Vertex)vertices[b]).x)/2;
				ab.y=(((Vertex)vertices[a]).y+((Vertex)vertices[b]).y)/2;
				ab.z=(((Vertex)vertices[a]).z+((Vertex)vertices[b]).z)/2;
				int ab_index,bc_index,ac_index;
				double len;
				len=Math.Sqrt(ab.x*ab.x+ab.y*ab.y+ab.z*ab.z);
				ab_index=num;
				num++;
				ab.x/=len;
				ab.y/=len;
				ab.z/=len;
				// Texture coordinates are plain averages of the two endpoints and are not
				// renormalized.
				ab.u=(((Vertex)vertices[a]).u+((Vertex)vertices[b]).u)/2;
				ab.v=(((Vertex)vertices[a]).v+((Vertex)vertices[b]).v)/2;
				vertices.Add(ab);

				Vertex bc;
				bc.x=(((Vertex)vertices[b]).x+((Vertex)vertices[c]).x)/2;
				bc.y=(((Vertex)vertices[b]).y+((Vertex)vertices[c]).y)/2;
				bc.z=(((Vertex)vertices[b]).z+((Vertex)vertices[c]).z)/2;
				len=Math.Sqrt(bc.x*bc.x+bc.y*bc.y+bc.z*bc.z);
				bc_index=num;
				num++;
				bc.x/=len;
				bc.y/=len;
				bc.z/=len;
				bc.u=(((Vertex)vertices[b]).u+((Vertex)vertices[c]).u)/2;
				bc.v=(((Vertex)vertices[b]).v+((Vertex)vertices[c]).v)/2;
				vertices.Add(bc);
				Vertex ac;
				ac.x=(((Vertex)vertices[a]).x+((Vertex)vertices[c]).x)/2;
				ac.y=(((Vertex)vertices[a]).y+((Vertex)vertices[c]).y)/2;
				ac.z=(((Vertex)vertices[a]).z+((Vertex)vertices[c]).z)/2;
				len=Math.Sqrt(ac.x*ac.x+ac.y*ac.y+ac.z*ac.z);
				ac_index=num;
				num++;
				ac.x/=len;
				ac.y/=len;
				ac.z/=len;
				ac.u=(((Vertex)vertices[c]).u+((Vertex)vertices[a]).u)/2;
				ac.v=(((Vertex)vertices[c]).v+((Vertex)vertices[a]).v)/2;
				vertices.Add(ac);
				// Three corner triangles plus the centre one (bc, ac, ab); midpoints are not
				// shared between neighbouring triangles.
				newlist.Add(a);
				newlist.Add(ab_index);
				newlist.Add(ac_index);
				newlist.Add(ab_index);
				newlist.Add(b);
				newlist.Add(bc_index);
				newlist.Add(ac_index);
				newlist.Add(bc_index);
				newlist.Add(c);
				newlist.Add(bc_index);
				newlist.Add(ac_index);
				newlist.Add(ab_index);
			}
			// The new faces are copied in only after the loop, because the loop still reads the
			// old triangles from facelist.
			facelist.Clear();
			for(int i=0;i<newlist.Count;i++) {
				facelist.Add(newlist[i]);
			}
		}
		/// <summary>
		/// Writes x into Parser variable 1 and y into variable 2, keeping variable 0 from Draw, and
		/// returns the expression's value; z is not passed in.
		/// </summary>
		public double radius(double x,double y,double z) {
			((Parser)amplitude.Value).SetVar(1,x);
			((Parser)amplitude.Value).SetVar(2,y);
			return ((Parser)amplitude.Value).Calculate();
		}
		/// <summary>
		/// Nudges each coordinate by 0.001, adds the absolute change in radius to that coordinate,
		/// normalizes the result and emits it as the current normal with x and y negated.
		/// </summary>
		public void radius_rw(double x,double y,double z) {
			double precision=0.001f;
			double r=radius(x,y,z);
			double nx=x+Math.Abs(radius(x-precision,y,z)-r);
			double ny=y+Math.Abs(radius(x,y-precision,z)-r);
			double nz=z+Math.Abs(radius(x,y,z-precision)-r);
			double len=Math.Sqrt(nx*nx+ny*ny+nz*nz);
			Gl.glNormal3d(-nx/len,-ny/len,nz/len);
		}
		public override object Draw() {
			Gl.glPushMatrix();
			tex3=(Texture)texture.Value;
			s=s+0.1;
			((Parser)amplitude.Value).SetVar(0,(double)timer.Value);
			Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glFrontFace(Gl.GL_CCW);
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_LIGHTING);
			Gl.glLoadIdentity();
			// The sine term is multiplied by zero, so the mesh always sits at z = -1.
			Gl.glTranslated(0,0,Math.Sin(s)*0-1);
			// Each Draw adds 0.1 to s, so these calls turn by 3, 1.3 and 2.6 degrees per frame.
			Gl.glRotated(s*30,0,0,1);
			Gl.glRotated(s*13,0,1,0);
			Gl.glRotated(s*26,1,0,0);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			tex3.Bind();
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MAG_FILTER,Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MIN_FILTER,Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_S,Gl.GL_REPEAT);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_T,Gl.GL_REPEAT);
			Gl.glTexGeni(Gl.GL_S,Gl.GL_TEXTURE_GEN_MODE,Gl.GL_SPHERE_MAP);
			Gl.glTexGeni(Gl.GL_T,Gl.GL_TEXTURE_GEN_MODE,Gl.GL_SPHERE_MAP);
			Gl.glEnable(Gl.GL_TEXTURE_GEN_S);
			Gl.glEnable(Gl.GL_TEXTURE_GEN_T);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glPushMatrix();
			Gl.glColor4f(0,1,1,1);
			// The program is linked again on every Draw, just before it is bound.
			Gl.glLinkProgramARB(program);
			Gl.glUseProgramObjectARB(program);
			Gl.glBegin(Gl.GL_TRIANGLES);
			for(int i=0;i<facelist.Count/3;i++) {
				double radi;
				int a,b,c;
				a=(int)facelist[i*3];
				b=(int)facelist[i*3+1];
				c=(int)facelist[i*3+2];
				// The third argument is s, but radius ignores it; only x and y affect the result.
				radi=radius(((Vertex)vertices[a]).x,((Vertex)vertices[a]).y,s);
				radius_rw(((Vertex)vertices[a]).x,((Vertex)vertices[a]).y,((Vertex)vertices[a]).z);
				// The normal and texture coordinate are current state, so they must be set before
				// glVertex3d to apply to this vertex.
				Gl.glTexCoord2d(((Vertex)vertices[a]).u,((Vertex)vertices[a]).v);
				Gl.glVertex3d(((Vertex)vertices[a]).x*(radi),((Vertex)vertices[a]).y*(radi),((Vertex)vertices[a]).z*(radi));
				radi=radius(((Vertex)vertices[b]).x,((Vertex)vertices[b]).y,s);
				radius_rw(((Vertex)vertices[b]).x,((Vertex)vertices[b]).y,((Vertex)vertices[b]).z);
				Gl.glTexCoord2d(((Vertex)vertices[b]).u,((Vertex)vertices[b]).v);
				Gl.glVertex3d(((Vertex)vertices[b]).x*(radi),((Vertex)vertices[b]).y*(radi),((Vertex)vertices[b]).z*(radi));
				radi=radius(((Vertex)vertices[c]).x,((Vertex)vertices[c]).y,s);
				radius_rw(((Vertex)vertices[c]).x,((Vertex)vertices[c]).y,((Vertex)vertices[c]).z);
				Gl.glTexCoord2d(((Vertex)vertices[c]).u,((Vertex)vertices[c]).v);
				Gl.glVertex3d(((Vertex)vertices[c]).x*(radi),((Vertex)vertices[c]).y*(radi),((Vertex)vertices[c]).z*(radi));
			}
			Gl.glEnd();
			Gl.glUseProgramObjectARB(0);
			// This pop and the one after it undo the two pushes made earlier in Draw.
			Gl.glPopMatrix();
			Gl.glDisable(Gl.GL_TEXTURE_GEN_S);
			Gl.glDisable(Gl.GL_TEXTURE_GEN_T);
			Gl.glPopMatrix();
			return null;
		}
	}
}

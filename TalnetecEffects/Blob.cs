/*
 * Builds a sphere mesh once and draws it each frame as a textured, blended, spinning blob whose
 * distance from the centre comes from a user expression. The constructor lays down four
 * unit-length vertices and four triangles, then calls subdiv three times; each pass splits every
 * triangle into four and pushes the new midpoints onto the unit sphere. Draw advances the
 * animation counter s, puts the timer parameter into the amplitude parser as variable 0, and calls
 * radius for each vertex, which sets variables 1 and 2 to that vertex's x and y before evaluating;
 * the amplitude parameter must therefore hold a Parser before Draw runs.
 */
using System;
using System.Collections;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects {
	/// <summary>
	/// Effect demosceneffect
	/// </summary>
	public class Blob : Effect {
		/// the vertices of the mesh
		private ArrayList vertices;

		/// the faces of the mesh
		private ArrayList facelist;

		/// hulp-texture
		private Texture tex3;

		/// animation counter
		private double s;

		/// parameter Timer
		public Parameter timer = new Parameter("interne tijdseenheid", typeof(double), 0d);

		/// parameter for amplitude of one of the effect things
		public Parameter amplitude = new Parameter("iets met de amplitude", typeof(Parser));

		/// parameter for the texture
		public Parameter texture= new Parameter("texture object", typeof(Texture));

		/// constructor
		public Blob() {
			// Each starting point is a vector divided by its own length, e.g.
			// (10,-10,-10)/sqrt(300), so all four lie on the unit sphere, which subdiv and the
			// radius scaling in Draw build on.
			Vertex v;
			double dist;
			vertices=new ArrayList();
			facelist=new ArrayList();
			dist=Math.Sqrt(300.0);
			v.x=10.0/dist;
			v.y=-10.0/dist;
			v.z=-10.0/dist;
			v.u=0.0;
			v.v=0.0;
			vertices.Add(v);
			dist=Math.Sqrt(100.0);
			v.x=0.0;
			v.y=0.0;
			v.z=10.0/dist;
			v.u=1.0;
			v.v=1.0;
			vertices.Add(v);
			dist=Math.Sqrt(300.0);
			v.x=10.0/dist;
			v.y=10.0/dist;
			v.z=-10.0/dist;
			v.u=0.0;
			v.v=1.0;
			vertices.Add(v);
			dist=Math.Sqrt(200.0);
			v.x=-10.0/dist;
			v.y=0.0;
			v.z=-10.0/dist;
			v.u=1.0;
			v.v=0.0;
			vertices.Add(v);
			// Faces are stored flat, three indices into vertices per triangle; subdiv and Draw
			// read them in groups of three.
			facelist.Add(1);facelist.Add(0);facelist.Add(2);
			facelist.Add(0);facelist.Add(1);facelist.Add(3);
			facelist.Add(2);facelist.Add(0);facelist.Add(3);
			facelist.Add(1);facelist.Add(2);facelist.Add(3);
			// Three passes grow the face count from 4 to 16, 64 and 256, and the vertex count from
			// 4 to 16, 64 and 256, since each face adds three vertices.
			subdiv();
			subdiv();
			subdiv();
		}

		/// not used (yet)
		public void Initialize() {
		
		}

		/// not used (yet)
		public void Deinitialize() {
			
		}

		/// subdivide all faces
		private void subdiv() {
			ArrayList temp=new ArrayList();
			// number is the index the next appended vertex will get, so newi1, newi2 and newi3 can
			// point at vertices added in this same pass.
			int number=vertices.Count;
			int i1,i2,i3;
			int newi1,newi2,newi3;
			Vertex v,v1,v2;
			for(int i=0;i<(facelist.Count/3);i++) {
				i1=(int)facelist[i*3];
				i2=(int)facelist[i*3+1];
				i3=(int)facelist[i*3+2];
				v.x=(((Vertex)vertices[i1]).x+((Vertex)vertices[i2]).x)/2.0;
				v.y=(((Vertex)vertices[i1]).y+((Vertex)vertices[i2]).y)/2.0;
				v.z=(((Vertex)vertices[i1]).z+((Vertex)vertices[i2]).z)/2.0;
				// Dividing the edge midpoint by its length moves it out onto the unit sphere;
				// without this the mesh would keep the flat-faced tetrahedron shape.
				double distance=Math.Sqrt(v.x*v.x+v.y*v.y+v.z*v.z);
				newi1=number;number++;
				v.x=v.x/distance;
				v.y=v.y/distance;
				v.z=v.z/distance;
				// Texture coordinates are plain averages of the two corners, e.g. u of 0 and 1
				// gives 0.5.
				v.u=(((Vertex)vertices[i1]).u+((Vertex)vertices[i2]).u)/2;
				v.v=(((Vertex)vertices[i1]).v+((Vertex)vertices[i2]).v)/2;
				vertices.Add(v);

				v1.x=(((Vertex)vertices[i2]).x+((Vertex)vertices[i3]).x)/2.0;
				v1.y=(((Vertex)vertices[i2]).y+((Vertex)vertices[i3]).y)/2.0;
				v1.z=(((Vertex)vertices[i2]).z+((Vertex)vertices[i3]).z)/2.0;
				distance=Math.Sqrt(v1.x*v1.x+v1.y*v1.y+v1.z*v1.z);
				newi2=number;number++;
				v1.x=v1.x/distance;
				v1.y=v1.y/distance;
				v1.z=v1.z/distance;
				v1.u=(((Vertex)vertices[i2]).u+((Vertex)vertices[i3]).u)/2;
				v1.v=(((Vertex)vertices[i2]).v+((Vertex)vertices[i3]).v)/2;
				vertices.Add(v1);

				v2.x=(((Vertex)vertices[i1]).x+((Vertex)vertices[i3]).x)/2.0;
				v2.y=(((Vertex)vertices[i1]).y+((Vertex)vertices[i3]).y)/2.0;
				v2.z=(((Vertex)vertices[i1]).z+((Vertex)vertices[i3]).z)/2.0;
				distance=Math.Sqrt(v2.x*v2.x+v2.y*v2.y+v2.z*v2.z);
				newi3=number;number++;
				v2.x=v2.x/distance;
				v2.y=v2.y/distance;
				v2.z=v2.z/distance;
				v2.u=(((Vertex)vertices[i3]).u+((Vertex)vertices[i1]).u)/2;
				v2.v=(((Vertex)vertices[i3]).v+((Vertex)vertices[i1]).v)/2;
				vertices.Add(v2);

				// Each face becomes three corner triangles plus the middle one, in the parent's
				// turning order; midpoints are not shared with neighbouring faces, so a shared
				// edge yields two equal vertices.
				temp.Add(i1);temp.Add(newi1);temp.Add(newi3);
				temp.Add(newi1);temp.Add(i2);temp.Add(newi2);
				temp.Add(newi3);temp.Add(newi2);temp.Add(i3);
				temp.Add(newi2);temp.Add(newi3);temp.Add(newi1);
			}
			// The old face list is replaced only after the loop, because the loop reads facelist
			// while it runs.
			facelist.Clear();
			for(int i=0;i<temp.Count;i++)
				facelist.Add(temp[i]);
		}

		/// evaluate the amplitude expression for the given x and y coordinates
		/// <param name="x">x coordinate [-1.0..1.0]</param>
		/// <param name="y">y coordinate [-1.0..1.0]</param>
		/// <param name="z">z coordinate (not used)</param>
		/// <returns>radius scalar</returns>
		public double radius(double x, double y, double z) {
			((Parser)amplitude.Value).SetVar(1, x);
			((Parser)amplitude.Value).SetVar(2, y);
			// z never reaches the parser, so the result depends on x, y and whatever variable 0
			// was last set to in Draw.
			return ((Parser)amplitude.Value).Calculate();
		}
		
		/// set the normal at the given point from the change of the radius
		/// not used (yet).
		/// <param name="x">x coordinate</param>
		/// <param name="y">y coordinate</param>
		/// <param name="z">z coordinate</param>
		public void radius_rw(double x, double y, double z) {
			double eps=0.001f;
			double r=radius(x,y,z);
			// Each coordinate is shifted by the absolute change in radius over a step of eps on
			// one axis, and the shifted point is then normalized before being sent as the normal.
			double xx=x+Math.Abs(radius(x-eps,y,z)-r);
			double yy=y+Math.Abs(radius(x,y-eps,z)-r);
			double zz=z+Math.Abs(radius(x,y,z-eps)-r);
			r=Math.Sqrt(xx*xx+yy*yy+zz*zz);
			Gl.glNormal3d(-xx/r,-yy/r,zz/r);
		}
		
		
		/// draw the effect
		/// <returns>always null</returns>
		public override object Draw() {
			Gl.glPushMatrix();
			tex3=(Texture)texture.Value;
			// s grows by 0.1 per call, so the rotations below turn by 3, 1.3 and 2.6 degrees per
			// frame around z, y and x.
			s+=0.1;
			((Parser)amplitude.Value).SetVar(0, (double)timer.Value);
			// With depth test and culling off, every triangle is drawn in submission order
			// whatever its depth or facing.
			Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glFrontFace(Gl.GL_CCW);
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_LIGHTING);

			// Loading the identity replaces the current matrix after the push above, and the final
			// pop restores it; the translation is always -1 along z because the sine term is
			// multiplied by zero.
			Gl.glLoadIdentity();
			Gl.glTranslated(0.0,0.0,Math.Sin(s)*0.0-1.0);
			Gl.glRotated(s*30.0,0.0,0.0,1.0);
			Gl.glRotated(s*13.0,0.0,1.0,0.0);
			Gl.glRotated(s*26.0,1.0,0.0,0.0);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			tex3.Bind();
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MAG_FILTER,Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MIN_FILTER,Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_S,Gl.GL_REPEAT);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_T,Gl.GL_REPEAT);
			Gl.glTexGeni(Gl.GL_S, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			Gl.glTexGeni(Gl.GL_T, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glPushMatrix();
			Gl.glColor4f(1.0f,1.0f,1.0f,1.0f);
			Gl.glBegin(Gl.GL_TRIANGLES);
			for(int i=0;i<(facelist.Count/3);i++) {
				int i1=(int)facelist[i*3];
				int i2=(int)facelist[i*3+1];
				int i3=(int)facelist[i*3+2];
				double tmp;
				// Each unit vertex is scaled by the expression's value at its x and y, e.g. a
				// value of 0.5 draws that vertex halfway to the centre; s is passed as z but
				// radius ignores it.
				tmp=radius(((Vertex)vertices[i1]).x,((Vertex)vertices[i1]).y,s);
				Gl.glTexCoord2d(((Vertex)vertices[i1]).u,((Vertex)vertices[i1]).v);
				Gl.glVertex3d(((Vertex)vertices[i1]).x*tmp,((Vertex)vertices[i1]).y*tmp,((Vertex)vertices[i1]).z*tmp);
				tmp=radius(((Vertex)vertices[i2]).x,((Vertex)vertices[i2]).y,s);
				Gl.glTexCoord2d(((Vertex)vertices[i2]).u,((Vertex)vertices[i2]).v);
				Gl.glVertex3d(((Vertex)vertices[i2]).x*tmp,((Vertex)vertices[i2]).y*tmp,((Vertex)vertices[i2]).z*tmp);
				tmp=radius(((Vertex)vertices[i3]).x,((Vertex)vertices[i3]).y,s);
				Gl.glTexCoord2d(((Vertex)vertices[i3]).u,((Vertex)vertices[i3]).v);
				Gl.glVertex3d(((Vertex)vertices[i3]).x*tmp,((Vertex)vertices[i3]).y*tmp,((Vertex)vertices[i3]).z*tmp);
			}
			Gl.glEnd();
			Gl.glPopMatrix();
			// Texture coordinate generation for S and T is switched off before the outer matrix is
			// restored.
			Gl.glDisable(Gl.GL_TEXTURE_GEN_S);
			Gl.glDisable(Gl.GL_TEXTURE_GEN_T);
			Gl.glPopMatrix();
			return null;
		}

		/// data structure for one vertex (x, y, z, texturecoordinate U, texturecoordinate V)
		public struct Vertex {
			/// coordinate
			public double x;
			/// coordinate
			public double y;
			/// coordinate
			public double z;
			/// texture coordinate
			public double u;
			/// texture coordinate
			public double v;
		}
	}
}

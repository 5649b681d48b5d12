using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One object of a scene: vertices as the file gives them, LocalAxis placing them in the
	/// scene, texture vertices per channel, faces and an animation. The faces are drawn from a
	/// display list, which a deserialized mesh makes again.
	/// </summary>
	[Serializable]
	public class Mesh : IDeserializationCallback
	{
		public Matrix LocalAxis = new Matrix();
		public List<Vertex> Vertices = new List<Vertex>();
		public List<List<TextureCoordinate>> Textures = new List<List<TextureCoordinate>>();
		public List<Face> Faces = new List<Face>();
		public Keyframer Animation = new Keyframer();

		[NonSerialized]
		int displayList;

		/// <summary>
		/// Made with the scene's materials; each face holds the one it is drawn with.
		/// </summary>
		public Mesh (Dictionary<string, Material> materials)
		{
		}

		public void OnDeserialization (object sender)
		{
			MakeDisplayList();
		}

		/// <summary>
		/// Each face binds its material; each corner sends its texture vertex of channel n to
		/// texture unit n, then its vertex.
		/// </summary>
		public void MakeDisplayList ()
		{
			if (displayList == 0) {
				displayList = Gl.glGenLists(1);
			}
			Gl.glNewList(displayList, Gl.GL_COMPILE);
			foreach (Face face in Faces) {
				face.Material.Bind();
				Gl.glBegin(Gl.GL_TRIANGLES);
				for (int i = 0; i < 3; i++) {
					VertexIndex corner = face[i];
					for (int channel = 0; channel < corner.UV.Count; channel++) {
						TextureCoordinate uv = Textures[channel][corner.UV[channel]];
						Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB + channel, uv.u, uv.v);
					}
					Vertex v = Vertices[corner.Vertex];
					Gl.glVertex3d(v.X, v.Y, v.Z);
				}
				Gl.glEnd();
			}
			Gl.glEndList();
		}

		/// <summary>
		/// Draws the display list through LocalAxis and the animation sampled at time, the fraction
		/// 0..1 of the animation.
		/// </summary>
		public void Draw (double time)
		{
			double[] axis = new double[16];
			for (int col = 0; col < 4; col++) {
				for (int row = 0; row < 4; row++) {
					axis[col * 4 + row] = LocalAxis[row, col];
				}
			}
			Gl.glPushMatrix();
			Gl.glMultMatrixd(axis);
			Gl.glTranslated(Sample(Keyframer.ChannelType.Pos_x, time), Sample(Keyframer.ChannelType.Pos_y, time), Sample(Keyframer.ChannelType.Pos_z, time));
			new Quaternion(Sample(Keyframer.ChannelType.Rotation_x, time), Sample(Keyframer.ChannelType.Rotation_y, time),
			               Sample(Keyframer.ChannelType.Rotation_z, time), Sample(Keyframer.ChannelType.Rotation_w, time)).glMul();
			Gl.glScaled(Sample(Keyframer.ChannelType.Scale_x, time), Sample(Keyframer.ChannelType.Scale_y, time), Sample(Keyframer.ChannelType.Scale_z, time));
			Gl.glCallList(displayList);
			Gl.glPopMatrix();
		}

		double Sample (Keyframer.ChannelType channel, double time)
		{
			return Animation[channel].GetInterpolatedKeyframeNormalized(time);
		}
	}
}

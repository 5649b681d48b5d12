using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// A loaded scene: its materials, meshes and cameras, drawn through the selected camera.
	/// </summary>
	[Serializable]
	public class Object
	{
		public Dictionary<string, Material> Materials = new Dictionary<string, Material>();
		public List<Mesh> Meshes = new List<Mesh>();
		public Dictionary<string, Camera> Cameras = new Dictionary<string, Camera>();

		Camera camera;

		public void SelectCamera (string name)
		{
			if (! Cameras.ContainsKey(name)) {
				throw new Exception("camera does not exist with name : " + name);
			}
			camera = Cameras[name];
		}

		/// <summary>
		/// Drops the vertices, texture vertices and faces; the display lists stay and still draw.
		/// </summary>
		public void DestroyInternalDataKeepDisplayList ()
		{
			foreach (Mesh mesh in Meshes) {
				mesh.Vertices.Clear();
				mesh.Textures.Clear();
				mesh.Faces.Clear();
			}
		}

		/// <summary>
		/// Draws every mesh at time, the fraction 0..1 of the animation, seen through the selected
		/// camera; both matrices are left as they were.
		/// </summary>
		public void Draw (double time)
		{
			Keyframer path = camera.Path;
			int[] viewport = new int[4];
			Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Glu.gluPerspective(camera.Fov, (double)viewport[2] / viewport[3], camera.ClipNear, camera.ClipFar);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Gl.glRotated(Sample(path, Keyframer.ChannelType.Roll, time), 0, 0, 1);
			Glu.gluLookAt(Sample(path, Keyframer.ChannelType.Pos_x, time), Sample(path, Keyframer.ChannelType.Pos_y, time), Sample(path, Keyframer.ChannelType.Pos_z, time),
			              Sample(path, Keyframer.ChannelType.Look_x, time), Sample(path, Keyframer.ChannelType.Look_y, time), Sample(path, Keyframer.ChannelType.Look_z, time),
			              0, 1, 0);

			Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			foreach (Mesh mesh in Meshes) {
				mesh.Draw(time);
			}
			Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
		}

		static double Sample (Keyframer path, Keyframer.ChannelType channel, double time)
		{
			return path[channel].GetInterpolatedKeyframeNormalized(time);
		}
	}
}

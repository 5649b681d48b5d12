/*
 * Loads testdata/scene.xml with Loader_xml, both plain and gzip-compressed, and checks the
 * materials, mesh geometry, face indices, animation channels and camera path it builds. Broken
 * copies of that file must be rejected. Three drawing tests render data/scenes/quad.xml: through
 * MeshXmlEffect, through a moved copy, and through a BinaryFormatter copy drawn by SceneBin. Each
 * expects a white quad in the middle of a black frame. The last tests check Matrix, Quaternion and
 * Rotation arithmetic with hand-worked numbers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Mesh;
using Talnetec.Main;
using Talnetec.Mesh.Loader;
using Xunit;
using Object = Talnetec.Glue.Mesh.Object;

namespace Talnetec.Tests
{
	/// <summary>
	/// Loader_xml, the scene classes, the two scene effects and Math3d.
	/// </summary>
	public class SceneTests
	{
		/// <summary>
		/// File names are taken relative to DataDir, and the load runs inside DecimalComma.Run
		/// after Demo.Start.
		/// </summary>
		static Object Load(string filename)
		{
			Demo.Start();
			Loader_xml loader = new Loader_xml();
			loader.DataDir = "testdata/";
			Object scene = null;
			DecimalComma.Run(() => scene = loader.Load(filename));
			return scene;
		}

		static void AssertQuadInTheCentre()
		{
			// Pixel 320,240 is the middle of the 640 by 480 window that other tests restore, and
			// 5,5 is a corner the quad must not reach.
			Assert.Equal(new byte[] { 255, 255, 255 }, Demo.Pixel(320, 240));
			Assert.Equal(new byte[] { 0, 0, 0 }, Demo.Pixel(5, 5));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LoaderReadsTheScene(bool gzip)
		{
			string filename = "scene.xml";
			if (gzip)
			{
				filename = "scene.xml.gz";
				// The using block has to close before Load reads the file, because the gzip stream
				// only finishes the compressed data when it is disposed.
				using (Stream gz = new GZipStream(File.Create("testdata/" + filename), CompressionMode.Compress))
				{
					byte[] xml = File.ReadAllBytes("testdata/scene.xml");
					gz.Write(xml, 0, xml.Length);
				}
			}
			Object scene = Load(filename);

			Assert.Equal("testdata/yellow.png", scene.Materials["quad"].Diffuse.Filename);
			Assert.Equal("testdata/yellow.png", scene.Materials["quad"].Lightmap.Filename);
			Talnetec.Glue.Mesh.Mesh mesh = Assert.Single(scene.Meshes);
			Assert.Equal(4, mesh.Vertices.Count);
			Assert.Equal(1.0, mesh.Vertices[2].Z);
			Assert.Equal(0.75, mesh.Textures[0][2].v);
			Assert.Equal(2, mesh.Faces.Count);
			Assert.Same(scene.Materials["quad"], mesh.Faces[1].Material);
			// Face 1 uses vertices 0, 2 and 3 of the four, and its third corner's first UV entry
			// is 3.
			Assert.Equal(new int[] { 0, 2, 3 }, new int[] { mesh.Faces[1][0].Vertex, mesh.Faces[1][1].Vertex, mesh.Faces[1][2].Vertex });
			Assert.Equal(3, mesh.Faces[1][2].UV[0]);
			Assert.Equal(2, mesh.Animation[Keyframer.ChannelType.Pos_y].GetInterpolatedKeyframe(2), 9);
			Assert.Equal(1, mesh.Animation[Keyframer.ChannelType.Scale_z].GetInterpolatedKeyframe(2), 9);

			Camera camera = scene.Cameras["Camera01"];
			Assert.Equal(45, camera.Fov);
			Assert.Equal(1, camera.ClipNear);
			Assert.Equal(100, camera.ClipFar);
			Assert.Equal(10, camera.Position.Z, 9);
			// Each camera channel keeps its own key times: Pos_z ends at 1, while Look_y runs on
			// to 2.
			Assert.Equal(1, camera.Path[Keyframer.ChannelType.Pos_z].LastKeyframeTime, 9);
			Assert.Equal(20, camera.Path[Keyframer.ChannelType.Pos_z].GetInterpolatedKeyframe(1), 9);
			Assert.Equal(5, camera.Path[Keyframer.ChannelType.Pos_y].GetInterpolatedKeyframe(1), 9);
			Assert.Equal(2, camera.Path[Keyframer.ChannelType.Look_y].GetInterpolatedKeyframe(0), 9);
			Assert.Equal(2, camera.Path[Keyframer.ChannelType.Look_y].LastKeyframeTime, 9);
			Assert.Equal(4, camera.Path[Keyframer.ChannelType.Look_y].GetInterpolatedKeyframe(2), 9);
			Assert.Equal(30, camera.Path[Keyframer.ChannelType.Roll].GetInterpolatedKeyframe(1), 9);
		}

		[Theory]
		[InlineData("slot=\"lightmap\"", "slot=\"bump\"", "mat6erial suxors : bump")]
		[InlineData("<Target name=\"Camera01.Target\"/>", "<Target name=\"Nowhere\"/>", "not present in the dictionary")]
		public void LoaderRejectsABrokenScene(string from, string to, string message)
		{
			// Each case copies scene.xml with one string swapped. One gives an unknown material
			// slot, which gives the loader's own message. The other gives a Target name that
			// nothing has, which surfaces as the standard dictionary key-lookup message.
			File.WriteAllText("testdata/broken.xml", File.ReadAllText("testdata/scene.xml").Replace(from, to));
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => Load("broken.xml"));
			Assert.Contains(message, e.Message);
		}

		[Fact]
		public void MeshXmlEffectDrawsTheSceneThroughItsCamera()
		{
			Demo.Draw("<module><filename>Talnetec.exe</filename></module><effects><effect type=\"MeshXmlEffect\">" +
				"<parameter name=\"rootDirectory\" type=\"System.String\" value=\"data/scenes/\"/>" +
				"<parameter name=\"filename\" type=\"System.String\" value=\"quad.xml\"/></effect></effects>");
			AssertQuadInTheCentre();
			Assert.NotNull(Talnetec.Glue.MeshManager.Get("data/scenes/quad.xml"));
		}

		[Fact]
		public void AnObjectMovedByItsMatrixIsDrawnWhereItsCameraLooks()
		{
			// Every zero Row and zero Position in the copy gets z 4, and the quad must still
			// appear centred.
			File.WriteAllText("data/scenes/moved.xml", File.ReadAllText("data/scenes/quad.xml")
				.Replace("<Row x=\"0\" y=\"0\" z=\"0\"/>", "<Row x=\"0\" y=\"0\" z=\"4\"/>")
				.Replace("<Position x=\"0\" y=\"0\" z=\"0\"/>", "<Position x=\"0\" y=\"0\" z=\"4\"/>"));
			Demo.Draw("<module><filename>Talnetec.exe</filename></module><effects><effect type=\"MeshXmlEffect\">" +
				"<parameter name=\"rootDirectory\" type=\"System.String\" value=\"data/scenes/\"/>" +
				"<parameter name=\"filename\" type=\"System.String\" value=\"moved.xml\"/></effect></effects>");
			AssertQuadInTheCentre();
		}

		[Fact]
		public void SceneBinDrawsASerializedScene()
		{
			Demo.Start();
			Loader_xml loader = new Loader_xml();
			loader.DataDir = "data/scenes/";
			using (Stream file = File.Create("testdata/quad.bin"))
				new BinaryFormatter().Serialize(file, loader.Load("quad.xml"));
			// SceneBin reads the file written above, and this script has no module element, unlike
			// the MeshXmlEffect tests.
			Demo.Draw("<effects><effect type=\"SceneBin\"><parameter name=\"filename\" type=\"System.String\" value=\"testdata/quad.bin\"/></effect></effects>");
			AssertQuadInTheCentre();
		}

		[Fact]
		public void MatrixChangesAxesMultipliesAndTransposes()
		{
			Matrix axes = new Matrix();
			axes.Load3dsToOpenGL();
			// The axis change maps (1,2,3) to (1,3,-2): the new y is the old z, and the new z is
			// minus the old y.
			Vertex v = axes * new Vertex(1, 2, 3);
			Assert.Equal(new double[] { 1, 3, -2 }, new double[] { v.X, v.Y, v.Z });

			Matrix move = new Matrix();
			move[0, 3] = 5;
			move[1, 3] = 6;
			move[2, 3] = 7;
			v = move * new Vertex(1, 2, 3);
			Assert.Equal(new double[] { 6, 8, 10 }, new double[] { v.X, v.Y, v.Z });
			// This product applies move first, so (1,2,3) becomes (6,8,10) and then the axis
			// change gives (6,10,-8); applying axes first would give (6,9,5) instead.
			v = (move * axes) * new Vertex(1, 2, 3);
			Assert.Equal(new double[] { 6, 10, -8 }, new double[] { v.X, v.Y, v.Z });
			// Transposing moves the translation from column 3 into row 3 and leaves the 1 at
			// [3,3].
			move.Transpose();
			Assert.Equal(5, move[3, 0]);
			Assert.Equal(0, move[0, 3]);
			Assert.Equal(1, move[3, 3]);
		}

		[Fact]
		public void QuaternionMultipliesAndTurnsIntoAMatrix()
		{
			// The components are read as X, Y, Z, W, so this is i times j giving k.
			Quaternion k = new Quaternion(1, 0, 0, 0) * new Quaternion(0, 1, 0, 0);
			Assert.Equal(new double[] { 0, 0, 1, 0 }, new double[] { k.X, k.Y, k.Z, k.W });

			Quaternion q = new Quaternion();
			// A quarter turn passed as the third angle gives Z and W both equal to the sine and
			// cosine of half that turn, √0.5.
			q.LoadEuler(0, 0, Math.PI / 2);
			Assert.Equal(Math.Sqrt(0.5), q.Z, 9);
			Assert.Equal(Math.Sqrt(0.5), q.W, 9);
			Matrix m = q.ToMatrix();
			Assert.Equal(1, m[0, 1], 9);
			Assert.Equal(-1, m[1, 0], 9);
			Assert.Equal(0, m[0, 0], 9);
			Assert.Equal(1, m[2, 2], 9);
			Assert.Equal(1, m[3, 3]);

			// The angle passed third is expected back in Euler.X.
			q.LoadEuler(0, 0, 3 * Math.PI / 4);
			Assert.Equal(3 * Math.PI / 4, q.Euler.X, 9);
		}

		[Fact]
		public void RotationOperatorsWorkOnEveryField()
		{
			Rotation a = new Rotation(1, 2, 3, 4, 5);
			Rotation b = new Rotation(10, 20, 30, 40, 50);
			// b is 10 times a, so b-a is 9a, and 18a - 3a + a = 16a, which gives 16, 32, 48, 64,
			// 80.
			Rotation r = 2 * (b - a) + (-a) * 3 + a * 1;
			Assert.Equal(new double[] { 16, 32, 48, 64, 80 }, new double[] { r.Roll, r.UpVector, r.X, r.Y, r.Z });
		}
	}
}

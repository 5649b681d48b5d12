/*
 * Loads a serialized 3D scene once per filename and draws it with a named camera at a time given
 * by a parameter. Init looks the filename up in the shared MeshManager cache and, on a miss,
 * deserializes the file with BinaryFormatter and caches the result. Draw depends on Init having
 * run first, because it uses the loaded mesh directly.
 */
using Tao.OpenGl;

using System;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using Talnetec.Glue;
using Talnetec.Glue.Mesh;

namespace Talnetec.Effects
{
  public class SceneBin : Effect
  {
    // 3D Mesh data

    private Talnetec.Glue.Mesh.Object mesh3d;

    // Parameters

    public Parameter timer = new Parameter ("interne tijdseenheid",
                                            typeof(double),
                                            0.0);
    public Parameter filename = new Parameter ("filename of the serialized scene file to load",
                                               typeof(string));
    public Parameter camera = new Parameter ("filename of the serialized scene file to load",
                                             typeof(string), "Camera01");

    // Temporary variables

    private DateTime start;

    public SceneBin ()
    {
      mesh3d = null;
    }

    public override void Init()
    {
      // The filename is also the cache key, so instances naming the same file share one
      // deserialized mesh.
      string key = filename.Value as string;
      mesh3d = MeshManager.Get (key);

      if (mesh3d == null)
        {
          FileStream fs = new FileStream(filename.Value as string, FileMode.Open);
          try 
            {
              BinaryFormatter formatter = new BinaryFormatter();
              
              // Deserialize the scene from the file and 
              // assign the reference to the local variable.
              mesh3d = (Talnetec.Glue.Mesh.Object) formatter.Deserialize(fs);
            }
          catch (SerializationException e) 
            {
              System.Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
              // Rethrowing stops Init before the mesh is added to the cache, and the finally block
              // still closes the stream.
              throw;
            }
          finally 
            {
              fs.Close();
            }
  
          MeshManager.Add (key, mesh3d);
        }

      start = DateTime.Now;
    }
    
    public override object Draw ()
    {
      // Reset the projection matrix.
      
      Gl.glMatrixMode (Gl.GL_PROJECTION);
      Gl.glLoadIdentity ();
      
      // Reset The Modelview Matrix
      
      Gl.glMatrixMode (Gl.GL_MODELVIEW);
      Gl.glLoadIdentity ();
      
      Gl.glDisable (Gl.GL_DEPTH_TEST);

      // The camera is selected on every draw because a cached mesh may be shared with instances
      // that choose a different camera.
      mesh3d.SelectCamera (camera.Value as string);
      // timer.Value must hold a boxed double, or this cast throws.
      mesh3d.Draw ((double) timer.Value);
      
      return null;
    }
  }
}

using System;
using System.IO.Compression;
using Tao.OpenGl;
using Talnetec;
using Talnetec.Mesh.Loader;
using Talnetec.Glue;
using Talnetec.Glue.Mesh;
using Talnetec.Glue.Math3d;


namespace Talnetec.Effects
{
/**
 * This class is a glue effect class it implements some methods from the effect class
 * if you want to write your own effect CLASS base your self on this one
 */
  public class MeshXmlEffect : Talnetec.Glue.Effect   {
     /// <summary>
     /// Drives both the shake expression and the scene animation. Draw casts it to double, so it
     /// must always hold a double.
     /// </summary>
     public Parameter timer    = new Parameter("interne tijdseenheid" , typeof(double), 0.0);
     public Parameter filename = new Parameter("filename of the xml file to load", typeof(string));
     public Parameter rootDirectory = new Parameter("the directory where the model+texture are stored", typeof(string));
     public Parameter camera   =  new Parameter("filename of the serialized scene file to load", typeof(string), "Camera01");
     public Parameter shake = new Parameter("amount of shakeage", typeof(Parser), new Parser("0"));

    private Talnetec.Glue.Mesh.Object mesh3d;
    private DateTime start;
    
    public MeshXmlEffect() {
        mesh3d = null;
    }

    /// <summary>
    /// Reuses a cached scene when the same root directory plus file name was loaded before.
    /// Otherwise it loads the file and stores it under two keys.
    /// </summary>
    public override void Init() {
      // first time or change of mesh.
      String key = (string)rootDirectory.Value+(string)filename.Value;
      Loader_xml Loader = new Loader_xml();
      Loader.DataDir =  (string)rootDirectory.Value;
      
      mesh3d = Talnetec.Glue.MeshManager.Get(key);
      if ( mesh3d == null ) {
        start = DateTime.Now;
        mesh3d = Loader.Load( (string)filename.Value ); // altijd opnieuw invlezen, kan gebruik worden om display list te herbouwen.
        MeshManager.Add(key, mesh3d);
        mesh3d.DestroyInternalDataKeepDisplayList();
        // Second cache entry under the bare file name, so the scene can also be found without
        // knowing the root directory.
        MeshManager.Add((string)filename.Value, mesh3d);
      }
    }

    public override object Draw() {
      // Both matrices are reset so the camera selected below starts from identity and is not
      // affected by earlier effects.
      Gl.glMatrixMode(Gl.GL_PROJECTION);
      Gl.glLoadIdentity();
      Gl.glMatrixMode(Gl.GL_MODELVIEW);
      Gl.glLoadIdentity();

      // Depth testing stays off after this effect returns. Later effects inherit that state.
      Gl.glDisable( Gl.GL_DEPTH_TEST );
      
      ((Parser)shake.Value).SetVar(0, (double)timer.Value);
      // The camera name must match a TargetCamera name attribute in the loaded file.
      mesh3d.SelectCamera((String)camera.Value);
      mesh3d.Draw((double)timer.Value);
      return null;
    }
  }
}

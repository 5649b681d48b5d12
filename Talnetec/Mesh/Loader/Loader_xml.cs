using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Tao.OpenGl;
using Talnetec;
using Matrix = Talnetec.Glue.Math3d.Matrix;
using Vertex = Talnetec.Glue.Math3d.Vertex;
using System.Xml;
using Talnetec.Glue;
using Talnetec.Glue.Mesh;
using Talnetec.Glue.Math3d;
using Quaternion = Talnetec.Glue.Math3d.Quaternion;
using Console = Talnetec.Glue.Logging.Console;
using Talnetec.Glue.Logging;
using System.Collections.Generic;

namespace Talnetec.Mesh.Loader
{
    /// <summary>
    /// this class implements a loader for scenes exported as xml (optionally gzip compressed):
    /// materials, geometry, targets and cameras.
    /// </summary>
    public class Loader_xml
    {
        /// <summary>
        /// Keyframe times in the file are frame numbers. They are divided by this rate to get
        /// seconds, so frame 50 becomes 2.0 seconds.
        /// </summary>
        private const double fps=25;
        private Matrix AxisConvertMatrix;
        private Console console;
        private string position;
		private Talnetec.Glue.Mesh.Object scene;
		// The time in seconds of each of a target's positions, by target name.
		private Dictionary<string, List<double>> targetTimes = new Dictionary<string, List<double>>();
		public string DataDir = "./";
        
        public Loader_xml() {
           AxisConvertMatrix = new Matrix();
           // Converts the exporter's axis convention to OpenGL's. It is applied to every position,
           // target and local axis loaded here.
           AxisConvertMatrix.Load3dsToOpenGL();
		   console = new Console();
        }

       // subs 
       private Matrix loadMatrix(XmlNode root) {
           // position is a breadcrumb prefix for log and error messages. It is restored on exit so
           // nested loaders don't accumulate it.
           string oldpositon = position;
           position+= " loadMatrix() >";
           if (root.Name != "Matrix") 
               throw new Exception(position+"attempting to load a non matrix xml node as a matrix");

           Matrix result = new Matrix();
           int row = 0;

           // Each Row fills one matrix row from x, y, z. The collected rows are transposed
           // afterwards into the layout Matrix expects.
           foreach (XmlNode e in root.SelectNodes("./Row")) {
				console.WriteLine(position+"| " + e.Name);
				result[row, 0] = Double.Parse(e.Attributes["x"].Value, CultureInfo.InvariantCulture);
                result[row, 1] = Double.Parse(e.Attributes["y"].Value, CultureInfo.InvariantCulture);
                result[row, 2] = Double.Parse(e.Attributes["z"].Value, CultureInfo.InvariantCulture);
			    row++;
            }
            result.Transpose();
            console.WriteLine(result.ToString());
            position = oldpositon;
            return result;
        }

         private Quaternion loadQuaternion(XmlNode node) {
             double x = Double.Parse(node.Attributes["x"].Value, CultureInfo.InvariantCulture);
             double y = Double.Parse(node.Attributes["y"].Value, CultureInfo.InvariantCulture);
             double z = Double.Parse(node.Attributes["z"].Value, CultureInfo.InvariantCulture);
             double w = Double.Parse(node.Attributes["w"].Value, CultureInfo.InvariantCulture);
             return new Quaternion(x, y, z, w);
         }

         private Vertex loadPosition(XmlNode node) {
             double x = Double.Parse(node.Attributes["x"].Value, CultureInfo.InvariantCulture);
             double y = Double.Parse(node.Attributes["y"].Value, CultureInfo.InvariantCulture);
             double z = Double.Parse(node.Attributes["z"].Value, CultureInfo.InvariantCulture);
             return new Vertex(x, y, z);
         }

        private Dictionary<string, List<Vertex>> loadTarget(XmlNodeList root) {
           Dictionary<string, List<Vertex>> result = new Dictionary<string, List<Vertex>>();
           foreach (XmlNode target in root) {
               string name = target.Attributes["name"].Value;
               XmlNode position = target.SelectSingleNode("Position");
               // Used only when the target has no animation keys. Static positions get just the
               // axis conversion, not the node's own matrix.
               Vertex wPos = this.AxisConvertMatrix  * loadPosition(position);
                // Animated keys are local to the target, so they go through its matrix combined
                // with the axis conversion.
                Matrix transform = loadMatrix(target.SelectSingleNode("./Matrix")) * this.AxisConvertMatrix;
               List<Vertex> keyposition = new List<Vertex>();
               List<double> keytime = new List<double>();

               // support for animated targets.
               foreach (XmlNode key in  position.SelectNodes("Anim/Position_XYZ/Key")) {
                   string time = key.Attributes["time"].Value;
                   keytime.Add(Double.Parse(time.Substring(0, time.Length -1), CultureInfo.InvariantCulture) / fps);
                   keyposition.Add( transform * loadPosition(key));
               }            
               // Every target ends up with at least one position, so cameras can always take a
               // lookat point from it.
               if (keyposition.Count < 1 ) { keyposition.Add(wPos); keytime.Add(0); }
               result[name] = keyposition;
               targetTimes[name] = keytime;
           }
           return result;
        }

         private void loadPositions(Keyframer k, XmlNode node) {
             int total=0;
             foreach (XmlNode key in  node.SelectNodes("Position/Anim/Position_XYZ/Key")) {
                 string time = key.Attributes["time"].Value;
                 // Time attributes look like "50F". The last character is dropped before parsing,
                 // which assumes exactly one trailing character.
                 time = time.Substring(0, time.Length -1); // truncate the F which should stand for frame but doesn't
                 k.AddPosition(Double.Parse(time, CultureInfo.InvariantCulture) / fps , loadPosition(key));
                  total++;
             }
            // Fallback keys make sure every track has at least one entry: origin, identity
            // rotation, zero roll, unit scale.
            if (total == 0) k.AddPosition(0, new Vertex(0,0,0)); 
        }

        private void loadRotations(Keyframer k, XmlNode node) {
            int total=0;
             foreach (XmlNode key in  node.SelectNodes("Rotation/Anim/Quats/Key")) {
                 string time = key.Attributes["time"].Value;
                 time = time.Substring(0, time.Length -1); // truncate the F which should stand for frame but doesn't
                 Quaternion q = loadQuaternion(key);
				 // W is negated on every key to match the handedness of the target coordinate
				 // system.
				 q.W = -q.W;
                 k.AddRotation(Double.Parse(time, CultureInfo.InvariantCulture) / fps , q );
                  total++;
             }

            if (total == 0) k.AddRotation(0, new Quaternion()); 
        }

         private void loadRoll(Keyframer k, XmlNode node) {
             int total = 0;
             foreach (XmlNode key in  node.SelectNodes("Roll/Anim/Bezier_XYZ/Key")) {
                 string time = key.Attributes["time"].Value;
                 time = time.Substring(0, time.Length -1); // truncate the F which should stand for frame but doesn't
                 double v = Double.Parse(key.Attributes["v"].Value, CultureInfo.InvariantCulture);
                 k.AddRoll(Double.Parse(time, CultureInfo.InvariantCulture) / fps ,  v);
                 total++;
             }
             if (total == 0) k.AddRoll(0, 0); 
         }

         private void loadScale(Keyframer k, XmlNode node) {
            int total = 0;
             foreach (XmlNode key in  node.SelectNodes("Scale/Anim/Bezier_Scale/Key")) {
                 string time = key.Attributes["time"].Value;
                 time = time.Substring(0, time.Length -1); // truncate the F which should stand for frame but doesn't
                 k.AddScale(Double.Parse(time, CultureInfo.InvariantCulture) / fps,loadPosition(key));
                  total++;
             }
             if (total == 0)k.AddScale(0, new Vertex(1,1,1));
         }

        private void loadCamera(XmlNodeList root, Dictionary<string, List<Vertex>> targets) {
            // load the cameras
            foreach (XmlNode c in root) {
                Camera cameraData = new Camera();

                string name = c.Attributes["name"].Value;

                Matrix transform = loadMatrix(c.SelectSingleNode("./Matrix")) *  this.AxisConvertMatrix;       
                cameraData.ClipNear = Double.Parse(c.Attributes["nearClip"].Value, CultureInfo.InvariantCulture);
                cameraData.ClipFar = Double.Parse(c.Attributes["farClip"].Value, CultureInfo.InvariantCulture);
                cameraData.Fov = Double.Parse(c.Attributes["fov"].Value, CultureInfo.InvariantCulture);

                // algemene camerastuff.

                // deze dingen kun je wel even simpel van 1 enkel punt naar een 1 enkel punt maken, maar later hebben we wellicht
                // meerdere punten met ALLE informatie bekent (position,target,upvector), we creeeren hier eigenlijk een 
                // gegevensstructuur die ook gewoon uit de maxscript structuren geconstrueert kon worden, alleen val ik daarin te
                // veel op mijn vingers (en muis) :)
                string targetName = c.SelectSingleNode("Target").Attributes["name"].Value;
                // Throws KeyNotFoundException when the camera names a target missing from
                // /Scene/Targets.
                List<Vertex> plist = targets[targetName];
                int ii = 0;

                foreach (Vertex v in plist) {
                    // Lookat keys are placed at the target's own key times.
                    cameraData.Path.AddLookat(targetTimes[targetName][ii], v);
					ii++;
                }

                cameraData.Position = this.AxisConvertMatrix * loadPosition(c.SelectSingleNode("Position"));
                
                ii = 0;
                // support for postition animation, stantaard niet gebruikt om de camerapass zelf te animeren. 
                // maakt in een soort spline conversie formaat.

                Keyframer kf = cameraData.Path;

                foreach (XmlNode key in  c.SelectNodes("Position/Anim/Position_XYZ/Key")) {
                    string time = key.Attributes["time"].Value;
                    time = time.Substring(0, time.Length -1); // truncate the F which should stand for frame but doesn't
                    kf.AddPosition(Double.Parse(time, CultureInfo.InvariantCulture) / fps, transform * loadPosition(key));
                    ii++; // teller
                }
                // A camera with no position keys keeps one static key at its axis-converted
                // position.
                if (ii ==0) kf.AddPosition(0, cameraData.Position);
                
                loadRoll(cameraData.Path, c);
                loadRotations(cameraData.Path, c);

                // A later camera with the same name replaces the earlier one.
                scene.Cameras[name] = cameraData;
            }
        }

        private void loadMaterial(XmlNode root) {
             // achja in dit specifieke geval dus met deze loader even de structuur neerstorten (map bevat standaard witte lichtmap met tints (dwz. rood licht) 
            // denk ik )
            // we gaan ook even uit dat de textuur zich in de native directory bevindt dus zonder pad.
            Material mat = new Talnetec.Glue.Material();
            mat.Name = root.Attributes["name"].Value;
            
            foreach (XmlNode e in root.SelectNodes("./texturemap")) {
                string slot = e.Attributes["slot"].Value;
                string file = e.Attributes["file"].Value;
                // The first argument is the texture cache key. It is built in the opposite order
                // from the path, so it differs from the file path.
                Texture t = TextureManager.LoadTexture(file+DataDir, DataDir+file);
                switch (slot) {
                    case "diffuse": mat.Diffuse = t; break;
                    case "lightmap": mat.Lightmap = t; break;
                    // Only diffuse and lightmap slots are accepted. Any other slot aborts the
                    // whole load.
                    default: throw new System.Exception("mat6erial suxors : "+slot);
                }
             }
            // Dictionary Add throws if two shaders share a name.
            scene.Materials.Add(mat.Name, mat);
        }

        private void loadMaterials( XmlNode root) {
            foreach( XmlNode e in root.SelectNodes("./Shader") ) {
                loadMaterial(e);
            }
        }

    private void loadGeometry(XmlNode root) { // load all the geometry
         string oldpositon = position;
            position+= " Geometry >";
            
        foreach( XmlNode e in root.SelectNodes("./Object3d") ) {
			 // Materials must already be loaded, because faces look them up by name through this
			 // collection.
			 Talnetec.Glue.Mesh.Mesh myMesh = new Talnetec.Glue.Mesh.Mesh(scene.Materials);
                    
            // oke, nu even op die haakjescode dingen beschadigen, maw. laat maar zien lekker ansi werk
            console.WriteLine("attempting to load :"+e.Attributes["name"].Value);
            Matrix transform = loadMatrix(e.SelectSingleNode("./Matrix")) * this.AxisConvertMatrix;
            myMesh.LocalAxis = transform;
            // eerst de stukjes vertices inladen med (idem met normals)

            foreach( XmlNode e2 in e.SelectNodes("./Vertices/Vertex")) {
                int vi;
                // The id is parsed but not used. Vertices are stored in document order, so face
                // indices depend on that order.
                vi = int.Parse(e2.Attributes["id"].Value);

                // positie inlezen.
                Vertex v = loadPosition(e2);
				myMesh.Vertices.Add(v);
                    
                // en normals inlezen.
                Vertex n = new Vertex();
                n.X = double.Parse(e2.Attributes["nx"].Value, CultureInfo.InvariantCulture);
                n.Y = double.Parse(e2.Attributes["ny"].Value, CultureInfo.InvariantCulture);
                n.Z = double.Parse(e2.Attributes["nz"].Value, CultureInfo.InvariantCulture);

              
            }
                // texturevertices uitlezen
             foreach(  XmlNode e2 in e.SelectNodes("./TexVertices")) {
                int channel = int.Parse( e2.Attributes["channel"].Value);
                // Inserts the channel's list at position channel. Channels must appear in
                // ascending order from 0, or Insert throws or misplaces them.
                myMesh.Textures.Insert(channel, new List<TextureCoordinate>() );

                // oke voor elke texture vertex rood deze uit :

                foreach( XmlNode e3 in e2.SelectNodes("./TexVertex") ) {
                    int id = int.Parse( e3.Attributes["id"].Value);

                    TextureCoordinate tex = new TextureCoordinate();
                    tex.u = double.Parse(e3.Attributes["u"].Value, CultureInfo.InvariantCulture);
                    // V is flipped, so v = 0.25 is stored as 0.75, because the file's texture
                    // origin is opposite to OpenGL's.
                    tex.v = 1.0-double.Parse(e3.Attributes["v"].Value, CultureInfo.InvariantCulture); // me flips berus!
                    double w = double.Parse(e3.Attributes["w"].Value, CultureInfo.InvariantCulture);
                    // package in een array en gooien maar.
                    myMesh.Textures[channel].Add(tex);
                }
             }

            // faces uithoesten
             foreach( XmlNode e2 in e.SelectNodes("./Faces/Face") ) {
                 Face face = new Face();
                 
                 // fase -> per face hebben we een materialnaam, daarin zit het textuurgegeven dus even opzoeken
                 // en tovoegen aan het vlak of aan het object :(
                 
                  string materialName = e2.Attributes["material"].Value;
                  // Throws when a face names a material that isn't among the loaded shaders.
                  face.Material = scene.Materials[ materialName ];
                  
                 // nu de elementen uitschrbijuen in een array, bestaat uit normals, vertexindices en textureindices
                 // yep ziet er goed uit hoor.

                 foreach( XmlNode e3 in e2.ChildNodes) { // hier ook alleen children nodes dat werkt beter :)
                      int i = 0;
                      switch( e3.Name) {
                         case "Normal": /* negeren */ break;
                         case "VertIndices": 
                              // aha oke, even opdelen in vertices some
                              i=0;
                              foreach( XmlNode e4 in e3.ChildNodes) { // erm is.
                                  // bam, vertex inlezen
                                  VertexIndex v = new VertexIndex();
                                  // File indices are 1-based and are converted to 0-based. Id 1
                                  // becomes vertex 0.
                                  v.Vertex = int.Parse( e4.Attributes["id"].Value)-1;
                                  face[i] = v;
                                  i ++;
                              }
                              
                              break;
                         case "TexVertIndices": // en een array texture maybe
                               i=0;
                               int channel = int.Parse( e3.Attributes["channel"].Value );
                               foreach( XmlNode e4 in e3.ChildNodes) {
                                  // Needs VertIndices to come before TexVertIndices in the face,
                                  // because face[i] must already exist.
                                  face[i].UV.Insert( channel , int.Parse( e4.Attributes["id"].Value)-1);
                                  i++;
                              }
                              break; 
                         // Any face child other than Normal, VertIndices or TexVertIndices aborts
                         // the load.
                         default: throw new System.Exception("hsd : unknwon faceelement "+e3.Name);
                      }
                }
                myMesh.Faces.Add(face);
            }
            // keyfram hier tot laste toevoegen
            // laad motioncontroller, kuttechniek is aan de ga, voel me schuldig ;)
            loadPositions(myMesh.Animation, e);
            loadRotations(myMesh.Animation, e);
            loadRoll(myMesh.Animation, e);
            loadScale(myMesh.Animation, e);
            // Built only after all geometry and animation tracks are filled. Data added later
            // would not be in the display list.
            myMesh.MakeDisplayList();
			scene.Meshes.Add(myMesh);
      }
    position = oldpositon;
    }

        /**
         * loads the max scene located in filename
         */
        public Talnetec.Glue.Mesh.Object Load(string filename) {
			scene = new Talnetec.Glue.Mesh.Object();
			// load the entire dataset in one datastructure
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the document is
			// parsed.
			doc.XmlResolver = null;
			// check for gz extension, hihi gotta be in a gzip stream then, reWORK!
            console.WriteLine(Path.GetExtension(filename));
            // Only a .gz extension selects decompression. Any other extension is read as plain
            // XML.
            switch( Path.GetExtension(filename)) {
                case ".gz": 
                           // The file is opened relative to DataDir, which must end in a
                           // separator.
                           Stream input = new FileStream(DataDir + filename, FileMode.Open );
                           GZipStream gz = new GZipStream(input, CompressionMode.Decompress, false);
                           try { doc.Load(gz); } finally { gz.Close(); }
                           break;
                default: 
                           Stream i = new FileStream(DataDir + filename, FileMode.Open );
		                   try { doc.Load(i); } finally { i.Close(); }
		                   break;
            }
			


			// we werken door location booms als madigheid op
			XmlNodeList root = doc.SelectNodes("/Scene/Materials");

			// load the materials into the scene.
			foreach( XmlNode e in root ) {
				// Materials load first because geometry faces look them up.
				loadMaterials( e );
			}

			// horrible subnode deepslashing aaaarghghg.
			root = doc.SelectNodes("/Scene/Geometry");

			foreach( XmlNode e in root ) {
			           loadGeometry(e);
			}
			console.WriteLine("einde van de geometrie");
			root = doc.SelectNodes("/Scene/Targets/Target");
			// Targets load before cameras, because each camera resolves its lookat points by
			// target name.
			Dictionary<string, List<Vertex>> targets = loadTarget(root);
			console.WriteLine("en dan nu de targets");
			
			foreach (KeyValuePair<string, List<Vertex>> p in targets) {
				console.WriteLine("bezig met");
				console.WriteLine(p.Key);
				foreach ( Vertex v in p.Value) {
					console.WriteLine(v.ToString());
				}
			}
			
			root = doc.SelectNodes("/Scene/Cameras/TargetCamera");
			// pass targets so camera's can reference them and use them instead of using their own 
			loadCamera(root, targets);
			
			return scene;
		}
	}
}

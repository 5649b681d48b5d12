/*
 * Reads a demo script XML file and builds its shaders, textures, effect modules and effects,
 * adding each finished effect to the effectManager field. Main sets that field to the shared
 * manager before LoadXml; otherwise effects go into the manager the constructor creates, which
 * Main does not draw. Top-level elements are handled in document order and include elements read
 * further files in place, so a shader, texture or effect module has to be set up before an effect
 * that names it. Unknown element names throw, which stops loading.
 */
using Talnetec.Glue;
using Talnetec.Main;
using Talnetec.Glue.Logging;

using System.Xml;

using Tao.OpenGl;
using Tao.Sdl;


namespace Talnetec.Main
{
	class Script
	{
		Console console;
		
		public EffectManager effectManager;
		
		
		public Script()
		{
			console = new Console();
			effectManager = new EffectManager();
		}
		
		
	
		
		public void LoadXml(string filename)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			// The filename is used as given, without Configuration.DataPath.
			document.Load( filename );
			Load( document.SelectNodes( "//script/*" ) );
		}
		
		public void Load(XmlNodeList nodeList)
		{
			foreach ( XmlNode node in nodeList )
			{
				switch ( node.Name )
				{
					case "shaders" :
						// Every child must carry name, vertex and fragment attributes; a child
						// without attributes, such as a comment, fails with a
						// NullReferenceException.
						foreach ( XmlNode shader in node.ChildNodes){
							Shader lcShader = new Shader( shader.Attributes.GetNamedItem("name").InnerText );
							
							lcShader.SetVertex( shader.Attributes.GetNamedItem("vertex").InnerText );
							lcShader.SetFragment( shader.Attributes.GetNamedItem("fragment").InnerText );
							
							lcShader.Build();
							
							ShaderManager.Add( lcShader );
						}
					break;
					case "effects" :
						foreach ( XmlNode effect in node.ChildNodes)
						{
							// Non-effect children, comments included, are skipped here, unlike in
							// the other sections.
							if ( effect.Name == "effect" )
							{
								console.WriteLine(effect.Name);
								Effect effectObj = LoadEffect(effect);
								console.WriteLine("(effect) adding effect : " + effectObj.Name);
								console.WriteLine("(effect) adding effect : "+effectObj);
								// Init runs before the effect joins the list, so an exception from
								// Init stops loading before the effect is listed.
								effectObj.Init();
								effectManager.Effects.Add( effectObj );
							}
						}
					break;
					case "include" :
						LoadInclude( node.ChildNodes );					
					break;
					case "module" :
						LoadModule( node.ChildNodes );					
					break;
					case "textures" :
						foreach ( XmlNode texture in node.ChildNodes )
						{
							LoadTexture( texture );
						}
					break;
					default :
						throw new Talnetec.Exception("unknown element : "+ node.Name +" = "+ node.InnerText);
				}
			}
		}

		public void LoadModule( XmlNodeList nodeList )
		{
			foreach ( XmlNode node in nodeList )
			{
				switch ( node.Name )
				{
					case "filename" :
						effectManager.LoadModule( node.InnerText );
					break;
					default :
						throw new Talnetec.Exception("(loadmodule) unknown element : "+ node.Name +" = "+ node.InnerText);
				}
			}
		}		

		public void LoadInclude( XmlNodeList nodeList )
		{
			foreach ( XmlNode node in nodeList )
			{
				switch ( node.Name )
				{
					case "filename" :
						// Nested files use the same manager and are fully loaded before the next
						// sibling element is read.
						LoadXml( node.InnerText );
					break;
					default :
						throw new Talnetec.Exception("(loadnclude) unknown element : "+ node.Name +" = "+ node.InnerText);
				}
			}
		}			

		/// <summary>
		/// Parameter children are accepted but not applied. The shader attribute names a shader
		/// that a shaders element built before.
		/// </summary>
		public Material LoadMaterial(XmlNode rootNode)
		{
				string materialName = rootNode.Attributes.GetNamedItem("name").InnerText;
				string shaderName = rootNode.Attributes.GetNamedItem("shader").InnerText;
				
				Material material = new Material( materialName);
				material.SetShader( ShaderManager.Get( shaderName ) );
				
				foreach ( XmlNode node in rootNode.ChildNodes )
				{
					
					switch ( node.Name )
					{
						case "parameter" :
						break;
						default :
							throw new Talnetec.Exception("(loadMaterial) unknown element (outer) : "+ node.Name +" = "+ node.InnerText);
						
					}
				}
				// Registered under its own name in MaterialManager before it is handed to the
				// effect.
				MaterialManager.Set(material.Name, material);
				return material;
		}		
		
		public Effect LoadEffect(XmlNode rootNode)
		{
				Effect eff = effectManager.CreateEffect( rootNode.Attributes.GetNamedItem("type").InnerText );
				
				
				if ( eff == null )
					throw new Talnetec.Exception("plugin \""+rootNode.InnerText +"\" not found");
				
				eff.Name = rootNode.Attributes.GetNamedItem("name").InnerText;
				console.WriteLine(eff.Name);
				// Start and stop attributes are seconds in invariant-culture decimal form:
				// start="12.5" gives a Start of 12.5 s.
				eff.Start = System.TimeSpan.FromSeconds(System.Convert.ToDouble( rootNode.Attributes.GetNamedItem("start").InnerText, System.Globalization.CultureInfo.InvariantCulture));
				eff.Stop = System.TimeSpan.FromSeconds(System.Convert.ToDouble( rootNode.Attributes.GetNamedItem("stop").InnerText, System.Globalization.CultureInfo.InvariantCulture));


				foreach ( XmlNode node in rootNode.ChildNodes )
				{
					console.WriteLine("doing node : "+node.Name);
					switch (node.Name)
					{
						case "material" :
							eff.Material = LoadMaterial( node );
						break;
						case "rendertarget" :
							string target =  node.Attributes.GetNamedItem("texture").InnerText;
							// The lookup happens while the effect is read, so only textures added
							// earlier in document order by LoadTexture can be found here.
							eff.RenderTarget = TextureManager.Get( target );
						break;
						case "parameter" :
							string parameterName = node.Attributes.GetNamedItem("name").InnerText;
							// Each parameter element is handed to the effect's existing parameter
							// of that name, which reads its own value from the node.
							eff.Parameters[ parameterName ].Load( node );
						break;
						case "#comment" :
							console.WriteLine("comment : "+ node.InnerText );
							break;
						default :
							throw new Talnetec.Exception("(loadEffect) unknown element (outer) : "+ node.Name +" = "+ node.InnerText);
						
					}
				}
				
				// Checked only after all children are read, so parameter elements may appear in
				// any order.
				if ( !eff.ValidateParameters( ) )
					throw new Talnetec.Exception("some required parameters not definded");
				
				return eff;
		}	
		public Texture LoadTexture(XmlNode rootNode)
		{
			Texture newtexture = new Texture();
		 
			console.WriteLine("texture load called");
			newtexture.Name = rootNode.Attributes.GetNamedItem("name").InnerText;
			foreach ( XmlNode node in rootNode.ChildNodes )
		 	{
		 		switch ( node.Name )
		 		{
		 			case "resize-filter" :
						// not used
		 			break;
		 			case "filename" :
						newtexture.Load( node.InnerText );
		 			break;
		 			case "size" :
		 				// Width and height must be plain integers, or int.Parse throws.
		 				newtexture.Width = int.Parse( node.Attributes.GetNamedItem("width").InnerText );
		 				newtexture.Height = int.Parse( node.Attributes.GetNamedItem("height").InnerText );
		 			break;
		 			default :
		 				throw new Exception("(loadTexture) unknown element : "+ node.Name +" = "+ node.InnerText); 
		 		}
		 	}
		 	// Added to TextureManager so rendertarget elements of later effects can name it.
		 	TextureManager.Add( newtexture );
		 	return newtexture;
		 }
		public override string ToString()
		{
			return effectManager.ToString();
		}
	}
}

/*
 * Describes one effect input by name, description, type and value. Load can refill the parameter
 * from an XML element, where the type attribute decides how the value attribute is read.
 */
using System;
using System.Xml;
namespace Talnetec.Glue
{
	//used for relfection, to figure out which effects and textures are used for an effect
	public class Parameter
	{
		public string Name;
		public string Description;
		public Type Type; 	
		public Object Value;
		public Talnetec.Glue.Logging.Console console;
		
		public Parameter (string description, Type type)
			: this(description, type, null)
		{}
		
		public Parameter (string description, Type type, object value)
		{
			// Name starts out as the description, and Load overwrites it from the element.
			console = new Talnetec.Glue.Logging.Console("parameter");
			Name = description;
			Description = description;
			Type = type;
			Value = value;
		}

		
		public void Load(XmlNode node) {
			
			// A missing attribute makes GetNamedItem return null, so this lookup and the ones
			// below throw a NullReferenceException.
			Name = node.Attributes.GetNamedItem("name").InnerText;
		
			switch (node.Attributes.GetNamedItem("type").InnerText) {
				// Effect elements only log the names of their reference children and leave Type
				// and Value as they were, and any other child element throws. Only this case
				// reaches the final log line.
				case "effect":
					foreach (XmlNode n in node.ChildNodes) { 
						String s;
						switch (n.Name) {
							case "reference":
								s = n.Attributes.GetNamedItem("name").InnerText;
								console.WriteLine("(effect.subeffect) adding subeffect : " + s);
								break;
							default:
								throw new Exception("(effect.subeffect) unknown effect element : " + n.Name +" = " + n.InnerText);
						}
					}
					break;
				case "function":
					Name = node.Attributes.GetNamedItem("name").InnerText;
					console.WriteLine("(effect.function) adding : " + this.Name + " = " + node.Attributes.GetNamedItem("value").InnerText);
					Parser p = new Parser (node.Attributes.GetNamedItem("value").InnerText);
					p.SetSample(Parser.EventChannels);
					Type = typeof(Parser);
					Value = p;
					return;
				case "texture":
					Type = typeof(Texture);
					// The value text is the key passed to TextureManager.Get.
					Value = TextureManager.Get(node.Attributes.GetNamedItem("value").InnerText);
					return;
				case "System.String":
					Type = typeof(string);
					Value = node.Attributes.GetNamedItem("value").InnerText;
					return;
				case "System.Int32":
					Type = typeof(int);
					// Non-numeric text makes Convert.ToInt32 throw a FormatException.
					Value = Convert.ToInt32(node.Attributes.GetNamedItem("value").InnerText);
					return;
				default:
					throw new Exception("(loadEffect) unknown parameter type : " + node.Name +" = " + node.InnerText);
			}
			console.WriteLine("done!");
		}

		public override string ToString ()
		{
			return "(\"" + Description + "\", " + Type + ", " + Value + ")";
		}
	}
	
}

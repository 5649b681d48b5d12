/*
 * Reads the video section of an XML settings file into the shared Core.Video object and into this
 * object's image and count fields. Load needs Core.Video to exist already, and each child element
 * of the video section sets one value.
 */
using System;
using System.Xml;

namespace Talnetec.Main
{
	public class Configuration
	{
		public string DataPath = "data/";
		public string LoadingImage = "";
		public string DefaultImage = "";
		public int Progresscount = 666;
		
		public Configuration()
		{
		}
		public void Load(string filename)
		{
			if ( Core.Video == null )
				throw new Exception("[ERROR] video not inited in configuration");

			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			// The path is a plain concatenation, so the default DataPath "data/" with
			// "configuration.xml" opens "data/configuration.xml"; DataPath needs its trailing
			// separator.
			document.Load( DataPath + filename );
			
			
			foreach ( XmlNode node in document.SelectNodes("//configuration/video/*") )
			{
				switch ( node.Name )
				{
					case "title" :
						Core.Video.Title = node.InnerText;
						break;
					case "width" :
						Core.Video.Width = Convert.ToInt32(node.InnerText);
						break;
					case "height" :
						Core.Video.Height = Convert.ToInt32(node.InnerText);
						break;
					case "progresscount" :
						Progresscount = Convert.ToInt32(node.InnerText);
						break;
					case "fullscreen" :
						// Convert.ToBoolean accepts only true or false text, in any letter case; a
						// value such as 1 throws a FormatException.
						Core.Video.FullScreen = Convert.ToBoolean(node.InnerText);
						break;
					case "motionblur" :
						Core.Video.MotionBlur = Convert.ToBoolean(node.InnerText);
						break;
					case "loadingImage" :
						LoadingImage = node.Attributes.GetNamedItem("filename").InnerText;
						break;
					case "defaultImage" :
						DefaultImage = node.Attributes.GetNamedItem("filename").InnerText;
						break;
					// Any other element name stops loading with an exception, so a misspelt
					// setting is reported rather than skipped.
					default :
						throw new Exception("unknown element in video section : "+ node.Name +" = "+ node.InnerText);
				}
			}
		}
		public override string ToString()
		{
			return "datapath : "+ DataPath;
		}
	}
}

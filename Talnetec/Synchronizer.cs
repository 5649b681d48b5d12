/*
 * Holds up to 255 keyframe channels read from an XML file and, for a given time, writes each
 * loaded channel's interpolated value into the Samples table under the channel's number. Music
 * loads it once, points Samples at the parser's event channels and calls SetTime every frame.
 */
using System;
using System.Globalization;
using System.Xml;

using Talnetec.Glue;

public class Synchronizer
{
	public const int ChannelCount = 255;
	
	Channel[] TimeMatrix;

	public System.Collections.Hashtable Samples = new System.Collections.Hashtable();

	public Synchronizer()
	{		
		TimeMatrix	= new Channel[ChannelCount];
	}

	/// <summary>
	/// Loads a synchronizer file 
	/// </summary>
	/// <param name="filename">the filename</param>
	public void Load(string filename)
	{
		
		XmlDocument document;
		document = new XmlDocument();
		document.XmlResolver = null;
		document.Load(filename);
		
		foreach (XmlNode node in document.SelectNodes("//Synchronizer/Channel") )
		{
			Channel newChannel = new Channel();
						
			int id = Convert.ToInt32(node.Attributes.GetNamedItem("id").InnerText);
			
			// Ids 0 to 254 fit; a negative id throws IndexOutOfRangeException at the store below,
			// and a repeated id replaces the earlier channel.
			if ( id >= ChannelCount )
				throw new Exception("max # of channels is "+ChannelCount);
				
			TimeMatrix[id] = newChannel;
		 	
		 	// Enum.Parse is case-sensitive here and throws on a name that is not an interpolation
		 	// type.
		 	newChannel.Type = (Channel.InterpolationType) Enum.Parse(typeof(Channel.InterpolationType), node.Attributes.GetNamedItem("type").InnerText);
		 
		 	foreach ( XmlNode valueNode in node.ChildNodes )
			{
				double value = 1;
				double time  = Convert.ToDouble(  valueNode.Attributes.GetNamedItem("time").InnerText, CultureInfo.InvariantCulture  );
				
				string label  = valueNode.Attributes.GetNamedItem("label").InnerText ;
				
				Channel.Keyframe keyframe = new Channel.Keyframe(time, value);
				
				TimeMatrix[id].SetKeyframe( keyframe );
			}			
	 	}	
	}
	public void SetTime(double time)
	{
		// Empty slots are skipped, so their Samples entries keep whatever value they had.
		for( int i = 0; i < TimeMatrix.Length; i++)
	        if ( TimeMatrix[i] != null )
	        	Samples[i]=TimeMatrix[i].GetInterpolatedKeyframe(time);
	}
	
	
}

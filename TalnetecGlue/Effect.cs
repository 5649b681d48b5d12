using System;
using System.Collections.Generic;
using System.Reflection;
using Tao.OpenGl;
using Talnetec.Glue.Logging;

namespace Talnetec.Glue
{
	/// <summary>
	/// Base for timed effects; subclasses declare public Parameter fields that are found by
	/// reflection.
	/// </summary>
	public class Effect {
		
		//required by .Core scrap
		public string Name ;
		public uint StartSequence;
		public uint StartRow;
		
		//required by .Core scrap tweakable
		public TimeSpan Start;
		public TimeSpan Stop;
		
		//state
		public bool Running = false;
		public bool Inited = false;
		
		//effect-graph stuff -> its in the name
		public Dictionary<string, Effect> subEffects;
		
		//the parameter dictionary of this very effect. will be serialized 
		public Dictionary<string, Parameter> Parameters;
		
		//material to be used by this very effect
		public Material Material;
		
		//the current rendertargettexture for rendering the program
		public Texture RenderTarget;
		
		//logging
		public Talnetec.Glue.Logging.Console console;
		
		public //contructor
		Effect ()
		{
			// The console must exist before PossibleParameters runs, since that method logs
			// through it.
			console = new Talnetec.Glue.Logging.Console();
			console.WriteLine("effect contructor called");
			
			//init the restults and the subeffects collection
			RenderTarget = null;
			subEffects = new Dictionary<string, Effect> ();
			
			//get the parameters
			Parameters = this.PossibleParameters();
			
			//we are not in init phase yet
			Inited = false;
			
			Material = null;
		}
		
		public //is this effect visible at the given time?
		bool Visable (TimeSpan t)
		{
			bool b = false;
			
			// Visible when Start < t <= Stop; a time equal to Start is not yet visible.
			if (Start < t) {
				if (! Inited) {
					//we might wish to do something on startup
					//if Inited is false, the effect should be visable as well
					Inited = true;
				}
				if (Stop >= t) {
					b = true;
				}
			}
			
			return b;
		}
		
		public //te be implemented for special init overloads
		virtual  void Init ()
		{
		}
		
		public //render this effect in this frame. in the end this returns an rendertarget for postframe 
		//rendering. (or similiar things)
		virtual  object Draw ()
		{
			return null;
		}
		
		//getting a parameter from the effect
		public Parameter GetParameter (string key)
		{
			Type t = this.GetType ();
			// Looks up a public field by exact name; a missing name throws instead of returning
			// null.
			FieldInfo i = t.GetField (key);
			
			if (i == null) {
				throw new Exception (t + " does not have the parameter: \"" + key + "\"");
			}
			
			return(Parameter) i.GetValue (this);
		}
		
		//setting a parameter to this effect
		public void SetParam (string key, object value)
		{
			Type t = this.GetType ();
			FieldInfo i = t.GetField (key);
			
			if (i == null) {
				throw new Exception (t + " does not have the parameter: \"" + key + "\"");
			}
			
			Parameter x = (Parameter) i.GetValue (this);
			x.Value = value;
		}

		public bool ValidateParameters(){
			// Stops at the first Parameter with a null Value and logs it.
			foreach(string name in Parameters.Keys) {
				if( Parameters[name].Value == null ) {
					console.WriteLine(Name + " " + name + " is null!");
					return false;
				}
			}
			return true;
		}
		
		//get all the public field of parameter type using reflection
		public Dictionary<string, Parameter> PossibleParameters ()
		{
			Dictionary<string, Parameter> r = new Dictionary<string, Parameter> ();
			Type t = this.GetType ();
	        foreach (FieldInfo pi in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
	            // Only fields declared exactly as Parameter match; subtypes of Parameter are not
	            // collected.
	            if (pi.FieldType == typeof(Parameter))
				{
					r[pi.Name] = (Parameter)this.GetType().GetField(pi.Name).GetValue(this) ;
					this.console.WriteLine("\t"+ pi.Name + r[pi.Name]);
				}
	       }
			return r;
		}
		
		public override string ToString ()
		{
			return "effect[" + Name + "] ";
		}
		
	};
}

/*
 * Broadcasts log text through one static event. Every Write, WriteLine and Warning call ends in
 * Wrote, which raises GeneralWroteEvent with a null sender when anyone is subscribed. Unnamed
 * consoles subscribe their own empty handler and take a number from a shared counter for their
 * name. Named consoles do neither.
 */
using System;

namespace Talnetec.Glue.Logging
{

			public class WroteEventArgs
			  {
			    public string Wrote;
			    // constructor
			    public WroteEventArgs(string output){
			      Wrote = output;
			    }
			  }
		public class Console
		{
			public delegate void WroteEventHandler(object sender, WroteEventArgs e);
			
			public static event WroteEventHandler GeneralWroteEvent;

			static int Count = 0;
			string name;
			
			public Console ()
			{
				Console.GeneralWroteEvent  += new WroteEventHandler(this.printToConsole);
				Count ++;

				 name = "console #" + Count;
			}

			public Console (string name)
			{
				this.name = name;
			}
			
			~Console(){
				Count --;
			}
			
			public void Write(string s){
				Wrote(s);
			}
			
			public void WriteLine(string s){
				Wrote(s);
			}
			
			public void Warning(string s){
				Wrote("warning, vuile homo! je doet iets fout! -> " + s);
			}
			
			public void printToConsole(object sender, WroteEventArgs e){
			}
			
			public void Wrote(string s){
				// Message output
				if( GeneralWroteEvent!= null )
					GeneralWroteEvent( null, new WroteEventArgs(s) );
			}
		}
}

/*
 * Draw writes into the caller's table in place and returns that same object.
 */
using System;
using System.Collections;

namespace Talnetec.Effects
{
	public class Timer : Talnetec.Glue.Effect
	{
		/// <summary>
		/// Captured once when the instance is constructed, so each value is measured from creation.
		/// </summary>
		private DateTime time = System.DateTime.Now;
		public Timer ()
		{
		}

        ~Timer()
        {
        }
		public Hashtable Draw(Hashtable parameters)
		{
			// Ticks count 100-nanosecond units, so multiplying by 1e-7 gives seconds; 2.5 seconds
			// elapsed stores 2.5.
			parameters["timer"] = (DateTime.Now.Ticks - time.Ticks)*1e-7;
			return parameters;
		}
	}
	
}

using System;

namespace Talnetec
{
	/// <summary>
	/// Shadows System.Exception inside the Talnetec namespace, so an unqualified Exception there
	/// means this type.
	/// </summary>
	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
			
		}
	}
}

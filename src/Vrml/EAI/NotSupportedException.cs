using System;

namespace Vrml.EAI
{
	/// <summary>
	/// Exception thrown when a method is called not supported by the browser. 
	/// </summary>
	public class NotSupportedException : VrmlException
	{
	    /// <summary>
	    /// Shadows System.NotSupportedException inside Vrml.EAI, so code here catching it gets this
	    /// type.
	    /// </summary>
	    public NotSupportedException() : base() {}
	
	    public NotSupportedException(string msg) : base(msg) {}
	}
}

using System;

namespace Vrml.EAI
{
	/// <summary>
	/// Exception thrown when no suitable browser could be found
	/// </summary>
	public class NoSuchBrowserException : VrmlException
	{
	    /// <summary>
	    /// Takes no message.
	    /// </summary>
	    public NoSuchBrowserException() : base() { }
	
	    /// <summary>
	    /// Carries a description of the lookup failure.
	    /// </summary>
	    public NoSuchBrowserException(string msg) : base(msg) { }
	}
}

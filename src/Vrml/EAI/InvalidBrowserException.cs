using System;

namespace Vrml.EAI
{
	/// <summary>
	/// Exception thrown when a method receives a browser instance which is not owning/supporting a node instance
	/// </summary>
	public class InvalidBrowserException : VrmlException
	{
	    /// <summary>
	    /// Takes no message.
	    /// </summary>
	    public InvalidBrowserException() : base() { }
	
	    /// <summary>
	    /// Carries a description of the rejected browser.
	    /// </summary>
	    public InvalidBrowserException(string msg) : base(msg) { }
	}
}

using System;

namespace Vrml.EAI
{
	/// <summary>
	/// Exception thrown when a connection could not be established or the connection has been lost..
	/// </summary>
	public class ConnectionException : VrmlException
	{
	    /// <summary>
	    /// Create a ConnectionException object.
	    /// </summary>
	    public ConnectionException() : base() { }
	
	    /// <summary>
	    /// Create a ConnectionException object.
	    /// </summary>
	    /// <param name="msg"></param>
	    public ConnectionException(string msg) : base(msg) { }
	}
}

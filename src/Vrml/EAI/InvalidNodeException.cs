using System;

namespace Vrml.EAI
{
	/// <summary>
	/// Exception thrown when a method receives a node instance created by another browser
	/// </summary>
	public class InvalidNodeException : VrmlException
	{
	    /// <summary>
	    /// Takes no message.
	    /// </summary>
	    public InvalidNodeException() : base() { }
	
	    /// <summary>
	    /// Carries a description of the rejected node.
	    /// </summary>
	    public InvalidNodeException(string msg) : base(msg) { }
	}
}

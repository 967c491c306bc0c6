/*
 * Root of the library's exceptions, deriving from ApplicationException with an optional message.
 */
using System;

namespace Vrml.EAI
{
	public class VrmlException : ApplicationException
	{
	    public VrmlException() : base() { }
	
	    public VrmlException(string msg) : base(msg) { }
	}
}

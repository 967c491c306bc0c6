/*
 * Exception with an optional message; catching VrmlException also catches it.
 */
namespace Vrml.EAI
{
	public class InvalidVrmlException : VrmlException
	{
	    public InvalidVrmlException() : base() { }
	
	    public InvalidVrmlException(string msg) : base(msg) { }
	}
}

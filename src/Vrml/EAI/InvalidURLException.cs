/*
 * Exception with an optional message; catching VrmlException also catches it.
 */
namespace Vrml.EAI
{
	public class InvalidURLException : VrmlException
	{
	    public InvalidURLException() : base() { }
	
	    public InvalidURLException(string msg) : base(msg) { }
	}
}

/*
 * Exception with an optional message; catching VrmlException also catches it.
 */
namespace Vrml.EAI
{
	public class URLUnavailableException : VrmlException
	{
	    public URLUnavailableException() : base() { }
	
	    public URLUnavailableException(string msg) : base(msg) { }
	}
}

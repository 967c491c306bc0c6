/*
 * Shared base of the eventIn and eventOut exceptions, itself a VrmlException.
 */
namespace Vrml.EAI.Field
{
	public class InvalidFieldException : VrmlException
	{
	    public InvalidFieldException () : base ()
	    {
	    }
	
	    public InvalidFieldException (string msg) : base (msg)
	    {
	    }
	}
}

/*
 * Exception for an invalid eventIn; a handler for InvalidFieldException also catches it.
 */
using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public class InvalidEventInException : InvalidFieldException
	{
	    public InvalidEventInException () : base ()
	    {
	    }
	
	    public InvalidEventInException (string msg) : base (msg)
	    {
	    }
	}
}

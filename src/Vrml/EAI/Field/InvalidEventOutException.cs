/*
 * Exception for an invalid eventOut; InvalidFieldException handlers also catch it.
 */
namespace Vrml.EAI.Field
{
	public class InvalidEventOutException : InvalidFieldException
	{
	    public InvalidEventOutException () : base ()
	    {
	    }
	
	    public InvalidEventOutException (string msg) : base(msg)
	    {
	    }
	}
}

using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFString : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFString.
	    /// </summary>
	    protected EventOutSFString () : base (SFString) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFString node (1 string).</returns>
	    public abstract string GetValue ();
	}
}

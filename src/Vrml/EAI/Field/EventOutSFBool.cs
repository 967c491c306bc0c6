using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFBool : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFBool.
	    /// </summary>
	    protected EventOutSFBool () : base (SFBool) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFBool node (1 bool).</returns>
	    public abstract bool GetValue ();
	}
}

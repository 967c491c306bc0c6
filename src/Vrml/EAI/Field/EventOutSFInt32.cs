using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFInt32 : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFInt32.
	    /// </summary>
	    protected EventOutSFInt32 () : base (SFInt32) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFInt32 node (1 int32).</returns>
	    public abstract int GetValue ();
	}
}

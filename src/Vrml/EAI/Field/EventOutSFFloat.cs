using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFFloat : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFFloat.
	    /// </summary>
	    protected EventOutSFFloat () : base (SFFloat) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFFloat node (1 float).</returns>
	    public abstract float  GetValue ();
	}
}

using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutSFNode : EventOut
	{
	    /// <summary>
	    /// Fixes Type to SFNode.
	    /// </summary>
	    protected EventOutSFNode () : base (SFNode) { }
	
	    /// <summary>
	    /// Get the value of the node.
	    /// </summary>
	    /// <returns>The value of the SFNode node (1 node).</returns>
	    public abstract Node GetValue ();
	}
}

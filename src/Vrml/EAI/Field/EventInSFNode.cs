using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInSFNode : EventIn
	{
	    /// <summary>
	    /// Fixes Type to SFNode. The node passed should come from the same browser.
	    /// </summary>
	    protected EventInSFNode () : base (SFNode) { }
	
		
	    /// <summary>
	    /// Set the value of a SFNode node.
	    /// </summary>
	    /// <param name="value">The value to be set (1 node).</param>
	    public abstract void SetValue (Node value);
	}
}

using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFNode : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFNode. The nodes passed are expected to belong to the same browser as
	    /// this field.
	    /// </summary>
	    protected EventInMFNode () : base (MFNode) { }
	
	    /// <summary>
	    /// Set the full value of a MFNode node
	    /// </summary>
	    /// <param name="value">The value to be set (n nodes).</param>
	    public abstract void SetValue (Node[] value);
	
	    /// <summary>
	    /// Add a node at the end of a MFNode node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (1 node).</param>
	    public abstract void Set1Value (int index, Node value);
	}
}

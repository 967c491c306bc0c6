using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFNode : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFNode. The caller-supplied array should hold at least Size nodes.
	    /// </summary>
	    protected EventOutMFNode () : base (MFNode) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFNode node (n nodes).</returns>
	    public abstract Node[] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFNode node (n nodes).</param>
	    public abstract void GetValue (Node[] value);

	    /// <summary>
	    /// Get a node value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>A node value (1 node).</returns>
	    public abstract Node Get1Value (int index);
	}
}

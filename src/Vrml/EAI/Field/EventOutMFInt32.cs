using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventOutMFInt32 : EventOutMField
	{
	    /// <summary>
	    /// Fixes Type to MFInt32. The caller-supplied buffer should hold at least Size ints.
	    /// </summary>
	    protected EventOutMFInt32 () : base (MFInt32) { }
	
	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <returns>The value of the MFInt32 node (n int32).</returns>
	    public abstract int[] GetValue ();

	    /// <summary>
	    /// Get the full value of the node.
	    /// </summary>
	    /// <param name="value">The value of the MFInt32 node (n int32).</param>
	    public abstract void GetValue (int[] value);
	
	    /// <summary>
	    /// Get an int value at a given position.
	    /// </summary>
	    /// <param name="index">The index of the location where to get the value from.</param>
	    /// <returns>An int value (1 int32).</returns>
	    public abstract int Get1Value (int index);
	}
}

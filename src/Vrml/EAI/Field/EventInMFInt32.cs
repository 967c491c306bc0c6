using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFInt32 : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFInt32, a flat array with one int per element.
	    /// </summary>
	    protected EventInMFInt32 () : base (MFInt32) { }
	
	    /// <summary>
	    /// Set the full value of a MFInt32 node.
	    /// </summary>
	    /// <param name="value">The value to be set (n ints).</param>
	    public abstract void SetValue (int[] value);
	
	    /// <summary>
	    /// Add an int at the end of a MFInt32 node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (1 int).</param>
	    public abstract void Set1Value (int index, int value);
	}
}

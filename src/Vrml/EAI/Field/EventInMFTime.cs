using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFTime : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFTime. Times are doubles, one per element.
	    /// </summary>
	    protected EventInMFTime () : base (MFTime) { }
	
	    /// <summary>
	    /// Set the full value of a MFTimei node.
	    /// </summary>
	    /// <param name="value">The value to be set (n time values).</param>
	    public abstract void SetValue (double[] value);
	
	    /// <summary>
	    /// Add a time value at the end of a MFTime node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (1 time value).</param>
	    public abstract void Set1Value (int index, double value);
	}
}

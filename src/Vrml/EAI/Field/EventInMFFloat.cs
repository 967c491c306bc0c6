namespace Vrml.EAI.Field
{
	public abstract class EventInMFFloat : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFFloat, a flat array with one float per element.
	    /// </summary>
	    protected EventInMFFloat () : base (MFFloat) { }
	
	    /// <summary>
	    /// Set the full value of a MFFloat node.
	    /// </summary>
	    /// <param name="value">The value to be set (n floats).</param>		
	    public abstract void SetValue (float[] value);
	
	    /// <summary>
	    /// Add a float at the end of a MFFloat node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (1 float).</param>
	    public abstract void Set1Value (int index, float value);
	}
}

using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFColor : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFColor. Each inner array holds one color of 3 floats.
	    /// </summary>
	    protected EventInMFColor () : base (MFColor) { }
	
	    /// <summary>
	    /// Set the full value of a MFColor node.
	    /// </summary>
	    /// <param name="value">The value to be set (n*3 floats).</param>
	    public abstract void SetValue (float[][] value);
	
	    /// <summary>
	    /// Add a color at the end of a MFColor node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (3 floats).</param>
	    public abstract void Set1Value (int index, float[] value);
	}
}

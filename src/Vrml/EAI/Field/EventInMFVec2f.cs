using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFVec2f : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFVec2f. Each inner array is one 2-float vector.
	    /// </summary>
	    protected EventInMFVec2f () : base (MFVec2f) { }
	
	    /// <summary>
	    /// Set the full value of a MFVec2f node.
	    /// </summary>
	    /// <param name="value">The value to be set (n*2 floats).</param>
	    public abstract void SetValue (float[][] value);
	
	    /// <summary>
	    /// Add a vector at the end of a MFVec2f node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (2 floats).</param>
	    public abstract void Set1Value (int index, float[] value);
	}
}

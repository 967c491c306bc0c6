using Vrml.EAI.Field;

namespace Vrml.EAI.Field
{
	public abstract class EventInMFVec3f : EventIn
	{
	    /// <summary>
	    /// Fixes Type to MFVec3f. Each inner array is one 3-float vector.
	    /// </summary>
	    protected EventInMFVec3f () : base (MFVec3f) { }
	
	    /// <summary>
	    /// Set the full value of a MFVec3f node.
	    /// </summary>
	    /// <param name="value">The value to be set (n*3 floats).</param>
	    public abstract void SetValue (float[][] value);
	
	    /// <summary>
	    /// Add a vector at the end of a MFVec3f node.
	    /// </summary>
	    /// <param name="index">The index of the location were to add the new value.</param>
	    /// <param name="value">The value to set (3 floats).</param>
	    public abstract void Set1Value (int index, float[] value);
	}
}
